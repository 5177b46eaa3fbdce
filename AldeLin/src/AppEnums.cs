/*
 * Application-wide enums for image keys, sync and connection states, login goals and types, change
 * log status, page offline types and schema files. Members without explicit values are numbered
 * from zero in declaration order. Moving or inserting a member therefore changes the number of
 * every member after it. Aliases share the number of an earlier member.
 */
namespace AldeLin
{
    /// <summary>
    /// Many members come in suffixed pairs such as pending_only_off and pending_only_on.
    /// Enum.ToString and Enum.Parse use the exact lowercase, underscored spelling.
    /// </summary>
    public enum AppImageType
    {
        add,
        barcode,
        barcode_focused,
        close,
        delete,
        export_import,
        filter,
        filter_empty,
        function_call,
        nav_panel,
        nav_panel_add,
        nav_panel_first,
        nav_panel_last,
        nav_panel_next,
        nav_panel_prev,
        offline_printing,
        pending_only_off,
        pending_only_on,
        refresh,
        revert_all,
        salesperson_off,
        salesperson_on,
        search,
        show_hide_fields,
        signature,
        signature_no_sig,
        sort,
        start_sync,
        start_sync_svr,
        status_sync,
        ea_call,
        ea_excel,
        ea_excel_no_file,
        ea_file,
        ea_file_no_file,
        ea_gallery,
        ea_gallery_no_pic,
        ea_hyperlink,
        ea_mail,
        ea_map,
        ea_pdf,
        ea_pdf_no_file,
        syn_dismissed,
        syn_dismissed_svr,
        syn_error,
        syn_error_svr,
        syn_icon,
        syn_notsynch,
        syn_notsynch_svr,
        syn_ok,
        syn_ok_svr,
        syn_warning,
        syn_warning_svr,
        syn_cancel,
        bgsync_error,
        bgsync_inprogress,
        bgsync_warning,
        edit,
        offline,
        selected,
        signature_clear,
        pop_up,
        wf_back,
        wf_next,
        quick_action,
        rfid_rssi_panel,
        rfid_tag_locate,
        rfid_reset,
        rfid_expected_off,
        rfid_expected_on,
        rfid_found_on,
        rfid_found_off,
        rfid_failed_off,
        rfid_failed_on,
        rfid_new_off,
        rfid_new_on,
        full_screen_off,
        full_screen_on,
        unread_filter_on,
        unread_filter_off,
        multiselect,
        more,
        person,
        chevron_back,
        menu,
        ea_drilldown,
        increase,
        decrease,
        done,
        expand_more,
        expand_less,
        ch_img_prev,
        ch_img_next,
        make_read,
        make_unread,
        barcode_field,
        barcode_highlighted,
        barcode_scan_device,
        barcode_scanning,
        excel,
        excel_no_blob,
        file,
        file_no_blob,
        fullscreen_appbar,
        mark_read,
        mark_unread,
        normalscreen_appbar,
        on_barcode_field,
        pdf,
        pdf_no_blob,
        picture,
        picture_no_blob,
        update
    }

    /// <summary>
    /// Other is 0, so it is also the value of an unset field of this type.
    /// </summary>
    public enum BackgroundSyncErrorType
    {
        Other,
        ConfigChanged,
        LoginModeChanged,
        InvalidLicense,
        O365AuthFailed,
        NoOfflineData,
        InvalidDocumentNo,
        /// <summary>
        /// Alias with the same number as O365AuthFailed. The two compare equal, and a switch can
        /// list only one of them. Enum.ToString may return either name.
        /// </summary>
        O365AuthenticationFailed = O365AuthFailed
    }

    /// <summary>
    /// Nothing is 0 and is therefore the default.
    /// </summary>
    public enum ConnDisplayedState
    {
        Nothing,
        InProgress,
        Warning,
        Error,
        AttemptToReconnect
    }

    /// <summary>
    /// The first four members share names and numbers 0 to 3 with CurrentConnectionMode, so a cast
    /// between the two keeps its meaning for those four. OnlineOffline is 4, which casts to an
    /// unnamed CurrentConnectionMode value.
    /// </summary>
    public enum ConnectionMode
    {
        Online,
        Offline,
        AutoOnlineOffline,
        StrictAutoOnlineOffline,
        OnlineOffline
    }

    public enum CurrentConnectionMode
    {
        Online,
        Offline,
        AutoOnlineOffline,
        StrictAutoOnlineOffline
    }

    public enum LoginGoal
    {
        LoginOnline,
        LoginOffline,
        GoOnline,
        GoOffline,
        RefreshOnline,
        RefreshOffline,
        RefreshOnlineBackground,
        RefreshOfflineBackground,
        Login,
        BackgroundSyncOnline,
        BackgroundSyncOffline,
        IsDownloadAfterLoginOnline,
        IsDownloadAfterLoginOffline,
        /// <summary>
        /// GetOnlineConnection equals LoginOnline (0) and GetOfflineConnection equals LoginOffline
        /// (1), so at run time they cannot be told apart from those members.
        /// </summary>
        GetOnlineConnection = LoginOnline,
        GetOfflineConnection = LoginOffline
    }

    public enum LoginType
    {
        Online,
        Offline,
        Refresh,
        Login,
        GoOnlineOrLoginOnline
    }

    /// <summary>
    /// Synchronized is 0, so a default-initialized status reads as Synchronized.
    /// </summary>
    public enum OfflineChangeLogStatus
    {
        Synchronized,
        Pending,
        SyncError,
        BGSyncError
    }

    public enum PageOfflineType
    {
        OnlineOnly,
        OfflineOnly,
        All,
        ReportOnly
    }

    /// <summary>
    /// Seven kinds, numbered from 0 (Pages) to 6 (AdditionalCodeFields).
    /// </summary>
    public enum SchemaFileType
    {
        Pages,
        Fields,
        Relations,
        Conditions,
        Operations,
        Filters,
        AdditionalCodeFields
    }
}
