/*
 * Xamarin.Forms view for the filter list. When a FilterViewModel becomes its binding context, the
 * view publishes that model's delayed fields and subscribes to its OnDestroy. That event unhooks
 * the list handler, destroys the progress control and clears the binding context and content.
 */
using System.Collections.Generic;
using AldeLin.Model.Configuration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.List.Filter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FilterView : ContentView
	{
        public FilterView ()
		{
			InitializeComponent ();
            _ListView.ItemSelected += _ListView_ItemSelected;
        }

        /// <summary>
        /// Brings the newly selected row into view with animation, so an item selected from code,
        /// such as by SetFocus in the view model, is not left off screen.
        /// </summary>
        void _ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView list = (ListView)sender;
            list.ScrollTo(e.SelectedItem, ScrollToPosition.MakeVisible, true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Destroy sets BindingContext to null, which calls this method again; the early return
            // skips the cast and the second subscription.
            if (BindingContext == null)
            {
                return;
            }
            ((FilterViewModel)BindingContext).LoadDelayedFields();
            ((FilterViewModel)BindingContext).OnDestroy += OnDestroy;
        }

        private void OnDestroy()
        {
            // Unsubscribing must come before Destroy, because Destroy nulls BindingContext and the
            // view model could no longer be reached to remove the handler.
            if (BindingContext != null)
            {
                ((FilterViewModel)BindingContext).OnDestroy -= OnDestroy;
            }
            Destroy();
        }

        private void Destroy()
        {
            _ListView.ItemSelected -= _ListView_ItemSelected;
            _Progress.Destroy();
            BindingContext = null;
            Content = null;
        }
    }
}
