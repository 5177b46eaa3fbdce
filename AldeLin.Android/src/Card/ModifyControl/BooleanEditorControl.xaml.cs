/*
 * Ties the view's teardown to its BooleanEditorViewModel: the first binding-context change
 * subscribes to the view model's OnDestroy, and when that fires the view unsubscribes, then clears
 * its binding context and content.
 */
using AldeLin.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Card.ModifyControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BooleanEditorControl : ContentView
    {
        public BooleanEditorControl()
        {
            InitializeComponent();
            this.BindingContextChanged += BooleanEditorControlBindingContextChanged;
        }

        private void BooleanEditorControlBindingContextChanged(object sender, EventArgs e)
        {
            // Only the first context change is handled, so a null first context leaves OnDestroy
            // unhooked.
            BindingContextChanged -= BooleanEditorControlBindingContextChanged;
            if (this.BindingContext != null)
            {
               ((BooleanEditorViewModel)this.BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribe before Destroy nulls BindingContext, since after that the view model can
            // no longer be reached.
            if (this.BindingContext != null)
            {
                ((BooleanEditorViewModel)this.BindingContext).OnDestroy -= OnDestroy;
            }
            Destroy();
        }

        private void Destroy()
        {
            this.BindingContext = null;
            this.Content = null;
        }
    }
}
