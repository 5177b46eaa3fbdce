namespace AldeLin.Login
{
    using AldeLin.Controls;
    using AldeLin.ViewModelController;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginViewForm : ContentPage
    {
    }
}
