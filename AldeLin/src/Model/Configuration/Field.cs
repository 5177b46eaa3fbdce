using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// One field of a page as the client sees it: storage type, mobile type, class, relations,
    /// operations and workflow behaviour. Most Is* members below compare a single enum, so a
    /// field's storage type and mobile type are checked independently.
    /// </summary>
    public class Field
    {

        /// <summary>
        /// IsSystemId compares Name to this with plain string equality, so the match is exact and
        /// case-sensitive.
        /// </summary>
        public const string SYSTEM_ID_NAME = "SystemId";

        public string Name { get; set; }
        public FieldType Type { get; set; }
        public string LocalizedName { get; set; }
        public MobileType MobileType { get; set; }
        public string MobileTypeText { get; set; }
        public List<Option> Options { get; set; }
        public FieldClass Class { get; set; }
        public FilterType FilterType { get; set; }
        public bool IsKeyField { get; set; }
        public bool IsDisplayInMenu { get; set; }
        public bool IsEditable { get; set; }
        public bool IsVisible { get; set; }
        public string FunctionName { get; set; }
        public bool IsRequiredForInsert { get; set; }
        public string CategoryLocalizedName { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// IsGlobal treats zero as global, and zero is also the int default when No is never
        /// assigned.
        /// </summary>
        public int No { get; set; }

        public int Index { get; set; }


        public int MenuPictureVersion { get; set; }

        public int DataLength { get; set; }

        public string RegEx { get; set; }

        public string RegExResultIndexes { get; set; }

        public string RegExResultPatterns { get; set; }

        public bool UploadOperationResult { get; set; }

        public bool JSOnValidateDefined { get; set; }

        public bool JSOnPressedDefined { get; set; }

        /// <summary>
        /// Starts as an empty list so GetFieldOperations can run without a null check. Assigning
        /// null here makes it throw.
        /// </summary>
        public List<Operation> Operations { get; set; } = new List<Operation>();

        public ValidationBehavior WorkflowValidationBehavior { get; set; }

        public string WorkflowVisibleInStagesText { get; set; }

        /// <summary>
        /// Keyed by stage number as uint. This class never reads the map, and nothing here creates
        /// it.
        /// </summary>
        public IDictionary<uint, WFFieldVisibility> WorkflowVisibilityOFStages { get; set; }
        
        /// <summary>
        /// QuantityIncrement is read through GetIncrementValue, which replaces null or zero with 1.
        /// </summary>
        public double? QuantityIncrement { get; set; }

        public double? QuantityMin { get; set; }

        public double? QuantityMax { get; set; }

        public string QuantityMinFieldName { get; set; }

        public string QuantityMaxFieldName { get; set; }

        public int FirstDecimalPlace { get; set; }

        public int SecondDecimalPlace { get; set; }
        /// <summary>
        /// Has no initializer. Relations, GetRelations, DisabledRelations and GetFirstRelation all
        /// throw NullReferenceException while this is null.
        /// </summary>
        public Dictionary<int, Relation> AllRelations { get; set; }
        /// <summary>
        /// Builds a new dictionary of the enabled relations on every read, keyed by each relation's
        /// own No rather than by its key in AllRelations. Changes to the returned dictionary never
        /// reach AllRelations.
        /// </summary>
        public Dictionary<int, Relation> Relations
        {
            get { 
                // ToDictionary throws ArgumentException if two enabled relations share the same
                // No, even when their AllRelations keys differ.
                return AllRelations.Values.Where(r => !r.Disabled).ToDictionary(r => r.No,r => r);
            }
        }
        public bool IsQuickAction { get; set; }

        public bool IsVisibleAsFilter { get; set; }

        public bool WorkflowSkippable { get; set; }

        public bool RecordGPS { get; set; }

        public bool IsPromoted { get; set; }

        public bool IsAdditionalCodeField { get; set; }

        /// <summary>
        /// true returns every relation; false returns the same set as Relations. The result is
        /// evaluated lazily, so it reflects AllRelations at enumeration time and not at call time.
        /// </summary>
        public IEnumerable<Relation> GetRelations(bool withDisabledRelations)
        {
            return AllRelations.Values.Where(r => withDisabledRelations || !r.Disabled);
        }

        public IEnumerable<Relation> DisabledRelations
        {
            get
            {
                return AllRelations.Values.Where(r => r.Disabled);
            }
        }
        /// <summary>
        /// Gets a value indicating whether this is an enum type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is an enum; otherwise, <c>false</c>.
        /// </value>
        public bool IsOption
        {
            get
            {
                return Type == FieldType.Option;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a Boolean type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is a Boolean; otherwise, <c>false</c>.
        /// </value>
        public bool IsBoolean
        {
            get
            {
                return Type == FieldType.Boolean;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a Date type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is a Date; otherwise, <c>false</c>.
        /// </value>
        public bool IsDate
        {
            get
            {
                return Type == FieldType.Date;
            }
        }

        public bool IsDateTime
        {
            get
            {
                return Type == FieldType.DateTime;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is an integer type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is an integer; otherwise, <c>false</c>.
        /// </value>
        public bool IsInteger
        {
            get
            {
                return Type == FieldType.Integer;
            }
        }

        public bool IsDecimal
        {
            get
            {
                return Type == FieldType.Decimal;
            }
        }
        public bool IsBlob
        {
            get
            {
                return Type == FieldType.Blob;
            }
        }

        public bool IsText
        {
            get
            {
                return Type == FieldType.Text;
            }
        }

        public bool IsNumber
        {
            get
            {
                // Only Decimal and Integer count as numbers.
                return Type == FieldType.Decimal || Type == FieldType.Integer;
            }
        }
        public bool IsCode
        {
            get
            {
                return Type == FieldType.Code;
            }
        }

        public bool IsContactName
        {
            get
            {
                return (MobileType == MobileType.ContactName);
            }
        }

        public bool IsHyperlink
        {
            get
            {
                return (MobileType == MobileType.Hyperlink);
            }
        }

        public bool isAnyPhoneNumber
        {
            get
            {
                return (MobileType == MobileType.PhoneNumber) || (MobileType == MobileType.PhoneNumberMobile);
            }
        }
        public bool HasSearchType
        {
            get
            {
                // Only Text and Code fields take a search type.
                return (Type == FieldType.Text) || (Type == FieldType.Code);
            }
        }


        /// <summary>
        /// Returns the value of the entry whose key equals the enum name of MobileType (exact,
        /// case-sensitive), or null when none matches. A null dictionary throws.
        /// </summary>
        internal string IsUserInfo(Dictionary<string, string> userInfos)
        {
            foreach (var userInfo in userInfos)
            {
                if (MobileType.ToString() == userInfo.Key)
                {
                    return userInfo.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Relations is rebuilt twice here. "First" follows the enumeration order of that new
        /// dictionary, which is not sorted by No.
        /// </summary>
        internal Relation GetFirstRelation()
        {
            if (Relations.Count > 0)
            {
                return Relations.Values.First();
            }
            return null;
        }

        /// <summary>
        /// Only enabled relations that are lookups; the result is empty, not null, when there are
        /// none.
        /// </summary>
        internal IList<Relation> GetValidRelations()
        {
            return Relations.Values.Where(r => r.IsLookup).ToList();
        }

        internal bool IsSignature
        {
            get
            {
                return (MobileType == MobileType.Signature);
            }
        }

        internal bool IsImage
        {
            get { return (MobileType == MobileType.Image); }
        }
        
        internal bool IsImageOrSignature
        {
            get { return IsImage || IsSignature; }
        }
        
        internal bool IsPDF
        {
            get { return MobileType == MobileType.PDF; }
        }
        
        internal bool IsExcel
        {
            get { return MobileType == MobileType.Excel; }
        }
       
        internal bool IsDocument
        {
            get { return IsPDF || IsExcel; }
        }

        internal bool IsFunction
        {
            get
            {
                // An empty FunctionName counts the same as null.
                return !string.IsNullOrEmpty(FunctionName);
            }
        }

        /// <summary>
        /// Each relation helper returns false for a null relation, so a GetFirstRelation result can
        /// be passed straight in.
        /// </summary>
        public static bool IsLookup(Relation relation)
        {
            return relation != null && relation.IsLookup;
        }

        public static bool IsLookupCard(Relation relation)
        {
            return relation != null && relation.IsLookupCard;
        }

        public static bool IsFlowField(Relation relation)
        {
            return relation != null && relation.IsFlowField;
        }

        public static bool IsFlowFieldCard(Relation relation)
        {
            return relation != null && relation.IsFlowFieldCard;
        }

        public static bool IsFlowFieldList(Relation relation)
        {
            return relation != null && relation.IsFlowFieldList;
        }

        public bool IsFlowFieldReport(Relation relation)
        {
            return relation != null && relation.IsFlowFieldReport;
        }

        public static bool IsLookupWithDifferentVisible(Relation relation)
        {
            return relation != null && relation.IsLookupWithDifferentVisible;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a type of time.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time; otherwise, <c>false</c>.
        /// </value>
        public bool IsTime
        {
            get
            {
                return Type == FieldType.Time;
            }
        }

        public bool IsBarcode
        {
            get
            {
                return MobileType == MobileType.Barcode;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is the line amount type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the line amount type; otherwise, <c>false</c>.
        /// </value>
        internal bool IsLineAmount
        {
            get
            {
                return MobileType == MobileType.LineAmount;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is the unit price type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the unit price type; otherwise, <c>false</c>.
        /// </value>
        internal bool IsUnitPrice
        {
            get
            {
                return MobileType == MobileType.UnitPrice;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is the quantity type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the quantity type; otherwise, <c>false</c>.
        /// </value>
        internal bool IsQuantity
        {
            get
            {
                return MobileType == MobileType.Quantity;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is the discount percent type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the discount percent type; otherwise, <c>false</c>.
        /// </value>
        internal bool IsDiscountPercent
        {
            get
            {
                return MobileType == MobileType.DiscountPercent;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is the currency code type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the currency code type; otherwise, <c>false</c>.
        /// </value>
        internal bool IsCurrencyCode
        {
            get
            {
                return MobileType == MobileType.CurrencyCode;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is the filter type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the filter type; otherwise, <c>false</c>.
        /// </value>
        public bool IsFilter
        {
            get
            {
                return MobileType == MobileType.Filter;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is email type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is email type; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmail
        {
            get
            {
                return MobileType == MobileType.Email;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is address type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is address type; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddress
        {
            get
            {
                return MobileType == MobileType.Address1 || MobileType == MobileType.Address2;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is address country type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is address country type; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddressCountry
        {
            get
            {
                return MobileType == MobileType.AddressCountry;
            }
        }/// <summary>
         /// Gets a value indicating whether this instance is address region type.
         /// </summary>
         /// <value>
         /// <c>true</c> if this instance is address region type; otherwise, <c>false</c>.
         /// </value>
        public bool IsAddressRegion
        {
            get
            {
                return MobileType == MobileType.AddressRegion;
            }
        }/// <summary>
         /// Gets a value indicating whether this instance is address city type.
         /// </summary>
         /// <value>
         /// <c>true</c> if this instance is address city type; otherwise, <c>false</c>.
         /// </value>
        public bool IsAddressCity
        {
            get
            {
                return MobileType == MobileType.AddressCity;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is address post code type.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is address post code type; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddressPostCode
        {
            get
            {
                return MobileType == MobileType.AddressPostCode;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is address 1.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is address 1; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddress1
        {
            get
            {
                return MobileType == MobileType.Address1;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is address 2.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is address 2; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddress2
        {
            get
            {
                return MobileType == MobileType.Address2;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the latitude of the address.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the latitude of the address; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddressLatitude
        {
            get
            {
                return MobileType == MobileType.AddressLatitude;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is the longitude of the address.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the longitude of the address; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddressLongitude
        {
            get
            {
                return MobileType == MobileType.AddressLongitude;
            }
        }
        
        public bool IsCacheableImage
        {
            get
            {
                return MobileType == MobileType.CacheableImage;
            }
        }
        public bool IsCacheablePDF
        {
            get
            {
                // Unlike CacheableImage and CacheableFile, the PDF and Excel checks also require a
                // Blob storage type. A Text field with MobileType CacheablePDF is therefore not
                // cacheable.
                return IsBlob && MobileType == MobileType.CacheablePDF;
            }
        }
        public bool IsCacheableExcel
        {
            get
            {
                return IsBlob && MobileType == MobileType.CacheableExcel;
            }
        }
        public bool IsCacheableFile
        {
            get
            {
                return MobileType == MobileType.CacheableFile;
            }
        }

        /// <summary>
        /// The Blob requirement carries through, so for PDF and Excel this depends on Type as well
        /// as MobileType.
        /// </summary>
        public bool IsCacheableBlob
        {
            get
            {
                return IsCacheableImage || IsCacheablePDF || IsCacheableExcel || IsCacheableFile;
            }
        }

        public bool IsNotBlobRelatedFunction
        {
            get
            {
                // True for a button-like field, meaning a named function or a JS OnPressed
                // handler, but never for a Blob field, even if one is defined.
                return (IsFunction || JSOnPressedDefined) && !IsBlob;
            }
        }
        
        public bool IsMultilineText
        {
            get { return MobileType == MobileType.MultilineText; }
        }

        public bool IsPartOfAddress
        {
            // Excludes latitude and longitude; IsAddressMobileType includes them.
            get { return IsAddress || IsAddressCity || IsAddressCountry || IsAddressPostCode || IsAddressRegion; }
        }

        public bool IsPartOfGPSCoordinates
        {
            get { return IsAddressLatitude || IsAddressLongitude; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is device ID.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is device ID; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeviceID
        {
            get
            {
                return MobileType == MobileType.DeviceID;
            }
        }

        /// <summary>
        /// A version of zero or below means no menu picture.
        /// </summary>
        internal bool HasPicture()
        {
            return MenuPictureVersion > 0;
        }
        /// <summary>
        /// The result is grouped in the order of types, and within each type in the order of
        /// Operations. A type listed twice adds its operations twice. An empty types list gives an
        /// empty result.
        /// </summary>
        internal IList<Operation> GetFieldOperations(IList<OperationType> types)
        {
            var res = new List<Operation>();
            foreach (OperationType type in types)
            {
                res.AddRange(Operations.Where(op => op.Type == type));
            }
            return res;
        }

        internal IList<Operation> GetFieldOperations(OperationType type)
        {
            return GetFieldOperations(new List<OperationType> { type });
        }

        public bool IsFile
        {
            get { return MobileType == MobileType.File; }
        }
        public bool IsVisibleRequiredForInsert
        {
            // A FlowFilter, a menu field or a Blob is never counted here, even when marked
            // required and visible.
            get { return IsRequiredForInsert && IsVisible && !IsFlowFilter && !IsDisplayInMenu && !IsBlob; }
        }

        /// <summary>
        /// ScanToValidate, ScanWithChangeConfirm and Scan allow scanning only; the
        /// ScanOrManualEntry variants also accept typed input.
        /// </summary>
        public bool IsWorkflowScanningOnly
        {
            get
            {
                return WorkflowValidationBehavior == ValidationBehavior.ScanToValidate ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanWithChangeConfirm ||
                    WorkflowValidationBehavior == ValidationBehavior.Scan;
            }
        }

        /// <summary>
        /// Mandatory when is waiting or is a stage to validate
        /// </summary>
        public bool IsWorkflowMandatory
        {
            get
            {
                // Every manual or scan-or-manual behaviour counts as mandatory, but the pure Scan
                // variants do not. For example, ScanOrManualEntryToValidate is mandatory,
                // to-validate and manual-edit all at once.
                return IsWorkflowManualToValidate ||
                    IsWorkflowManualWithChangeConfirm ||
                    WorkflowValidationBehavior == ValidationBehavior.Mandatory ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntry;
            }
        }

        public bool IsWorkflowManualToValidate
        {
            get
            {
                return WorkflowValidationBehavior == ValidationBehavior.MandatoryToValidate ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntryToValidate;
            }
        }

        public bool IsWorkflowToValidate
        {
            get
            {
                // ScanToValidate is to-validate without being mandatory.
                return IsWorkflowManualToValidate ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanToValidate;
            }
        }

        public bool IsWorkflowManualWithChangeConfirm
        {
            get
            {
                return WorkflowValidationBehavior == ValidationBehavior.MandatoryWithChangeConfirm ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntryWithChangeConfirm;
            }
        }

        public bool IsWorkflowWithChangeConfirm
        {
            get
            {
                // ScanWithChangeConfirm needs change confirmation without being mandatory.
                return IsWorkflowManualWithChangeConfirm ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanWithChangeConfirm;
            }
        }

        public bool IsWorkflowMandatoryWithManualEdit
        {
            get
            {
                return WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntry ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntryWithChangeConfirm ||
                    WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntryToValidate;
            }
        }

        /// <summary>
        /// A field whose No is zero, including one where No was never set, counts as global.
        /// </summary>
        public bool IsGlobal
        {
            get
            {
                return (this.No == 0);
            }
        }

        /// <summary>
        /// Never returns zero, so callers can step or divide by it. Null gives 1, 0 gives 1, 0.5
        /// gives 0.5. A negative increment is returned unchanged.
        /// </summary>
        public double GetIncrementValue()
        {
            double res = 1;
            if (this.QuantityIncrement.HasValue && this.QuantityIncrement != 0)
                res = (double)this.QuantityIncrement;
            return res;
        }

        public bool IsFieldToIncreaseEnabled
        {
            get
            {
                // An empty FieldToIncrease disables the feature the same way null does.
                return !string.IsNullOrEmpty(FieldToIncrease);
            }
        }

        public string FieldToIncrease { get; set; }

        public bool IsFlowFilter
        {
            get
            {
                return Class == FieldClass.FlowFilter;
            }
        }
        public bool IsFileType
        {
            get
            {
                return IsCacheableFile || IsFile;
            }
        }

        public bool IsAddressMobileType
        {
            get
            {
                // The wider address set: the address parts plus the GPS coordinate parts.
                return IsAddress1 || IsAddress2 || IsAddressCity || IsAddressCountry || IsAddressPostCode || IsAddressRegion || IsAddressLatitude || IsAddressLongitude;
            }
        }

        public bool HasRegex
        {
            get
            {
                return !string.IsNullOrEmpty(RegEx);
            }
        }

        public bool IsRFIDMobileType
        {
            get { return MobileType == MobileType.RFID; }
        }
        /// <summary>
        /// Gets a value indicating whether the pair is Received Signal Strength Indication value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is RSSI on mobile; otherwise, <c>false</c>.
        /// </value>
        public bool IsRFIDRSSI
        {
            get { return MobileType == MobileType.RFIDRSSI; }
        }

        public bool IsRFIDStatus
        {
            get { return MobileType == MobileType.RFIDStatus; }
        }

        public bool IsRFIDGS1
        {
            get { return MobileType == MobileType.RFIDGS1; }
        }

        public bool IsRFIDHexa
        {
            get { return MobileType == MobileType.RFIDHexa; }
        }

        public bool IsRFIDFinish
        {
            get { return MobileType == MobileType.RFIDFinish; }
        }

        public bool IsRFIDFailedReason
        {
            get { return MobileType == MobileType.RFIDFailedReason; }
        }

        public bool IsSystemId
        {
            get
            {
                return (Name == SYSTEM_ID_NAME);
            }
        }

        /// <summary>
        /// Two lines: "Name: " then " Type, Class, MobileType", using enum names. A null Name
        /// prints as empty.
        /// </summary>
        public override string ToString()
        {
            var res = new StringBuilder();
            res.AppendFormat("{0}: ", Name);
            res.AppendLine();
            res.AppendFormat(" {0}, {1}, {2}", Type.ToString(), Class.ToString(), MobileType.ToString());
            return res.ToString();
        }
    }
}
