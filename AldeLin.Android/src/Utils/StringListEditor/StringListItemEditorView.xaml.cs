/*
 * Edits one string list item: the first binding context's view model gets an OnDestroy
 * subscription, and when that fires the view unhooks itself and clears its binding context and
 * content. Every binding context change focuses the value text box.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils.StringListEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StringListItemEditorView : ContentView
    {
        public StringListItemEditorView()
        {
            InitializeComponent();

            BindingContextChanged                           += OnBindingContextChangedEvent;
        }

        private void OnBindingContextChangedEvent(object sender, EventArgs e)
        {
            // Removing the handler right away means only the first non-null binding context is
            // hooked; later contexts get no OnDestroy subscription.
            BindingContextChanged                           -= OnBindingContextChangedEvent;

            if (BindingContext != null)
            {
                ((StringListItemEditorViewModel)BindingContext).OnDestroy
                                                            += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribe before Destroy, because Destroy nulls BindingContext and the view model
            // could no longer be reached.
            if (BindingContext != null)
            {
                ((StringListItemEditorViewModel)BindingContext).OnDestroy
                                                        -= OnDestroy;
            }

            Destroy();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _ValueTextBox.Focus();
        }

        private void OnGroupClicked(object sender, EventArgs e)
        {
            // GroupCommand is run with a null MNRect argument.
            AldeLin.ViewModelController.MNRect r = null;
            ((StringListItemEditorViewModel)BindingContext).GroupCommand.Execute(r);
        }

        private void Destroy()
        {
            BindingContext                              = null;
            Content                                     = null;
        }
    }
}
