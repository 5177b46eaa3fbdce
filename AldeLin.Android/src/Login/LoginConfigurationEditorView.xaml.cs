using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Login
{
    /// <summary>
    /// Editing a login configuration: name, server, instance, company, tenant, domain, user and options.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginConfigurationEditorView : ContentView
    {
        public LoginConfigurationEditorView()
        {
            InitializeComponent();
            BindingContextChanged += OnBindingContextChanged;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Only the first binding context is hooked; its destruction tears the view down.
            BindingContextChanged -= OnBindingContextChanged;
            if (BindingContext != null)
            {
                ((LoginConfigurationViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            ((LoginConfigurationViewModel)BindingContext).OnDestroy -= OnDestroy;
            BindingContext = null;
            Content = null;
        }
    }
}
