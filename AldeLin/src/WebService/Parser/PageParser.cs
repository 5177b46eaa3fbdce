/*
 * Turns a page configuration answer into a SchemaItems<AldeLinPage>, choosing between SOAP XML
 * reading and JSON (OData) reading by a flag. On the XML path, ParserBase.ParseBody pulls out the
 * body element and the whole XDocument. ParserBase.GetResultElements then yields each AldeLinPage
 * element, and ParsePage maps its child elements by local name within one looked-up namespace. The
 * loop collects the pages in document order and notes whether the key page appeared. The JSON
 * path, for either a live stream or a stored file, is handed whole to ODataConfigItemParserHelper,
 * and GetConfigFileExtension supplies the extension matching each path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;

using Newtonsoft.Json;

using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;
using AldeLin.Utils;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Reads page definitions from a SOAP XML or JSON (OData) answer; the XML path insists on a
    /// page named AldeLinKey.
    /// </summary>
    public static class PageParser
    {
        /// <summary>
        /// Each TAG constant is a local element name only; ParsePage combines it with the namespace
        /// from ParserBase.GetPageXMLNamespace before looking it up.
        /// </summary>
        private const String TAG_NAME = "Name";
        private const String TAG_LOCALIZED_NAME = "LocalizedName";
        /// <summary>
        /// Page_Type is stored on the page as TypeName, as plain text with no check against known
        /// page types here.
        /// </summary>
        private const String TAG_PAGE_TYPE = "Page_Type";
        private const String TAG_DISPLAY_IN_MENU = "DisplayInMenu";
        private const String TAG_MENU_PICTURE_VERSION = "Menu_Picture_Version";
        /// <summary>
        /// Page_Insert, Page_Update and Page_Delete feed InsertAllowed, UpdateAllowed and
        /// DeleteAllowed as nullable booleans, so a missing element leaves null rather than false.
        /// </summary>
        private const String TAG_INSERT = "Page_Insert";
        private const String TAG_UPDATE = "Page_Update";
        private const String TAG_DELETE = "Page_Delete";
        private const String TAG_FIRST_LINE_FORMAT = "First_Line_Format";
        private const String TAG_SECOND_LINE_FORMAT = "Second_Line_Format";
        private const String TAG_RELATED_PAGE_NAME = "RelatedPageName";
        /// <summary>
        /// Same element name as TAG_MENU_PICTURE_VERSION; only that constant is read below.
        /// </summary>
        private const String TAG_PICTURE_VERSION = "Menu_Picture_Version";
        private const String TAG_CATEGORY_LOCALIZED_NAME = "CategoryLocalizedName";
        /// <summary>
        /// Order is read as text into OrderIndex, so a value like "10" is never checked for being a
        /// number by this parser.
        /// </summary>
        private const String TAG_ORDER = "Order";
        private const String TAG_DEFAULT_DRILL_DOWN = "Default_DrillDown";
        /// <summary>
        /// Check_for_Synchronization is read into the LastModifiedFieldName property, not a
        /// property named after the tag.
        /// </summary>
        private const String TAG_CHECK_FOR_SYNCHRONIZATION = "Check_for_Synchronization";
        private const String TAG_TABLE_NO = "Table_No";
        /// <summary>
        /// Public, unlike most tags here, so other code can name the Object_ID element; ParsePage
        /// reads it as a nullable Int32.
        /// </summary>
        public const String TAG_OBJECT_ID = "Object_ID";
        private const String TAG_DEFAULT_KEY_NO = "Default_Key_No";
        private const String TAG_DEFAULT_KEY_ASCENDING = "Default_Key_Ascending";
        private const String TAG_TABLETS_ONLY_DRILLDOWN = "Tablets_Only_DrillDown";
        private const String TAG_AUTO_REFRESH_ON_OPEN = "AutoRefreshOnOpen";
        private const String TAG_AUTO_REFRESH_CARD_ON_CHILD_UPDATE = "AutoRefreshCardOnChildUpdate";
        private const String TAG_AUTO_REFRESH_LIST_ON_CHILD_UPDATE = "AutoRefreshListOnChildUpdate";
        private const String TAG_AUTO_REFRESH_LIST_ON_UPDATE = "AutoRefreshListOnUpdate";
        private const String TAG_ON_OPEN_FUNCTION_NAME = "OnOpen_Function_Name";
        private const String TAG_ON_CLOSE_FUNCTION_NAME = "OnClose_Function_Name";
        private const String TAG_SKIP_ON_CLOSE_IF_DELETED = "SkipOnCloseIfDeleted";
        private const String TAG_TEMPORARY_OFFLINE_KEY = "Temporary_Offline_Key";
        private const String TAG_TEMPORARY_OFFLINE_KEY_SEPARATOR = "Temp_Offline_Key_Separator";
        private const String TAG_SHORT_PAGE_NAME = "ShortPageName";
        private const String TAG_TEMPLATE_VERSION = "Template_Version";
        private const String TAG_UPLOAD_INSERTION_OPERATION = "Upload_Insertion_Operation";
        private const String TAG_UPLOAD_DELETION_OPERATION = "Upload_Deletion_Operation";
        private const String TAG_JS_ONINSERT_DEFINED = "JS_OnInsert_Defined";
        private const String TAG_JS_ONDELETE_DEFINED = "JS_OnDelete_Defined";
        private const String TAG_JS_ONOPEN_DEFINED = "JS_OnOpen_Defined";
        private const String TAG_JS_ONCLOSE_DEFINED = "JS_OnClose_Defined";
        private const String TAG_SHOW_FILTER_PANEL_AUTO = "Show_Filter_Panel_Auto";
        private const String TAG_HIDE_CARD_REFRESH = "Hide_Card_Refresh";
        private const String TAG_HIDE_CARD_HIDE_FIELDS = "Hide_Card_Hide_Fields";
        private const String TAG_HIDE_CARD_FLOW_FILTERS = "Hide_Card_Flow_Filters";
        private const String TAG_HIDE_CARD_NAVIGATE = "Hide_Card_Navigate";
        private const String TAG_HIDE_LIST_SORT = "Hide_List_Sort";
        private const String TAG_HIDE_LIST_REFRESH = "Hide_List_Refresh";
        private const String TAG_HIDE_LIST_FILTER = "Hide_List_Filter";
        private const String TAG_HIDE_LIST_FLOW_FILTERS = "Hide_List_Flow_Filters";
        private const String TAG_HIDE_LIST_MULTI_SELECT = "Hide_List_Multi_Select";
        /// <summary>
        /// Hide_List_Hide_Filters lands in HideListShowHideFilters; the element name and the
        /// property name differ.
        /// </summary>
        private const String TAG_HIDE_LIST_HIDE_FILTERS = "Hide_List_Hide_Filters";
        private const String TAG_HIDE_LIST_FULL_SCREEN = "Hide_List_Full_Screen";
        private const String TAG_HIDE_MAIN_TITLE_NEW_PREFIX = "Hide_Main_Title_New_Prefix";
        private const String TAG_HIDE_CARD_TITLE_PREFIX = "Hide_Card_Title_Prefix";
        private const String TAG_HIDE_DRILLDOWN_TITLE_PREFIX = "Hide_Drilldown_Title_Prefix";
        /// <summary>
        /// Hide_Longer_Toolbar_Caption lands in HideLongerCaptionButton.
        /// </summary>
        private const String TAG_HIDE_LONGER_TOOLBAR_CAPTION = "Hide_Longer_Toolbar_Caption";
        private const String TAG_WORKFLOW_AUTO_NEXT_STAGE = "AutoNextStage";
        private const String TAG_WORKFLOW_BACK_NEXT_VISIBLE = "BackNextVisible";
        /// <summary>
        /// Stages and StageCodes are each read as one string; this parser does not split them into
        /// separate stages.
        /// </summary>
        private const String TAG_WORKFLOW_STAGE_TITLES = "Stages";
        private const String TAG_WORKFLOW_STAGE_CATEGORY_CODES = "StageCodes";
        /// <summary>
        /// RestartFromStage is stored as WorkflowRestartFromStageCode, as text.
        /// </summary>
        private const String TAG_WORKFLOW_RESTART_FROM_STAGE = "RestartFromStage";
        private const String TAG_WORKFLOW_STAGINGBEHAVIOR = "StagingBehavior";
        /// <summary>
        /// ChunkSize is read as a nullable int, so text such as "abc" or "1.5" throws and fails the
        /// whole page list.
        /// </summary>
        private const String TAG_CHUNK_SIZE = "ChunkSize";
        private const String TAG_SHOW_SOURCE_FIELD_NAME = "ShowSourceFieldName";
        private const String TAG_MAIN_MENU_ACTION = "MainMenuAction";
        private const String TAG_HIDE_CARD_DRILLDOWN = "Hide_Card_DrillDown";
        private const String TAG_REPORT_SERVICE_NAME = "ReportServiceName";
        private const String TAG_LIST_DISPLAY_LIMIT = "ListDisplayLimit";
        /// <summary>
        /// PageStyleId is kept as a string in StyleId, with no numeric conversion.
        /// </summary>
        private const String TAG_STYLE_ID = "PageStyleId";
        /// <summary>
        /// The six position tags, TopLeft through BottomRight, each fill the matching
        /// GridTextFormat property as raw text.
        /// </summary>
        private const String TAG_TOP_LEFT = "TopLeft";
        private const String TAG_TOP_RIGHT = "TopRight";
        private const String TAG_MIDDLE_LEFT = "MiddleLeft";
        private const String TAG_MIDDLE_RIGHT = "MiddleRight";
        private const String TAG_BOTTOM_LEFT = "BottomLeft";
        private const String TAG_BOTTOM_RIGHT = "BottomRight";
        private const String TAG_IS_READ_STATE_TRACKING_ENABLED = "IsReadStateTrackingEnabled";

        /// <summary>
        /// Matches the parse path: OData answers are kept as json, SOAP answers as xml.
        /// </summary>
        public static String GetConfigFileExtension(bool isOData)
        {
            if (isOData)
            {
                return "json";
            }
            else
            {
                return "xml";
            }
        }

        /// <summary>
        /// The AldeLinKey check and the InvalidSOAPException wrapping exist only on the XML branch;
        /// the JSON branch is handed entirely to ODataConfigItemParserHelper.
        /// </summary>
        public static SchemaItems<AldeLinPage> Parse(StreamReader reader, bool isOData)
        {
            if (isOData)
            {
                return ParseJson(reader);
            }
            else
            {
                return Parse(reader);
            }
        }

        /// <summary>
        /// An answer with no AldeLinPage elements at all still reaches the key check with the flag
        /// false. It therefore throws instead of returning an empty list.
        /// </summary>
        public static SchemaItems<AldeLinPage> Parse(StreamReader reader)
        {
            // Pages keep their document order, and two pages with the same Name are both kept;
            // nothing is merged or removed.
            List<AldeLinPage> objects = new List<AldeLinPage>();
            // ParseBody fills this through its out parameter; it must stay in scope so the
            // XDocSaver below can be built from it.
            XDocument document;
            // Body extraction runs outside the try, so its exceptions are not wrapped in
            // InvalidSOAPException.
            XElement bodyElement = ParserBase.ParseBody(reader, out document);

            try
            {
                // Once set, the flag is never cleared, so the position of the key page among the
                // others does not matter.
                Boolean containsKeyPage = false;
                foreach (XElement currentPageElement in ParserBase.GetResultElements("AldeLinPage", bodyElement))
                {
                    // If ParsePage throws for one element, for example on a Page_Insert of "yes",
                    // no pages are returned; the catch below turns it into InvalidSOAPException.
                    AldeLinPage currentPage = ParsePage(currentPageElement);

                    // ParsePage always builds a new object, so in practice every parsed element
                    // passes this test.
                    if (currentPage != null)
                    {
                        // The name comparison is ordinal and case-sensitive; a page named
                        // "aldelinkey" does not count.
                        if (currentPage.Name == "AldeLinKey")
                        {
                            // Several pages named AldeLinKey are all accepted, since the flag only
                            // records that at least one was seen.
                            containsKeyPage = true;
                        }

                        // The key page is added like any other page rather than being held apart
                        // from the list.
                        objects.Add(currentPage);
                    }
                }

                // A page list without AldeLinKey is rejected outright, even when every other
                // page parsed.
                if(!containsKeyPage)
                {
                    // This ConfigurationException is thrown inside the try, so the caller receives
                    // it wrapped in InvalidSOAPException.
                    throw new ConfigurationException(String.Format("Pages xml does not contain {0} page. ", "AldeLinKey"));
                }

                // The saver receives the whole parsed document, including elements that ParsePage
                // never reads, while the list holds only the mapped properties.
                return new SchemaItems<AldeLinPage>(objects, new XDocSaver(document));
            }
            catch (Exception ex)
            {
                // The original error stays available as the inner exception, which is the only way
                // a caller can tell a missing key page from a malformed field value.
                throw new InvalidSOAPException(ex);
            }
        }

        /// <summary>
        /// Almost every field is a nullable or string cast, so an absent element yields null
        /// instead of an error; text that is present but does not convert to the nullable boolean
        /// or integer type throws and fails the whole page list.
        /// </summary>
        private static AldeLinPage ParsePage(XElement item)
        {
            // The namespace is looked up by the AldeLinPage name, so every field is matched in
            // that namespace only; an element in any other namespace reads as absent.
            String ns = ParserBase.GetPageXMLNamespace("AldeLinPage");
            // Casts follow the XElement explicit conversions. With <Page_Insert>true</Page_Insert>
            // the value is true, and with "1" it is also true. With no element it is null, and
            // with "yes" the cast throws. Numeric fields work the same way:
            // <Table_No>18</Table_No> gives 18. An empty <Table_No/> is present but has no digits,
            // so it throws rather than giving null. A string field on an empty element gives ""
            // rather than null.
            return new AldeLinPage()
            {
                Name = (String)item.Element(XName.Get(TAG_NAME, ns)),
                LocalizedName = (String)item.Element(XName.Get(TAG_LOCALIZED_NAME, ns)),
                TypeName = (String)item.Element(XName.Get(TAG_PAGE_TYPE, ns)),
                DisplayInMenu = (Boolean?)item.Element(XName.Get(TAG_DISPLAY_IN_MENU, ns)),
                FirstLineFormat = (String)item.Element(XName.Get(TAG_FIRST_LINE_FORMAT, ns)),
                SecondLineFormat = (String)item.Element(XName.Get(TAG_SECOND_LINE_FORMAT, ns)),
                RelatedPageName = (String)item.Element(XName.Get(TAG_RELATED_PAGE_NAME, ns)),
                MenuPictureVersion = (Int32?)item.Element(XName.Get(TAG_MENU_PICTURE_VERSION, ns)),
                InsertAllowed = (Boolean?)item.Element(XName.Get(TAG_INSERT, ns)),
                UpdateAllowed = (Boolean?)item.Element(XName.Get(TAG_UPDATE, ns)),
                DeleteAllowed = (Boolean?)item.Element(XName.Get(TAG_DELETE, ns)),
                CategoryLocalizedName = (String)item.Element(XName.Get(TAG_CATEGORY_LOCALIZED_NAME, ns)),
                OrderIndex = (String)item.Element(XName.Get(TAG_ORDER, ns)),
                DefaultDrillDown = (String)item.Element(XName.Get(TAG_DEFAULT_DRILL_DOWN, ns)),
                LastModifiedFieldName = (String)item.Element(XName.Get(TAG_CHECK_FOR_SYNCHRONIZATION, ns)),
                TableNo = (Int32?)item.Element(XName.Get(TAG_TABLE_NO, ns)),
                ObjectID = (Int32?)item.Element(XName.Get(TAG_OBJECT_ID, ns)),
                DefaultKeyNo = (Int32?)item.Element(XName.Get(TAG_DEFAULT_KEY_NO, ns)),
                DefaultKeyAscending = (Boolean?)item.Element(XName.Get(TAG_DEFAULT_KEY_ASCENDING, ns)),
                TabletsOnlyDrillDown = (Boolean?)item.Element(XName.Get(TAG_TABLETS_ONLY_DRILLDOWN, ns)),
                AutoRefreshOnOpen = (Boolean?)item.Element(XName.Get(TAG_AUTO_REFRESH_ON_OPEN, ns)),
                AutoRefreshCardOnChildUpdate = (Boolean?)item.Element(XName.Get(TAG_AUTO_REFRESH_CARD_ON_CHILD_UPDATE, ns)),
                AutoRefreshListOnChildUpdate = (Boolean?)item.Element(XName.Get(TAG_AUTO_REFRESH_LIST_ON_CHILD_UPDATE, ns)),
                AutoRefreshListOnUpdate = (Boolean?)item.Element(XName.Get(TAG_AUTO_REFRESH_LIST_ON_UPDATE, ns)),
                OnOpenFunctionName = (String)item.Element(XName.Get(TAG_ON_OPEN_FUNCTION_NAME, ns)),
                OnCloseFunctionName = (String)item.Element(XName.Get(TAG_ON_CLOSE_FUNCTION_NAME, ns)),
                SkipOnCloseIfDeleted = (Boolean?)item.Element(XName.Get(TAG_SKIP_ON_CLOSE_IF_DELETED, ns)),
                TemplateVersion = (Int32?)item.Element(XName.Get(TAG_TEMPLATE_VERSION, ns)),
                UploadInsertionOperation = (Boolean?)item.Element(XName.Get(TAG_UPLOAD_INSERTION_OPERATION, ns)),
                UploadDeletionOperation = (Boolean?)item.Element(XName.Get(TAG_UPLOAD_DELETION_OPERATION, ns)),
                TemporaryOfflineKeyFieldName = (String)item.Element(XName.Get(TAG_TEMPORARY_OFFLINE_KEY, ns)),
                TemporaryOfflineKeySeparator = (String)item.Element(XName.Get(TAG_TEMPORARY_OFFLINE_KEY_SEPARATOR, ns)),
                ShortPageName = (String)item.Element(XName.Get(TAG_SHORT_PAGE_NAME, ns)),
                JSOnInsertDefined = (Boolean?)item.Element(XName.Get(TAG_JS_ONINSERT_DEFINED, ns)),
                JSOnDeleteDefined = (Boolean?)item.Element(XName.Get(TAG_JS_ONDELETE_DEFINED, ns)),
                JSOnOpenDefined = (Boolean?)item.Element(XName.Get(TAG_JS_ONOPEN_DEFINED, ns)),
                JSOnCloseDefined = (Boolean?)item.Element(XName.Get(TAG_JS_ONCLOSE_DEFINED, ns)),
                ShowFilterPanelAuto = (Boolean?)item.Element(XName.Get(TAG_SHOW_FILTER_PANEL_AUTO, ns)),
                HideCardRefresh = (Boolean?)item.Element(XName.Get(TAG_HIDE_CARD_REFRESH, ns)),
                HideCardHideFields = (Boolean?)item.Element(XName.Get(TAG_HIDE_CARD_HIDE_FIELDS, ns)),
                HideCardFlowFilters = (Boolean?)item.Element(XName.Get(TAG_HIDE_CARD_FLOW_FILTERS, ns)),
                HideCardNavigate = (Boolean?)item.Element(XName.Get(TAG_HIDE_CARD_NAVIGATE, ns)),
                HideListSort = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_SORT, ns)),
                HideListRefresh = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_REFRESH, ns)),
                HideListFilter = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_FILTER, ns)),
                HideListFlowFilters = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_FLOW_FILTERS, ns)),
                HideMultiSelect = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_MULTI_SELECT, ns)),
                HideMainTitleNewPrefix = (Boolean?)item.Element(XName.Get(TAG_HIDE_MAIN_TITLE_NEW_PREFIX, ns)),
                HideCardTitlePrefix = (Boolean?)item.Element(XName.Get(TAG_HIDE_CARD_TITLE_PREFIX, ns)),
                HideDrilldownTitlePrefix = (Boolean?)item.Element(XName.Get(TAG_HIDE_DRILLDOWN_TITLE_PREFIX, ns)),
                WorkflowAutoNextStage = (Boolean?)item.Element(XName.Get(TAG_WORKFLOW_AUTO_NEXT_STAGE, ns)),
                WorkflowBackNextVisible = (Boolean?)item.Element(XName.Get(TAG_WORKFLOW_BACK_NEXT_VISIBLE, ns)),
                WorkflowStageTitles = (String)item.Element(XName.Get(TAG_WORKFLOW_STAGE_TITLES, ns)),
                ChunkSize = (int?)item.Element(XName.Get(TAG_CHUNK_SIZE, ns)),
                WorkflowStageCodes = (String)item.Element(XName.Get(TAG_WORKFLOW_STAGE_CATEGORY_CODES, ns)),
                WorkflowRestartFromStageCode = (String)item.Element(XName.Get(TAG_WORKFLOW_RESTART_FROM_STAGE, ns)),
                ShowSourceFieldName = (Boolean?)item.Element(XName.Get(TAG_SHOW_SOURCE_FIELD_NAME, ns)),
                MainMenuActionName = (String)item.Element(XName.Get(TAG_MAIN_MENU_ACTION, ns)),
                HideCardDrillDown = (Boolean?)item.Element(XName.Get(TAG_HIDE_CARD_DRILLDOWN, ns)),
                ReportServiceName = (String)item.Element(XName.Get(TAG_REPORT_SERVICE_NAME, ns)),
                HideListShowHideFilters = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_HIDE_FILTERS, ns)),
                ListDisplayLimit = (Int32?)item.Element(XName.Get(TAG_LIST_DISPLAY_LIMIT, ns)),
                StyleId = (String)item.Element(XName.Get(TAG_STYLE_ID, ns)),
                TopLeftGridTextFormat = (String)item.Element(XName.Get(TAG_TOP_LEFT, ns)),
                TopRightGridTextFormat = (String)item.Element(XName.Get(TAG_TOP_RIGHT, ns)),
                MiddleLeftGridTextFormat = (String)item.Element(XName.Get(TAG_MIDDLE_LEFT, ns)),
                MiddleRightGridTextFormat = (String)item.Element(XName.Get(TAG_MIDDLE_RIGHT, ns)),
                BottomLeftGridTextFormat = (String)item.Element(XName.Get(TAG_BOTTOM_LEFT, ns)),
                BottomRightGridTextFormat = (String)item.Element(XName.Get(TAG_BOTTOM_RIGHT, ns)),
                HideListFullScreen = (Boolean?)item.Element(XName.Get(TAG_HIDE_LIST_FULL_SCREEN, ns)),
                HideLongerCaptionButton = (Boolean?)item.Element(XName.Get(TAG_HIDE_LONGER_TOOLBAR_CAPTION, ns)),
                IsReadStateTrackingEnabled = (bool?)item.Element(XName.Get(TAG_IS_READ_STATE_TRACKING_ENABLED, ns)),
                WorkflowStagingBehavior = (String)item.Element(XName.Get(TAG_WORKFLOW_STAGINGBEHAVIOR, ns))
            };
        }

        /// <summary>
        /// Reads a stored JSON configuration from a file path instead of a live answer.
        /// </summary>
        public static SchemaItems<AldeLinPage> ParseJson(String path)
        {
            // Used for an answer already stored as a file, whose extension would be json per
            // GetConfigFileExtension; no AldeLinKey check is applied here.
            return ODataConfigItemParserHelper.Parse<AldeLinPage>(path);
        }

        /// <summary>
        /// Stream counterpart of the path overload, chosen by Parse when the isOData flag is true.
        /// </summary>
        public static SchemaItems<AldeLinPage> ParseJson(StreamReader reader)
        {
            // The reader is passed straight through; the helper does all of the reading and builds
            // the SchemaItems.
            return ODataConfigItemParserHelper.Parse<AldeLinPage>(reader);
        }
    }
}
