using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The server's logo: the configuration names a new version of the small logo, the login downloads it with the
    /// configuration (GetAppImages) and the screens show it sized for their places.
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
        /// The configuration names version 1 of the small logo: the login downloads it from the stand-in into the
        /// configuration's folder, and the login page shows it in its title bar at the next start.
        /// </summary>
        [Fact]
        public void TheServersLogoShowsOnTheScreens()
        {
            SendLogo(1);
            Assert.DoesNotContain(ShownImages(), file => file.EndsWith("LogoImage_Small_1.png"));

            LoginJobTests.LogInToTheHomeMenu("ACME logo", _Server.Port);
            Assert.Contains(_Server.Requests, r => r.Contains("GetAppImages"));
            string logo = Path.Combine(Application.Context.FilesDir.AbsolutePath, "LoginConfigurations", "ACME logo", "LogoImage_Small_1.png");
            Assert.Equal(File.ReadAllBytes(Path.Combine(_Server.DataFolder, "images", "LogoImage_Small_1.png")), File.ReadAllBytes(logo));

            Assert.Contains(logo, ShownImages());
            LoginJobTests.CloseApp();
            ActivityHost.Launch<MainActivity>();
            Assert.True(Screen.WaitFor(() => ShownImages().Contains(logo), 5000), string.Join(", ", ShownImages()));
        }

        /// <summary>The files the images in the activity's window show (its Forms pages: the title bar, the page).</summary>
        private static List<string> ShownImages() => ShownPages(ActivityHost.Current.Window.DecorView).SelectMany(Images).ToList();

        private static IEnumerable<Xamarin.Forms.Page> ShownPages(global::Android.Views.View view)
        {
            if (view is Xamarin.Forms.Platform.Android.FormsPageContainer container)
                yield return container.Page;
            if (view is global::Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var page in ShownPages(group.GetChildAt(i)))
                        yield return page;
        }

        /// <summary>The files the images on a page show.</summary>
        private static IEnumerable<string> Images(Xamarin.Forms.Element element)
        {
            if (element is Xamarin.Forms.Image image && image.Source is Xamarin.Forms.FileImageSource file)
                yield return file.File;
            foreach (var child in ((Xamarin.Forms.IElementController)element).LogicalChildren)
                foreach (var f in Images(child))
                    yield return f;
        }

        /// <summary>The stand-in's data copy gets a small logo of the version given, and the configuration names it.</summary>
        private void SendLogo(int version)
        {
            _Server.Stop();
            string config = Path.Combine(_Server.DataFolder, "config.xml");
            var doc = XDocument.Load(config);
            XNamespace ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
            doc.Root.Element(ns + "InitConfig").Element(ns + "Logos").Element(ns + "Logo").Element(ns + "SmallLogoVer").Value = version.ToString();
            doc.Save(config);
            Directory.CreateDirectory(Path.Combine(_Server.DataFolder, "images"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "003_AldeLin", "Resources", "sort.png"),
                Path.Combine(_Server.DataFolder, "images", "LogoImage_Small_" + version + ".png"), true);
            _Server.Start();
        }
    }
}
