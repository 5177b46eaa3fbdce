/*
 * Ties a Xamarin.Forms view to its license view model. On the first binding context change it
 * subscribes to the model's OnDestroy event. When that event fires, it unsubscribes and clears its
 * BindingContext and Content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenSourceLicenseView : ContentView
    {
        public OpenSourceLicenseView()
        {
            InitializeComponent();
            BindingContextChanged += OpenSourceLicenseViewBindingContextChanged;
        }

        private void OpenSourceLicenseViewBindingContextChanged(object sender, EventArgs e)
        {
            // The handler detaches itself, so only the first binding context is subscribed and
            // later context changes are ignored.
            BindingContextChanged -= OpenSourceLicenseViewBindingContextChanged;
            if (BindingContext != null)
            {
                ((OpenSourceLicenseViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            if (BindingContext != null)
            {
                ((OpenSourceLicenseViewModel)BindingContext).OnDestroy -= OnDestroy;
            }
            Destroy();
        }

        private void Destroy()
        {
            BindingContext = null;
            Content = null;
        }
    }
}
