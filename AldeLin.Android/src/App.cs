using AldeLin.Resources;
using Xamarin.Forms;

namespace AldeLin
{
    /// <summary>
    /// The Xamarin.Forms application: the shared resources (styles, converters) and the
    /// navigation frame the login page is shown in. The frame is the one the login controller
    /// navigates from and the pages controller goes back to.
    /// </summary>
    public class App : Application
    {
        public App(Page loginPage)
        {
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(new MyResourceDictionary());
            Frame = new NavigationPage(loginPage);
            NavigationPage.SetHasNavigationBar(loginPage, false);
            MainPage = Frame;
        }

        public NavigationPage Frame { get; private set; }
    }
}
