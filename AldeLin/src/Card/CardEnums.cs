/*
 * Names the card controller kinds, the update, row and group row actions, the row properties that
 * can change, the value forms, the refresh outcomes and the ways drill-down and flow field lists
 * open. No member sets a number, so values run from zero in declaration order, and inserting one
 * shifts every value after it.
 */
namespace AldeLin.Card
{
    public enum CardControllerType
    {
        Normal,
        Report,
        SyncFailed,
        SyncFailedParent,
        CardView,
        Edit,
        View
    }

    public enum CardControllerUpdateType
    {
        Update,
        ReloadRows,
        ReloadRowsAndToolbar,
        /// <summary>
        /// UpdateReload and UpdateWithToolbar share the values of ReloadRows and
        /// ReloadRowsAndToolbar (1 and 2), so a switch cannot have a case for both names of a pair.
        /// </summary>
        UpdateReload = ReloadRows,
        UpdateWithToolbar = ReloadRowsAndToolbar
    }

    public enum CardItemGroupRowAction
    {
        ChangeRowFocus,
        Expand,
        Collapse,
        /// <summary>
        /// Expanded equals Expand (1) and Collapsed equals Collapse (2), so ToString on such a
        /// value may give either name.
        /// </summary>
        Expanded = Expand,
        Collapsed = Collapse
    }

    /// <summary>
    /// Properties a group row update can change.
    /// </summary>
    public enum CardItemGroupRowProperty
    {
        IsExpanded,
        IsFocused,
        BackgroundColor,
        NameColor,
        ValueColor,
        IsBarcodeFocused,
        ExpandedImagePath,
        /// <summary>
        /// This Collapsed is a property with value 7 and is not the same as the
        /// CardItemGroupRowAction alias.
        /// </summary>
        Collapsed,
        TitleColor,
        GroupSeparator,
        BarcodeImageVisible,
        IsVisible,
        Highlighted
    }

    public enum CardItemModificationType
    {
        Manually,
        ByOperation,
        ByFunction,
        ByOperationButUploadResult,
        /// <summary>
        /// ByOperationComplex has the same value, 3, as ByOperationButUploadResult.
        /// </summary>
        ByOperationComplex = ByOperationButUploadResult
    }

    public enum CardItemRowAction
    {
        ChangeRowFocus,
        StartUpdate,
        ChangeValues,
        SetIsUpdateInProgress,
        ShowHideBarcodeFocus,
        IncreaseDecrease,
        CacheableImageNavigation,
        FinishUpdate
    }

    public enum CardItemRowCollectionItemProperty
    {
        CacheableImagePath,
        BarcodeImagePath,
        Title,
        Replace
    }

    /// <summary>
    /// Properties a row update can change.
    /// </summary>
    public enum CardItemRowProperty
    {
        Name,
        IsRequiredForInsert,
        IsEditable,
        VisibleValue,
        EditableValue,
        IsReadOnly,
        IsFocused,
        NameColor,
        ValueColor,
        IsBarcodeFocused,
        CurrentCacheableImageIndex,
        IsUpdateInProgress,
        ExtraActions,
        CacheableImages,
        IsModified,
        IsNotAvailable,
        Separator,
        BackgroundColor,
        BooleanValue,
        Padding
    }

    public enum CardItemValueType
    {
        Original,
        Modified
    }

    public enum CardRefreshResult
    {
        Ok,
        Error,
        Closed,
        Next,
        DialogOpened
    }

    public enum DefaultDrillDownOpenType
    {
        None,
        Card,
        List,
        Report
    }

    public enum FillRelatedVisibleValue
    {
        Yes,
        YesRelationAlreadySet,
        No
    }

    public enum FlowFieldListOpenType
    {
        NoScroll,
        WithScroll,
        WithScrollOrReplace,
        Add
    }
}
