/*
 * Enums read from the page configuration. They cover page kinds, field control items and message
 * boxes, comparisons, field classes and types, mobile field roles and operations. They also cover
 * workflow visibility, validation and staging, stage actions, page-open parsing and background
 * sync modes.
 */
namespace AldeLin.Model.Configuration
{
    public enum PageType
    {
        ListCard,
        List,
        Card,
        Report,
        Offline,
        OfflineCard,
        /// <summary>
        /// None is last with value 6, so default(PageType) is ListCard, not None.
        /// </summary>
        None
    }

    public enum FCItemType
    {
        ReadOnly,
        Hidden,
        Edit,
        Caption,
        CaptionColor,
        ValueColor,
        WorkFlowSetFieldValidated,
        WorkFlowResetFieldValidation
    }

    public enum FCMessageBoxType
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum FCMessageBoxButton
    {
        Ok,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// These are the same six names as the last six FilterSearchType members but numbered from 0,
    /// so Equal is 0 here and 2 there; convert by name, not by casting.
    /// </summary>
    public enum ComparisonType
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual
    }

    public enum FieldClass
    {
        Normal,
        FlowField,
        FlowFilter,
        GroupStart,
        GroupEnd
    }

    /// <summary>
    /// Field is 0 here but 1 in CriteriaFilterType, which adds Undefined first, so the two enums do
    /// not cast into each other.
    /// </summary>
    public enum FilterType
    {
        Field,
        Filter,
        Const
    }

    public enum FieldType
    {
        Text,
        Code,
        Integer,
        Decimal,
        Date,
        Boolean,
        Blob,
        Option,
        DateTime,
        Time,
        /// <summary>
        /// None sits in the middle with value 10, so default(FieldType) is Text, and adding members
        /// before None changes its number.
        /// </summary>
        None,
        Guid,
        DateOrTime
    }

    public enum MobileType
    {
        Normal,
        Image,
        PDF,
        Hyperlink,
        Barcode,
        Email,
        PhoneNumber,
        Address1,
        Address2,
        AddressCountry,
        AddressRegion,
        AddressCity,
        AddressPostCode,
        Refresh,
        Close,
        Filter,
        PhoneNumberMobile,
        Signature,
        ContactName,
        SalesPersonCode,
        UnitPrice,
        Quantity,
        DiscountPercent,
        LineAmount,
        CurrencyCode,
        Excel,
        FieldControl,
        LocationCode,
        UserID,
        CacheableImage,
        MultilineText,
        HTMLTemplate,
        NoSeries,
        /// <summary>
        /// Unknown has no special value; default(MobileType) is Normal.
        /// </summary>
        Unknown,
        File,
        CacheablePDF,
        CacheableExcel,
        CacheableFile,
        CustomerNo,
        NFC,
        ZplTemplate,
        DeviceID, 
        AddressLatitude, 
        AddressLongitude,
        RFIDRSSI,
        RFIDStatus,
        RFID,
        RFIDFinish,
        RFIDGS1,
        RFIDHexa,
        RFIDFailedReason,
        CalendarStart,
        CalendarEnd,
        Alpha,
        Codebox
    }

    public enum OperationType
    {
        PosAdjmt,
        NegAdjmt,
        TransferFieldsCreating,
        TransferFieldsLookup,
        Multiplication,
        TransferFieldsMin,
        TransferFieldsMax,
        TransferFieldsAvg,
        TransferFieldsSum,
        TransferFieldsCount,
        Modification,
        Subtraction
    }

    public enum WFFieldVisibility
    {
        Visible,
        ReadOnly,
        Hidden
    }

    public enum ValidationBehavior
    {
        None,
        ScanToValidate,
        ScanWithChangeConfirm,
        Scan,
        Mandatory,
        MandatoryToValidate,
        MandatoryWithChangeConfirm,
        ScanOrManualEntry,
        ScanOrManualEntryWithChangeConfirm,
        ScanOrManualEntryToValidate,
        /// <summary>
        /// NotSpecified is the last member, while None is 0 and the default.
        /// </summary>
        NotSpecified
    }

    public enum WFStagingBehavior
    {
        Always,
        CreationOnly,
        Standard
    }

    public enum StageActionType
    {
        FinishStage,
        ResetStage,
        Finish,
        Reset
    }

    public enum PageOpenType
    {
        Card, 
        List
    }

    public enum PageOpenParsingResult
    {
        Ok,
        InvalidCommand,
        InvalidPage,
        InvalidField,
        InvalidFilter,
        /// <summary>
        /// OK is an alias of Ok; both are 0.
        /// </summary>
        OK = Ok
    }

    public enum BackgroundSyncClientType
    {
        ByClient,
        On,
        Off,
        OnByAutoOnlineOffline
    }
}
