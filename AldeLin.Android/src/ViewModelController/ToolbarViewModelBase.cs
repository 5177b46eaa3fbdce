/*
 * Adds a custom toolbar to a progress-capable view model. Toolbar item taps arrive through
 * ToolbarCommand, which forwards to the abstract OnToolBarCommand with a null rect. Font-style
 * changes resize the toolbar icons and the "more" button. Changes inside the toolbar are published
 * as a property change on ToolbarViewModel so that bindings reread it. Destroy tears down the base
 * state first, then the toolbar and the command.
 */
using System.Linq;
using GalaSoft.MvvmLight.Command;
using AldeLin.Controls.Customtoolbar;
using AldeLin.Pages;
using AldeLin.Style;

namespace AldeLin.ViewModelController
{
    public abstract class ToolbarViewModelBase : ProgressViewModelBase, IToolbarView
    {
        /// <summary>
        /// The default of 30 equals the size that CalculateMoreButtonSize gives for VerySmall and
        /// for unknown sizes.
        /// </summary>
        private int _ToolbarMoreButtonSize = 30;
        private CustomToolbarViewModel _ToolbarViewModel;

        public ToolbarViewModelBase()
        {
            ToolbarViewModel = new CustomToolbarViewModel();
            // This binds to the private one-argument overload, because a relay command delivers
            // only the item.
            ToolbarCommand = new RelayCommand<PageToolbarItemViewModel>(OnToolBarCommand);
        }

        /// <summary>
        /// rect is null when the call comes through ToolbarCommand.
        /// </summary>
        public abstract void OnToolBarCommand(PageToolbarItemViewModel toolbarItem, MNRect rect);

        public int ToolbarMoreButtonSize
        {
            get => _ToolbarMoreButtonSize;
            set => _ToolbarMoreButtonSize = value;
        }

        public void CloseToolbarIfOpened()
        {
            ToolbarViewModel?.CloseToolbarIfOpened();
        }

        public void OnOrientationChanged(MNOrientation orientation)
        {
            ToolbarViewModel?.OnOrientationChanged(orientation);
        }

        public CustomToolbarViewModel ToolbarViewModel
        {
            get => _ToolbarViewModel;
            set
            {
                _ToolbarViewModel = value;
                RaisePropertyChanged(nameof(ToolbarViewModel));
            }
        }

        public void SetToolbarItemImage(string id, string imageNameOrPath)
        {
            // The first item with a matching id is used; an unknown id changes nothing and raises
            // no notification.
            var toolbarItem = ToolbarViewModel.Items.Where(x => x.Id == id).FirstOrDefault();
            if (toolbarItem != null)
            {
                toolbarItem.SetImageNameOrPath(imageNameOrPath);
                RaiseToolbarChanged();
            }
        }

        protected void RaiseToolbarChanged()
        {
            // This re-raises the change with the same instance, so bindings reread the items after
            // an in-place edit.
            RaisePropertyChanged((nameof(ToolbarViewModel)));
        }

        public RelayCommand<PageToolbarItemViewModel> ToolbarCommand { get; set; }

        public AldeLin.Style.FontStyle ToolbarFontStyle { get; set; }

        private void OnToolBarCommand(PageToolbarItemViewModel toolbarItem)
        {
            OnToolBarCommand(toolbarItem, null);
        }

        public void SetToolbarFontStyle(FontStyle toolbarFontStyle, int iconSize)
        {
            ToolbarFontStyle = toolbarFontStyle;
            // IconSize is applied even when the font style is null, but in that case the
            // more-button size keeps its previous value.
            ToolbarViewModel.IconSize = iconSize;

            if (ToolbarFontStyle != null)
                ToolbarMoreButtonSize = CalculateMoreButtonSize(ToolbarFontStyle.Size);
        }

        /// <summary>
        /// Each size step adds 2 to a base of 30, for example Large gives 36 and TripleLarge gives
        /// 42; any unlisted value falls back to 30.
        /// </summary>
        private static int CalculateMoreButtonSize(FontSize size)
        {
            switch (size)
            {
                case FontSize.VerySmall:
                    return 30;

                case FontSize.Small:
                    return 32;

                case FontSize.Normal:
                    return 34;

                case FontSize.Large:
                    return 36;

                case FontSize.VeryLarge:
                    return 38;

                case FontSize.ExtraLarge:
                    return 40;

                case FontSize.TripleLarge:
                    return 42;

                default:
                    return 30;
            }
        }

        public void HandleToolbarShow()
        {
            // Passing false asks the toolbar to show its collapsed ("less") state.
            ToolbarViewModel.HandleShowMoreOrLess(false);
        }

        public override void Destroy()
        {
            // The base teardown runs first; nulling the toolbar afterwards raises one more
            // ToolbarViewModel change, with a null value.
            base.Destroy();
            if (ToolbarViewModel != null)
            {
                ToolbarViewModel.Destroy();
                ToolbarViewModel = null;
            }

            ToolbarCommand = null;
        }
    }
}
