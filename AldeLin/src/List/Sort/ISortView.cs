/*
 * Sort view contract: Init takes a check list and the starting direction, and Ascending and
 * IsListRefreshNeeded are read afterwards.
 */
using System.Collections.Generic;
using AldeLin.Controls.CheckList;

namespace AldeLin.List.Sort
{
    public interface ISortView : IViewBase
    {
        void Init(ICheckListView checkListView, bool asc);

        bool Ascending { get; }
        bool IsListRefreshNeeded { get; }
    }
}
