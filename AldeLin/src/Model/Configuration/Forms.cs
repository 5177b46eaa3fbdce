/*
 * Collects what a form should do after a command: per-field markers of an FCItemType with an
 * optional string value, requests to open a card or list page, refresh and close flags, a message
 * box and a toast text. FieldsControl keeps the markers in a private dictionary keyed by field
 * name. Add writes to it, and the Is, GetValue and GetValues methods read it back. PageOpenInfo
 * describes one page to open, together with its filter criteria and the outcome of parsing that
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.List;
using Newtonsoft.Json;

namespace AldeLin.Model.Configuration
{
    public class FCMessageBox
    {
        public FCMessageBox()
        {
            // Id starts at -1 rather than 0 until a caller assigns one.
            Id = -1;
        }

        public int Id { get; set; }

        public string Caption { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Nullable, so an unset type stays distinct from every enum value.
        /// </summary>
        public FCMessageBoxType? Type { get; set; }
    }

    public class FieldsControlInfo
    {
        public FCItemType Type { get; set; }
        public string Value { get; set; }
    }

    public class PageOpenInfo
    {
        public PageOpenInfo(PageOpenType openType)
        {
            // Filters has a private setter, so callers add criteria to this list instead of
            // replacing it.
            Filters = new List<FilterCriteria>();
            OpenType = openType;
            // Starts as Ok, so the request counts as parsed successfully until a caller overwrites
            // ParsingResult.
            ParsingResult = PageOpenParsingResult.Ok;
        }

        public PageOpenType OpenType { get; private set; }
        public Page Page { get; set; }
        public List<FilterCriteria> Filters { get; private set; }

        public PageOpenParsingResult ParsingResult
        {
            get;
            set;
        }

        public string ParsingErrorDescription
        {
            get;
            set;
        }
    }

    public class FieldsControl
    {
        public string CommandText { get; private set; }

        public bool CloseNeeded { get; set; }
        public bool NavigationNext { get; set; }

        public bool Creation { get; set; }

        public PageOpenInfo CardOpenInformation { get; set; }

        public PageOpenInfo ListOpenInformation { get; set; }

        public PageOpenInfo CloseAllAndOpenCard { get; set; }

        public PageOpenInfo CloseAllAndOpenList { get; set; }

        public bool RefreshParent { get; set; }

        public bool RefreshChild { get; set; }

        public bool RefreshCurrent { get; set; }

        public string RefreshDrillDownFieldName { get; set; }

        public bool RefreshGrandParent { get; set; }

        public FCMessageBox MessageBox { get; set; }

        public IList<string> ParentFilterFieldsToRemove { get; set; }

        public bool CloseParentNeeded { get; set; }

        public bool CloseChildNeeded { get; set; }

        public ListItemStyle ListItemStyle { get; set; }

        /// <summary>
        /// Gets or sets the name of the barcode focus field.
        /// </summary>
        /// <value>
        /// The name of the barcode focus field.
        /// </value>
        public string BarcodeFocusFieldName { get; set; }

        public Dictionary<StageActionType, List<string>> StageManipulation { get; private set; }

        public string ToastMessage { get; set; }

        /// <summary>
        /// Each list keeps its entries in Add order, so one field can hold several types, and even
        /// the same type twice.
        /// </summary>
        Dictionary<string, List<FieldsControlInfo>> _FieldTypesByName = new Dictionary<string, List<FieldsControlInfo>>();

        public FieldsControl()
        {
            // Both constructors reach this line, because the string constructor chains through
            // this(); callers fill the dictionary in place since the setter is private.
            StageManipulation = new Dictionary<StageActionType, List<string>>();
        }

        public FieldsControl(string cmdText) : this()
        {
            CommandText = cmdText;
        }

        public void Add(string fieldName, FCItemType type)
        {
            Add(fieldName, type, null);
        }

        public void Add(string fieldName, FCItemType type, string value)
        {
            // Only one Edit entry is allowed across the whole control. If any field already has
            // one, a later Add with Edit is silently dropped, even for a different field. For
            // example, Add("A", Edit) followed by Add("B", Edit) leaves only A marked.
            if (type == FCItemType.Edit)
            {
                foreach (List<FieldsControlInfo> infs in _FieldTypesByName.Values)
                {
                    if (infs.Any(info => info.Type == FCItemType.Edit))
                    {
                        return;
                    }
                }
            }
            FieldsControlInfo info2 = new FieldsControlInfo { Type = type, Value = value };
            List<FieldsControlInfo> infos;
            // When the name is absent, TryGetValue leaves infos null, and that case creates a new
            // list for the field.
            _FieldTypesByName.TryGetValue(fieldName, out infos);
            if (infos != null)
            {
                infos.Add(info2);
            }
            else
            {
                _FieldTypesByName[fieldName] = new List<FieldsControlInfo> { info2 };
            }
        }

        public bool Is(string fieldName, FCItemType type)
        {
            List<FieldsControlInfo> infos;

            _FieldTypesByName.TryGetValue(fieldName, out infos);
            if (infos == null)
            {
                return false;
            }
            return infos.Any(info => (info.Type == type));
        }

        public string GetValue(string fieldName, FCItemType type)
        {
            List<FieldsControlInfo> infos;

            _FieldTypesByName.TryGetValue(fieldName, out infos);
            if (infos == null)
            {
                return null;
            }
            // With duplicates, the earliest value added wins. Null comes back both when no entry
            // matches and when the match was added through the two-argument Add, which stores a
            // null value.
            FieldsControlInfo info = infos.FirstOrDefault(i => (i.Type == type));
            if (info == null)
                return null;
            return info.Value;
        }

        public Dictionary<string, string> GetValues(FCItemType type)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (var item in _FieldTypesByName)
            {
                // Fields without an entry of this type are left out, so every key in the result
                // names a field that has one.
                FieldsControlInfo info = item.Value.FirstOrDefault(i => (i.Type == type));
                if (info != null)
                {
                    res[item.Key] = info.Value;
                }
            }
            return res;

        }

        public bool Is(FCItemType type)
        {
            // Stops at the first field holding the type; it returns false when no fields have been
            // added.
            foreach (List<FieldsControlInfo> infos in _FieldTypesByName.Values)
            {
                if (infos.Any(info => (info.Type == type)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
