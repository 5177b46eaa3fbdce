/*
 * Hands user requests to other Android apps and shows an error if none can take them. Each public
 * method builds an intent and passes it to Start, which launches it from the current activity.
 * Mail, dial, web and map requests carry a URI. File views carry a file URI and a MIME type, built
 * by View and FileUri. FileUri first resolves the stored path to a full path.
 */
using System.Collections.Generic;
using AldeLin.Map;
using AldeLin.Resources.Strings;
using Android.Content;
using Plugin.CurrentActivity;

namespace AldeLin.Utils
{
    /// <summary>
    /// The card's extra actions and the files functions and reports return, handed to the device's applications as
    /// intents (viewer, dialer, mail, browser, maps); with no application for one, the code's message says so.
    /// </summary>
    public class ExtraActionHelper : IExtraActionHelper
    {
        public void SendEmail(string to)
        {
            Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse("mailto:" + to)));
        }

        public void SendEmailWithAttachment(List<string> to, string title, string path, bool isCacheable)
        {
            // ExtraEmail needs a string array, so the recipient list is converted. The attachment
            // goes as a file URI built from the resolved path.
            Start(new Intent(Intent.ActionSend).SetType("message/rfc822").PutExtra(Intent.ExtraEmail, to.ToArray())
                .PutExtra(Intent.ExtraSubject, title).PutExtra(Intent.ExtraStream, FileUri(path)));
        }

        public void Dial(string number)
        {
            // For example, " +36 1 234 " becomes "tel:+361234".
            Start(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + FormatPhoneNumberForDialing(number))));
        }

        public void ShowWebSite(string url)
        {
            Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        public void ShowAddress(Card.Card card, object frame)
        {
            var point = AddressHelper.GetMapPointFromCard(card);
            // The geo:0,0?q= form asks a maps app to search for the text. Escaping keeps spaces
            // and commas intact in the URI. With no map point, nothing is launched.
            if (point != null)
                Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse("geo:0,0?q=" + System.Uri.EscapeDataString(point.AddressText))));
        }

        public void ShowPdfOrExcel(string fileName, bool isPdf, bool isGenerated, bool isCacheable, string cardTitle, List<string> to)
        {
            // Any file not flagged as PDF is opened with the Excel MIME type.
            View(fileName, isPdf ? "application/pdf" : "application/vnd.ms-excel");
        }

        public void ShowHtml(string filePath, bool isGenerated, string cardTitle, List<string> to)
        {
            View(filePath, "text/html");
        }

        public void DisplayPicture(string title, string filePath, bool isGenerated, bool isCacheable, string cardTitle, List<string> to)
        {
            View(filePath, "image/*");
        }

        public string FormatPhoneNumberForDialing(string phoneNumber)
        {
            // Only spaces are removed. Dashes, brackets and other characters reach the dialer
            // unchanged.
            return phoneNumber.Trim().Replace(" ", "");
        }

        private static void View(string path, string mimeType)
        {
            // The read-permission flag lets the receiving app open the file URI.
            Start(new Intent(Intent.ActionView).SetDataAndType(FileUri(path), mimeType).AddFlags(ActivityFlags.GrantReadUriPermission));
        }

        private static Android.Net.Uri FileUri(string path)
        {
            return Android.Net.Uri.FromFile(new Java.IO.File(MNPlatform.Inst.SystemFileHelper.GetFullPath(path)));
        }

        private static void Start(Intent intent)
        {
            try
            {
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // Only a missing handler is caught here. Other exceptions reach the caller.
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_INTENT_NOT_FOUND, null);
            }
        }
    }
}
