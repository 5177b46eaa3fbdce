/*
 * Checks at most once per calendar day whether the service offers a questionnaire for this device,
 * and if so puts it to the user in a three-button dialog. CheckQuestionnaire reads the stored
 * check date, then uses a 5000 ms timer to start StartCheck on a background thread. StartCheck
 * sends a SOAP request, parses the reply into a QuestionnaireResult and compares its ID with the
 * last answered one. ShowQuestionnaire then runs on the UI thread, records the answer and opens
 * the questionnaire page only for Yes. The _IsAlreadyRunning flag keeps a second call from
 * scheduling another check while the timer waits.
 */
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils.Modal;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Parser;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace AldeLin.Utils
{
    /// <summary>
    /// Feature, when user receive a questionnaire to fill out (by GlobalSettings)
    /// </summary>
    public static class QuestionnaireHandler
    {
        /// <summary>
        /// Set when a check is scheduled and cleared when the timer fires, so calls made during the
        /// 5 second wait return early.
        /// </summary>
        private static bool _IsAlreadyRunning;

        #region XmlConst

        private const string TAG_QUESTION = "Question";
        private const string TAG_QUESTIONID = "QuestionID";
        private const string TAG_URL = "URL";
        private const string NAME_SPACE = "http://schemas.datacontract.org/2004/07/AldeLinService";

        #endregion

        public static void CheckQuestionnaire(Func<bool> isLoginActive)
        {
            // Platforms without questionnaire support never contact the service.
            if (!MNPlatform.Inst.PlatformBehavior.IsQuestionnaireSupported) return;
            if (_IsAlreadyRunning) return;

            DateTime lastDate;
            using (var db = MNPlatform.Inst.CreateAppDBManager())
            {
                lastDate = db.LoadSettingDateTime(AldeLin.Database.KnownSetting.QuestionnaireCheckDate);
            }

            // check the last date (only one time will be checked every day)
            if (DateTime.UtcNow.Date <= lastDate.Date) return;

            // Set before the timer starts so that repeated calls within the delay do not schedule
            // a second check.
            _IsAlreadyRunning = true;

            MNPlatform.Inst.CreateTimer().Start(() =>
            {
                // Cleared before the thread starts; because the check date is only saved later in
                // StartCheck, another call made now could schedule again.
                _IsAlreadyRunning = false;

                MNPlatform.Inst.ThreadFunctions.StartThread(() =>
                {
                    StartCheck(isLoginActive);
                });
            }, 5000);
        }

        private static void StartCheck(Func<bool> isLoginActive)
        {
            // do webrequest, processmessage through soap
            QuestionnaireResult questionResult;

            // A failed request or parse is logged and ends the check without saving the check
            // date, so the next call tries again.
            try
            {
                var soap = new LicenseServiceCaller(false).GetQuestionnaire(CreateQuestionaireEnvelope(MNPlatform.Inst.GetDeviceId(),
                                                                                     LoginConfigurationHelper.
                                                                                         GetCurrentLanguage()));
                questionResult = ParseQuestionnaireResult(soap);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // do nothing
                return;
            }

            // With no questionnaire, or while the login screen is active according to the
            // callback, the check ends without saving the date, so it is retried later.
            if (questionResult == null || isLoginActive())
            {
                Trace.LogDebug(string.Format("Questionnaire: questionResult is null ? {0}, isLoginActive ? {1}", questionResult == null, isLoginActive()));
                return;
            }

            string currentQuestionId;
            using (var db = MNPlatform.Inst.CreateAppDBManager())
            {
                // The last answered question ID is kept as a plain setting under the key
                // "QuestionID". The check date is saved here, before the ID comparison, so even an
                // already answered question counts as today's check.
                currentQuestionId = db.LoadSetting(TAG_QUESTIONID);
                db.SaveSetting(AldeLin.Database.KnownSetting.QuestionnaireCheckDate, DateTime.Now);
            }

            // check, if already answered this questionID
            if (currentQuestionId == questionResult.QuestionID)
            {
                Trace.LogDebug("Questionnaire: this questionID has already answered: " + questionResult.QuestionID);
                return;
            }

            ShowQuestionnaire(questionResult);
        }

        private static void ShowQuestionnaire(QuestionnaireResult questionnaireResult)
        {
            // do show in ui thread, because of the popup title
            MNPlatform.Inst.BeginInvoke(() =>
            {
                // The order of the buttons fixes the index passed to the callback: 0 is ask later,
                // 1 is Yes and 2 is No.
                System.Collections.Generic.List<ModalDialogButton> buttons = new System.Collections.Generic.List<ModalDialogButton>();
                buttons.Add(new ModalDialogButtonText(Strings.ASK_LATER, null));
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Yes, null));
                buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.No, null));
                MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(Strings.QUESTIONNAIRE,
                                                                   questionnaireResult.Question,
                                                                   buttons.ToArray(),
                                                                   (i, y) =>
                                                                   {
                                                                       // Ask later stores nothing, so the same question is
                                                                       // offered again on a later day.
                                                                       if (i == 0) return; // Ask later
                                                                       using (var db = MNPlatform.Inst.CreateAppDBManager())
                                                                       {
                                                                           // Yes and No both store the ID, so this question is
                                                                           // not asked again.
                                                                           db.SaveSetting(TAG_QUESTIONID, questionnaireResult.QuestionID);
                                                                       }

                                                                       if (i != 1) return; // not Yes
                                                                       // The device ID is XML-encoded and appended as a
                                                                       // query parameter, giving URL + "?DeviceID=" +
                                                                       // encoded ID.
                                                                       MNPlatform.Inst.ExtraActionHelper.ShowWebSite(
                                                                           string.Format("{0}?DeviceID={1}", questionnaireResult.URL,
                                                                                         XmlHelper.EncodeString(MNPlatform.Inst.GetDeviceId())));
                                                                   });
            });
        }

        private static QuestionnaireResult ParseQuestionnaireResult(string soap)
        {
            XElement env = ParserBase.ParseBody(soap);

            // The first child of getQuestionaireResponse, in the tempuri namespace, is copied into
            // a new element that holds the question fields.
            XElement resultXml = new XElement(env
                .Element(XName.Get("getQuestionaireResponse",
                    "http://tempuri.org/"))
                .Elements().FirstOrDefault());

            // A result element with no content means no questionnaire is pending, and the caller
            // receives null.
            if (resultXml.IsEmpty)
                return null;

            // The explicit string cast yields null for a child element that is absent.
            string question = (string)resultXml.Element(XName.Get(TAG_QUESTION, NAME_SPACE));
            string questionid = (string)resultXml.Element(XName.Get(TAG_QUESTIONID, NAME_SPACE));
            string url = (string)resultXml.Element(XName.Get(TAG_URL, NAME_SPACE));

            return new QuestionnaireResult(questionid, question, url);
        }

        private static string CreateQuestionaireEnvelope(string deviceId, string laungage)
        {
            // The envelope is built as text: the device ID is XML-encoded, and the closing tags
            // for the getQuestionaire body come from CreateEnvelopeEnding.
            StringBuilder sb = new StringBuilder(@"<?xml version=""1.0"" encoding=""utf-8""?><soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Body><getQuestionaire xmlns=""http://tempuri.org/"">");
            sb.AppendFormat("<deviceID>{0}</deviceID>", XmlHelper.EncodeString(deviceId));
            sb.AppendFormat("<languageCode>{0}</languageCode>", laungage);

            sb.Append(NAVProtocolCallerBase.CreateEnvelopeEnding("getQuestionaire"));

            return sb.ToString();
        }

    }

    /// <summary>
    /// Holds the three values parsed from the service reply: ID, question text and page URL.
    /// </summary>
    public class QuestionnaireResult
    {
        public string QuestionID { get; set; }
        public string Question { get; set; }
        public string URL { get; set; }

        public QuestionnaireResult(string questionID, string question, string url)
        {
            QuestionID = questionID;
            Question = question;
            URL = url;
        }
    }
}
