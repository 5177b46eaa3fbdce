using System;
using System.IO;
using System.Linq;
using AldeLin.Resources.Strings;
using Android.App;
using Android.Content;
using Xunit;

namespace AldeLin.Android.Tests
{
    /// <summary>
    /// The picture job's Send: on a customer's card with an e-mail, Send on the Picture field fetches the picture the
    /// ERP stand-in holds and hands it to the device's e-mail app, addressed to the customer. The card's Picture row
    /// shows its sign while the stand-in holds a picture (its size field says so).
    /// </summary>
    public class PicturesMoreJobTests : IDisposable
    {
        private readonly ErpServerFixture _Server;

        public PicturesMoreJobTests()
        {
            _Server = new ErpServerFixture();
            ActivityHost.Launch<MainActivity>();
        }

        public void Dispose()
        {
            LoginJobTests.CloseApp();
            _Server.Dispose();
        }

        /// <summary>The sign on the Picture row that there is a picture (it opens it).</summary>
        private const string PictureSign = "button: Picture extraActionButtonLayout";

        [Fact]
        public void SendMailsTheStoredPictureAndTheCardSignsItUntilDeleted()
        {
            PictureJobTests.OpenAlpineSkiHouse("ACME send", _Server.Port, "E-Mail");

            // the customer's e-mail entered on the card; a picture uploaded from a file
            CardJobTests.OpenEditor("E-Mail");
            Screen.Type("E-Mail", "office@alpineskihouse.example");
            Screen.Tap(Strings.OK_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => File.ReadAllText(Path.Combine(_Server.DataFolder, "tables", "Customer.xml")).Contains("<E_Mail>office@alpineskihouse.example</E_Mail>")), Screen.Dump());
            var folder = Path.Combine(_Server.DataFolder, "blobs", "Customer", "C00040", "Picture");
            Assert.True(Screen.WaitForText("row: E-Mail | office@alpineskihouse.example"), Screen.Dump());
            Assert.DoesNotContain(PictureSign, Screen.Dump());
            // the card takes a new action once the e-mail's update has ended (before, it warns that one is in progress)
            LoginJobTests.WaitForTheStartUp();
            Screen.Tap("Picture");
            Assert.True(Screen.WaitForText("row: " + Strings.MENU_BLOB_UPLOAD), Screen.Dump());
            Screen.Tap(Strings.MENU_BLOB_UPLOAD);
            ActivityHost.PickFile(PictureJobTests.WriteImage(200, 150));
            Assert.True(Screen.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1), Screen.Dump());
            Assert.True(Screen.WaitForText(PictureSign), Screen.Dump());

            // Send: the e-mail app gets the stand-in's picture, addressed to the customer
            int shared = ActivityHost.Shared.Count;
            Screen.Tap("Picture");
            Screen.Tap(Strings.SEND_EMAIL_TOOLBAR_BTN);
            Assert.True(Screen.WaitFor(() => ActivityHost.Shared.Count > shared), Screen.Dump());
            var mail = ActivityHost.Shared.Last();
            Assert.Equal(Intent.ActionSend, mail.Action);
            Assert.Equal(new[] { "office@alpineskihouse.example" }, mail.GetStringArrayExtra(Intent.ExtraEmail));
            Assert.Equal(File.ReadAllBytes(Directory.GetFiles(folder).Single()), File.ReadAllBytes(PictureJobTests.FileOf(mail.Extras.Get(Intent.ExtraStream))));
            Assert.Empty(Screen.Popups);

            // deleted, the picture's sign is gone from the card and the menu offers no Send
            Screen.Tap("Picture");
            Screen.Tap(Strings.MENU_BLOB_DELETE);
            Assert.True(Screen.WaitForText("label: " + Strings.DELETE_QUESTION), Screen.Dump());
            Screen.Tap(Strings.YES_BUTTON_TEXT);
            Assert.True(Screen.WaitFor(() => !Directory.Exists(folder) && !Screen.Dump().Contains(PictureSign)), Screen.Dump());
            Screen.Tap("Picture");
            Assert.True(Screen.WaitForText("row: " + Strings.MENU_BLOB_UPLOAD), Screen.Dump());
            Assert.DoesNotContain("row: " + Strings.SEND_EMAIL_TOOLBAR_BTN, Screen.Dump());
        }
    }
}
