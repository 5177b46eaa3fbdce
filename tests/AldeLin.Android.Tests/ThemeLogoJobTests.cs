using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The server's theme: the configuration names a new version of the small logo and a button colour, the login
    /// downloads the logo with the configuration (GetAppImages) and the screens show the logo and the colour.
    /// </summary>
    public class ThemeLogoJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public ThemeLogoJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>
        /// The configuration names version 1 of the small logo and a red for the buttons: the login downloads the logo
        /// from the stand-in into the configuration's folder, the title bar shows it, and at the next start the login
        /// page shows it in its title bar and its Log in takes the red.
        /// </summary>
        [Fact]
        public void TheServersLogoShowsOnTheScreens()
        {
            SendLogo(1);
            Assert.DoesNotContain(Logo, Screen.Dump());

            LoginJobTests.LogInToTheHomeMenu("ACME logo", _Server.Port);
            Assert.Contains(_Server.Requests, r => r.Contains("GetAppImages"));
            string logo = Path.Combine(Application.Context.FilesDir.AbsolutePath, "LoginConfigurations", "ACME logo", "LogoImage_Small_1.png");
            Assert.Equal(File.ReadAllBytes(Path.Combine(_Server.DataFolder, "images", "LogoImage_Small_1.png")), File.ReadAllBytes(logo));

            Assert.True(Screen.WaitForText(Logo, 5000), Screen.Dump());
            LoginJobTests.CloseApp();
            ActivityHost.Launch<MainActivity>();
            Assert.True(Screen.WaitFor(() => Screen.Dump().Contains(Logo) && ColourOf(Strings.LOGIN_BUTTON) == "colour: #FFC81E28", 5000), Screen.Dump());
        }

        /// <summary>A colour of the dialog border kind shows the theme's dialog border colour, as the native lookup gives it.</summary>
        [Fact]
        public void TheDialogBorderKindShowsTheThemesColour()
        {
            Assert.True(Screen.WaitFor(() => AldeLin.Utils.UI.ColorHelper.Instance.XamarinColors != null), Screen.Dump());
            Assert.Equal(AldeLin.Utils.UI.ColorHelper.Instance.XamarinColors[AldeLin.Utils.NewColorArea.DialogBorder],
                AldeLin.Converter.MNColorToColorConverter.GetColorFromMNColor(AldeLin.ViewModelController.MNColor.DIALOG_BORDER));
        }

        /// <summary>The title bar's logo, as the screen shows it.</summary>
        private const string Logo = "image: LogoImage_Small_1.png";

        /// <summary>The background colour the screen shows under the button, or null.</summary>
        private static string ColourOf(string button)
        {
            var lines = Screen.Dump().Split('\n').Select(l => l.Trim()).ToList();
            int i = lines.IndexOf("button: " + button);
            return i >= 0 && i + 1 < lines.Count && lines[i + 1].StartsWith("colour: ") ? lines[i + 1] : null;
        }

        /// <summary>The stand-in's data copy gets a small logo of the version given, and the configuration names it.</summary>
        private void SendLogo(int version)
        {
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            var logos = doc.Root.Element(ns + "InitConfig").Element(ns + "Logos");
            logos.Element(ns + "Logo").Element(ns + "SmallLogoVer").Value = version.ToString();
            logos.AddAfterSelf(new XElement(ns + "Colors", new XElement(ns + "Color", new XElement(ns + "ColorArea", "ButtonTitleBackground"),
                new XElement(ns + "ColorRed", 200), new XElement(ns + "ColorGreen", 30), new XElement(ns + "ColorBlue", 40))));
            doc.Save(config);
            Directory.CreateDirectory(Path.Combine(_Server.DataFolder, "images"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "AldeLin.WinCE", "Resources", "sort.png"),
                Path.Combine(_Server.DataFolder, "images", "LogoImage_Small_" + version + ".png"), true);
            _Server.Start();
        }
    }
}
