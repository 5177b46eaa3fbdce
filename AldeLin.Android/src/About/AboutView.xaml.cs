/*
 * Ties the about page's lifetime to its view model. The first binding context set after
 * construction subscribes the page to the model's OnDestroy event; when that fires, the page
 * unsubscribes and clears its context and content.
 */
using AldeLin.Controls;
using AldeLin.Resources;
using Xamarin.Forms.Xaml;

namespace AldeLin.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView 
    {
        public AboutView ()
        {
            InitializeComponent();

            BindingContextChanged += AboutViewBindingContextChanged;
        }

        private void AboutViewBindingContextChanged(object sender, System.EventArgs e)
        {
            // Detaching here means only the first context change subscribes.
            BindingContextChanged -= AboutViewBindingContextChanged;

            if (BindingContext != null)
            {
                ((AboutViewModel) BindingContext).OnDestroy += OnDestroy;
            }
        }

        /// <summary>
        /// Calling this() first attaches the handler before this assignment fires it.
        /// </summary>
        public AboutView(AboutViewModel model) : this()
        {
            BindingContext = model;
        }

        private void OnDestroy()
        {
            // Unsubscribe before Destroy nulls the context, or the model is unreachable.
            if (BindingContext != null)
            {
                ((AboutViewModel)BindingContext).OnDestroy -= OnDestroy;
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
