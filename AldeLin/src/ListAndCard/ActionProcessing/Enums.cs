/*
 * Enums that steer page action processing. They cover what happened to a page, how a list is
 * refreshed and which action runs, along with the outcomes of scanning, blob, add, display, stage
 * and push-notification steps.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public enum PageModificationType
    {
        NotModified,
        Modified,
        Added,
        Closed,
        ModifiedAndMaterialized,
        /// <summary>
        /// Alias: Unmodified and NotModified share the value 0, so they compare equal and a switch
        /// cannot list both as separate cases.
        /// </summary>
        Unmodified = NotModified
    }

    public enum ListRefreshType
    {
        Refresh,
        Filter,
        FilterByBarcode
    }

    public enum AttachScanningResult
    {
        Attached,
        StartNeeded,
        Canceled
    }

    public enum PageActionType
    {
        /// <summary>
        /// Every member has a fixed explicit number, so inserting or reordering members leaves
        /// existing values unchanged; default(PageActionType) is NotDefined, the 0 member.
        /// </summary>
        NotDefined = 0,
        AddHome = 1,
        AddHomeAndPages = 2,
        OpenListItem = 3,   
        OpenList = 4,
        ExecuteFunction = 5,
        ExecuteOnPressedScriptOrOperation = 6,
        ExecuteOnPressedScriptOrOperationOnListItems = 7,
        ExecuteFunctionOnListItems = 8,
        OpenFlowFieldList = 9,
        OpenFlowFieldListByListItem = 10,
        OpenFlowFieldCard = 11,
        OpenFlowFieldCardOnListItem = 12,
        OpenFlowFieldReport = 13,
        OpenFlowFieldReportByListItem = 14,
        CreateReport = 15,
        OpenReportList = 16,
        OpenReportCard = 17,
        OpenFavorite = 18,
        PrintHtml = 19,
        PrintHtmlOnListItem = 20,
        PrintZpl = 21,
        PrintZplOnListItem = 22,
        Update = 23,
        UpdateOnListItems = 24,
        Create = 25,
        OpenCard = 26,
        NavigationMove = 27,
        NavigationCreate = 28,
        OpenLookupCard = 29,
        RefreshCard = 30,
        ReloadCard = 31,
        RefreshList = 32,
        DeleteCard = 33,
        DeleteCardsByListItems = 34,
        OpenLookupList = 35,
        OpenLookupListOnListItems = 36,
        CloseFast = 37,
        Close = 38,
        DeleteBlob = 39,
        DownloadBlobInit = 40,
        DownloadBlob = 41,
        UploadBlob = 42,
        Restore = 43,
        ReopenFailedSyncPages = 44,
        OpenSync = 45,
        ExecutePushNotificationCommand = 46,
        OpenRFIDList = 47,
        ResetRFIDList = 48,
        DeleteRFIDItems = 49,
        RFIDScanning = 50,
        FinishRFID = 51,
        OpenCardOfCalendar = 52
    }

    public enum BlobActionOption
    {
        None, 
        UploadByCamera,
        DownloadAndView,
        DownloadAndSave,
        UploadAndDelete,
        Send,
        Default
    }

    /// <summary>
    /// Added is 0, so an unset ListItemAddResult reads as Added.
    /// </summary>
    public enum ListItemAddResult
    {
        Added,
        NotAddedDelayedCreation,
        NotAddedDifferentPage,
    }

    /// <summary>
    /// NotAdded is 0, so default(AddType) means nothing was added.
    /// </summary>
    public enum AddType
    {
        NotAdded,
        AddedNew,
        AddedExisting,
    }

    public enum FileToDisplayType { 
        Pdf,
        Excel,
        Html,
        Picture,
        Send,
        /// <summary>
        /// PDF is an alias of Pdf with the same value 0.
        /// </summary>
        PDF = Pdf
    }

    public enum StageManipulationType
    {
        Validate,
        ResetField,
        ResetStage,
        Reset,
        Finish,
        FinishStage
    }

    public enum PushNotificationCommandResult
    {
        Ok,
        ParsingProblemInvalidPage,
        ParsingProblemOther,
        NoValidCommand,
        OtherActionRunning,
        FunctionNotApplicable,
        LinkIsNotReachable,
        PageNotFound,
        UnkownError,
        /// <summary>
        /// Proceed shares value 0 with Ok, so a check for Ok also matches Proceed.
        /// </summary>
        Proceed = Ok
    }
}
