/*
 * Contract for a list sort view: Init takes the order keys and a direction, and the view then
 * reports the chosen direction, the checked items and whether the list needs reloading.
 */
using System.Collections.Generic;
using AldeLin.Controls.CheckList;
using AldeLin.Validation;
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.Model.Sort;

namespace AldeLin.List.Sort
{
	public interface ISortView : IViewBase
	{
		void Init(List<OrderKey> _OrderKeys, bool asc);
		bool Ascending { get; }
		IList<ICheckListItem> CheckedItems { get; }
		bool IsListRefreshNeeded { get; }
	}
}
