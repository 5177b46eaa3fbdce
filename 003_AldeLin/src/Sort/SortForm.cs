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
			// Runs after ApplyColors and after InitializeComponent has set the designer sizes that
			// GetScaledSize scales.
			ApplyScale();
		}

		private void ApplyScale()
		{
			_RadioPanel.Size = GetScaledSize(_RadioPanel.Size);
			ApplyLayout(_GridAscending);
		}

		#region ISortView Interface

		/// <summary>
		/// Exactly one radio is checked afterwards, so Ascending reads only _RadioAsc.
		/// </summary>
		public void Init(List<Model.Sort.OrderKey> orderKeys, bool asc)
		{
			_RadioAsc.Checked = asc;
			_RadioDesc.Checked = !asc;

			var checkItems = new List<ICheckListItem>();
			foreach (var orderKey in orderKeys)
				checkItems.Add(new CheckListItem {Text = orderKey.Text, Checked = orderKey.Selected, Id = orderKey.No.ToString(), Index = orderKey.No});

			// The controller is created here, not in the constructor, so CheckedItems and Destroy
			// need Init to have run first.
			_CheckListController = new CheckListController(_List, false, checkItems, false, true);
		}

		public bool Ascending
		{
			get { return _RadioAsc.Checked; }
		}

		public IList<ICheckListItem> CheckedItems
		{
			// Builds a new list on each read; the order follows AllItems.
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
			_GridAscending.BackColor = GraphicsHelper.GetColor(ColorArea.ListBackground);
			BackColor = GraphicsHelper.GetColor(ColorArea.ListBackground);
		}

		#endregion Private methods

		public override void Destroy()
		{
			base.Destroy();
			// Assumes Init has set _CheckListController.
			_CheckListController.Destroy();
		}
	}
}
