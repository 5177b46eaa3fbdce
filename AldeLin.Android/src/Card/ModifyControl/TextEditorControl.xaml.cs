/*
 * Hosts a single-line and a multi-line text input and, once either one gets its native renderer,
 * sets its keyboard from the bound TextEditorViewModel and shows the soft keyboard. The first
 * BindingContextChanged hooks the view model's OnDestroy, and that callback later unhooks itself
 * and tears the control down. A change of Width signals the reset event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Card.ModifyControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextEditorControl : ContentView
    {
        /// <summary>
        /// Starts unsignalled; once Set on a Width change it stays signalled, because nothing here
        /// resets it.
        /// </summary>
        private System.Threading.ManualResetEvent _ResetEvent = new System.Threading.ManualResetEvent(false);

        public TextEditorControl()
        {
            InitializeComponent();

            dataTextBox.PropertyChanged += DataTextBoxPropertyChanged;
            dataTextBoxMulti.PropertyChanged += DataTextBoxMultiPropertyChanged;
            PropertyChanged += TextEditorControlPropertyChanged;
            BindingContextChanged += TextEditorControlBindingContextChanged;
        }

        private void TextEditorControlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
            {
                // Any later Width change sets it again, which has no further effect.
                _ResetEvent.Set();
            }
        }

        private void TextEditorControlBindingContextChanged(object sender, EventArgs e)
        {
            // Unsubscribes on the first change, so only the first binding context is hooked; if
            // that first context is null, OnDestroy is never subscribed.
            BindingContextChanged -= TextEditorControlBindingContextChanged;
            if (BindingContext != null)
            {
                (BindingContext as TextEditorViewModel).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            // Must run before Destroy, which nulls BindingContext and would leave the view model
            // unreachable for unsubscribing.
            if (BindingContext != null)
            {
                (BindingContext as TextEditorViewModel).OnDestroy -= OnDestroy;
            }
            Destroy();
        }

        private void DataTextBoxMultiPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The renderer is assigned when the native view is created, so the keyboard setup
            // waits until the input really exists.
            if (e.PropertyName == "Renderer")
            {
                if (BindingContext != null)
                {
                    ShowAndSetKeyboard((InputView)sender);
                }
            }
        }

        private void DataTextBoxPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Renderer")
            {
                if (BindingContext != null)
                {
                    ShowAndSetKeyboard((InputView)sender);
                }
            }
        }

        private void ShowAndSetKeyboard(InputView inputView)
        {
            // Hidden inputs are skipped, so only the visible one of the two inputs gets the
            // keyboard.
            if (!inputView.IsVisible || (BindingContext as TextEditorViewModel).IsReadOnly)
            {
                return;
            }
            SetKeyboard(inputView);
            UIHelper.ShowVirtualKeyboard(inputView, true);
        }

        private void InputViewUnfocused(object sender, FocusEventArgs e)
        {
            (sender as InputView).Unfocused -= InputViewUnfocused;
            // Runs once per subscription because the handler removes itself first.
            UIHelper.ShowVirtualKeyboard((InputView)sender, false);
        }

        private void SetKeyboard(InputView editor)
        {
            // Only a DataLength of zero changes MaxLength; any other value leaves the input's
            // current MaxLength as it is.
            if ((BindingContext as TextEditorViewModel).DataLength == 0)
            {
                editor.MaxLength = 32767;//Max alowed MultiLine length
            }
            MNInputScope scope = (BindingContext as TextEditorViewModel).InputScope;
            

            // Scopes not listed here leave the input's current keyboard unchanged.
            switch (scope)
            {
                // Both number scopes share the numeric keyboard.
                case MNInputScope.NumberFloat:
                case MNInputScope.NumberInteger:
                    editor.Keyboard = Keyboard.Numeric;
                    // The as-cast yields null for any other InputView type, so IsNumeric is set
                    // only on that entry type.
                    AldeLin.Controls.SelectionBindingEntry.SelectionBindingEntry theEntry = editor as AldeLin.Controls.SelectionBindingEntry.SelectionBindingEntry;
                    if (theEntry != null)
                    {
                        theEntry.IsNumeric = true;
                    }
                    break;
                case MNInputScope.Url:
                    editor.Keyboard = Keyboard.Url;
                    break;
                case MNInputScope.Email:
                    editor.Keyboard = Keyboard.Email;
                    break;
                case MNInputScope.Telephone:
                    editor.Keyboard = Keyboard.Telephone;
                    break;
                case MNInputScope.Text:
                    editor.Keyboard = Keyboard.Text;
                    break;
            }
        }

        private void Destroy()
        {
            // Detaching handlers first stops a late renderer change from calling
            // ShowAndSetKeyboard after BindingContext becomes null.
            dataTextBox.PropertyChanged -= DataTextBoxPropertyChanged;
            dataTextBoxMulti.PropertyChanged -= DataTextBoxMultiPropertyChanged;
            PropertyChanged -= TextEditorControlPropertyChanged;
            _BarcodeButton.Destroy();
            _BarcodeButton = null;
            BindingContext = null;
            Content = null;
        }
    }
}
