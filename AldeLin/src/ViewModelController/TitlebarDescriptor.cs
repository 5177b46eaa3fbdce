/*
 * Holds the state of a page title bar and reports each change by appending a TitlebarProperty
 * value to a list supplied by the caller; the owning page clears that list before a batch of
 * updates and passes it to its view afterwards. Most setters store the value and record one
 * property. IsOffline and IsStatusOnRight also record StatusChange, and SetState records four
 * entries because it changes the three derived background sync flags at once. Icon and full-screen
 * clicks go through ActionHelper.Call to actions set at construction or later, and Destroy clears
 * those actions so clicks after it do nothing.
 */
using System;
using System.Collections.Generic;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.UI;

namespace AldeLin.ViewModelController
{
    public class TitlebarDescriptor
    {
        /// <summary>
        /// Not owned here: the list belongs to the caller, and it must be non-null before any
        /// setter runs because StorePropertyChanged reads it.
        /// </summary>
        List<TitlebarProperty> _Changes;

        public string FirstLine
        {
            get
            {
                return _FirstLine;
            }

            set
            {
                _FirstLine = value;
                StorePropertyChanged(TitlebarProperty.FirstLine);
            }
        }

        public string SecondLine
        {
            get
            {
                return _SecondLine;
            }
            set
            {
                _SecondLine = value;
                StorePropertyChanged(TitlebarProperty.SecondLine);
            }
        }

        /// <summary>
        /// True when either line is null or empty; e.g. FirstLine "Orders" with SecondLine null
        /// shows one line. It is derived, so it records nothing itself.
        /// </summary>
        public bool DisplaySingleLine
        {
            get
            {
                return String.IsNullOrEmpty(FirstLine) || String.IsNullOrEmpty(SecondLine);
            }
        }

        public string LeftIconPath
        {
            get
            {
                return _LeftIconPath;
            }
            set
            {
                _LeftIconPath = value;
                StorePropertyChanged(TitlebarProperty.LeftIconPath);
            }
        }

        public string RightIconPath
        {
            get
            {
                return _RightIconPath;
            }
            set
            {
                _RightIconPath = value;
                StorePropertyChanged(TitlebarProperty.RightIconPath);
            }
        }

        public bool IsLeftIconEnabled
        {
            get
            {
                return _IsLeftIconEnabled;
            }
            set
            {
                _IsLeftIconEnabled = value;
                StorePropertyChanged(TitlebarProperty.IsLeftIconEnabled);
            }
        }

        public bool IsRightIconEnabled
        {
            get
            {
                return _IsRightIconEnabled;
            }
            set
            {
                _IsRightIconEnabled = value;
                StorePropertyChanged(TitlebarProperty.IsRightIconEnabled);
            }
        }

        public FontStyle FirstLineStyle
        {
            get
            {
                return _FirstLineStyle;
            }

            set
            {
                _FirstLineStyle = value;
                StorePropertyChanged(TitlebarProperty.FirstLineStyle);
            }
        }

        public FontStyle SecondLineStyle
        {
            get
            {
                return _SecondLineStyle;
            }

            set
            {
                _SecondLineStyle = value;
                StorePropertyChanged(TitlebarProperty.SecondLineStyle);
            }
        }

        /// <summary>
        /// Set together with FullScreenButtonImagePath by the page controller's
        /// HandleFullScreenButton.
        /// </summary>
        public bool IsFullScreenButtonVisible
        {
            get
            {
                return _IsFullScreenButtonVisible;
            }

            set
            {
                _IsFullScreenButtonVisible = value;
                StorePropertyChanged(TitlebarProperty.IsFullScreenButtonVisible);
            }
        }

        public string FullScreenButtonImagePath
        {
            get
            {
                return _FullScreenButtonImagePath;
            }

            set
            {
                _FullScreenButtonImagePath = value;
                StorePropertyChanged(TitlebarProperty.FullScreenButtonImagePath);
            }
        }

        /// <summary>
        /// Also records StatusChange, the entry shared with IsStatusOnRight and SetState.
        /// </summary>
        public bool IsOffline
        {
            get
            {
                return _IsOffline;
            }

            set
            {
                _IsOffline = value;
                StorePropertyChanged(TitlebarProperty.StatusChange);
                StorePropertyChanged(TitlebarProperty.IsOffline);
            }
        }

