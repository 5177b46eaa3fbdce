/*
 * A sort panel with ascending and descending radio buttons above a check list, exposing the choice
 * through ISortView. It has two Init paths: one builds check items from order keys and creates its
 * own controller on the designer list, and the other swaps in a list view supplied by the caller.
 * CheckedItems reads from the controller, so it works only after the order-key Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Controls.CheckList;
using AldeLin.Utils;
using Resco.UIElements;

namespace AldeLin.Sort
{
	public partial class SortForm : MNUserControl, List.Sort.ISortView
	{
		private CheckListController _CheckListController;

		public SortForm()
		{
			InitializeComponent();

			new ResourceHandler(this).ApplyResources();

			ApplyColors();
			ApplyScale();
		}

		private void ApplyScale()
		{
			_RadioPanel.Size = GetScaledSize(_RadioPanel.Size);
			ApplyLayout(_GridAscending);
		}

		#region ISortView Interface

		public void Init(List<Model.Sort.OrderKey> orderKeys, bool asc)
		{
			_RadioAsc.Checked = asc;
			_RadioDesc.Checked = !asc;

			var checkItems = new List<ICheckListItem>();
			foreach (var orderKey in orderKeys)
				checkItems.Add(new CheckListItem {Text = orderKey.Text, Checked = orderKey.Selected, Id = orderKey.No.ToString(), Index = orderKey.No});

			_CheckListController = new CheckListController(_List, false, checkItems, false, true);
		}

		/// <summary>
		/// The check list the controller fills takes the place of the form's own list.
		/// </summary>
		public void Init(ICheckListView checkListView, bool asc)
		{
			_RadioAsc.Checked = asc;
			_RadioDesc.Checked = !asc;

			// The view must be a CheckListControl; any other type makes the cast throw.
			var list = (CheckListControl)checkListView;
			list.Dock = _List.Dock;
			Controls.Remove(_List);
			Controls.Add(list);
			// Fill docking is laid out last for the front control, so bringing the list forward
			// lets it take only the space left under the top-docked radio panel.
			list.BringToFront();
			_List = list;
		}

		public bool Ascending
		{
			get { return _RadioAsc.Checked; }
		}

		public IList<ICheckListItem> CheckedItems
		{
			get { return _CheckListController.AllItems.Where(i => i.Checked).ToList(); }
		}

		public bool IsListRefreshNeeded
		{
			get { return true; }
		}

		#endregion ISortView Interface

		#region Private methods

		private void ApplyColors()
		{
			_GridAscending.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
			BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
		}

		#endregion Private methods

		public override void Destroy()
		{
			base.Destroy();
			// Only the list-of-keys Init creates a controller here; the check list given to the
			// other Init belongs to the caller's controller.
			if (_CheckListController != null)
				_CheckListController.Destroy();
		}
	}
}
