using System.Collections.Generic;
using System.Linq;
using AldeLin.Login;
using Xamarin.Forms;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The login page bound to LoginViewModel as MainActivity joins them, on the host's Forms services.
    /// </summary>
    public class LoginPageBindingTests
    {
        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element below in Descendants(child))
                    yield return below;
            }
        }

        [Fact]
        public void ThePageShowsTheSelectedConfigurationAndLogsInWithItsPassword()
        {
            Forms.Init(global::Android.App.Application.Context, null);
            var viewModel = new LoginViewModel();
            var page = new LoginViewForm { BindingContext = viewModel };
            string loggedInWith = null;
            viewModel.Init((password, user, rect) => loggedInWith = password, null, null, null, null, null, new ViewModelController.TitlebarDescriptor(new List<ViewModelController.TitlebarProperty>()), null);

            var configuration = new LoginConfiguration { ConfigurationName = "ACME", Server = "127.0.0.1:7047", Company = "ACME", Username = "ADMIN", Password = "Admin#2026" };
            viewModel.SetLoginConfig(configuration, "User", "ADMIN");

            List<Element> views = Descendants(page).ToList();
            Assert.Contains(views.OfType<Label>(), label => label.Text == "ACME");
            Assert.Contains(views.OfType<Entry>(), entry => entry.Text == "ADMIN" && entry.IsVisible);
            Assert.Contains(views.OfType<Entry>(), entry => entry.Text == "127.0.0.1:7047");

            // the SSL switch writes back into the configuration
            views.OfType<Switch>().Single().IsToggled = true;
            Assert.True(configuration.SSL);

            // the login button runs the view model's command with the configuration's password
            Button login = views.OfType<Button>().Single(button => button.Command == viewModel.LoginButtonCommand);
            ((IButtonController)login).SendClicked();
            Assert.Equal("Admin#2026", loggedInWith);
        }
    }
}
