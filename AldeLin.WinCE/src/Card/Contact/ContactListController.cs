/*
 * Wraps a view that lists contact names. The constructor gives the names and a selection callback
 * to the view. When the user picks a name, the index is recorded, Result changes from Cancel to
 * OK, and the optional action runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AldeLin.ViewModelController;

namespace AldeLin.Card.Contact
{
    public class ContactListController : ControllerBase
    {
        Action _SelectedAction;

        public DialogResult Result { get; private set; }
        public int SelectedIndex { get; private set; }

        public ContactListController(
            IContactListView view, 
            IList<string> names, 
            Action selectedAction)
            : base(view)
        {
            _SelectedAction = selectedAction;
            view.Init(names, OnNameSelected);
            // Cancel stays the outcome unless the view later reports a chosen index through
            // OnNameSelected.
            Result = DialogResult.Cancel;
        }

        void OnNameSelected(int index)
        {
            SelectedIndex = index;
            this.Result = DialogResult.OK;
            if (_SelectedAction != null)
            {
                _SelectedAction();
            }
        }
    }
}
