/*
 * Shows a page's sort keys as a check list and saves the user's choice. The constructor checks the
 * key that matches the stored selection for the page and sets up the view with the stored
 * ascending flag. SaveUserKeySelection takes the first checked item's Index, uploads it when the
 * server can be reached, and then updates the page's local record or creates one. Destroy releases
 * the check list controller after the base controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Controls.CheckList;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.Sort;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.List.Sort
{
    public class SortController : ControllerBase
    {
        ISortView _View;
        Page _Page;
        CheckListController _CheckListController;

        public SortController(ISortView view, Page page, List<OrderKey> orderKeys)
            : base(view)
        {
            _View = view;
            _Page = page;

            
            UserKeySelection userKeySelection = SessionManager.Instance.DatabaseManager.GetUserKeySelection(_Page);
            List<ICheckListItem> lItems = new List<ICheckListItem>();
            foreach (OrderKey o in orderKeys)
            {
                // Only the key whose number equals the stored KeyNo starts checked. Index holds
                // the key number so it can be saved later.
                o.Selected = o.No == userKeySelection.KeyNo;
                lItems.Add(new CheckListItem {Text = o.Text, Checked = o.Selected, Id = o.No.ToString(), Index = o.No});
            }

            ICheckListView checkListView = MNPlatform.Inst.ViewFactory.CreateCheckListView();
            _CheckListController = new CheckListController(checkListView, false, lItems, false, true);
            _View.Init(checkListView, userKeySelection.Ascending);
        }

        public IList<ICheckListItem> CheckedItems
        {
            // Filters out items whose Checked flag has been cleared.
            get { return _CheckListController.CheckedItems.Where(x => x.Checked).ToList(); }
        }

        public void SaveUserKeySelection(IList<ICheckListItem> checkedItems, bool ascending)
        {
            // With nothing checked there is no key to store, so the saved selection is left as it
            // was.
            if (checkedItems == null || checkedItems.Count == 0)
                return;

            UserKeySelection.State state = UserKeySelection.State.Modified;
            long? timestamp = DateTime.Now.ToUniversalTime().Ticks;

            // && binds tighter than ||, so pages that are not offline always upload. Offline pages
            // upload only in auto online/offline mode while connected.
            if (_Page.IsOffline == false || ConnectionStateManager.Inst.IsAutoOnlineOfflineMode && ConnectionStateManager.Inst.IsConnected)
            {
                SessionManager.Instance.ServerCaller.UploadUserKeySelection(_Page.ObjectID, checkedItems[0].Index, ascending);
                // After the upload the local record matches the server, so it is stored as
                // NotModified with no modified time.
                state = UserKeySelection.State.NotModified;
            }

            IList<UserKeySelection> userKeySelections = SessionManager.Instance.DatabaseManager.GetUserKeySelections(true);
            foreach (UserKeySelection u in userKeySelections)
            {
                // Only this page's record is updated, and the method returns after the first
                // match. A new record marked New is created only when no match exists.
                if (u.PageNo == _Page.ObjectID)
                {
                    u.Ascending = _View.Ascending;
                    u.KeyNo = checkedItems[0].Index;
                    u.Status = state;
                    u.ModifiedTime = (state != UserKeySelection.State.NotModified) ? timestamp : (long?) null;
                    SessionManager.Instance.DatabaseManager.UpdateUserKeySelection(u);
                    return;
                }
            }

            UserKeySelection userKeySelection = new UserKeySelection
                {
                    Ascending = _View.Ascending, PageNo = _Page.ObjectID, KeyNo = checkedItems[0].Index,
                    Status = UserKeySelection.State.New, ModifiedTime = timestamp
                };
            SessionManager.Instance.DatabaseManager.CreateUserKeySelection(userKeySelection);
        }

        public override void Destroy()
        {
            base.Destroy();
            _CheckListController.Destroy();
        }
    }
}
