/*
 * Holds one page's configuration as a plain data object. Every member is an auto-implemented
 * property with a public getter and setter and no logic, so values are kept exactly as assigned.
 * No validation, defaults or links between members are enforced in this class. Any checks or
 * fallbacks belong to the code that fills or reads an instance.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    /// <summary>
    /// Page configuration sent by the server.
    /// </summary>
    public class AldeLinPage
    {
        /// <summary>
        /// Unset string members are null by default, and nothing here requires a value. Name,
        /// LocalizedName and ShortPageName are independent, so none is filled in from another.
        /// </summary>
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public string TypeName { get; set; }

        /// <summary>
        /// Nullable members stay null when the server omits the value, so callers must choose their
        /// own default rather than assume false or zero.
        /// </summary>
        public bool? DisplayInMenu { get; set; }
        public string FirstLineFormat { get; set; }
        public string SecondLineFormat { get; set; }
        public string RelatedPageName { get; set; }
        /// <summary>
        /// No range is checked, so zero or negative versions are stored unchanged.
        /// </summary>
        public int? MenuPictureVersion { get; set; }
        /// <summary>
        /// The three permission flags are separate, so any mix of true, false and null is accepted,
        /// including update allowed while insert is not.
        /// </summary>
        public bool? InsertAllowed { get; set; }
        public bool? UpdateAllowed { get; set; }
        public bool? DeleteAllowed { get; set; }
        public string CategoryLocalizedName { get; set; }
        /// <summary>
        /// OrderIndex is a string, not a number.
        /// </summary>
        public string OrderIndex { get; set; }
        public string DefaultDrillDown { get; set; }
        public string LastModifiedFieldName { get; set; }
        /// <summary>
        /// TableNo, ObjectID and DefaultKeyNo are plain numbers with no range or existence check
        /// here.
        /// </summary>
        public int? TableNo { get; set; }
        public int? ObjectID { get; set; }
        public int? DefaultKeyNo { get; set; }
        public bool? DefaultKeyAscending { get; set; }
        public bool? TabletsOnlyDrillDown { get; set; }
        public bool? AutoRefreshOnOpen { get; set; }
        public bool? AutoRefreshCardOnChildUpdate { get; set; }
        public bool? AutoRefreshListOnChildUpdate { get; set; }
        public bool? AutoRefreshListOnUpdate { get; set; }
        public string OnOpenFunctionName { get; set; }
        public string OnCloseFunctionName { get; set; }
        public bool? SkipOnCloseIfDeleted { get; set; }
        public int? TemplateVersion { get; set; }
        public bool? UploadInsertionOperation { get; set; }
        public bool? UploadDeletionOperation { get; set; }

        /// <summary>
        /// Offline key settings are held as plain strings with no format checked here.
        /// </summary>
        public string TemporaryOfflineKeyFieldName { get; set; }
        /// <summary>
        /// Because the separator is a string, it may be empty or longer than one character; nothing
        /// in this class prevents either.
        /// </summary>
        public string TemporaryOfflineKeySeparator { get; set; }

        public string ShortPageName { get; set; }

        /// <summary>
        /// Each of these flags is set on its own, and a null value is distinct from false, so
        /// readers must treat a missing flag explicitly.
        /// </summary>
        public bool? JSOnInsertDefined { get; set; }
        public bool? JSOnDeleteDefined { get; set; }
        public bool? JSOnOpenDefined { get; set; }
        public bool? JSOnCloseDefined { get; set; }
        public bool? ShowFilterPanelAuto { get; set; }
        public bool? HideCardRefresh { get; set; }
        public bool? HideCardHideFields { get; set; }
        public bool? HideCardFlowFilters { get; set; }
        public bool? HideCardNavigate { get; set; }
        public bool? HideListSort { get; set; }
        public bool? HideListRefresh { get; set; }
        public bool? HideListFilter { get; set; }
        public bool? HideListFlowFilters { get; set; }
        public bool? HideMultiSelect { get; set; }
        public bool? HideListShowHideFilters { get; set; }
        public bool? HideListFullScreen { get; set; }
        public bool? HideCardDrillDown { get; set; }
        public bool? HideLongerCaptionButton { get; set; }

        public bool? HideMainTitleNewPrefix { get; set; }
        public bool? HideCardTitlePrefix { get; set; }
        public bool? HideDrilldownTitlePrefix { get; set; }

        public bool? WorkflowAutoNextStage { get; set; }
        public bool? WorkflowBackNextVisible { get; set; }
        /// <summary>
        /// Titles and codes are separate strings, and nothing here keeps them consistent with each
        /// other or with the restart stage code.
        /// </summary>
        public string WorkflowStageTitles { get; set; }
        public string WorkflowStageCodes { get; set; }
        public string WorkflowRestartFromStageCode { get; set; }
        public string WorkflowStagingBehavior { get; set; }
        /// <summary>
        /// ChunkSize is nullable; null means the server sent no value.
        /// </summary>
        public int? ChunkSize { get; set; }
        public bool? ShowSourceFieldName { get; set; }

        public string MainMenuActionName { get; set; }
        public string ReportServiceName { get; set; }
        /// <summary>
        /// A limit of zero or a negative number is stored as given; only the reader decides what
        /// such a value means.
        /// </summary>
        public int? ListDisplayLimit { get; set; }
        public string StyleId { get; set; }
        public bool? IsReadStateTrackingEnabled { get; set; }

        /// <summary>
        /// Formats of the list row grid cells, null for an unused cell.
        /// </summary>
        public string TopLeftGridTextFormat { get; set; }
        /// <summary>
        /// The six cell formats are set independently, so any subset of cells may be filled while
        /// the others stay null.
        /// </summary>
        public string TopRightGridTextFormat { get; set; }
        public string MiddleLeftGridTextFormat { get; set; }
        public string MiddleRightGridTextFormat { get; set; }
        public string BottomLeftGridTextFormat { get; set; }
        public string BottomRightGridTextFormat { get; set; }
    }
}
