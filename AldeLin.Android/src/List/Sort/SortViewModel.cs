using System;
using AldeLin.Common.ViewModelController;
using AldeLin.Controls.CheckList;

namespace AldeLin.List.Sort
{
    /// <summary>
    /// The sort dialog: the keys to sort by (a check list) and the direction.
    /// </summary>
    public class SortViewModel : MNViewModelBase, ISortView
    {
        private bool _Ascending;

        public event Action OnDestroy;

        public CheckListViewModel CheckList { get; private set; }

        public bool Ascending
        {
            get => _Ascending;
            set
            {
                _Ascending = value;
                RaisePropertyChanged(nameof(Ascending));
                RaisePropertyChanged(nameof(Descending));
            }
        }

        public bool Descending
        {
            get => !_Ascending;
            set => Ascending = !value;
        }

        /// <summary>
        /// A new sort order always reloads the list.
        /// </summary>
        public bool IsListRefreshNeeded => true;

        public void Init(ICheckListView checkListView, bool asc)
        {
            CheckList = (CheckListViewModel)checkListView;
            RaisePropertyChanged(nameof(CheckList));
            Ascending = asc;
        }

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
            CheckList?.Destroy();
            CheckList = null;
        }
    }
}
