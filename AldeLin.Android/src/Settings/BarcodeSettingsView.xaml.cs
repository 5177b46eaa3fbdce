using AldeLin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using GalaSoft.MvvmLight.Messaging;

namespace AldeLin.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The automatic online/offline switch, once it shows the view model's value, runs the view model's command on
        /// each change the user makes (the controller offers the monitoring intervals of the mode chosen).
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            AutoOnlineOfflineSwitch.Toggled -= OnAutoOnlineOfflineToggled;
            if (BindingContext is SettingsViewModel)
                AutoOnlineOfflineSwitch.Toggled += OnAutoOnlineOfflineToggled;
        }

        private void OnAutoOnlineOfflineToggled(object sender, ToggledEventArgs e)
        {
            ((SettingsViewModel)BindingContext).AutoOnlineOfflineCommand?.Execute(null);
        }
    }
}
