/*
 * Links this view to its view model's OnDestroy event when the binding context is first set, and
 * copies the text of a tapped label to the clipboard with a toast. When the view model signals
 * destroy, the view unsubscribes and then clears its binding context and content.
 */
using AldeLin.Utils;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.About {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutThisPageView : ContentView {
        public AboutThisPageView() {
            InitializeComponent();
            BindingContextChanged += AboutThisPageViewBindingContextChanged;
        }

        private void AboutThisPageViewBindingContextChanged(object sender, EventArgs e) {
            // Detaching at once means only the first binding context change subscribes; any later
            // context is never hooked.
            BindingContextChanged -= AboutThisPageViewBindingContextChanged;
            if (BindingContext != null) {
                ((AboutThisPageViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        void OnLabelTapped(object sender, EventArgs e) {
            var label = sender as Label;
            if (label != null) {
                Clipboard.SetTextAsync(label.Text);
                MNPlatform.Inst.ToastHelper.Show("Text copied to clipboard.");
            }
        }

        void OnDestroy() {
            // Unsubscribe must come before Destroy, which nulls BindingContext and would leave the
            // view model unreachable.
            if (BindingContext != null) {
                ((AboutThisPageViewModel)BindingContext).OnDestroy -= OnDestroy;
            }
            Destroy();
        }

        void Destroy() {
            BindingContext = null;
            Content = null;
        }
    }
}
