/*
 * Ties a Xamarin.Forms view's teardown to its InformationViewModel: the first binding-context
 * change subscribes to the model's OnDestroy event, and when that event fires the view
 * unsubscribes, then drops its binding context and content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationView : ContentView
    {
        public InformationView()
        {
            InitializeComponent();
            BindingContextChanged += InformationViewBindingContextChanged;
        }
        public InformationView(InformationViewModel model) : this()
        {
            // Setting this raises BindingContextChanged, which hooks the model's OnDestroy.
            BindingContext = model;
        }

        private void InformationViewBindingContextChanged(object sender, EventArgs e)
        {
            // Unsubscribing first makes this run once, so later context changes, including the
            // null set in Destroy, are never hooked.
            BindingContextChanged -= InformationViewBindingContextChanged;
            if (BindingContext != null)
            {
                ((InformationViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            if (BindingContext != null)
            {
                ((InformationViewModel)BindingContext).OnDestroy -= OnDestroy;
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