        /// <summary>
        /// The three background sync flags derive from one state, so at most one is true at a time;
        /// any other state leaves all three false.
        /// </summary>
        public bool IsBGSyncInProgress
        {
            get
            {
                return _ConnDisplayedState == ConnDisplayedState.InProgress;
            }
        }

        /// <summary>
        /// The path is resolved once in the three-argument constructor; with the one-argument
        /// constructor it stays null.
        /// </summary>
        public string BGSyncInProgressIconPath
        {
            get
            {
                return _BGSyncInProgressIconPath;
            }
        }

        public bool IsBGSyncError
        {
            get
            {
                return _ConnDisplayedState == ConnDisplayedState.Error;
            }
        }

        public string BGSyncErrorIconPath
        {
            get
            {
                return _BGSyncErrorIconPath;
            }
        }

        public bool IsBGSyncWarning
        {
            get
            {
                return _ConnDisplayedState == ConnDisplayedState.Warning;
            }
        }

        public string BGSyncWarningIconPath
        {
            get
            {
                return _BGSyncWarningIconPath;
            }
        }

        public bool IsLeftIconVisible
        {
            get
            {
                return _IsLeftIconVisible;
            }

            set
            {
                _IsLeftIconVisible = value;
                StorePropertyChanged(TitlebarProperty.IsLeftIconVisible);
            }
        }

        public bool IsRightIconVisible
        {
            get
            {
                return _IsRightIconVisible;
            }

            set
            {
                _IsRightIconVisible = value;
                StorePropertyChanged(TitlebarProperty.IsRightIconVisible);
            }
        }

        /// <summary>
        /// Like IsOffline, also records StatusChange.
        /// </summary>
        public bool IsStatusOnRight
        {
            get
            {
                return _IsStatusOnRight;
            }

            set
            {
                _IsStatusOnRight = value;
                StorePropertyChanged(TitlebarProperty.StatusChange);
                StorePropertyChanged(TitlebarProperty.IsStatusOnRight);
            }
        }

        public bool IsConnectionStatusShown
        {
            get
            {
                return _IsConnectionStatusShown;
            }

            set
            {
                _IsConnectionStatusShown = value;
                StorePropertyChanged(TitlebarProperty.IsConnectionStatusShown);
            }
        }

        public bool AreButtonsShown
        {
            get
            {
                return _AreButtonsShown;
            }

            set
            {
                _AreButtonsShown = value;
                StorePropertyChanged(TitlebarProperty.AreButtonsShown);
            }
        }

        /// <summary>
        /// The page controller sets it from ThemeManager's scaled page title bar icon size.
        /// </summary>
        public int ButtonSize
        {
            get
            {
                return _ButtonSize;
            }

            set
            {
                _ButtonSize = value;
                StorePropertyChanged(TitlebarProperty.ButtonSize);
            }
        }

        /// <summary>
        /// A plain auto-property: setting it records nothing, so it never appears in the change
        /// list.
        /// </summary>
        public bool IsDefaultCloseVisible { get; set; }

        /// <summary>
        /// Click handlers; null is allowed because the click methods call them through
        /// ActionHelper.Call.
        /// </summary>
        Action<MNRect> _LeftIconClicked;
        Action<MNRect> _RightIconClicked;
        Action _FullScreenButtonClicked;

        private string _FirstLine;
        private string _SecondLine;
        private string _LeftIconPath;
        private string _RightIconPath;
        private bool _IsLeftIconEnabled;
        private bool _IsRightIconEnabled;
        private FontStyle _FirstLineStyle;
        private FontStyle _SecondLineStyle;
        private bool _IsFullScreenButtonVisible;
        private string _FullScreenButtonImagePath;
        private bool _IsOffline;
        private ConnDisplayedState _ConnDisplayedState;
        private string _BGSyncInProgressIconPath;
        private string _BGSyncErrorIconPath;
        private string _BGSyncWarningIconPath;
        private bool _IsLeftIconVisible;
        private bool _IsRightIconVisible;
        private bool _IsStatusOnRight;
        private bool _IsConnectionStatusShown;
        private bool _AreButtonsShown;
        private int _ButtonSize;

