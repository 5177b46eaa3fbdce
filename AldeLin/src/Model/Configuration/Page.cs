using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.AldeLinConfiguration;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// One configured page as the client uses it. It is built from the AldeLinPage record sent by
    /// the server; SchemaHandler then adds its fields, page operations, page filters, relations,
    /// field groups and workflow stages.
    /// </summary>
    public class Page
    {
        /// <summary>
        /// The page that holds the keys of the configuration.
        /// </summary>
        public const string ALDELIN_KEY_PAGE_NAME = "AldeLinKey";

        private Dictionary<string, Field> _FieldsByName = new Dictionary<string, Field>();

        /// <summary>
        /// A page that exists only by name, such as the fixed pages the web service callers use.
        /// </summary>
        public Page(string name)
        {
            Name = name;
            Order = string.Empty;
            TextFormats = new TextFormats { FirstLine = string.Empty, SecondLine = string.Empty };
            Fields = new List<Field>();
            FieldGroups = new List<GroupOfFields>();
            Operations = new List<Operation>();
            Filters = new List<Filter>();
        }

        /// <summary>
        /// Values the server omitted take the defaults of the page: false, zero, or an empty
        /// line format.
        /// </summary>
        public Page(AldeLinPage aldeLinPage)
            : this(aldeLinPage.Name)
        {
            LocalizedName = aldeLinPage.LocalizedName;
            // Type names are matched like the field enums: without underscores and ignoring case.
            Type = string.IsNullOrEmpty(aldeLinPage.TypeName) ? PageType.None :
                (PageType)Enum.Parse(typeof(PageType), aldeLinPage.TypeName.Replace("_", ""), true);
            DisplayInMenu = aldeLinPage.DisplayInMenu.GetValueOrDefault();
            MenuPictureVersion = aldeLinPage.MenuPictureVersion.GetValueOrDefault();
            InsertAllowed = aldeLinPage.InsertAllowed.GetValueOrDefault();
            UpdateAllowed = aldeLinPage.UpdateAllowed.GetValueOrDefault();
            DeleteAllowed = aldeLinPage.DeleteAllowed.GetValueOrDefault();
            CategoryLocalizedName = aldeLinPage.CategoryLocalizedName;
            Order = aldeLinPage.OrderIndex ?? string.Empty;
            DefaultDrillDown = aldeLinPage.DefaultDrillDown;
            TableNo = aldeLinPage.TableNo.GetValueOrDefault();
            ObjectID = aldeLinPage.ObjectID.GetValueOrDefault();
            DefaultKeyNo = aldeLinPage.DefaultKeyNo.GetValueOrDefault();
            DefaultKeyAscending = aldeLinPage.DefaultKeyAscending.GetValueOrDefault();
            Tablets_Only_DrillDown = aldeLinPage.TabletsOnlyDrillDown.GetValueOrDefault();
            AutoRefreshOnOpen = aldeLinPage.AutoRefreshOnOpen.GetValueOrDefault();
            AutoRefreshCardOnChildUpdate = aldeLinPage.AutoRefreshCardOnChildUpdate.GetValueOrDefault();
            AutoRefreshListOnChildUpdate = aldeLinPage.AutoRefreshListOnChildUpdate.GetValueOrDefault();
            AutoRefreshListOnUpdate = aldeLinPage.AutoRefreshListOnUpdate.GetValueOrDefault();
            OnOpenFunctionName = aldeLinPage.OnOpenFunctionName;
            OnCloseFunctionName = aldeLinPage.OnCloseFunctionName;
            SkipOnCloseIfDeleted = aldeLinPage.SkipOnCloseIfDeleted.GetValueOrDefault();
            TemplateVersion = aldeLinPage.TemplateVersion.GetValueOrDefault();
            UploadInsertionOperation = aldeLinPage.UploadInsertionOperation.GetValueOrDefault();
            UploadDeletionOperation = aldeLinPage.UploadDeletionOperation.GetValueOrDefault();
            TemporaryOfflineKeyFieldName = aldeLinPage.TemporaryOfflineKeyFieldName;
            TemporaryOfflineKeySeparator = aldeLinPage.TemporaryOfflineKeySeparator ?? string.Empty;
            JSOnCloseDefined = aldeLinPage.JSOnCloseDefined.GetValueOrDefault();
            HideCardRefresh = aldeLinPage.HideCardRefresh.GetValueOrDefault();
            HideCardHideFields = aldeLinPage.HideCardHideFields.GetValueOrDefault();
            HideCardFlowFilters = aldeLinPage.HideCardFlowFilters.GetValueOrDefault();
            HideCardNavigate = aldeLinPage.HideCardNavigate.GetValueOrDefault();
            HideCardTitlePrefix = aldeLinPage.HideCardTitlePrefix.GetValueOrDefault();
            HideDrilldownTitlePrefix = aldeLinPage.HideDrilldownTitlePrefix.GetValueOrDefault();
            HideDrillDownCard = aldeLinPage.HideCardDrillDown.GetValueOrDefault();
            HideLongerCaptionButton = aldeLinPage.HideLongerCaptionButton.GetValueOrDefault();
            HideListRefresh = aldeLinPage.HideListRefresh.GetValueOrDefault();
            HideMainTitleNewPrefix = aldeLinPage.HideMainTitleNewPrefix.GetValueOrDefault();
            IsReadStateTrackingEnabled = aldeLinPage.IsReadStateTrackingEnabled.GetValueOrDefault();
            if (!string.IsNullOrEmpty(aldeLinPage.MainMenuActionName))
                MainMenuAction = (MainMenuAction)Enum.Parse(typeof(MainMenuAction), aldeLinPage.MainMenuActionName.Replace("_", ""), true);
            WorkflowAutoNextStage = aldeLinPage.WorkflowAutoNextStage.GetValueOrDefault();
            WorkflowBackNextVisible = aldeLinPage.WorkflowBackNextVisible.GetValueOrDefault();
            WorkflowRestartFromCategoryCode = aldeLinPage.WorkflowRestartFromStageCode;
            // Without a staging behaviour from the server the workflow stages apply as standard.
            WorkflowStagingBehavior = string.IsNullOrEmpty(aldeLinPage.WorkflowStagingBehavior) ? WFStagingBehavior.Standard :
                (WFStagingBehavior)Enum.Parse(typeof(WFStagingBehavior), aldeLinPage.WorkflowStagingBehavior.Replace("_", ""), true);
            // Without a chunk size from the server, downloads go in chunks of the default limit.
            ChunkSize = aldeLinPage.ChunkSize ?? Constants.DOWNLOADABLE_PAGES_LIMIT;
            ShowSourceFieldName = aldeLinPage.ShowSourceFieldName.GetValueOrDefault();
            ReportServiceName = aldeLinPage.ReportServiceName;
            ListDisplayLimit = aldeLinPage.ListDisplayLimit ?? Constants.DOWNLOADABLE_PAGES_NO_LIMIT;
            StyleId = aldeLinPage.StyleId;

            TextFormats = new TextFormats
            {
                FirstLine = aldeLinPage.FirstLineFormat ?? string.Empty,
                SecondLine = aldeLinPage.SecondLineFormat ?? string.Empty,
                ListItemGridTexts = CreateListItemGridTexts(aldeLinPage)
            };
        }

        /// <summary>
        /// Rows are top, middle and bottom, columns are left and right. A page with no grid cell
        /// set shows its first and second line formats top left and middle left (the rows read
        /// their first and second lines from those cells).
        /// </summary>
        private static string[,] CreateListItemGridTexts(AldeLinPage aldeLinPage)
        {
            var cells = new[]
            {
                aldeLinPage.TopLeftGridTextFormat, aldeLinPage.TopRightGridTextFormat,
                aldeLinPage.MiddleLeftGridTextFormat, aldeLinPage.MiddleRightGridTextFormat,
                aldeLinPage.BottomLeftGridTextFormat, aldeLinPage.BottomRightGridTextFormat
            };
            if (cells.All(c => string.IsNullOrEmpty(c)))
                cells = new[] { aldeLinPage.FirstLineFormat, null, aldeLinPage.SecondLineFormat, null, null, null };

            var grid = new string[3, 2];
            for (int i = 0; i < cells.Length; i++)
                grid[i / 2, i % 2] = cells[i];
            return grid;
        }

        #region Settings of the page

        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public PageType Type { get; set; }
        public bool DisplayInMenu { get; set; }
        public int MenuPictureVersion { get; set; }
        public bool InsertAllowed { get; set; }
        public bool UpdateAllowed { get; set; }
        public bool DeleteAllowed { get; set; }

        /// <summary>
        /// Main menu categories, separated by "###" when the page is in several.
        /// </summary>
        public string CategoryLocalizedName { get; set; }

        /// <summary>
        /// Main menu order, comma separated when the page is in several categories.
        /// </summary>
        public string Order { get; set; }
        public string DefaultDrillDown { get; set; }
        public int TableNo { get; set; }
        public int ObjectID { get; set; }
        public int DefaultKeyNo { get; set; }
        public bool DefaultKeyAscending { get; set; }
        public bool Tablets_Only_DrillDown { get; set; }
        public bool AutoRefreshOnOpen { get; set; }
        public bool AutoRefreshCardOnChildUpdate { get; set; }
        public bool AutoRefreshListOnChildUpdate { get; set; }
        public bool AutoRefreshListOnUpdate { get; set; }
        public string OnOpenFunctionName { get; set; }
        public string OnCloseFunctionName { get; set; }
        public bool SkipOnCloseIfDeleted { get; set; }
        public int TemplateVersion { get; set; }
        public bool UploadInsertionOperation { get; set; }
        public bool UploadDeletionOperation { get; set; }
        public string TemporaryOfflineKeyFieldName { get; set; }
        public string TemporaryOfflineKeySeparator { get; set; }
        public bool JSOnCloseDefined { get; set; }
        public bool HideCardRefresh { get; set; }
        public bool HideCardHideFields { get; set; }
        public bool HideCardFlowFilters { get; set; }
        public bool HideCardNavigate { get; set; }
        public bool HideCardTitlePrefix { get; set; }
        public bool HideDrilldownTitlePrefix { get; set; }
        public bool HideDrillDownCard { get; set; }
        public bool HideLongerCaptionButton { get; set; }
        public bool HideListRefresh { get; set; }
        public bool HideMainTitleNewPrefix { get; set; }
        public bool IsReadStateTrackingEnabled { get; set; }

        /// <summary>
        /// What the main menu entry of the page does: create a record (the default) or open one.
        /// </summary>
        public MainMenuAction MainMenuAction { get; set; }
        public bool WorkflowAutoNextStage { get; set; }
        public bool WorkflowBackNextVisible { get; set; }
        public WFStagingBehavior WorkflowStagingBehavior { get; set; }
        public int ChunkSize { get; set; }
        public bool ShowSourceFieldName { get; set; }
        public string ReportServiceName { get; set; }
        public int ListDisplayLimit { get; set; }
        public string StyleId { get; set; }
        public TextFormats TextFormats { get; set; }

        #endregion

        #region Set by SchemaHandler

        public Page RelatedPage { get; set; }

        /// <summary>
        /// The pages whose RelatedPage is this page.
        /// </summary>
        public List<Page> RelatedSourcePages { get; set; }
        public List<Field> Fields { get; private set; }
        public List<GroupOfFields> FieldGroups { get; private set; }
        public List<Operation> Operations { get; private set; }
        public List<Filter> Filters { get; private set; }
        public Field LastModifiedField { get; set; }

        /// <summary>
        /// Reachable from a menu page; inactive pages are dropped from the configuration.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// An offline page that an online page, or the key page, still needs.
        /// </summary>
        public bool OfflineUsedInOnline { get; set; }
        public string[] WorkflowStageTitles { get; set; }
        public string[] WorkflowStageCategoryCodes { get; set; }
        public string WorkflowRestartFromCategoryCode { get; set; }

        /// <summary>
        /// The fields of each workflow stage, in stage order.
        /// </summary>
        public List<List<WFFieldWithVisibility>> WorkflowFieldsOfStages { get; set; }

        #endregion

        #region Fields

        public void AddField(Field field)
        {
            Fields.Add(field);
            _FieldsByName[field.Name] = field;
        }

        /// <summary>
        /// Replaces the fields, for example with the list without group markers.
        /// </summary>
        public void ResetFields(IList<Field> fields)
        {
            Fields.Clear();
            _FieldsByName.Clear();
            foreach (var field in fields) AddField(field);
        }

        /// <summary>
        /// An empty name gives null. A name that no field of the page has throws
        /// KeyNotFoundException; the callers turn it into their configuration message.
        /// </summary>
        public Field GetFieldByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return _FieldsByName[name];
        }

        public Field GetFieldByNo(int no)
        {
            return Fields.FirstOrDefault(f => f.No == no);
        }

        /// <summary>
        /// The field number as text, as the key pages list them.
        /// </summary>
        public Field GetFieldByNo(string no)
        {
            return GetFieldByNo(int.Parse(no));
        }

        public Field GetFieldByMobileType(MobileType mobileType)
        {
            return Fields.FirstOrDefault(f => f.MobileType == mobileType);
        }

        public IEnumerable<Field> KeyFields
        {
            get { return Fields.Where(f => f.IsKeyField); }
        }

        /// <summary>
        /// The fields a list row needs from the offline database.
        /// </summary>
        public IList<Field> FieldsForOfflineListItem
        {
            get { return Fields; }
        }

        public bool IsLastModifiedField(Field field)
        {
            return LastModifiedField != null && LastModifiedField.Name == field.Name;
        }

        public Field NoSeriesField
        {
            get { return GetFieldByMobileType(MobileType.NoSeries); }
        }

        public Field DeviceIdField
        {
            get { return Fields.FirstOrDefault(f => f.IsDeviceID); }
        }

        public List<Field> GetEmailFields()
        {
            return Fields.Where(f => f.IsEmail).ToList();
        }

        public bool HasAddressMobileType
        {
            get { return Fields.Any(f => f.IsAddressMobileType); }
        }

        public bool HasQuickActionField
        {
            get { return Fields.Any(f => f.IsQuickAction); }
        }

        public bool HasFlowFilterField
        {
            get { return Fields.Any(f => f.IsFlowFilter); }
        }

        /// <summary>
        /// Fields of the types that always have a value in the ERP (numbers, options, booleans,
        /// dates and times): a new or cleared value takes the minimum of its type.
        /// </summary>
        public bool HasDefault(Field field)
        {
            if (field.IsFlowFilter) return false;
            switch (field.Type)
            {
                case FieldType.Integer:
                case FieldType.Decimal:
                case FieldType.Boolean:
                case FieldType.Option:
                case FieldType.Date:
                case FieldType.DateTime:
                case FieldType.Time:
                    return true;
                default:
                    return false;
            }
        }

        public IEnumerable<Field> GetFieldsWithDefault()
        {
            return Fields.Where(HasDefault);
        }

        public IEnumerable<Field> GetBarcodeFieldsForFilter()
        {
            return Fields.Where(f => f.IsBarcode && f.IsVisibleAsFilter);
        }

        public bool HasBarcodeFieldForFilter()
        {
            return GetBarcodeFieldsForFilter().Any();
        }

        public bool IsExportable
        {
            get { return Fields.Any(f => f.IsContactName); }
        }

        public bool IsImportable
        {
            get { return Fields.Any(f => f.IsContactName && f.IsEditable); }
        }

        #endregion

        #region Blobs

        /// <summary>
        /// Suffix of the field that holds the size of a blob field: the size of "Picture" is in
        /// "Picture_Size".
        /// </summary>
        public const string BLOB_SIZE_FIELD_SUFFIX = "_Size";

        public IEnumerable<Field> GetCacheableImageFields()
        {
            return Fields.Where(f => f.IsCacheableImage);
        }

        public IList<Field> GetCacheableBlobFields()
        {
            return Fields.Where(f => f.IsCacheableBlob).ToList();
        }

        /// <summary>
        /// Null when the page has no size field for the blob field.
        /// </summary>
        public Field GetBlobSizeField(Field blobField)
        {
            Field sizeField;
            _FieldsByName.TryGetValue(blobField.Name + BLOB_SIZE_FIELD_SUFFIX, out sizeField);
            return sizeField;
        }

        public IList<Field> GetBlobSizeFields()
        {
            return Fields.Where(f => f.IsBlob || f.IsCacheableBlob).Select(GetBlobSizeField).Where(f => f != null).ToList();
        }

        #endregion

        #region Operations

        /// <summary>
        /// Page operations of the given types, grouped in the order of the types.
        /// </summary>
        public IList<Operation> GetPageOperations(IList<OperationType> types)
        {
            var result = new List<Operation>();
            foreach (var type in types)
                result.AddRange(Operations.Where(o => o.Type == type));
            return result;
        }

        public IList<Operation> GetPageOperationsForDestinationField(Field field, IList<OperationType> types)
        {
            return GetPageOperations(types).Where(o => o.DestField != null && o.DestField.Name == field.Name).ToList();
        }

        public IList<Operation> GetPageOperationsForSourceField(Field field, OperationType type)
        {
            return GetPageOperations(new List<OperationType> { type }).Where(o => o.SourceField != null && o.SourceField.Name == field.Name).ToList();
        }

        #endregion

        #region Kinds of page

        public bool IsOffline
        {
            get { return Type == PageType.Offline || Type == PageType.OfflineCard; }
        }

        public bool IsReportPage
        {
            get { return Type == PageType.Report; }
        }

        public bool IsAldeLinKeyPage
        {
            get { return Name == ALDELIN_KEY_PAGE_NAME; }
        }

        public bool HasTemplate
        {
            get { return TemplateVersion > 0; }
        }

        /// <summary>
        /// A page with no last modified field is synchronised as a whole table.
        /// </summary>
        public bool IsTableLastModifiedSyncType
        {
            get { return LastModifiedField == null; }
        }

        public bool HasTemporaryOfflineKey
        {
            get { return !string.IsNullOrEmpty(TemporaryOfflineKeyFieldName); }
        }

        /// <summary>
        /// The key an offline created card carries until the server gives it its own.
        /// </summary>
        public string GetTemporaryOfflineKey(int cardId)
        {
            return TemporaryOfflineKeySeparator + cardId;
        }

        public Field CalendarStartField
        {
            get { return GetFieldByMobileType(MobileType.CalendarStart); }
        }

        public Field CalendarEndField
        {
            get { return GetFieldByMobileType(MobileType.CalendarEnd); }
        }

        public bool IsCalendarSupported
        {
            get { return CalendarStartField != null && CalendarEndField != null; }
        }

        #endregion

        #region RFID

        public bool IsRFIDPage { get; private set; }
        public List<Field> RFIDFields { get; private set; }
        public Field RFIDRSSIField { get; private set; }
        public Field RFIDStatusField { get; private set; }
        public Field RFIDGS1Field { get; private set; }
        public Field RFIDHexaField { get; private set; }
        public Field RFIDFailedReasonField { get; private set; }

        /// <summary>
        /// The status field offers the Failed status.
        /// </summary>
        public bool HasFailedRFIDStatus { get; private set; }

        /// <summary>
        /// Runs once the fields of the page are final.
        /// </summary>
        public void CalculateRFIDInfo()
        {
            RFIDFields = Fields.Where(f => f.IsRFIDMobileType).ToList();
            IsRFIDPage = RFIDFields.Count > 0;
            RFIDRSSIField = Fields.FirstOrDefault(f => f.IsRFIDRSSI);
            RFIDStatusField = Fields.FirstOrDefault(f => f.IsRFIDStatus);
            RFIDGS1Field = Fields.FirstOrDefault(f => f.IsRFIDGS1);
            RFIDHexaField = Fields.FirstOrDefault(f => f.IsRFIDHexa);
            RFIDFailedReasonField = Fields.FirstOrDefault(f => f.IsRFIDFailedReason);
            HasFailedRFIDStatus = RFIDStatusField != null && RFIDStatusField.Options != null &&
                RFIDStatusField.Options.Any(o => string.Equals(o.Value, "Failed", StringComparison.OrdinalIgnoreCase));
        }

        public bool IsRFIDFinishField(Field field)
        {
            return field.IsRFIDFinish;
        }

        #endregion

        #region Line formats

        /// <summary>
        /// "[i]" in a line format stands for the caption of field i.
        /// </summary>
        public static string GetLineFormatNameReplaceText(int fieldIndex)
        {
            return string.Format("[{0}]", fieldIndex);
        }

        /// <summary>
        /// "{i}" in a line format stands for the value of field i.
        /// </summary>
        public static string GetLineFormatValueReplaceText(int fieldIndex)
        {
            return string.Format("{{{0}}}", fieldIndex);
        }

        public static bool IsReplaceTextInLineFormat(IList<string> lineFormats, string replaceText)
        {
            return lineFormats.Any(format => format != null && format.Contains(replaceText));
        }

        public bool IsFieldNameInLineFormat(int fieldIndex)
        {
            return IsReplaceTextInLineFormat(TextFormats.All, GetLineFormatNameReplaceText(fieldIndex));
        }

        public bool IsFieldValueInLineFormat(int fieldIndex)
        {
            return IsReplaceTextInLineFormat(TextFormats.All, GetLineFormatValueReplaceText(fieldIndex));
        }

        #endregion

        /// <summary>
        /// A shallow copy: the clone shares the fields, relations and groups, so only its menu
        /// settings (Order, CategoryLocalizedName) can be changed apart.
        /// </summary>
        public Page Clone()
        {
            return (Page)MemberwiseClone();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
