/*
 * Holds small supporting types for a mobile client. A menu item carries a configuration field and
 * maps its kind to a file-filter string. A parser turns SOAP exchange-rate XML into a
 * currency-to-rate dictionary. EXIF readers decode numbers in either byte order. A navigator walks
 * a change log item's parent hierarchy from the top down. A helper starts and stops background
 * synchronization around a stored last-sync time. Plain mutable classes hold session, list, card
 * and workflow state, and the workflow classes use short XML element names when serialized.
 */
namespace AldeLin.Card {
    public class MNFieldMenuItem : MNMenuItem {
        private bool _ExecuteDirectlyIfStandalone;
        public AldeLin.Model.Configuration.Field Field { get; private set; }
        public override bool ExecuteDirectlyIfStandalone { get { return _ExecuteDirectlyIfStandalone; } }
        /// <summary>
        /// Stores the field and the flag; the ExecuteDirectlyIfStandalone override returns that
        /// stored flag instead of any base behaviour.
        /// </summary>
        public MNFieldMenuItem(string id, string title, string imageNameOrPath, AldeLin.Model.Configuration.Field field, bool executeDirectlyIfStandalone) : base(id, title, imageNameOrPath) { Field = field; _ExecuteDirectlyIfStandalone = executeDirectlyIfStandalone; }
        /// <summary>
        /// Chains to the main constructor with a null image, so the item has no image name or path.
        /// </summary>
        public MNFieldMenuItem(string id, string title, AldeLin.Model.Configuration.Field field, bool executeDirectlyIfStandalone) : this(id, title, (string)null, field, executeDirectlyIfStandalone) { }
        /// <summary>
        /// Defaults executeDirectlyIfStandalone to false.
        /// </summary>
        public MNFieldMenuItem(string id, string title, AldeLin.Model.Configuration.Field field) : this(id, title, field, false) { }
        /// <summary>
        /// Tests are checked in order image, Excel, PDF, and the first match wins, so a field
        /// flagged as both image and PDF gets the image filter. The cacheable variant of each kind
        /// returns the same string as the plain one, and a field of none of these kinds gets "-".
        /// </summary>
        public string GetFilterTypeByFieldType() {
            if (Field.IsImage || Field.IsCacheableImage) return "image/#";
            if (Field.IsExcel || Field.IsCacheableExcel) return ".xls##.xlsx";
            if (Field.IsPDF || Field.IsCacheablePDF) return ".pdf";
            return "-";
        }
    }
    /// <summary>
    /// Pairs one of the EXAC_ID_* identifiers with an image name or path; Id is fixed by the
    /// constructor while ImageNameOrPath stays writable.
    /// </summary>
    public class ExtraActionItem {
        public const string EXAC_ID_BARCODE = "EXAC_ID_BARCODE";
        public const string EXAC_ID_IMAGE =  "EXAC_ID_IMAGE";
        public const string EXAC_ID_SIGNATURE =  "EXAC_ID_SIGNATURE";
        public const string EXAC_ID_PDF =  "EXAC_ID_PDF";
        public const string EXAC_ID_EMAIL =  "EXAC_ID_EMAIL";
        public const string EXAC_ID_PHONE =  "EXAC_ID_PHONE";
        public const string EXAC_ID_HYPERLINK =  "EXAC_ID_HYPERLINK";
        public const string EXAC_ID_MAP = "EXAC_ID_MAP";
        public string ImageNameOrPath { get;  set; }
        public string Id { get; private set; }
        public ExtraActionItem(string id, string imageNameOrPath) { ImageNameOrPath = imageNameOrPath; Id = id; }
    }
}
namespace AldeLin.ViewModelController {
    public class ControllerWithViewBase : ControllerBase {
        private IViewBase _View;
        /// <summary>
        /// Keeps its own reference to the view besides handing it to the base constructor.
        /// </summary>
        public ControllerWithViewBase(IViewBase view) : base(view) { _View = view; }
    }
}
namespace AldeLin.Barcode {
    public class CameraBarcodeReaderController : AldeLin.ViewModelController.ControllerWithViewBase {
        public CameraBarcodeReaderController(IViewBase view) : base(view) { }
    }
}
namespace AldeLin.WebService.Parser {
    public static class ExchangeRateParser {
        static string TAG_CURR_CODE = "CurrCode";
        static string TAG_CURR_EXCH_RATE = "CurrExchRate";
        static string EXCH_RATE_NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
        /// <summary>
        /// Each direct child of the given element is read as one rate record whose CurrCode and
        /// CurrExchRate children are looked up in the EXCH_RATE_NAMESPACE namespace. For example, a
        /// child with CurrCode "EUR" and CurrExchRate "1.1" adds rates["EUR"] = 1.1.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, double> Parse(System.Xml.Linq.XElement soap) {
            var rates = new System.Collections.Generic.Dictionary<string, double>();
            try {
                foreach (var rateElement in soap.Elements()) {
                    // The explicit string conversion yields null when CurrCode is absent, and that
                    // record is then skipped below.
                    string currencyCode = (string)rateElement.Element(System.Xml.Linq.XName.Get(TAG_CURR_CODE, EXCH_RATE_NAMESPACE));
                    double? exchangeRate = null;
                    var rateValueElement = rateElement.Element(System.Xml.Linq.XName.Get(TAG_CURR_EXCH_RATE, EXCH_RATE_NAMESPACE));
                    // An empty value leaves the rate null so the record is skipped. A missing
                    // CurrExchRate element makes .Value throw, and text that XmlConvert cannot
                    // read as a double throws too; both end in the catch below.
                    if (rateValueElement.Value.Length > 0) exchangeRate = (double?)rateValueElement;
                    // Records with an empty code or no rate are dropped, and a repeated currency
                    // code overwrites the earlier rate.
                    if (!string.IsNullOrEmpty(currencyCode) && exchangeRate.HasValue) rates[currencyCode] = exchangeRate.Value;
                }
                return rates;
            } catch (System.Exception ex) {
                // Any failure, including a null input element, discards the partial dictionary and
                // surfaces as InvalidSOAPException wrapping the original error.
                throw new AldeLin.WebService.Exceptions.InvalidSOAPException(ex);
            }
        }
    }
}
namespace AldeLin.Utils {
    /// <summary>
    /// Mutable key/value holder with a parameterless constructor, so instances can be created empty
    /// and filled through the setters.
    /// </summary>
    public class KeyValuePairs<K, T> {
        public K Key { get;  set; }
        public T Value { get;  set; }
        public KeyValuePairs(K key, T value) { Key = key; Value = value; }
        public KeyValuePairs() { }
    }
}
namespace ExifLib {
    public static class ExifIO {
        /// <summary>
        /// True when the requested byte order matches the machine's, letting BitConverter read the
        /// bytes in place.
        /// </summary>
        private static bool IsNativeOrder(bool littleEndian) { return littleEndian == System.BitConverter.IsLittleEndian; }
        public static short ReadShort(byte[] Data, int offset, bool littleEndian) {
            if (IsNativeOrder(littleEndian)) return System.BitConverter.ToInt16(Data, offset);
            // Reverses the two bytes so BitConverter reads them in native order. For example,
            // big-endian bytes 0x01 0x02 on a little-endian machine become {0x02, 0x01}, which
            // reads as 0x0102 = 258. An offset too near the array end throws an index exception
            // here, while the native path throws from BitConverter.
            byte[] swapped = new byte[] { Data[offset + 1], Data[offset] };
            return System.BitConverter.ToInt16(swapped, 0);
        }
        public static ushort ReadUShort(byte[] Data, int offset, bool littleEndian) {
            if (IsNativeOrder(littleEndian)) return System.BitConverter.ToUInt16(Data, offset);
            byte[] swapped = new byte[] { Data[offset + 1], Data[offset] };
            return System.BitConverter.ToUInt16(swapped, 0);
        }
        public static int ReadInt(byte[] Data, int offset, bool littleEndian) {
            if (IsNativeOrder(littleEndian)) return System.BitConverter.ToInt32(Data, offset);
            // Four bytes are reversed into a new array; the same pattern serves the unsigned and
            // float readers below.
            byte[] swapped = new byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return System.BitConverter.ToInt32(swapped, 0);
        }
        public static uint ReadUInt(byte[] Data, int offset, bool littleEndian) {
            if (IsNativeOrder(littleEndian)) return System.BitConverter.ToUInt32(Data, offset);
            byte[] swapped = new byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return System.BitConverter.ToUInt32(swapped, 0);
        }
        public static float ReadSingle(byte[] Data, int offset, bool littleEndian) {
            if (IsNativeOrder(littleEndian)) return System.BitConverter.ToSingle(Data, offset);
            byte[] swapped = new byte[] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return System.BitConverter.ToSingle(swapped, 0);
        }
        public static double ReadDouble(byte[] Data, int offset, bool littleEndian) {
            if (IsNativeOrder(littleEndian)) return System.BitConverter.ToDouble(Data, offset);
            // Eight bytes are reversed for the double, which is otherwise identical to the
            // four-byte readers.
            byte[] swapped = new byte[] { Data[offset + 7], Data[offset + 6], Data[offset + 5], Data[offset + 4], Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] };
            return System.BitConverter.ToDouble(swapped, 0);
        }
    }
}
namespace AldeLin.Synchronization {
    /// <summary>
    /// Steps from the topmost ancestor of a change log item's hierarchy down, one level per
    /// MoveToNext, ending at the change log item itself. The current position is kept as an object
    /// that is either a hierarchy item or the change log item.
    /// </summary>
    public class ChangeLogOpenInfo {
        private object _CurrentItem;
        private bool _First;
        private AldeLin.Card.ChangeLogHierarchyItem _PreviousHierarchyItem;
        public VisibleChangeLogItem ChangeLogItem { get; private set; }
        public ChangeLogOpenInfo(VisibleChangeLogItem changeLogItem) {
            ChangeLogItem = changeLogItem;
            // With no parent hierarchy the walk starts and ends at the item itself; otherwise it
            // climbs the ParentHierarchy chain to the root.
            if (ChangeLogItem.ParentHierarchy == null) {
                _CurrentItem = ChangeLogItem;
            } else {
                AldeLin.Card.ChangeLogHierarchyItem root = ChangeLogItem.ParentHierarchy;
                while (root.ParentHierarchy != null) root = root.ParentHierarchy;
                _CurrentItem = root;
            }
            _First = true;
        }
        /// <summary>
        /// The type test decides which of the two Current* accessors below returns non-null.
        /// </summary>
        public bool IsCurrentItemChangeLog { get { return _CurrentItem is AldeLin.Offline.ChangeLogItem; }
        }

