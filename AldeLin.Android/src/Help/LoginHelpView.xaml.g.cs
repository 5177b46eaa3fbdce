#pragma warning disable 1591

namespace AldeLin.Help {
    using System;
    
    
    /// <summary>
    ///     LoginHelpView
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Help\\LoginHelpView.xaml")]
    public partial class LoginHelpView : Xamarin.Forms.ContentView {
        
        public LoginHelpView() {
            this.InitializeComponent();
            this.BindingContextChanged += LoginHelpViewBindingContextChanged;
        }

        private void LoginHelpViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContextChanged -= LoginHelpViewBindingContextChanged;

            if (BindingContext != null)
            {
                ((LoginHelpViewModel)BindingContext).OnDestroy += OnDestroy;
            }
        }

        private void OnDestroy()
        {
            if (BindingContext != null)
            {
                ((LoginHelpViewModel) BindingContext).OnDestroy -= OnDestroy;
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

#pragma warning restore 1591
