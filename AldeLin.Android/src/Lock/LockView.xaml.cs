using System;
using System.ComponentModel;
using AldeLin.ViewModelController;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Lock
{
    /// <summary>
    /// The lock screen: PIN or password to unlock, or close/log out.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockView : ContentView
    {
        public LockView()
        {
            InitializeComponent();
            BindingContextChanged += OnBindingContextChanged;
            _Password.Completed += OnPasswordCompleted;
            _Password.TextChanged += OnPasswordTextChanged;
        }

        private LockViewModel ViewModel => (LockViewModel)BindingContext;

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Only the first binding context is hooked; its destruction tears the view down.
            BindingContextChanged -= OnBindingContextChanged;
            if (BindingContext != null)
            {
                ViewModel.OnDestroy += OnDestroy;
                ViewModel.SetFocus = () => _Password.Focus();
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
                ApplyInputScope();
                // The view is up: its controller starts the cloud sign-in by itself in O365 mode.
                ViewModel.OnLoaded();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LockViewModel.InputScope))
            {
                ApplyInputScope();
            }
        }

        /// <summary>
        /// A PIN is typed on the number keyboard.
        /// </summary>
        private void ApplyInputScope()
        {
            var inputScope = ViewModel.InputScope;
            _Password.Keyboard = inputScope == MNInputScope.NumberInteger || inputScope == MNInputScope.NumberFloat ? Keyboard.Numeric : Keyboard.Default;
        }

        private void OnPasswordCompleted(object sender, EventArgs e)
        {
            ViewModel?.OnEnterPressed();
        }

        private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel?.OnPinChanged(e.NewTextValue);
        }

        private void OnDestroy()
        {
            ViewModel.OnDestroy -= OnDestroy;
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            ViewModel.SetFocus = null;
            _Password.Completed -= OnPasswordCompleted;
            _Password.TextChanged -= OnPasswordTextChanged;
            BindingContext = null;
            Content = null;
        }
    }
}