        /// <summary>
        /// The setters used here record IsRightIconVisible, IsLeftIconVisible, IsLeftIconEnabled
        /// and IsRightIconEnabled in changes, while _AreButtonsShown is assigned directly and
        /// records nothing.
        /// </summary>
        public TitlebarDescriptor(List<TitlebarProperty> changes)
        {
            _Changes = changes;
            IsRightIconVisible = true;
            IsLeftIconVisible = true;
            _AreButtonsShown = true;
            IsLeftIconEnabled = true;
            IsRightIconEnabled = true;
        }

        /// <summary>
        /// Also assigns _IsConnectionStatusShown directly, so it is not recorded, and resolves the
        /// three background sync icon paths once for the page content view.
        /// </summary>
        public TitlebarDescriptor(List<TitlebarProperty> changes, Action<MNRect> leftIconClicked, Action<MNRect> rightIconClicked)
            : this(changes)
        {
            _IsConnectionStatusShown = true;
            SetIconClickedActions(leftIconClicked, rightIconClicked);
            _BGSyncInProgressIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.bgsync_inprogress, IconViewType.PageContent);
            _BGSyncErrorIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.bgsync_error, IconViewType.PageContent);
            _BGSyncWarningIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.bgsync_warning, IconViewType.PageContent);
        }

        public void SetIconClickedActions(Action<MNRect> leftIconClicked, Action<MNRect> rightIconClicked)
        {
            _LeftIconClicked = leftIconClicked;
            _RightIconClicked = rightIconClicked;
        }

        /// <summary>
        /// Records FirstLine and then SecondLine, even when a value is unchanged.
        /// </summary>
        public void SetTitle(string firstLine, string secondLine)
        {
            FirstLine = firstLine;
            SecondLine = secondLine;
        }

        public void SetFullscreenButtonClicked(Action fullScreenButtonClicked)
        {
            _FullScreenButtonClicked = fullScreenButtonClicked;
        }

        /// <summary>
        /// Keeps each property at most once, in the order it first changed; e.g. setting FirstLine,
        /// SecondLine, FirstLine yields [FirstLine, SecondLine]. Setters record even when the new
        /// value equals the old one.
        /// </summary>
        private void StorePropertyChanged(TitlebarProperty property)
        {
            if (!_Changes.Contains(property))
            {
                _Changes.Add(property);
            }
        }

        public void LeftIconClick(MNRect rect)
        {
            ActionHelper.Call(_LeftIconClicked, rect);
        }

        public void RightIconClick(MNRect rect)
        {
            ActionHelper.Call(_RightIconClicked, rect);
        }

        public void FullScreenButtonClick()
        {
            ActionHelper.Call(_FullScreenButtonClicked);
        }

        /// <summary>
        /// Replaces the connection state and records StatusChange plus all three derived flags,
        /// since any of them may have flipped; e.g. going from Error to InProgress turns
        /// IsBGSyncError off and IsBGSyncInProgress on.
        /// </summary>
        public void SetState(ConnDisplayedState state)
        {
            _ConnDisplayedState = state;
            StorePropertyChanged(TitlebarProperty.StatusChange);
            StorePropertyChanged(TitlebarProperty.IsBGSyncInProgress);
            StorePropertyChanged(TitlebarProperty.IsBGSyncError);
            StorePropertyChanged(TitlebarProperty.IsBGSyncWarning);
        }

        /// <summary>
        /// Goes through the property setter, so IsConnectionStatusShown is recorded.
        /// </summary>
        public void ShowConnectionControl(bool show)
        {
            IsConnectionStatusShown = show;
        }

        public void ShowButtons(bool show)
        {
            AreButtonsShown = show;
        }

        /// <summary>
        /// Clears the list, runs action and returns the shared list itself rather than a copy, so a
        /// later clear by the owner also empties what was returned.
        /// </summary>
        public IList<TitlebarProperty> CollectChanges(Action action)
        {
            _Changes.Clear();
            action();
            return _Changes;
        }

        /// <summary>
        /// Only the callbacks are cleared; property values and the change list reference stay, so
        /// reads still work afterwards.
        /// </summary>
        public void Destroy()
        {
            _LeftIconClicked = null;
            _RightIconClicked = null;
            _FullScreenButtonClicked = null;
        }
    }
}
