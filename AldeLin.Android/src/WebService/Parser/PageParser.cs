/*
 * Converts a SOAP response stream into a SchemaItems collection of AldeLinPage definitions plus
 * the parsed XDocument. Parse gets the body element and document from ParserBase, walks the result
 * elements and calls ParsePage for each one. ParsePage reads each configured child tag in the
 * AldeLinPage namespace and maps it onto one property of a new page. Optional values are read
 * through nullable casts, so an absent tag leaves its property null. Any failure inside the loop
 * is rethrown as InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public static class PageParser
    {
        #region constants

        /// <summary>
        /// Element names in the page schema. ParsePage combines each one with the page namespace,
        /// so a constant must match the tag's spelling and case exactly, or the property stays
        /// null.
        /// </summary>
        const String TAG_NAME = "Name";
        const String TAG_LOCALIZED_NAME = "LocalizedName";
        const String TAG_PAGE_TYPE = "Page_Type";
        const String TAG_DISPLAY_IN_MENU = "DisplayInMenu";
        /// <summary>
        /// TAG_MENU_PICTURE_VERSION and TAG_PICTURE_VERSION hold the same tag name; ParsePage reads
        /// MenuPictureVersion through TAG_PICTURE_VERSION.
        /// </summary>
        const String TAG_MENU_PICTURE_VERSION = "Menu_Picture_Version";
        const String TAG_INSERT = "Page_Insert";
        const String TAG_UPDATE = "Page_Update";
        const String TAG_DELETE = "Page_Delete";
        const String TAG_FIRST_LINE_FORMAT = "First_Line_Format";
        const String TAG_SECOND_LINE_FORMAT = "Second_Line_Format";
        const String TAG_RELATED_PAGE_NAME = "RelatedPageName";
        const String TAG_PICTURE_VERSION = "Menu_Picture_Version";
        const String TAG_CATEGORY_LOCALIZED_NAME = "CategoryLocalizedName";
        const String TAG_ORDER = "Order";
        const String TAG_DEFAULT_DRILL_DOWN = "Default_DrillDown";
        /// <summary>
        /// The Check_for_Synchronization value is read as a string into LastModifiedFieldName, not
        /// as a flag.
        /// </summary>
        const String TAG_CHECK_FOR_SYNCHRONIZATION = "Check_for_Synchronization";
        const String TAG_TABLE_NO = "Table_No";
        /// <summary>
        /// This is the only public tag constant, so code outside this parser can refer to the
        /// Object_ID element by the same name.
        /// </summary>
        public const String TAG_OBJECT_ID = "Object_ID";
        const String TAG_DEFAULT_KEY_NO = "Default_Key_No";
        const String TAG_DEFAULT_KEY_ASCENDING = "Default_Key_Ascending";
        const String TAG_TABLETS_ONLY_DRILLDOWN = "Tablets_Only_DrillDown";
        const String TAG_AUTO_REFRESH_ON_OPEN = "AutoRefreshOnOpen";
        const String TAG_ON_OPEN_FUNCTION_NAME = "OnOpen_Function_Name";
        const String TAG_ON_CLOSE_FUNCTION_NAME = "OnClose_Function_Name";
        /// <summary>
        /// The offline key field name and its separator are both stored as raw strings, with no
        /// splitting or validation here.
        /// </summary>
        const String TAG_TEMPORARY_OFFLINE_KEY = "Temporary_Offline_Key";
        const String TAG_TEMPORARY_OFFLINE_KEY_SEPARATOR = "Temp_Offline_Key_Separator";
        const String TAG_SHORT_PAGE_NAME = "ShortPageName";
        const String TAG_TEMPLATE_VERSION = "Template_Version";
        const String TAG_UPLOAD_INSERTION_OPERATION = "Upload_Insertion_Operation";
        const String TAG_UPLOAD_DELETION_OPERATION = "Upload_Deletion_Operation";
        /// <summary>
        /// The four JS_*_Defined tags are read only as bool? flags; no script text is taken from
        /// the page element.
        /// </summary>
        const String TAG_JS_ONINSERT_DEFINED = "JS_OnInsert_Defined";
        const String TAG_JS_ONDELETE_DEFINED = "JS_OnDelete_Defined";
        const String TAG_JS_ONOPEN_DEFINED = "JS_OnOpen_Defined";
        const String TAG_JS_ONCLOSE_DEFINED = "JS_OnClose_Defined";

        /// <summary>
        /// Display switches from here down are read as bool?, so each one ends up true, false, or
        /// null when its tag is missing.
        /// </summary>
        private const string TAG_SHOW_FILTER_PANEL_AUTO = "Show_Filter_Panel_Auto";

        /// <summary>
        /// The Hide_* tags map one-to-one onto Hide* properties of the page; an absent tag gives
        /// null, which is distinct from an explicit false.
        /// </summary>
        private const string TAG_HIDE_CARD_REFRESH = "Hide_Card_Refresh";
        private const string TAG_HIDE_CARD_HIDE_FIELDS = "Hide_Card_Hide_Fields";
        private const string TAG_HIDE_CARD_FLOW_FILTERS = "Hide_Card_Flow_Filters";
        private const string TAG_HIDE_CARD_NAVIGATE = "Hide_Card_Navigate";

        private const string TAG_HIDE_LIST_SORT = "Hide_List_Sort";
        private const string TAG_HIDE_LIST_REFRESH = "Hide_List_Refresh";
        private const string TAG_HIDE_LIST_FILTER = "Hide_List_Filter";
        private const string TAG_HIDE_LIST_FLOW_FILTERS = "Hide_List_Flow_Filters";

        private const string TAG_HIDE_MAIN_TITLE_NEW_PREFIX = "Hide_Main_Title_New_Prefix";
        private const string TAG_HIDE_CARD_TITLE_PREFIX = "Hide_Card_Title_Prefix";
        private const string TAG_HIDE_DRILLDOWN_TITLE_PREFIX = "Hide_Drilldown_Title_Prefix";
        private const string TAG_WORKFLOW_AUTO_NEXT_STAGE = "AutoNextStage";
        private const string TAG_WORKFLOW_BACK_NEXT_VISIBLE = "BackNextVisible";
        /// <summary>
        /// Stages and StageCodes are each stored as one whole string, and this parser does not
        /// split them.
        /// </summary>
        private const string TAG_WORKFLOW_STAGE_TITLES = "Stages";
        private const string TAG_WORKFLOW_STAGE_CATEGORY_CODES = "StageCodes";
        private const string TAG_WORKFLOW_RESTART_FROM_STAGE = "RestartFromStage";

        /// <summary>
        /// ChunkSize is read as int?, so a non-numeric value throws during the cast and fails the
        /// whole page response.
        /// </summary>
        private const string TAG_CHUNK_SIZE = "ChunkSize";

        private const string TAG_SHOW_SOURCE_FIELD_NAME = "ShowSourceFieldName";

        private const string TAG_MAIN_MENU_ACTION = "MainMenuAction";

        #endregion constants

        /// <summary>
        /// The returned SchemaItems carries the root document as well as the page list, so callers
        /// get both from a single read of the stream.
        /// </summary>
        public static SchemaItems<AldeLinPage> Parse(StreamReader reader)
        {
            List<AldeLinPage> res = new List<AldeLinPage>();

            XDocument root;
            // ParseBody is called outside the try, so its exceptions are not wrapped in
            // InvalidSOAPException here.
            XElement element = ParserBase.ParseBody(reader, out root);

            try
            {
                // Only "AldeLinPage" result elements are read; any other element in the body is
                // skipped.
                foreach (XElement xml in ParserBase.GetResultElements("AldeLinPage", element))
                {
                    AldeLinPage item = ParsePage(xml);
                    // Null results are skipped, so the list holds only parsed pages.
                    if (item != null)
                    {
                        res.Add(item);
                    }
                }

                // An empty list is still returned rather than null, for example when the body
                // holds no AldeLinPage elements.
                return new SchemaItems<AldeLinPage>(res, root);
            }
            catch (Exception ex)
            {
                // One bad value in any page discards all pages parsed so far, and the failure
                // surfaces as InvalidSOAPException.
                throw new InvalidSOAPException(ex);
            }
        }

        private static AldeLinPage ParsePage(XElement item)
        {
            // The namespace comes from ParserBase for the AldeLinPage name and is shared by every
            // lookup below; a tag in another namespace reads as absent.
            string xns = ParserBase.GetPageXMLNamespace("AldeLinPage");
            // XElement's explicit casts to string, bool? and int? return null for a missing
            // element, but a present malformed value throws. For example,
            // <Page_Insert>true</Page_Insert> sets InsertAllowed to true, <Order>10</Order> sets
            // OrderIndex to the text "10", and <Table_No>abc</Table_No> throws and ends the whole
            // parse.
            AldeLinPage page = new AldeLinPage
                {
                    Name = (string) item.Element(XName.Get(TAG_NAME, xns)),
                    LocalizedName = (string) item.Element(XName.Get(TAG_LOCALIZED_NAME, xns)),
                    TypeName = (string) item.Element(XName.Get(TAG_PAGE_TYPE, xns)),
                    DisplayInMenu = (bool?) item.Element(XName.Get(TAG_DISPLAY_IN_MENU, xns)),
                    FirstLineFormat = (string) item.Element(XName.Get(TAG_FIRST_LINE_FORMAT, xns)),
                    SecondLineFormat = (string) item.Element(XName.Get(TAG_SECOND_LINE_FORMAT, xns)),
                    RelatedPageName = (string) item.Element(XName.Get(TAG_RELATED_PAGE_NAME, xns)),
                    MenuPictureVersion = (int?) item.Element(XName.Get(TAG_PICTURE_VERSION, xns)),
                    InsertAllowed = (bool?) item.Element(XName.Get(TAG_INSERT, xns)),
                    UpdateAllowed = (bool?) item.Element(XName.Get(TAG_UPDATE, xns)),
                    DeleteAllowed = (bool?) item.Element(XName.Get(TAG_DELETE, xns)),
                    CategoryLocalizedName = (string) item.Element(XName.Get(TAG_CATEGORY_LOCALIZED_NAME, xns)),
                    OrderIndex = (string) item.Element(XName.Get(TAG_ORDER, xns)),
                    DefaultDrillDown = (string) item.Element(XName.Get(TAG_DEFAULT_DRILL_DOWN, xns)),
                    LastModifiedFieldName = (string) item.Element(XName.Get(TAG_CHECK_FOR_SYNCHRONIZATION, xns)),
                    TableNo = (int?) item.Element(XName.Get(TAG_TABLE_NO, xns)),
                    ObjectID = (int?) item.Element(XName.Get(TAG_OBJECT_ID, xns)),
                    DefaultKeyNo = (int?) item.Element(XName.Get(TAG_DEFAULT_KEY_NO, xns)),
                    DefaultKeyAscending = (bool?) item.Element(XName.Get(TAG_DEFAULT_KEY_ASCENDING, xns)),
                    TabletsOnlyDrillDown = (bool?) item.Element(XName.Get(TAG_TABLETS_ONLY_DRILLDOWN, xns)),
                    AutoRefreshOnOpen = (bool?) item.Element(XName.Get(TAG_AUTO_REFRESH_ON_OPEN, xns)),
                    OnOpenFunctionName = (string) item.Element(XName.Get(TAG_ON_OPEN_FUNCTION_NAME, xns)),
                    OnCloseFunctionName = (string) item.Element(XName.Get(TAG_ON_CLOSE_FUNCTION_NAME, xns)),
                    TemplateVersion = (int?) item.Element(XName.Get(TAG_TEMPLATE_VERSION, xns)),
                    UploadInsertionOperation = (bool?) item.Element(XName.Get(TAG_UPLOAD_INSERTION_OPERATION, xns)),
                    UploadDeletionOperation = (bool?) item.Element(XName.Get(TAG_UPLOAD_DELETION_OPERATION, xns)),
                    TemporaryOfflineKeyFieldName = (string) item.Element(XName.Get(TAG_TEMPORARY_OFFLINE_KEY, xns)),
                    TemporaryOfflineKeySeparator = (string) item.Element(XName.Get(TAG_TEMPORARY_OFFLINE_KEY_SEPARATOR, xns)),
                    ShortPageName = (string ) item.Element(XName.Get(TAG_SHORT_PAGE_NAME, xns)),
                    JSOnInsertDefined = (bool?)item.Element(XName.Get(TAG_JS_ONINSERT_DEFINED, xns)),
                    JSOnDeleteDefined = (bool?)item.Element(XName.Get(TAG_JS_ONDELETE_DEFINED, xns)),
                    JSOnOpenDefined = (bool?)item.Element(XName.Get(TAG_JS_ONOPEN_DEFINED, xns)),
                    JSOnCloseDefined = (bool?)item.Element(XName.Get(TAG_JS_ONCLOSE_DEFINED, xns)),

                    
                    ShowFilterPanelAuto = (bool?) item.Element(XName.Get(TAG_SHOW_FILTER_PANEL_AUTO, xns)),
                    HideCardRefresh = (bool?) item.Element(XName.Get(TAG_HIDE_CARD_REFRESH, xns)),
                    HideCardHideFields = (bool?) item.Element(XName.Get(TAG_HIDE_CARD_HIDE_FIELDS, xns)),
                    HideCardFlowFilters = (bool?) item.Element(XName.Get(TAG_HIDE_CARD_FLOW_FILTERS, xns)),
                    HideCardNavigate = (bool?) item.Element(XName.Get(TAG_HIDE_CARD_NAVIGATE, xns)),
                    HideListSort = (bool?) item.Element(XName.Get(TAG_HIDE_LIST_SORT, xns)),
                    HideListRefresh = (bool?) item.Element(XName.Get(TAG_HIDE_LIST_REFRESH, xns)),
                    HideListFilter = (bool?) item.Element(XName.Get(TAG_HIDE_LIST_FILTER, xns)),
                    HideListFlowFilters = (bool?) item.Element(XName.Get(TAG_HIDE_LIST_FLOW_FILTERS, xns)),
                    HideMainTitleNewPrefix = (bool?) item.Element(XName.Get(TAG_HIDE_MAIN_TITLE_NEW_PREFIX, xns)),
                    HideCardTitlePrefix = (bool?) item.Element(XName.Get(TAG_HIDE_CARD_TITLE_PREFIX, xns)),
                    HideDrilldownTitlePrefix = (bool?) item.Element(XName.Get(TAG_HIDE_DRILLDOWN_TITLE_PREFIX, xns)),
                    WorkflowAutoNextStage = (bool?) item.Element(XName.Get(TAG_WORKFLOW_AUTO_NEXT_STAGE, xns)),
                    WorkflowBackNextVisible = (bool?) item.Element(XName.Get(TAG_WORKFLOW_BACK_NEXT_VISIBLE, xns)),
                    WorkflowStageTitles = (string) item.Element(XName.Get(TAG_WORKFLOW_STAGE_TITLES, xns)),
                    ChunkSize = (int?) item.Element(XName.Get(TAG_CHUNK_SIZE, xns)),
                    WorkflowStageCodes = (string)item.Element(XName.Get(TAG_WORKFLOW_STAGE_CATEGORY_CODES, xns)),
                    WorkflowRestartFromStageCode = (string) item.Element(XName.Get(TAG_WORKFLOW_RESTART_FROM_STAGE, xns)),
                    ShowSourceFieldName = (bool?) item.Element(XName.Get(TAG_SHOW_SOURCE_FIELD_NAME, xns)),
                    MainMenuActionName = (string) item.Element(XName.Get(TAG_MAIN_MENU_ACTION, xns))
                };
            // The page is returned as read, so a missing Name tag simply leaves Name null.
            return page;
        }
    }
}
