/*
 * Serves as the shared base for page controllers, tying a page view to its title bar, focus
 * handling, barcode and RFID input, and a per-login full-screen button setting. The title bar
 * works through a list shared with a TitlebarDescriptor: each descriptor setter records the
 * changed property in _TitleBarChanges, StartTitlebarChangeTracking clears the list, and
 * DisplayTitlebarChanges sends what was recorded to the view, so updates are grouped between those
 * two calls. Subclasses supply menu items, titles and image paths. InitView and
 * FullScreenModeChanged show the button visibility last set by CalculateFullScreenButtonVisibility
 * or SaveFullScreenButtonVisibilitySettingValue.
 */
using AldeLin.Barcode;
using AldeLin.Help;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Pages;
using AldeLin.RFID;
using AldeLin.Settings;
using AldeLin.Shortcut;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.ViewModelController
{
    public abstract class PageControllerBase : ControllerBase, IBarcodeListener
    {
        /// <summary>
        /// Kept apart from the base View so Destroy can destroy and null it; every title bar and
        /// page focus update goes to this reference.
        /// </summary>
        private IPageView _ViewBase;

        protected bool _IsDestroyed;
        /// <summary>
        /// Shared by reference with _TitlebarDescriptor, which appends to it; the field initializer
        /// runs before the constructor body, so the list exists when InitTitlebar passes it on.
        /// </summary>
        protected List<TitlebarProperty> _TitleBarChanges = new List<TitlebarProperty>();
        protected TitlebarDescriptor _TitlebarDescriptor;
        protected FocusManager _FocusManager;
        private IPageEventListener _PageEventListener;
        protected int _PageIndex;
        protected bool _IsInFullScreenMode;

        public bool IsVisible { get; protected set; }
        public int PageIndex { get { return _PageIndex; } }
        /// <summary>
        /// Holds the enum's default value until CalculateFullScreenButtonVisibility or
        /// SaveFullScreenButtonVisibilitySettingValue runs.
        /// </summary>
        protected FullScreenButtonVisibility FullScreenButtonVisibility { get; private set; }
        protected bool IsFullScreenButtonVisible
        {
            get
            {
                return FullScreenButtonVisibility == FullScreenButtonVisibility.Visible;
            }
        }

        protected virtual bool IsFullScreenModeSupported
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The default key part is the runtime class name, so each subclass keeps its own stored
        /// setting, and renaming a subclass changes the key.
        /// </summary>
        protected virtual string FullScreenButtonVisibilitySettingParamId
        {
            get
            {
                return GetType().Name ;
            }
        }

        /// <summary>
        /// _ViewBase is assigned before InitTitlebar because InitTitlebar hands the descriptor to
        /// that view.
        /// </summary>
        public PageControllerBase(IPageView view, bool isVisible, int pageIndex, FocusManager focusManager, IPageEventListener eventListener)
            : base(view)
        {
            _ViewBase = view;
            InitTitlebar();
            IsVisible = isVisible;
            _PageIndex = pageIndex;
            _FocusManager = focusManager;
            _PageEventListener = eventListener;

            if (view is IToolbarView)
            {
                ((IToolbarView)(view)).SetToolbarFontStyle(ThemeManager.Instance.ToolbarFontStyle, ThemeManager.Instance.ScaledIconSizes.ToolbarIconSize);
            }
        }

        /// <summary>
        /// The descriptor setters used here record ButtonSize, both line styles and IsStatusOnRight
        /// in the change list; they stay there until the next StartTitlebarChangeTracking clears
        /// it, while the view receives the whole descriptor through SetTitlebarDescriptor.
        /// IsDefaultCloseVisible is a plain property and is never recorded.
        /// </summary>
        private void InitTitlebar()
        {
            _TitlebarDescriptor = new TitlebarDescriptor(_TitleBarChanges, OnTitleLeftIconClicked, OnTitleRightIconClicked);
            _TitlebarDescriptor.ButtonSize = ThemeManager.Instance.ScaledIconSizes.PageTitleBarIconSize;

            _TitlebarDescriptor.FirstLineStyle = ThemeManager.Instance.TitleFirstLineFontStyle;
            _TitlebarDescriptor.SecondLineStyle = ThemeManager.Instance.TitleSecondLineFontStyle;

            // Modern design hides the default close button and puts the status on the right; the
            // two icon handlers below swap sides to match.
            if (ThemeManager.Instance.IsModernDesign)
            {
                _TitlebarDescriptor.IsDefaultCloseVisible = false;
                _TitlebarDescriptor.IsStatusOnRight = true;
            }
            else
            {
                _TitlebarDescriptor.IsStatusOnRight = false;
                _TitlebarDescriptor.IsDefaultCloseVisible = true;
            }

            _TitlebarDescriptor.SetFullscreenButtonClicked(OnFullScreenModeChangeClicked);
            _ViewBase.SetTitlebarDescriptor(_TitlebarDescriptor);
        }

        /// <summary>
        /// In modern design the right icon opens the main menu and the left one closes; classic
        /// design reverses this.
        /// </summary>
        private void OnTitleRightIconClicked(MNRect rect)
        {
            if (ThemeManager.Instance.IsModernDesign)
            {
                OnMainMenuItemClicked(rect);
            }
            else
            {
                OnCloseClicked();
            }
        }

        private void OnTitleLeftIconClicked(MNRect rect)
        {
            if (ThemeManager.Instance.IsModernDesign)
            {
                OnCloseClicked();
            }
            else
            {
                OnMainMenuItemClicked(rect);
            }
        }

        public HelpType GetHelpType()
        {
            return _HelpType;
        }

        /// <summary>
        /// Shows the subclass's main menu anchored at rect and routes the chosen item id to the
        /// abstract string overload.
        /// </summary>
        public void OnMainMenuItemClicked(MNRect rect)
        {
            MNPlatform.Inst.ModalMenuHandler.Show(GetMainMenuItems(), (string id) => OnMainMenuItemClicked(id), null, rect);
        }

        /// <summary>
        /// Toolbar views get the new orientation first, then ScrollToSelectedItem runs, which does
        /// nothing unless a subclass overrides it.
        /// </summary>
        internal void OnOrientationChanged(MNOrientation pageOrientation)
        {
            if (_ViewBase is IToolbarView)
            {
                ((IToolbarView)(_ViewBase)).OnOrientationChanged(pageOrientation);
            }

            ScrollToSelectedItem();
        }

        public virtual void OnNavigatedToAgain(MNNavigationMode mode)
        {
        }

        public virtual void OnSelected()
        {
        }

        public virtual void OnDeselected()
        {
        }

        protected virtual void OnCloseClicked()
        {
        }

        public virtual void OnBarcodeScannedByCamera(string barcode)
        {
        }

        public virtual void OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
        }

        public virtual void OnRFIDScanned(IList<RFIDReadItem> items)
        {
        }

        /// <summary>
        /// Turns the nearest RFID tag into a barcode and hands it to OnBarcodeScannedByDevice, so
        /// pages that handle device scans also handle RFID without overriding this; if no barcode
        /// can be derived, the read is dropped.
        /// </summary>
        public virtual void OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
            Trace.LogInfo("PageControllerbase::OnRFIDScanningFinished: called");

            String barcode;
            String originalLetters;

            if (!RFIDHelper.GetBarcodeFromRFIDReadItem(closestItem, out barcode, out originalLetters))
            {
                return;
            }

            OnBarcodeScannedByDevice(barcode, originalLetters);
        }

        /// <summary>
        /// By default invokes started at once; ActionHelper.Call skips a null callback.
        /// </summary>
        public virtual void OnRFIDScanningStarted(Action started)
        {
            ActionHelper.Call(started);
        }

        /// <summary>
        /// The default reader configuration is inventory mode with a null second argument.
        /// </summary>
        public virtual RFIDReaderConfig GetRFIDReaderConfig()
        {
            return new RFIDReaderConfig(RFIDReadingMode.Inventory, null);
        }

        /// <summary>
        /// Acts only when shortcuts are enabled and the info carries a focus decision: true sets
        /// page focus, false removes it, and null leaves it as it is.
        /// </summary>
        public virtual void HandleFocusChange(FocusChangeInfo info)
        {
            if (ShortcutHelper.IsShortcutEnabled)
            {
                if (info.PageFocusSet.HasValue)
                {
                    if (info.PageFocusSet.Value)
                    {
                        _ViewBase.SetPageFocus();
                    }
                    else
                    {
                        _ViewBase.RemovePageFocus();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ShowHidePageFocus, this only ever sets the focus and never removes it.
        /// </summary>
        protected void ShowPageFocus(PageFocusInfo focusInfo)
        {
            if (ShortcutHelper.IsShortcutEnabled)
            {
                if (focusInfo.HasPageFocus)
                {
                    _ViewBase.SetPageFocus();
                }
            }
        }

        protected void ShowHidePageFocus(PageFocusInfo focusInfo)
        {
            if (ShortcutHelper.IsShortcutEnabled)
            {
                if (focusInfo.HasPageFocus)
                {
                    _ViewBase.SetPageFocus();
                }
                else
                {
                    _ViewBase.RemovePageFocus();
                }
            }
        }

        public virtual void ScrollToSelectedItem()
        {
        }

        /// <summary>
        /// By default reports the page at index as not modified.
        /// </summary>
        public virtual PageInfo GetPageInfo(int index)
        {
            return new PageInfo(new PageInfoConstructorParam(index) { ModificationType = PageModificationType.NotModified });
        }

        /// <summary>
        /// Every page must call it at the end of the constructor to finish initialization.
        /// </summary>
        public void InitView()
        {
            IPageView myView = (IPageView)this.View;
            // Applies the current full-screen state to the title bar, using whatever visibility
            // was last calculated or saved.
            HandleFullScreenButton();
        }

        protected virtual void OnFullScreenModeChangeClicked()
        {
        }

        /// <summary>
        /// Stores the mode and refreshes the button: in full screen it shows the normal-screen
        /// image, otherwise the full-screen image.
        /// </summary>
        public virtual void FullScreenModeChanged(bool fullScreen)
        {
            _IsInFullScreenMode = fullScreen;
            HandleFullScreenButton();
        }

        protected void HandleFullScreenButton()
        {
            // Clearing first means the view receives only the two properties set next, not changes
            // recorded earlier.
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.IsFullScreenButtonVisible = (FullScreenButtonVisibility == FullScreenButtonVisibility.Visible);
            _TitlebarDescriptor.FullScreenButtonImagePath = IconFactory.Instance.GetAppImagePath(_IsInFullScreenMode ? AppImageType.normalscreen_appbar : AppImageType.fullscreen_appbar, IconViewType.Titlebar);
            DisplayTitlebarChanges();
        }

        /// <summary>
        /// E.g. with the default parameter id, a subclass named ListPage stores its value under
        /// "FullScreen_ListPage".
        /// </summary>
        protected string FullScreenButtonVisibilitySettingId
        {
            get
            {
                return "FullScreen_" + FullScreenButtonVisibilitySettingParamId;
            }
        }

        /// <summary>
        /// Returns null when nothing is stored, which CalculateFullScreenButtonVisibility treats as
        /// a request for the default.
        /// </summary>
        private string LoadFullScreenButtonVisibilitySettingValue()
        {
            return SessionManager.Instance.SettingsByLogin.LoadSetting(FullScreenButtonVisibilitySettingId, null);
        }


        /// <summary>
        /// Updates the in-memory visibility before persisting; the title bar is not refreshed here,
        /// HandleFullScreenButton does that.
        /// </summary>
        protected void SaveFullScreenButtonVisibilitySettingValue(bool value)
        {
            SetFullScreenButtonVisibility(value);
            SessionManager.Instance.SettingsByLogin.SaveSetting(FullScreenButtonVisibilitySettingId, value);
        }

        protected virtual bool IsFullScreenButtonVisibleDefault
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unsupported pages get NotSupported without reading the setting. Otherwise a missing or
        /// empty value falls back to IsFullScreenButtonVisibleDefault, and stored text goes through
        /// bool.Parse, which accepts "true" or "false" in any letter case and throws
        /// FormatException on anything else.
        /// </summary>
        protected void CalculateFullScreenButtonVisibility()
        {
            if (!IsFullScreenModeSupported)
            {
                FullScreenButtonVisibility = FullScreenButtonVisibility.NotSupported;
                return;
            }

            string settingValue = LoadFullScreenButtonVisibilitySettingValue();
            bool value;

            if (string.IsNullOrEmpty(settingValue))
            {
                value = IsFullScreenButtonVisibleDefault;
            }
            else
            {
                value = bool.Parse(settingValue);
            }

            SetFullScreenButtonVisibility(value);
        }

        private void SetFullScreenButtonVisibility(bool isVisible)
        {
            FullScreenButtonVisibility = isVisible ? FullScreenButtonVisibility.Visible : FullScreenButtonVisibility.Hidden;
        }

        /// <summary>
        /// Begins a batch of title bar updates; each descriptor setter called afterwards appends
        /// its property until DisplayTitlebarChanges sends the batch.
        /// </summary>
        protected void StartTitlebarChangeTracking()
        {
            _TitleBarChanges.Clear();
        }

        protected void DisplayTitlebarChanges()
        {
            _ViewBase.ShowTitlebarChanges(_TitleBarChanges);
        }

        public abstract List<MNMenuItem> GetMainMenuItems();

        public abstract void OnMainMenuItemClicked(string id);

        public abstract TitlebarDescriptor GetTitle();

        public abstract string GetSingleLineTitle();

        public abstract string GetPageImagePath();

        /// <summary>
        /// IsOffline and SetState both record StatusChange, but the descriptor stores each property
        /// once, so the view receives it a single time along with IsOffline and the three
        /// background sync flags.
        /// </summary>
        public void SetConnectionStatus(bool isOffline, ConnDisplayedState state)
        {
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.IsOffline = isOffline;
            _TitlebarDescriptor.SetState(state);
            DisplayTitlebarChanges();
        }

        public void ShowConnectionControls(bool show)
        {
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.ShowConnectionControl(show);
            DisplayTitlebarChanges();
        }

        /// <summary>
        /// Base cleanup runs first. The focus manager is destroyed only when it asks for that on
        /// page destroy, but the reference is dropped either way, and clearing the descriptor's
        /// callbacks makes later title bar clicks do nothing. _IsDestroyed is set last.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            if (_ViewBase != null)
            {
                _ViewBase.Destroy();
                _ViewBase = null;
            }

            if (_FocusManager != null)
            {
                if (_FocusManager.DestroyNeededOnPageDestroy)
                {
                    _FocusManager.Destroy();
                }

                _FocusManager = null;
            }

            _TitlebarDescriptor.Destroy();
            _PageEventListener = null;

            _IsDestroyed = true;
        }

        /// <summary>
        /// Forwards settings changes to the listener given at construction.
        /// </summary>
        protected override void HandleSettingsChange(ChangedSettings changedSettings)
        {
            _PageEventListener.OnSettingsChanges(changedSettings);
        }
    }
}
