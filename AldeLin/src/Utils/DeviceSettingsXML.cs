/*
 * Persists device settings as XML, stores per-login "don't ask again" answers and feature flags,
 * and shows errors and addresses to the user. DeviceSettingsXML is written and read whole through
 * XmlSerializer, so its public properties make up the XML layout. DontAskOrRememberHelper and
 * FeatureHelper both keep their values in SessionManager.Instance.SettingsByLogin under string
 * keys. ErrorHelper sends HtmlException to a full-height HTML modal and every other exception to
 * the platform message box. ExtraActionHelperBase leaves the platform actions to subclasses but
 * classifies a card's map point before handing it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Database;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json;
using AldeLin.Login;
using AldeLin.List.Filter;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.Map;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Printer;
using AldeLin.Shortcut;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.Resources.Strings;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Utils
{
    /// <summary>
    /// Root settings object. Properties without attributes become child elements named after the
    /// property, and null ones are left out of the output.
    /// </summary>
    [XmlRoot("DeviceSettings")]
    public class DeviceSettingsXML
    {
        /// <summary>
        /// Written as the "Type" attribute of the DeviceSettings root element rather than as a
        /// child element.
        /// </summary>
        [XmlAttribute("Type")]
        public MNPlatformType MNPlatformType { get; set; }

        [XmlAttribute("Version")]
        public String Version { get; set; }

        public LoginConfiguration LoginConfiguration { get; set; }
        public ShortcutSettings ShortcutSettings { get; set; }
        public SavedFiltersXml SavedFilters { get; set; }
        public SavedFiltersXml FilterPreferences { get; set; }
        public FavoritesXml Favorites { get; set; }
        
        /// <summary>
        /// Each list entry is written as a "KeyValuePairs" element inside a "NavBarVisibility"
        /// wrapper element. HiddenFields and BarcodeSettings.Settings use the same layout.
        /// </summary>
        [XmlArrayItem("KeyValuePairs")]
        public List<KeyValuePairs<String, Boolean>> NavBarVisibility { get; set; }

        [XmlArrayItem("KeyValuePairs")]
        public List<KeyValuePairs<String, String>> HiddenFields { get; set; }

        public BarcodeSettings BarcodeSettings { get; set; }
        public List<PrinterSetting> Printers { get; set; }

        public List<ShowHideFields> HiddenFilters { get; set; }
        public List<ShowHideFields> HiddenCardFields { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor before it fills in a deserialized object. Type and
        /// Version start as the running platform's values and keep them when the document lacks
        /// those attributes.
        /// </summary>
        public DeviceSettingsXML()
        {
            MNPlatformType = MNPlatform.Inst.PlatformType;
            Version = MNPlatform.Inst.Version;
        }

        /// <summary>
        /// Serializes this whole object at the stream's current position. With CheckCharacters off,
        /// the writer does not throw on characters that XML does not allow.
        /// </summary>
        internal void WriteTo(Stream fs)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettingsXML));
            var settings = new XmlWriterSettings
                               {
                                   CheckCharacters = false
                               };
            serializer.Serialize(XmlWriter.Create(fs,settings), this);
        }

        /// <summary>
        /// Rewinds to the start first, so the stream must be seekable and it is read from the
        /// beginning wherever it was left, for example just after WriteTo. CheckCharacters is off
        /// here too, so characters that WriteTo let through are read back instead of being
        /// rejected.
        /// </summary>
        public static DeviceSettingsXML ReadFrom(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettingsXML));

            var settings = new XmlReaderSettings
                               {
                                   CheckCharacters = false
                               };

            return (DeviceSettingsXML)serializer.Deserialize(XmlReader.Create(stream, settings));
        }
    }

    public class ShortcutSettings
    {
        public bool Enabled { get; set; }
        public bool CloseWindowOnEnterEscEnabled { get; set; }
        public ShortcutSettingXml Shortcuts { get; set; }
    }

    public class BarcodeSettings
    {
        public String FocusBehavior { get; set; }
        public Int32 ScannerMode { get; set; }
        public Boolean NfcEnabled { get; set; }
        public Boolean IsRfidEnabled { get; set; }

        [XmlArrayItem("KeyValuePairs")]
        public List<KeyValuePairs<String, String>> Settings { get; set; }
    }

    /// <summary>
    /// Helper class to get all different type of DontAsk preferences for settings.
    /// </summary>
    public static class DontAskOrRememberHelper
    {
        /// <summary>
        /// The enum names become stored setting keys through ToString, either alone or as the first
        /// part of a MakeSettingsId key. Renaming a member therefore orphans any answers already
        /// saved under the old name.
        /// </summary>
        public enum Id
        {
            ResizePicture = 0,
            DeleteCard,
            DownloadAfterUpload,
            ShowSyncIfThereAreOfflineChanges,
            SyncAtOffline,
            FunctionButton,
            DeleteBlob,
            DisplayFlowFiterRefreshWarning,
            AskEnablingBGSync,
            WarningListMaxSizeReached,
            OnlineCallDownloadBlob,
            OnlineCallDeleteBlob,
            OnlineCallCloseCard,
            OnlineCallCreateCard,
            OnlineCallDeleteCard,
            OnlineCallOpenFFCard,
            OnlineCallOpenFFReport,
            OnlineCallOpenFFList,
            OnlineCallFunctionExecution,
            OnlineCallNavigationCreate,
            OnlineCallNavigationMove,
            OnlineCallOpenCardByListItem,
            OnlineCallOpenList,
            OnlineCallOpenFavoriteList,
            OnlineCallOpenFavoriteCard,
            OnlineCallOpenFavoriteReport,
            OnlineCallRefreshCard,
            OnlineCallCreateReport,
            OnlineCallOpenReportList,
            OnlineCallOpenReportCard,
            OnlineCallUpdateCard,
            OnlineCallOpenLookupCard,
            OnlineCallOpenLookupList,
            OnlineCallOpenFilterLookupList,
            OnlineCallOpenCard,
            OnlineCallRefreshList,
            OnlineCallDownloadRelatedListByBarcode,
            FunctionButtonListMulti,
            DeleteCardListMulti,
            MapViewDisplayLimit,
            ConnectionLostWarning,
            OnlineCallOpenRFIDList,
            OnlineCallResetRFIDList,
            OnlineCallDeleteRFIDItem,
            OnlineCallOpenCardByKey
        }

        /// <summary>
        /// Used to clear, in one call, every Id whose name begins with this text. For OnlineCall,
        /// that is each OnlineCall member of Id.
        /// </summary>
        public enum IdPrefix
        {
            OnlineCall
        }

        /// <summary>
        /// Dereferences field.Name, so a null field throws NullReferenceException.
        /// </summary>
        public static string MakeSettingsId(Id prefix, Page page, Field field)
        {
            return MakeSettingsId(prefix, page, field.Name);
        }

        /// <summary>
        /// Builds a four-part key. For example, DeleteCard with pages "Orders" and "Items" and
        /// field "Total" gives "DeleteCard_Orders_Total_Items".
        /// </summary>
        public static string MakeSettingsId(Id prefix, Page page, Field field, Page relatedPage)
        {
            return string.Format("{0}_{1}_{2}_{3}", prefix, page.Name, field.Name, relatedPage.Name);
        }

        /// <summary>
        /// The Id formats as its member name. For example, DeleteCard with page "Orders" and field
        /// "Total" gives "DeleteCard_Orders_Total".
        /// </summary>
        public static string MakeSettingsId(Id prefix, Page page, String fieldName)
        {
            return String.Format("{0}_{1}_{2}", prefix, page.Name, fieldName);
        }

        public static string MakeSettingsId(Id prefix, Page page)
        {
            return String.Format("{0}_{1}", prefix, page.Name);
        }

        /// <summary>
        /// Takes either a bare Id or a key from MakeSettingsId. Both forms pass through the same
        /// string overload.
        /// </summary>
        public static void SaveSetting(Id rememberId, Boolean isOk)
        {
            SaveSetting(rememberId.ToString(), isOk);
        }

        /// <summary>
        /// Stores 2 for an accepted answer and 1 for a declined one. This keeps 0 free to mean
        /// nothing stored, which is LoadSetting's default.
        /// </summary>
        public static void SaveSetting(String rememberId, Boolean isOk)
        {
            if (isOk)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, 2);
            }
            else
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, 1);
            }
        }

        public static AnswerStored LoadSetting(Id rememberId)
        {
            return LoadSetting(rememberId.ToString());
        }

        /// <summary>
        /// Reads the stored integer and casts it to AnswerStored, with 0 when the key is absent.
        /// The enum must therefore keep matching the 0, 1 and 2 values that SaveSetting writes.
        /// </summary>
        public static AnswerStored LoadSetting(String rememberId)
        {
            return (AnswerStored)SessionManager.Instance.SettingsByLogin.LoadSettingInt(rememberId, 0);
        }

        /// <summary>
        /// Clears by each string that StringHelper.GetEnumValues returns for an Id value. Keys
        /// built by MakeSettingsId all begin with their Id name followed by "_", so a starts-with
        /// clear on the name reaches them too.
        /// </summary>
        public static void ClearPreferences()
        {
            foreach (var value in StringHelper.GetEnumValues(Id.AskEnablingBGSync))
            {
                SessionManager.Instance.SettingsByLogin.ClearSettingStartsWith(value);
            }
        }

        /// <summary>
        /// Uses the current login's settings store. The overload that takes a store lets callers
        /// clear another one.
        /// </summary>
        public static void ClearPreferences(IdPrefix prefix)
        {
            ClearPreferences(prefix, SessionManager.Instance.SettingsByLogin);
        }

        /// <summary>
        /// Only names that start with the prefix text are cleared. For OnlineCall,
        /// "OnlineCallOpenList" passes and "DeleteCard" is skipped.
        /// </summary>
        public static void ClearPreferences(IdPrefix prefix, ILoginSettingDatabaseManager loginSettingDatabaseManager)
        {
            string prefixStr = prefix.ToString();
            foreach (var value in StringHelper.GetEnumValues(Id.AskEnablingBGSync))
            {
                if (value.StartsWith(prefixStr))
                {
                    loginSettingDatabaseManager.ClearSettingStartsWith(value);
                }
            }
        }

        /// <summary>
        /// Clears the bare key and, by starts-with matching, page or field keys built from the same
        /// Id. "OnlineCallOpenCard" also matches keys of "OnlineCallOpenCardByListItem" and
        /// "OnlineCallOpenCardByKey".
        /// </summary>
        public static void ClearPreferences(Id id)
        {
            SessionManager.Instance.SettingsByLogin.ClearSettingStartsWith(id.ToString());
        }
    }

    /// <summary>
    /// Helper class to select an exceptionhandling help.
    /// </summary>
    public static class ErrorHelper
    {
        /// <summary>
        /// Show HTML exception as html because we get error html.
        /// </summary>
        /// <param name="ex">exception</param>
        /// <param name="finishedAction">must call after finished handle exception.</param>
        public static void ShowHtmlException(HtmlException ex, Action finishedAction, Object owner)
        {
            // The exception message is used as the HTML content of the view, not as plain text.
            var view = MNPlatform.Inst.ViewFactory.CreateHtmlView();

            view.Init(ex.Message);

            ControllerWithViewBase controller = new ControllerWithViewBase(view);

            // The OK button's own callback does nothing. finishedAction runs from the dialog's
            // closing callback instead, so it fires once the dialog is dismissed.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(
                owner,
                Strings.ERROR_TITLE,
                controller,
                ModalDialogButtonListHelper.GetOKButton(rect => { }),
                ModalDialogSize.FullHeight,
                ModalDialogStyle.AldeLinBlue,
                b =>
                {
                    ActionHelper.Call(finishedAction);
                },
                false);
        }

        /// <summary>
        /// The shorter overloads fill in defaults: no stack trace, no finish action, a null owner
        /// and playSound true.
        /// </summary>
        public static void ShowError(Exception ex)
        {
            ShowError(ex, null);
        }

        public static void ShowError(Exception ex, Action finishedAction)
        {
            ShowError(ex, finishedAction, null);
        }

        public static void ShowError(Exception ex, Action finishedAction, Object owner)
        {
            ShowError(ex, false, finishedAction, owner, true);
        }

        public static void ShowError(Exception ex, Boolean full, Action finishedAction, Object owner)
        {
            ShowError(ex, full, finishedAction, owner, true);
        }

        /// <summary>
        /// An HtmlException goes to the HTML view and returns early, so full and playSound have no
        /// effect for it.
        /// </summary>
        public static void ShowError(Exception ex, Boolean full, Action finishedAction, Object owner, Boolean playSound)
        {
            var htmlException = ex as HtmlException;
            if (htmlException != null)
            {
                ShowHtmlException(htmlException, finishedAction, owner);
                return;
            }

            // For a non-aggregate exception, only its own Message is used. Its InnerException
            // chain is not included.
            StringBuilder sb = GetErrorMessage(ex);

            // With full set, the stack trace follows the message on a new line.
            if (full)
            {
                sb.AppendLine();
                sb.Append(ex.StackTrace);
            }

            MNPlatform.Inst.MessageBoxHelper.ShowError(sb.ToString(), finishedAction, owner, playSound);
        }

        /// <summary>
        /// Flattens AggregateException trees by recursing into nested aggregates and putting a line
        /// break between siblings. For example, an aggregate of A("x") and an aggregate of B("y")
        /// and C("z") yields "x", "y" and "z" on three lines. An aggregate with no inner exceptions
        /// yields an empty builder.
        /// </summary>
        public static StringBuilder GetErrorMessage(Exception ex)
        {
            var sb = new StringBuilder();

            var aggrEx = ex as AggregateException;
            if (aggrEx != null)
            {
                for (int i = 0; i < aggrEx.InnerExceptions.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.AppendLine();
                    }
                    if (aggrEx.InnerExceptions[i] is AggregateException)
                    {
                        sb.Append(GetErrorMessage(aggrEx.InnerExceptions[i]));
                    }
                    else
                    {
                        sb.Append(aggrEx.InnerExceptions[i].Message);
                    }
                }
            }
            else
            {
                sb.Append(ex.Message);
            }

            return sb;
        }

        /// <summary>
        /// Unwraps the config-load wrapper to the exception worth showing. It returns the wrapper
        /// itself when it has no inner exception, skips one extra level when the inner one is a
        /// LoginException, and otherwise returns the inner exception.
        /// </summary>
        public static Exception GetRealExFromConfigLoadedError(ConfigLoadedException ex)
        {
            if (ex.InnerException == null)
            {
                return ex;
            }

            if (ex.InnerException is LoginException)
            {
                // Returns null when the LoginException has no inner exception of its own.
                return ex.InnerException.InnerException;
            }

            return ex.InnerException;
        }

        /// <summary>
        /// Unlike ShowError, non-HTML exceptions appear as a warning showing only the top-level
        /// Message, with no aggregate flattening and no owner.
        /// </summary>
        public static void ShowConfigLoadedException(Exception ex, Action finishAction)
        {
            var htmlException = ex as HtmlException;
            if (htmlException != null)
            {
                ShowHtmlException(htmlException, finishAction, null);
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowWarning(ex.Message, finishAction);
        }
    }

    /// <summary>
    /// Denormalize addres as one string and show address
    /// </summary>
    public abstract class ExtraActionHelperBase : IExtraActionHelper
    {
        /// <summary>
        /// Passed to ShowAddressReal so that subclasses do not have to inspect the MapPoint again.
        /// </summary>
        protected enum MapPointShowType
        {
            NoPoint,
            NoInfo,
            ByAddressText,
            ByCoordinates
        }

        /// <summary>
        /// Format string whose {0} receives the query text. It has no scheme, so it can pass
        /// through AddHttpPrefixToUrl.
        /// </summary>
        protected const String MAP_URL_FORMAT = "maps.google.com/maps?q={0}";

        public abstract void SendEmail(String to);
        public abstract void SendEmailWithAttachment(List<String> to, String title, String path, Boolean isCacheable);
        public abstract void Dial(String number);
        public abstract void ShowWebSite(String url);
        public abstract void ShowPdfOrExcel(String fileName, Boolean isPdf, Boolean isGenerated, Boolean isCacheable, String cardTitle, List<String> to);
        public abstract void ShowHtml(String filePath, Boolean isGenerated, String cardTitle, List<String> to);
        public abstract void DisplayPicture(String title, String filePath, Boolean isGenerated, Boolean isCacheable, String cardTitle, List<String> to);

        /// <summary>
        /// Coordinates take precedence over address text. A null map point gives NoPoint, and a
        /// point with neither coordinates nor text gives NoInfo. mapPoint may reach ShowAddressReal
        /// as null.
        /// </summary>
        public void ShowAddress(Card.Card card, Object frame)
        {
            var mapPoint = AddressHelper.GetMapPointFromCard(card);
            MapPointShowType mapPointShowType = MapPointShowType.NoPoint;
            if (mapPoint != null)
            {
                if (mapPoint.IsLocationFilled)
                {
                    mapPointShowType = MapPointShowType.ByCoordinates;
                }
                else if (!String.IsNullOrEmpty(mapPoint.AddressText))
                {
                    mapPointShowType = MapPointShowType.ByAddressText;
                }
                else
                {
                    mapPointShowType = MapPointShowType.NoInfo;
                }
            }

            ShowAddressReal(mapPoint, mapPointShowType, card.FirstLine, frame);
        }

        protected abstract void ShowAddressReal(MapPoint mapPoint, MapPointShowType showType, String firstLine, Object frame);

        /// <summary>
        /// Format phone number for dialing.
        /// </summary>
        /// <param name="phoneNumber">number to format. Can be null</param>
        /// <returns>formatted number.</returns>
        public virtual String FormatPhoneNumberForDialing(String phoneNumber)
        {
            if (phoneNumber == null)
            {
                return String.Empty;
            }
            // Removes only ordinary spaces after trimming, so tabs inside the number stay. For
            // example, " +1 555 0100 " becomes "+15550100".
            return phoneNumber.Trim().Replace(" ", "");
        }

        private const String HTTP_PREFIX = "http://";
        private const String HTTPS_PREFIX = "https://";

        protected static string AddHttpPrefixToUrl(String url)
        {
            var lowerUrl = url.ToLower();
            if (!lowerUrl.StartsWith(HTTP_PREFIX) && !lowerUrl.StartsWith(HTTPS_PREFIX))
            {
                // Without prefix "http://" it open web page with error.
                url = HTTP_PREFIX + url;
            }
            return url;
        }

        /// <summary>
        /// Null parts are skipped, but an empty string is still added and followed by a separating
        /// space.
        /// </summary>
        protected static void AppendAddressText(ref StringBuilder addressText, String textToAdd)
        {
            if (textToAdd == null)
            {
                return;
            }
            addressText.Append(textToAdd);
            addressText.Append(" ");
        }

        /// <summary>
        /// Picks up the six address parts from the card items. When a field has several address
        /// flags, the else-if order means it counts only as the first one matched. A later item of
        /// the same kind overwrites an earlier one.
        /// </summary>
        public static String GetAddressText(Card.Card card)
        {
            String _country = null;
            String _region = null;
            String _city = null;
            String _postCode = null;
            String _address1 = null;
            String _address2 = null;
            Boolean _addressEmpty = true;

            foreach (var item in card.Items)
            {
                if (item.Field.IsAddressCountry)
                {
                    _country = item.ValueModified.GetReal();
                    if (_addressEmpty && !String.IsNullOrEmpty(_country))
                    {
                        _addressEmpty = false;
                    }
                }
                else if (item.Field.IsAddressRegion)
                {
                    _region = item.ValueModified.GetReal();
                    if (_addressEmpty && !String.IsNullOrEmpty(_region))
                    {
                        _addressEmpty = false;
                    }
                }
                else if (item.Field.IsAddressCity)
                {
                    _city = item.ValueModified.GetReal();
                    if (_addressEmpty && !String.IsNullOrEmpty(_city))
                    {
                        _addressEmpty = false;
                    }
                }
                else if (item.Field.IsAddressPostCode)
                {
                    _postCode = item.ValueModified.GetReal();
                    if (_addressEmpty && !String.IsNullOrEmpty(_postCode))
                    {
                        _addressEmpty = false;
                    }
                }
                else if (item.Field.IsAddress1)
                {
                    _address1 = item.ValueModified.GetReal();
                    if (_addressEmpty && !String.IsNullOrEmpty(_address1))
                    {
                        _addressEmpty = false;
                    }
                }
                else if (item.Field.IsAddress2)
                {
                    _address2 = item.ValueModified.GetReal();
                    if (_addressEmpty && !String.IsNullOrEmpty(_address2))
                    {
                        _addressEmpty = false;
                    }
                }
            }

            // Returns null when every part found is null or empty, so callers can tell that a card
            // has no address.
            if (_addressEmpty)
            {
                return null;
            }

            // The text starts with a space, and every appended part adds a trailing space. A
            // country "Norway" and a city "Oslo" give " Norway Oslo ", in the order country,
            // region, post code, city, address lines.
            var sb = new StringBuilder(" ");

            AppendAddressText(ref sb, _country);
            AppendAddressText(ref sb, _region);
            AppendAddressText(ref sb, _postCode);
            AppendAddressText(ref sb, _city);
            AppendAddressText(ref sb, _address1);
            AppendAddressText(ref sb, _address2);

            return sb.ToString();
        }
    }

    public class FeatureHelper
    {

        /// <summary>
        /// Reads the comma-separated "SettingFeatures" value, which defaults to empty. Each piece
        /// is parsed into MNFeature, with MNFeature.RFID passed as Parse's second argument.
        /// </summary>
        public static IList<MNFeature> LoadFeatures()
        {
            AldeLinEnumParser<MNFeature> enumParser = new AldeLinEnumParser<MNFeature>();
            return StringHelper.Split(SessionManager.Instance.SettingsByLogin
                    .LoadSetting("SettingFeatures", ""), ",", true)
                    .Select(e => enumParser.Parse(e, MNFeature.RFID))
                    .ToList();
        }

        /// <summary>
        /// Writes member names joined by commas in the same format that LoadFeatures splits. For
        /// example, a list holding only RFID is stored as "RFID", and an empty list as "".
        /// </summary>
        public static void SaveFeatures(IList<MNFeature> features)
        {
            SessionManager.Instance.SettingsByLogin
                    .SaveSetting("SettingFeatures", String.Join(",", features.Select(f => f.ToString()).ToArray()));
        }

        /// <summary>
        /// A plain membership test on a list the caller supplies, usually one returned by
        /// LoadFeatures. Duplicates make no difference.
        /// </summary>
        public static Boolean IsEnabled(MNFeature feature, IList<MNFeature> features)
        {
            return features.Contains(feature);
        }
    }
}
