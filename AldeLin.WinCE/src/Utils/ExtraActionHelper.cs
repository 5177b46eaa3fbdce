/*
 * Carries out the app's outside actions on the device: mail, phone dialling, web pages, map lookup
 * and opening files. Each action starts an external process. Mail, dialling and browsing catch any
 * failure and only log it, so the caller never sees an error. OpenFile shows errors to the user
 * instead. Address display builds a text from a card's address fields, URL-escapes it, and passes
 * it through ShowWebSite, so it shares that method's browser fallback.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using AldeLin.Resources.Strings;

namespace AldeLin.Utils
{
    internal class ExtraActionHelper : IExtraActionHelper
    {
        #region Implementation of IExtraActionHelper

        /// <summary>
        /// The recipient is placed inside a quoted argument, so double quotes are removed first to
        /// keep it from closing the quote early. A null recipient formats as an empty -to value.
        /// </summary>
        public void SendEmail(string to)
        {
            try
            {
                string safeTo = to == null ? null : to.Replace("\"", "");
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo("tmail.exe", null);
                process.StartInfo.Arguments = string.Format("-service \"ActiveSync\" -to \"{0}\"", safeTo);
                process.Start();
            }
            catch (Exception ex)
            {
                // Only logged. The caller gets no sign that the mail program did not start.
                Trace.LogError(ex);
            }
        }

        /// <summary>
        /// Opens the mail program like SendEmail, with the subject and the file attached.
        /// </summary>
        public void SendEmailWithAttachment(System.Collections.Generic.List<string> to, string title, string path, bool isCacheable)
        {
            try
            {
                string safeTo = to == null ? "" : string.Join(";", to.ToArray()).Replace("\"", "");
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo("tmail.exe", null);
                // The subject has its quotes stripped as well, and a null subject becomes empty.
                // The attachment is passed as a full path.
                process.StartInfo.Arguments = string.Format("-service \"ActiveSync\" -to \"{0}\" -subject \"{1}\" -attach \"{2}\"",
                    safeTo, (title ?? "").Replace("\"", ""), MNPlatform.Inst.SystemFileHelper.GetFullPath(path));
                process.Start();
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
        }

        public void Dial(string number)
        {
            try
            {
                // Spaces are removed because the number goes into an unquoted tel: URL. For
                // example, "+49 30 1234" becomes -n -url tel:+49301234.
                string safeNumber = number == null ? null : number.Replace("\"", "").Replace(" ", "");
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo("cprog.exe", null);
                process.StartInfo.Arguments = string.Format("-n -url tel:{0}", safeNumber);
                process.Start();
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
        }

        /// <summary>
        /// phoneNumber must not be null. Trim removes surrounding white space, then every inner
        /// space is dropped. For example, " 030 12 34 " becomes "0301234".
        /// </summary>
        public string FormatPhoneNumberForDialing(string phoneNumber)
        {
            string newPhoneNumber = phoneNumber.Trim();
            return newPhoneNumber.Replace(" ", "");
        }

        public void ShowWebSite(string url)
        {
            try
            {
                // If the first browser fails to start, the second one below is tried with the same
                // URL. Both failures are logged and nothing is thrown.
                Process.Start("iexplore.exe", url);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                try
                {
                    Process.Start("iesample.exe", url);
                }
                catch (Exception ex2)
                {
                    Trace.LogError(ex2);
                }
            }
        }

        /// <summary>
        /// A null part adds nothing. Any other part, even an empty one, is followed by one space.
        /// </summary>
        private void AppendAddressText(ref StringBuilder addressText, string textToAdd)
        {
            if (textToAdd == null)
                return;

            addressText.Append(textToAdd);
            addressText.Append(" "); //don't forget the space!
        }

        /// <summary>
        /// Scans every card item and keeps the last value found for each address kind, so a later
        /// item of the same kind replaces an earlier one. Returns null only when every part is null
        /// or empty.
        /// </summary>
        private string GetAddressText(Card.Card card)
        {
            string country = null;
            string region = null;
            string city = null;
            string postCode = null;
            string address1 = null;
            string address2 = null;
            bool isEmpty = true;
            foreach (Card.CardItem item in card.Items)
            {
                if (item.Field.IsAddressCountry)
                {
                    country = item.ValueModified.GetReal();
                    if (isEmpty && !string.IsNullOrEmpty(country))
                        isEmpty = false;
                }
                else if (item.Field.IsAddressRegion)
                {
                    region = item.ValueModified.GetReal();
                    if (isEmpty && !string.IsNullOrEmpty(region))
                        isEmpty = false;
                }
                else if (item.Field.IsAddressCity)
                {
                    city = item.ValueModified.GetReal();
                    if (isEmpty && !string.IsNullOrEmpty(city))
                        isEmpty = false;
                }
                else if (item.Field.IsAddressPostCode)
                {
                    postCode = item.ValueModified.GetReal();
                    if (isEmpty && !string.IsNullOrEmpty(postCode))
                        isEmpty = false;
                }
                else if (item.Field.IsAddress1)
                {
                    address1 = item.ValueModified.GetReal();
                    if (isEmpty && !string.IsNullOrEmpty(address1))
                        isEmpty = false;
                }
                else if (item.Field.IsAddress2)
                {
                    address2 = item.ValueModified.GetReal();
                    if (isEmpty && !string.IsNullOrEmpty(address2))
                        isEmpty = false;
                }
            }
            if (isEmpty)
                return null;
            // The text starts with a space and lists the parts as country, region, post code,
            // city, then the address lines. For example, country "DE" and city "Berlin" give " DE
            // Berlin ".
            StringBuilder addressText = new StringBuilder(" ");
            AppendAddressText(ref addressText, country);
            AppendAddressText(ref addressText, region);
            AppendAddressText(ref addressText, postCode);
            AppendAddressText(ref addressText, city);
            AppendAddressText(ref addressText, address1);
            AppendAddressText(ref addressText, address2);
            return addressText.ToString();
        }

        private const string MAP_URL_FORMAT = "http://maps.google.com/maps?q={0}";

        public void ShowAddress(Card.Card card, object frame)
        {
            string address = GetAddressText(card);
            // With no address parts, no browser is started.
            if (address == null)
                return;
            // Escaping turns the spaces and other reserved characters into percent codes, so the
            // address fits in the q parameter.
            string encodedAddress = Uri.EscapeDataString(address);
            string url = string.Format(MAP_URL_FORMAT, encodedAddress);
            ShowWebSite(url);
        }

        public void ShowPdfOrExcel(string filePath, bool isPdf, bool isGenerated, bool isCacheable, string cardTitle, System.Collections.Generic.List<string> to)
        {
            // Only the file path is used. The other parameters do not change how the file is
            // opened.
            OpenFile(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath));
        }

        public void DisplayPicture(string title, string filePath, bool isGenerated, bool isCacheable, string cardTitle, System.Collections.Generic.List<string> to)
        {
            OpenFile(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath));
        }

        /// <summary>
        /// Starts the file itself, so the device opens it with the program registered for its type.
        /// </summary>
        private static void OpenFile(string fileName)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = fileName;
                process.Start();
            }
            catch (Win32Exception)
            {
                // A Win32Exception from Start is shown to the user as the ERROR_INTENT_NOT_FOUND
                // message. Any other error goes to ErrorHelper.
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_INTENT_NOT_FOUND, null);
            }
            catch (Exception ex)
            {
                ErrorHelper.ShowError(ex, null);
            }
        }

        public void ShowHtml(string filePath, bool isGenerated, string cardTitle, System.Collections.Generic.List<string> to)
        {
            OpenFile(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath));
        }

        #endregion Implementation of IExtraActionHelper
    }
}
