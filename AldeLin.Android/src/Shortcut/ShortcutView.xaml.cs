/*
 * Shows a tab host whose first tab is selected by default. When the bound view model reports
 * IsVisible, it adds a second tab and selects it. Button clicks are passed to the view model, and
 * the view empties itself when the view model raises OnDestroy.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AldeLin.Controls;
using AldeLin.Resources;
using AldeLin.ViewModelController;

namespace AldeLin.Shortcut
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortcutView : ContentView
    {
        public ShortcutView()
        {
            InitializeComponent();
            _TabHost.SelectedIndex = 0;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                if (((ShortcutViewModel)BindingContext).IsVisible)
                {
                    _TabHost.SelectedIndex = 1;
                    // The added tab takes its label from the view model's LocalTitle and its look
                    // from the TabStyle1 resource.
                    _TabHost.Children.Add(new Sharpnado.Presentation.Forms.CustomViews.Tabs.UnderlinedTabItem()
                    {
                        Label = ((ShortcutViewModel)BindingContext).LocalTitle,
                        Style = (Xamarin.Forms.Style)Resources["TabStyle1"]
                    });
                }

                ((ShortcutViewModel)BindingContext).OnDestroy += ShortcutViewOnDestroy;
            }
        }

        private void ShortcutViewOnDestroy()
        {
            // Unsubscribes before Destroy, because Destroy nulls BindingContext and the view model
            // could no longer be reached.
            if (BindingContext != null)
                ((ShortcutViewModel)BindingContext).OnDestroy -= ShortcutViewOnDestroy;
            Destroy();
        }

        /// <summary>
        /// The sender is cast to ShortcutItem, and the MNRect argument is ignored.
        /// </summary>
        private void CustomButton_Clicked(object arg1, MNRect arg2)
        {
            if (BindingContext != null)
                ((ShortcutViewModel)BindingContext).SetOrRemoveCommand((ShortcutItem)arg1);
        }

        private void Destroy()
        {
            // Clearing BindingContext calls OnBindingContextChanged again, where the null check
            // skips all the work.
            BindingContext = null;
            Content = null;
        }

    }
}
