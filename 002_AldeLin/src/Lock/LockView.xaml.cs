using System;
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
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Only the first binding context is hooked; its destruction tears the view down.
            BindingContextChanged -= OnBindingContextChanged;
            if (BindingContext != null)
            {
                ((LockViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((LockViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
