/*
 * Text-input view that focuses its entry and shows the soft keyboard for an InputViewModel. When
 * the binding context first arrives, the view gives the model its SetFocus delegate and subscribes
 * to the model's OnDestroy, so the model can ask for focus and trigger teardown. Focusing picks a
 * numeric or default keyboard, waits briefly on a background thread, then focuses the entry on the
 * main thread and moves the caret to the end.
 */
using AldeLin.Common.ViewModelController;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputView : ContentView
    {
        /// <summary>
        /// Starts unsignaled and is set whenever the view's Width changes.
        /// </summary>
        ManualResetEvent _ResetEvent = new ManualResetEvent(false);
        public InputView()
        {
            InitializeComponent();
            this.BindingContextChanged += InputViewBindingContextChanged;
            PropertyChanged += TextEditorControlPropertyChanged;
        }

        private void TextEditorControlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
                _ResetEvent.Set();
        }

        private void InputViewBindingContextChanged(object sender, EventArgs e)
        {
            // Detached on the first change, so only the first binding context is wired to this
            // view.
            this.BindingContextChanged -= InputViewBindingContextChanged;
            if (BindingContext != null)
            {
                ((InputViewModel)BindingContext).SetFocus = SetFocus;
                ((InputViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void EntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Focus is requested once a platform renderer is attached to the entry.
            if (e.PropertyName == "Renderer")
                if (BindingContext != null)
                    SetFocus(); // Important cant move to event 'PropertyChanged'
        }

        private void SetFocus()
        {
            if (_NewValueTextBox != null)
            {
                ShowAndSetKeyboard(_NewValueTextBox);

                // Puts the caret after the existing text, e.g. 5 for "hello".
                if (_NewValueTextBox.Text != null)
                    _NewValueTextBox.CursorPosition = _NewValueTextBox.Text.Length;
            }
        }
        
        private void ShowAndSetKeyboard(Xamarin.Forms.InputView inputView)
        {
            // Hidden inputs are neither given a keyboard nor focused.
            if (!inputView.IsVisible)
                return;
            SetKeyboard(inputView);
            ShowKeyboard(inputView, true);
        }

        private void InputViewUnfocused(object sender, FocusEventArgs e)
        {
            ((Xamarin.Forms.InputView)sender).Unfocused -= InputViewUnfocused;
            // Losing focus re-focuses the entry once after the delay, because the handler removes
            // itself.
            ShowKeyboard((Xamarin.Forms.InputView)sender, false);
        }

        private void ShowKeyboard(Xamarin.Forms.InputView inputView, bool withUnFocus)
        {
            // The 300 ms sleep runs off the UI thread, and focus changes are marshalled back to
            // the main thread.
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(300);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!inputView.IsFocused)
                    {
                        // Unfocusing first makes the following Focus call a fresh focus change.
                        if (withUnFocus)
                            inputView.Unfocus();
                        inputView.Focus();
                    }
                });
            }).Start();
        }

        private void SetKeyboard(Xamarin.Forms.InputView editor)
        {
            // Password inputs get the numeric keyboard.
            if (((InputViewModel)BindingContext).IsPassword)
                editor.Keyboard = Xamarin.Forms.Keyboard.Numeric;
            else
                editor.Keyboard = Xamarin.Forms.Keyboard.Default;
        }

        private void OnDestroy()
        {
            // The model may already be gone, so it is unsubscribed only if it is still bound.
            if (BindingContext != null)
                ((InputViewModel)this.BindingContext).OnDestroy -= OnDestroy;
            Destroy();
        }

        private void Destroy()
        {
            BindingContext = null;
            Content = null;
        }
    }
}
