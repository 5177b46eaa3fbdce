namespace AldeLin.Help
{
    /// <summary>
    /// Image names or paths for each toolbar and help symbol, one property per icon. Nothing here
    /// sets a default, so any of them can be null until it is assigned. The EA prefix groups one
    /// family of icons. The Sync entries cover the sync page, both its actions and its per-record
    /// status symbols. Nav entries are the record navigation buttons.
    /// </summary>
    public class HelpImagePathes
    {
        public string Barcode { get; set; }
        public string Add { get; set; }
        public string OwnFilterOn { get; set; }
        public string OwnFilterOff { get; set; }
        public string Filter { get; set; }
        public string FilterEmpty { get; set; }
        public string Sort { get; set; }
        public string ListRefresh { get; set; }
        public string QuickAction { get; set; }
        public string Edit { get; set; }
        public string Delete { get; set; }
        public string EAMap { get; set; }
        public string EAMail { get; set; }
        public string EAHyperLink { get; set; }
        public string EACall { get; set; }
        public string EAGallery { get; set; }
        public string EAPdf { get; set; }
        public string EAExcel { get; set; }
        public string CardRefresh { get; set; }
        public string FlowFilter { get; set; }
        public string ExportImport { get; set; }
        public string FunctionCall { get; set; }
        public string Signature { get; set; }
        public string PdfToolbar { get; set; }
        public string ExcelToolbar { get; set; }
        public string Increase { get; set; }
        public string Decrease { get; set; }
        public string NavFirst { get; set; }
        public string NavPrev { get; set; }
        public string NavAdd { get; set; }
        public string NavNext { get; set; }
        public string NavLast { get; set; }
        public string Popup { get; set; }
        public string SyncPendingOnlyOn { get; set; }
        public string SyncPendingOnlyOff { get; set; }
        public string SyncStart { get; set; }
        public string SyncRevertAll { get; set; }
        public string SyncStatusSync { get; set; }
        public string SyncUpload { get; set; }
        public string SyncStatNotSynched { get; set; }
        public string SyncStatOk { get; set; }
        public string SyncStatWarning { get; set; }
        public string SyncStatError { get; set; }
        public string SyncStatReverted { get; set; }
        public string ShowHideFields { get; set; }
        public string NavPanel { get; set; }
        public string Selected { get; set; }

        public string EADrillDown { get; set; }
    }
}
