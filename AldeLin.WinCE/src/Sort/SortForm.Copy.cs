/*
 * A sort panel with ascending and descending radio buttons above a check list of order keys,
 * exposing the choice through ISortView. The constructor loads resources, colors and scaling, and
 * Init must run before CheckedItems or Destroy, since only Init creates the list controller.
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

		public void Init(List<AldeLin.Model.Sort.OrderKey> orderKeys, bool asc)
		{
			// The two radios are set as opposites, so exactly one is checked.
			_RadioAsc.Checked = asc;
			_RadioDesc.Checked = !asc;

			var checkItems = new List<ICheckListItem>();
			foreach (var orderKey in orderKeys)
				checkItems.Add(new CheckListItem {Text = orderKey.Text, Checked = orderKey.Selected, Id = orderKey.No.ToString(), Index = orderKey.No});

			_CheckListController = new CheckListController(_List, false, checkItems, false, true);
		}

		public bool Ascending
		{
			get { return _RadioAsc.Checked; }
		}

		public IList<ICheckListItem> CheckedItems
		{
			// Returns a fresh list of the items checked at call time, in the controller's order.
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
			_CheckListController.Destroy();
		}
	}
}
