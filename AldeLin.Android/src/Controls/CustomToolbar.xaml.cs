/*
 * Hosts a row of toolbar buttons that fit the available width, and animates the toolbar between a
 * one-row height and a taller multi-row height. When the binding context is set, it works out the
 * starting height from the font style and registers its own handlers on the toolbar view model.
 * The view model then calls back through these handlers when items change, orientation changes, or
 * the toolbar must close or toggle. Size and item changes recompute the button width and which
 * index becomes the show-more button. Opening and closing run through OpenCloseToolbar, where a
 * busy flag blocks overlapping runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using AldeLin.Common.ViewModelController;
using AldeLin.Pages;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.Controls.Customtoolbar;
using Xamarin.Forms.Internals;
using System.Linq;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomToolbar : ContentView
    {
        /// <summary>
        /// Casts BindingContext on every access, so a null context or a context of another type
        /// throws here.
        /// </summary>
        private CustomToolbarViewModel ViewModel => ((ToolbarViewModelBase)BindingContext).ToolbarViewModel;

        /// <summary>
        /// Set in the constructor: MARGIN on phones and four times MARGIN on tablets; subtracted
        /// from the grid width when sizing buttons.
        /// </summary>
        int _Padding;

        #region Constants

        private const Int32 MARGIN = 4;
        private const Int32 DEFAULT_BUTTON_WIDTH = 60;
        private const Int32 DEFAULT_TOOLBAR_HEIGHT = 60;
        private const Int32 DEFAULT_IMAGE_WIDTH = 30;

        #endregion

        #region Properties

        private int _ItemWidth;

        /// <summary>
        /// Cached count used for width sizing; refreshed on binding context changes and on
        /// ItemsChanged.
        /// </summary>
        int _ItemsCount;

        int _ToolbarHeight;

        /// <summary>
        /// One row's height: 60 times 0.9 times the font size change, never below 60. For example,
        /// a change of 1.5 gives 60 × 1.35 = 81.
        /// </summary>
        int CalculatedToolbarHeight => (int)(DEFAULT_TOOLBAR_HEIGHT * Math.Max(1.0, UIHelper.GetFontSizeChange() * 0.9));

        /// <summary>
        /// For example, 81 with a Normal font style (1.39) gives (int)112.59 = 112.
        /// </summary>
        public int DefaultToolbarHeight => (int)(CalculatedToolbarHeight * GetScaleFactor);

        public int ItemWidth
        {
            get { return _ItemWidth; }
            set
            {
                _ItemWidth = value;
                OnPropertyChanged(nameof(ItemWidth));
            }
        }

        public int ToolbarHeight
        {
            get { return _ToolbarHeight; }
            set
            {
                _ToolbarHeight = value;
                OnPropertyChanged(nameof(ToolbarHeight));
            }
        }

        /// <summary>
        /// Button width multiplier, rising by 0.15 per font size step from 1 at ExtraSmall; a
        /// missing style or an unlisted size gives 1.
        /// </summary>
        public double GetWidhtScaleFactor
        {
            get
            {
                if (((ToolbarViewModelBase)BindingContext).ToolbarFontStyle == null)
                {
                    return 1;
                }

                switch (((ToolbarViewModelBase)BindingContext).ToolbarFontStyle.Size)
                {
                    case FontSize.ExtraSmall:
                        return 1;
                    case FontSize.VerySmall:
                        return 1.15;
                    case FontSize.Small:
                        return 1.3;
                    case FontSize.Normal:
                        return 1.45;
                    case FontSize.Large:
                        return 1.6;
                    case FontSize.VeryLarge:
                        return 1.75;
                    case FontSize.ExtraLarge:
                        return 1.9;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Height multiplier, rising by 0.13 per font size step; applied to CalculatedToolbarHeight
        /// wherever a row height is needed.
        /// </summary>
        public double GetScaleFactor
        {
            get
            {
                if (((ToolbarViewModelBase)BindingContext).ToolbarFontStyle == null)
                {
                    return 1;
                }

                switch (((ToolbarViewModelBase)BindingContext).ToolbarFontStyle.Size)
                {
                    case FontSize.ExtraSmall:
                        return 1;
                    case FontSize.VerySmall:
                        return 1.13;
                    case FontSize.Small:
                        return 1.26;
                    case FontSize.Normal:
                        return 1.39;
                    case FontSize.Large:
                        return 1.52;
                    case FontSize.VeryLarge:
                        return 1.65;
                    case FontSize.ExtraLarge:
                        return 1.78;
                    default:
                        return 1;
                }
            }
        }

        #endregion

        #region Construction

        public CustomToolbar()
        {
            InitializeComponent();
            SizeChanged += OnSizeChanged;

            ItemWidth = DEFAULT_BUTTON_WIDTH;

            this.BindingContextChanged += OnBindingContextChanged;
            _Padding = MARGIN;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                _Padding = MARGIN * 4;
            }
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Recomputed on each context change, because the scale factor depends on the new
            // context's font style.
            ToolbarHeight = (int)(CalculatedToolbarHeight * GetScaleFactor);
            // Each new context's view model receives these delegates, which let it drive this
            // view.
            ViewModel.ToolbarClosingNeeded = OnToolbarClosingNeeded;

            ViewModel.ItemsChanged = OnItemsChanged;
            ViewModel.OrientationChanged = OnOrientationChanged;
            ViewModel.ShowOrHideMoreToolbar = ShowOrHideToolbar;


            // A context that implements IDestroyed can tear this view down through its Destroyed
            // callback.
            if (BindingContext != null && BindingContext is IDestroyed destroyed)
            {
                destroyed.Destroyed = () => Destroy();
            }

            if (ViewModel.Items != null)
            {
                _ItemsCount = ViewModel.Items.Count;
            }
        }

		private void ShowOrHideToolbar(bool closeToolbar)
		{
            // A close request while already closed is ignored; any other request toggles with a
            // 500 ms animation without awaiting it.
            if (closeToolbar && !_IsOpened)
                return;
            OpenCloseToolbar(500);
		}

        #endregion

        #region Events

        private void OnOrientationChanged(MNOrientation obj)
        {
            // Only an expanded toolbar reacts. If the view model's reset returns true, it is
            // simply marked closed. Otherwise an open more menu at a valid show-more index is
            // re-laid out.
            if (_IsOpened)
            {
                if (ViewModel.OnResetToolbarView())
                {
                    _IsOpened = false;
                    return;
                }
                if (ViewModel.ShowMoreButtonIndex != -1 && ViewModel.ShowMoreButtonIndex < ViewModel.Items.Count && ((MNMoreToolbarMenuItem)ViewModel.Items[ViewModel.ShowMoreButtonIndex].Item).IsOpened)
                    ViewModel.HandleShowMoreOrLess(true);
            }
        }

        private void OnItemsChanged(IList<MNMenuItem> obj)
        {
            // Recomputes the widths at once; OnSizeChanged does not read the null sender and args.
            _ItemsCount = obj.Count;
            OnSizeChanged(null, null);
        }

        private async void OnToolbarClosingNeeded()
        {
            if (_IsOpened)
            {
                await OpenCloseToolbar(0);
            }
        }

        /// <summary>
        /// Example: grid width 400 on a phone gives 396. A Normal width factor makes buttons 87
        /// wide, so 4 fit. Six items set ShowMoreButtonIndex to 3. Three items stretch to 396/3 − 4
        /// = 128. Exceptions are logged, not thrown.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            try
            {
                Trace.LogDebug("CustomToolbar::OnSizeChanged: called");

                var width = _Grid.Width - _Padding;

                var buttonWidth = (int)(DEFAULT_BUTTON_WIDTH * GetWidhtScaleFactor);

                Trace.LogDebug("CustomToolbar::OnSizeChanged: base buttonWidth = " + buttonWidth);

                var count = (int)(width / buttonWidth);

                ((ToolbarViewModelBase)BindingContext).ToolbarViewModel.ShowMoreButtonIndex = _ItemsCount > count ? count - 1 : -1;

                // When every item fits, the buttons share the whole width, less MARGIN each.
                if (_ItemsCount <= count)
                {
                    buttonWidth = (int)(width / _ItemsCount);

                    buttonWidth -= MARGIN;
                }

                ItemWidth = buttonWidth;

                Trace.LogDebug("CustomToolbar::OnSizeChanged: final buttonWidth = " + buttonWidth);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
        }

        #endregion

        #region Methods

        private async void OnShowMoreButtonClicked(object sender, EventArgs e)
        {
            await OpenCloseToolbar(500);
        }

        bool _IsInProress;

        bool _IsOpened;

        /// <summary>
        /// Example: an items width of 396 with ItemWidth 87 fits 4 per row. Six items then need 2
        /// rows, so opened height is 224 and normal height is 112.
        /// </summary>
        private async Task OpenCloseToolbar(uint length)
        {
            if (_IsInProress)
                return;

            // The state is flipped first, and the target height is chosen from the new state.
            _IsOpened = !_IsOpened;

            var width = _ItemsControl.Width;

            var itemsInRow = (int)width / ItemWidth;

            var rowsCount = ItemsCount / itemsInRow;
            if (ItemsCount % itemsInRow > 0)
                rowsCount++;

            var openedHeight = rowsCount * (int)(CalculatedToolbarHeight * GetScaleFactor);
            var normalHeight = (int)(CalculatedToolbarHeight * GetScaleFactor);
            // If the view already has the new state's height, the flag flips back, so the next
            // toggle goes the other way and the flag follows the real height.
            if (Height == (_IsOpened ? openedHeight : normalHeight))
            {
                _IsOpened = !_IsOpened;
            }

            // Opening moves the top edge up by the extra height so the bottom edge stays put;
            // closing moves it back down.
            double newY = _IsOpened ? Y - (openedHeight - normalHeight) : Y + (openedHeight - normalHeight);

            // Cleared in the finally block or in OnAnimationFinished; while set, further toggles
            // return early.
            _IsInProress = true;
            var rect = new Rectangle(X, newY, Width, _IsOpened ? openedHeight : normalHeight);
            // With the view model's animation delegate, ToolbarHeight is updated only after a
            // non-null returned task completes.
            if (ViewModel.AnimateToolbarSizeChange != null)
            {
                try
                {
                    var task = ViewModel.AnimateToolbarSizeChange(new MNRect(rect.X, rect.Y, rect.Width, rect.Height), length);
                    if (task != null)
                    {
                        await task;
                        ToolbarHeight = _IsOpened ? openedHeight : normalHeight;
                    }
                }
                finally
                {
                    _IsInProress = false;
                }
            }
            else
            {
                // Without that delegate, MyControl.HeightRequest is animated locally from the old
                // to the new height in 16 ms steps.
                var animation = new Animation(OnAnimationCallback, _IsOpened ? normalHeight : openedHeight, _IsOpened ? openedHeight : normalHeight);
                animation.Commit(MyControl, "Height", 16, length, Easing.Linear, OnAnimationFinished);
            }
        }

        private void OnAnimationCallback(double x)
        {
            // NaN animation values are skipped, so HeightRequest keeps its last valid value.
            if (!Double.IsNaN(x))
            {
                MyControl.HeightRequest = x;
            }
        }

        private  void OnAnimationFinished(double arg1, bool arg2)
        {
            // The final height is copied into ToolbarHeight, and the busy flag is cleared for the
            // next toggle.
            ToolbarHeight = (int)MyControl.HeightRequest;
            _IsInProress = false;
        }

        /// <summary>
        /// Reads the live list, unlike the cached _ItemsCount used for width sizing.
        /// </summary>
        int ItemsCount => ViewModel.Items.Count;

        DateTime _LastClickedTime;

        private void OnButtonClicked(PageToolbarItemViewModel item, MNRect rect)
        {
            // Clicks within 700 ms of the last accepted click are dropped; only accepted clicks
            // reset the timestamp.
            if ((DateTime.Now - _LastClickedTime).TotalMilliseconds < 700)
                return;
            _LastClickedTime = DateTime.Now;
            ((ToolbarViewModelBase) BindingContext).OnToolBarCommand(item, rect);
        }

        #endregion

        /// <summary>
        /// Handlers are detached before BindingContext is cleared, so clearing it does not run
        /// OnBindingContextChanged against a null context.
        /// </summary>
        public void Destroy()
        {
            SizeChanged -= OnSizeChanged;
            BindingContextChanged -= OnBindingContextChanged;

            _ItemsControl.Destroy();

            BindingContext = null;
            Content = null;
        }
    }
}
