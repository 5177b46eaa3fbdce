/*
 * Backs the synchronization page. A controller drives it through ISynchronizationView, replacing
 * the changelog list, selecting a row by position and raising per-row property changes. Init
 * supplies the toolbar, item-click and loaded callbacks that the page calls back into. Each row is
 * wrapped in a VisibleChangelogItemRowViewModel that exposes the row's fields for binding, and
 * Destroy tears down rows, commands and events.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Offline;
using AldeLin.Pages;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AldeLin.Synchronization
{
    public class SynchronizationViewModel : PageViewModelBase, ISynchronizationView
    {

        public SynchronizationViewModel() : base()
        {
            ItemButtonCommand = new RelayCommand<VisibleChangelogItemRowViewModel>(OnItemButtonCommand);
            Items = new ObservableCollection<VisibleChangelogItemRowViewModel>();
        }

        #region ViewInterface

        /// <summary>
        /// Must run before any item button is pressed, since OnItemButtonCommand calls the click
        /// callback stored here.
        /// </summary>
        public virtual void Init(Action<string, MNRect, bool?> toolbarDel, Action<VisibleChangeLogItemRow> clicked,
            Action onLoaded, AldeLin.Style.SynchPageStyle pageStyle)
        {
            SetToolBarClicked(toolbarDel);
            _ItemClicked = clicked;
            SetOnLoadedDelegate(onLoaded);
            this.PageStyle = pageStyle;
        }

        /// <summary>
        /// pos indexes Items directly, so it must lie in 0..Items.Count-1; SelectedIndex is set
        /// first and then used to pick SelectedItem.
        /// </summary>
        void ISynchronizationView.ScrollTo(int pos)
        {
            SelectedIndex = pos;
            SelectedItem = Items[SelectedIndex];
        }

        /// <summary>
        /// Keys of rowChanges are positions in Items, and each listed property is raised on that
        /// row. For example, {2: [ErrorText]} raises ErrorText and IsError on the third row.
        /// </summary>
        public void ShowRowChanges(ChangeLogItemAction action,
            Dictionary<int, List<ChangeLogItemRowProperty>> rowChanges)
        {
            foreach (var row in rowChanges)
            {
                foreach (var change in row.Value)
                {
                    Items[row.Key].OnPropertyChanged(change);
                }
            }
        }

        /// <summary>
        /// Replaces the whole collection rather than editing it, so bindings receive a single Items
        /// change, and the old row view models are not destroyed here.
        /// </summary>
        void ISynchronizationView.SetChangeLogItems(IList<VisibleChangeLogItemRow> items)
        {
            Items = new ObservableCollection<VisibleChangelogItemRowViewModel>(
                items.Select(x => new VisibleChangelogItemRowViewModel(x)));
        }
        #endregion

        #region normal

        public ObservableCollection<VisibleChangelogItemRowViewModel> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
                RaisePropertyChanged("Items");
            }
        }

        public RelayCommand<VisibleChangelogItemRowViewModel> ItemButtonCommand { get; set; }

        /// <summary>
        /// SelectedIndex comes from the row's own Index field rather than from a lookup in Items,
        /// and it is set before the click callback runs.
        /// </summary>
        public void OnItemButtonCommand(VisibleChangelogItemRowViewModel item)
        {
            SelectedIndex = item.VisibleChangeLogItemRow.Index;
            _ItemClicked(item.VisibleChangeLogItemRow);
        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                _SelectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public VisibleChangelogItemRowViewModel SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public AldeLin.Style.SynchPageStyle PageStyle
        {
            get;
            private set;
        }
        public int IconSize
        {
            get
            {
                return PageStyle.IconSize;
            }
        }

        #region implementation
        public Func<int, MNRect> GetToolbarButtonRectFunc;

        private Action<VisibleChangeLogItemRow> _ItemClicked;

        private ObservableCollection<VisibleChangelogItemRowViewModel> _Items;
        private int _SelectedIndex;
        private VisibleChangelogItemRowViewModel _SelectedItem;

        #endregion

        #region Event

        public event Action ItemsChanged;
        public event Action OnDestroy;
        #endregion
        /// <summary>
        /// Forwards the toolbar item's id and rect to the callback given to Init, passing null for
        /// the nullable bool argument.
        /// </summary>
        public override void OnToolBarCommand(PageToolbarItemViewModel toolbarItem, MNRect rect)
        {
            _DelToolBarClicked(toolbarItem.Id, rect, null);
        }
        #endregion
        #region IToolBarHolder

        /// <summary>
        /// Finds the position of the toolbar item with this id and asks GetToolbarButtonRectFunc
        /// for the rect at that position. An unknown id throws, and the page must have set the
        /// function beforehand.
        /// </summary>
        public MNRect GetToolbarItemRect(string id)
        {
            for (int i = 0; i < ToolbarViewModel.Items.Count; i++)
            {
                if (ToolbarViewModel.Items[i].Id == id)
                {
                    return GetToolbarButtonRectFunc(i);
                }
            }

            throw new Exception("Invalid toolbar button: " + id);
        }
        #endregion

        #region BackgroundSync
        bool _IsBackgroundSyncInProgress = false;
        public bool IsBackgroundSyncInProgress
        {
            get
            {
                return _IsBackgroundSyncInProgress;
            }
            set
            {
                // Raises a change only when the value differs, so repeated identical sets cause no
                // extra UI updates.
                if (_IsBackgroundSyncInProgress != value)
                {
                    _IsBackgroundSyncInProgress = value;
                    RaisePropertyChanged(nameof(IsBackgroundSyncInProgress));
                }
            }
        }

        string _BackgroundSyncProgressText = null;

        public string BackgroundSyncProgressText
        {
            get
            {
                return _BackgroundSyncProgressText;
            }
            set
            {
                if (BackgroundSyncProgressText != value)
                {
                    _BackgroundSyncProgressText = value;
                    RaisePropertyChanged(nameof(BackgroundSyncProgressText));
                }
            }
        }

        /// <summary>
        /// Entry points for outside code to report background sync state; they go through the
        /// properties, so change notification still applies.
        /// </summary>
        public void SetBackgroundSyncInProgress(bool inProgress)
        {
            IsBackgroundSyncInProgress = inProgress;
        }

        public void SetBackgroundSyncProgress(string progressText)
        {
            BackgroundSyncProgressText = progressText;
        }
        #endregion
        #region Destruct

        /// <summary>
        /// Nulls resources, events and cleans the viewmodel 
        /// </summary>
        public override void Destroy()
        {
            // base.Destroy runs first, then each row is destroyed before Items is cleared.
            // OnDestroy fires last, after everything else has been cleared, and is then set to
            // null to drop its handlers.
            base.Destroy();

            _ItemClicked = null;

            if (_Items != null)
            {
                foreach (var item in _Items)
                {
                    item.Destroy();
                }
            }
            Items = null;

            this.ItemButtonCommand = null;

            ItemsChanged = null;
            GetToolbarButtonRectFunc = null;

            if (OnDestroy != null)
                OnDestroy();
            OnDestroy = null;
        }
        #endregion
    }

    /// <summary>
    /// Wraps one VisibleChangeLogItemRow for binding. Every display property reads through to the
    /// row, so a change to the row shows only when a property change is raised.
    /// </summary>
    public class VisibleChangelogItemRowViewModel : ViewModelBase
    { 
        public VisibleChangeLogItemRow VisibleChangeLogItemRow
        {
            get;private set;
        }

        public VisibleChangelogItemRowViewModel(VisibleChangeLogItemRow item)
        {
            VisibleChangeLogItemRow = item;
        }

        /// <summary>
        /// Raises every display property at once, for when the whole row has changed.
        /// </summary>
        public void Update()
        {
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(IconPath));
            RaisePropertyChanged(nameof(FirstLine));
            RaisePropertyChanged(nameof(SecondLine));
            RaisePropertyChanged(nameof(IsError));
            RaisePropertyChanged(nameof(ErrorText));
        }

        public string IconPath
        {
            get { return VisibleChangeLogItemRow.IconPath; }
        }

        public CLStatus Status
        {
            get { return VisibleChangeLogItemRow.Status; }
        }

        public string FirstLine
        {
            get{ return VisibleChangeLogItemRow.FirstLine; }
        }

        public string SecondLine
        {
            get { return VisibleChangeLogItemRow.SecondLine; }
        }

        /// <summary>
        /// True whenever ErrorText is neither null nor empty; it has no backing field, so it must
        /// be raised together with ErrorText.
        /// </summary>
        public bool IsError
        {
            get { return !string.IsNullOrEmpty(VisibleChangeLogItemRow.ErrorText); }
        }

        public string ErrorText
        {
            get
            {
                return VisibleChangeLogItemRow.ErrorText;
            }
        }

        /// <summary>
        /// Uses the enum member's name as the property name, so each ChangeLogItemRowProperty
        /// member must match a property of this class for the binding to refresh. ErrorText also
        /// refreshes the derived IsError.
        /// </summary>
        public void OnPropertyChanged(ChangeLogItemRowProperty rowChange)
        {
            RaisePropertyChanged(rowChange.ToString());
            if (rowChange == ChangeLogItemRowProperty.ErrorText)
            {
                RaisePropertyChanged(nameof(IsError));
            }
        }

        /// <summary>
        /// Delegates to MvvmLight's ViewModelBase.Cleanup.
        /// </summary>
        public void Destroy()
        {
            Cleanup();
        }
    }
}
