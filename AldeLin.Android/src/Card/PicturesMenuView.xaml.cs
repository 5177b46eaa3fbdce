/*
 * Hooks this view to its view model's OnDestroy event on the first binding context change, then
 * clears its binding context and content when that event fires.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Card
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PicturesMenuView : ContentView
    {
        public PicturesMenuView()
        {
            InitializeComponent();

            BindingContextChanged += PicturesMenuViewBindingContextChanged;
        }

        private void PicturesMenuViewBindingContextChanged(object sender, EventArgs e)
        {
            // Detaching here means only the first binding context is subscribed; later
            // reassignments are ignored.
            BindingContextChanged -= PicturesMenuViewBindingContextChanged;

            if (BindingContext != null)
            {
                ((PicturesMenuViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            // This must run before Destroy, which nulls BindingContext and would leave no
            // reference to unsubscribe from.
            if (BindingContext != null)
                ((PicturesMenuViewModel)BindingContext).OnDestroy -= OnDestroy;

            Destroy();
        }

        private void Destroy()
        {
            BindingContext = null;
            Content = null;
        }
    }
}