        public VisibleChangeLogItem CurrentChangLogItem { get { if (IsCurrentItemChangeLog) return (VisibleChangeLogItem)_CurrentItem; return null; }
        }

        public AldeLin.Card.ChangeLogHierarchyItem CurrentHierarchyItem { get { if (!IsCurrentItemChangeLog ) return (AldeLin.Card.ChangeLogHierarchyItem)_CurrentItem; return null; }
        }

        /// <summary>
        /// Reads the page name from whichever kind of item is current.
        /// </summary>
        public string CurrentPageName { get { if (IsCurrentItemChangeLog) return CurrentChangLogItem.PageName; return CurrentHierarchyItem.PageName; }
        }

        /// <summary>
        /// A new UnifiedCardId is built from the change log item on every call, while a hierarchy
        /// item supplies its own.
        /// </summary>
        public AldeLin.Card.UnifiedCardId CurrentUnifiedCardId { get { if (IsCurrentItemChangeLog) return new AldeLin.Card.UnifiedCardId(CurrentChangLogItem); return CurrentHierarchyItem.UnifiedCardId; }
        }

        public bool IsFirst { get { return _First; }
        }

        /// <summary>
        /// Moves one level down toward the change log item. The current item must still be a
        /// hierarchy item, because it is cast to one for PreviousHierarchyItem. With chain R &gt; A
        /// &gt; P &gt; item starting at R, successive calls move to A, then P, then the item.
        /// </summary>
        public void MoveToNext() {
            _First = false;
            _PreviousHierarchyItem = (AldeLin.Card.ChangeLogHierarchyItem)_CurrentItem;
            // Reaching the direct parent means the next step is the change log item itself.
            if (_CurrentItem == (object)ChangeLogItem.ParentHierarchy) {
                _CurrentItem = ChangeLogItem;
                return;
            }
            // Searches upward from the direct parent for the item whose parent is the current one,
            // which is the child one level below; if none matches, the position stays unchanged.
            for (AldeLin.Card.ChangeLogHierarchyItem item = ChangeLogItem.ParentHierarchy; item.ParentHierarchy != null; item = item.ParentHierarchy) {
                if ((object)item.ParentHierarchy == _CurrentItem) {
                    _CurrentItem = item;
                    return;
                }
            }
        }
        public AldeLin.Card.ChangeLogHierarchyItem PreviousHierarchyItem { get { return _PreviousHierarchyItem; }
        }

    }
    public static class BackgroundSynchronizerHelper {
        /// <summary>
        /// The interval comes from per-login settings (default 5) for OnByAutoOnlineOffline, or for
        /// UserDefined only when BGSyncEnabled is set, because &amp;&amp; binds tighter than ||.
        /// The On type uses the general setting's interval, and every other case leaves 0.
        /// </summary>
        public static void Start() {
            int interval = 0;
            AldeLin.Model.Configuration.BackgroundSyncClientType clientType = SessionManager.Instance.GeneralSetting.BackgroundSyncClientType;
            if (clientType == AldeLin.Model.Configuration.BackgroundSyncClientType.OnByAutoOnlineOffline || clientType == AldeLin.Model.Configuration.BackgroundSyncClientType.UserDefined && SessionManager.Instance.SettingsByLogin.LoadSettingBool("BGSyncEnabled", false)) {
                interval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("BGSyncInterval", 5);
            } else if (clientType == AldeLin.Model.Configuration.BackgroundSyncClientType.On) {
                interval = SessionManager.Instance.GeneralSetting.BackgroundSyncronizationInterval;
            }
            System.DateTime lastSyncTime = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LastBackgroundSyncTime");
            // The last sync time saved by Stop is handed to the synchronizer, then reset to
            // DateTime.MinValue so it is used by one start only.
            BackgroundSynchronizer.Instance.Start(interval, lastSyncTime);
            if (lastSyncTime != System.DateTime.MinValue) {
                SessionManager.Instance.SettingsByLogin.SaveSetting("LastBackgroundSyncTime", System.DateTime.MinValue);
            }
        }
        /// <summary>
        /// The state is captured before stopping, and the last finished sync time is saved for the
        /// next Start; the caller gets the event returned by the synchronizer's Stop.
        /// </summary>
        public static System.Threading.ManualResetEvent Stop(bool logoutNeeded, out BSState state) {
            state = BackgroundSynchronizer.Instance.State;
            SessionManager.Instance.SettingsByLogin.SaveSetting("LastBackgroundSyncTime", BackgroundSynchronizer.Instance.LastSynchFinishedTime);
            return BackgroundSynchronizer.Instance.Stop(false, logoutNeeded);
        }
    }
}
namespace AldeLin.State {
    public class SessionState {
        private  System.Collections.Generic.Dictionary<string, string> _UserInfos;
        private AldeLin.Common.Utils.DictionaryProxy<string, string> _UserInfosProxy;
        public bool IsOffline { get;  set; }
        public CurrentConnectionMode CurrentConnectionMode { get;  set; }
        /// <summary>
        /// Built lazily: from the proxy's contents if a proxy was assigned first, otherwise as a
        /// new empty dictionary. Once built it is cached, so assigning a proxy afterwards does not
        /// replace it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
         public System.Collections.Generic.Dictionary<string, string> UserInfos { get { if (_UserInfos == null) _UserInfos = _UserInfosProxy == null ? new System.Collections.Generic.Dictionary<string, string>() : _UserInfosProxy.ToDictionary(); return _UserInfos; }
         }
         /// <summary>
         /// When unset, the getter wraps the UserInfos dictionary in a new proxy, creating that
         /// dictionary first if needed.
         /// </summary>
         public AldeLin.Common.Utils.DictionaryProxy<string, string> UserInfosProxy { get { if (_UserInfosProxy == null) _UserInfosProxy = new AldeLin.Common.Utils.DictionaryProxy<string, string>(UserInfos); return _UserInfosProxy; } set { _UserInfosProxy = value; }
         }
        public AldeLin.Login.LoginConfiguration LoginConfiguration { get;  set; }
        public AldeLin.Model.Configuration.GeneralSetting GeneralSetting { get;  set; }
         public SessionState() { }
    }
    /// <summary>
    /// One list row's two display lines, an optional offline card id and its per-field values.
    /// </summary>
    public class ListStateItem {
        public string FirstLine { get;  set; }
        public string SecondLine { get;  set; }
        public int? OfflineCardId { get;  set; }
        public System.Collections.Generic.List<ListStateItemField> Values { get;  set; }
         public ListStateItem() { }
    }
    public class ListStateItemField {
        public string Value { get;  set; }
        public string FieldName { get;  set; }
         public ListStateItemField() { }
    }
    /// <summary>
    /// Saved state of a list page. Unlike CardState, its lists start null until assigned.
    /// </summary>
    public class ListState {
        public string PageName { get;  set; }
        public int? FavoriteId { get;  set; }
        public string TagName { get;  set; }
        public System.Collections.Generic.List<ListStateItem> Items { get;  set; }
        public bool InitialRefresh { get;  set; }
        public bool ReadOnly { get;  set; }
        public System.Collections.Generic.List<StateFilter> PredefinedFilters { get;  set; }
        public System.Collections.Generic.List<StateFilter> ConfiguredFilters { get;  set; }
        public ParentHierarchyItemState ParentHierarchyItem { get;  set; }
        public bool OpenedByDefaultDrillDown { get;  set; }
        public string ParentFieldCaption { get;  set; }
        public bool HasBarcodeFocus { get;  set; }
        public int FocusedRowIndex { get;  set; }
         public ListState() { }
    }
    public class CardStateModifiedItem {
        public string FieldName { get;  set; }
        public string ValueRealOriginal { get;  set; }
        public string ValueRealModified { get;  set; }
         public CardStateModifiedItem() { }
         /// <summary>
         /// Copies the field name and the GetReal form of the card item's original and modified
         /// values.
         /// </summary>
         public CardStateModifiedItem(AldeLin.Card.CardItem cardItem) { FieldName = cardItem.Field.Name; ValueRealOriginal = cardItem.ValueOriginal.GetReal(); ValueRealModified = cardItem.ValueModified.GetReal(); }
    }
    public class WorkFlowState {
         public WorkFlowState() { }
        /// <summary>
        /// The workflow state serializes under the short element names CS, PCC, SR and FSs/FS.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "CS")]
        public uint CurrentStage { get;  set; }
        [System.Xml.Serialization.XmlElement(ElementName = "PCC")]
        public int PreviousClickedCount { get;  set; }
        [System.Xml.Serialization.XmlElement(ElementName = "SR")]
        public int StageRestarted { get;  set; }
        /// <summary>
        /// With IsNullable false, a null list produces no FSs element when serialized.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(typeof(WorkFlowFieldStates), ElementName = "FS")]
         [System.Xml.Serialization.XmlArray("FSs", IsNullable = false)]
        public System.Collections.Generic.List<WorkFlowFieldStates> FieldStates { get;  set; }
    }
    /// <summary>
    /// Holds one field's per-stage workflow flags, keyed by field name.
    /// </summary>
    public class WorkFlowFieldStates {
         public WorkFlowFieldStates() { }
        [System.Xml.Serialization.XmlElement(ElementName = "FN")]
        public string FieldName { get;  set; }
        /// <summary>
        /// With IsNullable false, a null StageStates list produces no SSs element when serialized.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(typeof(WorkFlowFieldStageState), ElementName = "SS")]
         [System.Xml.Serialization.XmlArray("SSs", IsNullable = false)]
        public System.Collections.Generic.List<WorkFlowFieldStageState> StageStates { get;  set; }
    }
    public class WorkFlowFieldStageState {
        [System.Xml.Serialization.XmlElement(ElementName="St")]
        public uint Stage {  get;  set; }
        [System.Xml.Serialization.XmlElement(ElementName = "IM")]
        public bool IsMandatory { get;  set; }
        [System.Xml.Serialization.XmlElement(ElementName = "IV")]
        public bool IsValidated { get;  set; }
        [System.Xml.Serialization.XmlElement(ElementName="MS")]
        public AldeLin.Card.WorkflowWizardHelper.MandatoryFieldState MandatoryState {  get;  set; }
         public WorkFlowFieldStageState() { }
         /// <summary>
         /// Takes the values in stage, mandatory, validated, mandatory-state order and assigns each
         /// to its matching property.
         /// </summary>
         public WorkFlowFieldStageState(uint stage, bool isMandatory, bool isValidated, AldeLin.Card.WorkflowWizardHelper.MandatoryFieldState mandatoryState) { Stage = stage; IsMandatory = isMandatory; MandatoryState = mandatoryState; IsValidated = isValidated; }
    }
    public class CardState {
        public string PageName { get;  set; }
        public string ListPageName { get;  set; }
        public int? FavoriteId { get;  set; }
        public string TagName { get;  set; }
        public AldeLin.Card.CardControllerType Type { get;  set; }
        public bool NavigationPossible { get;  set; }
        public System.Collections.Generic.List<CardStateModifiedItem> ModifiedItems { get;  set; }
        public System.Collections.Generic.List<StateFilter> Filters { get;  set; }
        public int? OfflineCardId { get;  set; }
        public ParentHierarchyItemState ParentHierarchyItem { get;  set; }
        public int? FailedChangeLogItemId { get;  set; }
        public bool JustCreated { get;  set; }
        public int SelectedCacheableImageIndex { get;  set;  }
        [System.Xml.Serialization.XmlElement(ElementName="WFS")]
        public WorkFlowState WorkFlowState { get;  set; }
        public bool OpenedByDefaultDrillDown { get;  set; }
        public string BarcodeFocusFieldName { get;  set; }
        public bool HasBarcodeFocus { get;  set; }
        public int FocusedRowIndex { get;  set; }
         /// <summary>
         /// Starts Filters and ModifiedItems as empty lists so callers can add to them without null
         /// checks; the other reference members stay null.
         /// </summary>
         public CardState() { Filters = new System.Collections.Generic.List<StateFilter>(); ModifiedItems = new System.Collections.Generic.List<CardStateModifiedItem>(); }
    }
}
