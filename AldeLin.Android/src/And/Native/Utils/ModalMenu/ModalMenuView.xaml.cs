/*
 * Popup page that shows a menu from a ModalMenuViewModel and sizes its list from the item count
 * and the font scale. It runs the command of the first tapped item only. When it disappears, it
 * destroys the view model, reports itself to the close callback and drops its references.
 */
using System;

using Android.Views;
using AldeLin.Utils;
using AldeLin.Utils.ModalMenu;
using AldeLin.ViewModelController;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.And.Native.Utils.ModalMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalMenuView : PopupPage
    {
        /// <summary>
        /// Set by the first button click so that later clicks do nothing.
        /// </summary>
        bool _IsClosed;
        public bool IsClosedByMenuItem { get; set; }
        ModalMenuViewModel _ViewModel;

        Action<ModalMenuView> _OnCloseAction;
        public ModalMenuView()
        {
            InitializeComponent();

        }

        int _ListHeight;

        public int ListHeight
        {
            get { return _ListHeight; }
            set
            {
                _ListHeight = value;
                // Raises change notification so the bound list height can update.
                OnPropertyChanged();
            }
        }

        public ModalMenuView(ModalMenuViewModel viewModel, Action<ModalMenuView> onClose)
        {

            InitializeComponent();

            _OnCloseAction = onClose;
            _ViewModel = viewModel;
            
            BindingContext = _ViewModel;
            // Allows 70 units per item, scaled up by the font size change but never by less than
            // 1. For example, 4 items with a change of 1.2 give 336, and with 0.8 they give 280.
            ListHeight = (int)(_ViewModel.MenuItems.Count * 70 * Math.Max(1, UIHelper.GetFontSizeChange()));
            
            Trace.LogError($"ModalMenuView Shown");
        }

        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
        }

        protected override void OnDisappearing()
        {
            // The close callback runs after the view model is destroyed but before the binding
            // context, content and callback are cleared, so it still sees the page intact.
            _ViewModel.Destroy();
            Trace.LogError($"ModalMenuView Disappearing");
            ActionHelper.Call(_OnCloseAction, this);
            base.OnDisappearing();
            BindingContext = null;
            _ViewModel = null;
            Content = null;
            _OnCloseAction = null;
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
            
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Only the first click reaches MenuButtonCommand, which receives arg1's text as its
        /// parameter; arg2 is not used.
        /// </summary>
        void ButtonClicked(object arg1, MNRect arg2)
        {
            if (_IsClosed)
                return;
            
            _IsClosed = true;
            _ViewModel.MenuButtonCommand.Execute(arg1.ToString());
        }
    }
}
