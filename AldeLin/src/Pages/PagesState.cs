/*
 * Records the focus changes collected for one page. Barcode focus, row focus and opened list item
 * each get an ordered list of set and remove records, alongside optional page focus and selection
 * changes. Records can be marked closed: the Set and Remove properties skip them and return the
 * latest open record of their kind, while the Last properties and ToString still see every record.
 * ToString joins everything into one log line with " | " separators.
 */
using AldeLin.List;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Pages
{
    public class FocusChangeInfo
    {
        public FocusChangeInfo(int pageIndex)
        {
            this.PageIndex = pageIndex;
            this.BarcodeFocusChangeInfos = new List<BarcodeFocusChangeInfo>();
            this.RowFocusChangeInfos = new List<RowFocusChangeInfo>();
            this.OpenedListItemChangeInfos = new List<OpenedListItemChangeInfo>();
        }

        public int PageIndex { get; private set; }

        public List<BarcodeFocusChangeInfo> BarcodeFocusChangeInfos { get; private set; }
        /// <summary>
        /// The latest match wins: of several open set records only the last is returned. Null when
        /// none is open.
        /// </summary>
        public BarcodeFocusChangeInfo BarcodeFocusChangeInfoSet { get { return this.BarcodeFocusChangeInfos.LastOrDefault(b => b.Set && !b.IsClosed); } }
        public BarcodeFocusChangeInfo BarcodeFocusChangeInfoRemove { get { return this.BarcodeFocusChangeInfos.LastOrDefault(b => !b.Set && !b.IsClosed); } }

        /// <summary>
        /// Null when no page focus change was recorded; ToString shows true as PF+ and false as
        /// PF-.
        /// </summary>
        public bool? PageFocusSet { get; set; }

        public List<RowFocusChangeInfo> RowFocusChangeInfos { get; private set; }
        public RowFocusChangeInfo RowFocusChangeInfoSet { get { return this.RowFocusChangeInfos.LastOrDefault(b => b.Set && !b.IsClosed); } }
        public RowFocusChangeInfo RowFocusChangeInfoRemove { get { return this.RowFocusChangeInfos.LastOrDefault(b => !b.Set && !b.IsClosed); } }
        /// <summary>
        /// Includes closed records, unlike the filtered getters above.
        /// </summary>
        public RowFocusChangeInfo LastRowFocusChangeInfo { get { return this.RowFocusChangeInfos.LastOrDefault(); } }

        public SelectionChangeInfo SelectionChangeInfo { get; set; }

        public List<OpenedListItemChangeInfo> OpenedListItemChangeInfos { get; private set; }
        /// <summary>
        /// Identifier of the latest open set record, or null when there is none.
        /// </summary>
        public ListItemIdentifier OpenedListItemIdSet
        {
            get
            {
                OpenedListItemChangeInfo openedListItemChangeInfo = this.OpenedListItemChangeInfos.LastOrDefault(b => b.Set && !b.IsClosed);
                if (openedListItemChangeInfo == null)
                    return null;

                return openedListItemChangeInfo.ListItemId;
            }
        }
        public ListItemIdentifier OpenedListItemIdRemove
        {
            get
            {
                OpenedListItemChangeInfo openedListItemChangeInfo = this.OpenedListItemChangeInfos.LastOrDefault(b => !b.Set && !b.IsClosed);
                if (openedListItemChangeInfo == null)
                    return null;

                return openedListItemChangeInfo.ListItemId;
            }
        }
        public OpenedListItemChangeInfo LastOpenedListItemChangeInfo { get { return this.OpenedListItemChangeInfos.LastOrDefault(); } }

        public bool IsHandledByController { get; set; }

        /// <summary>
        /// Example output: "I = 2 | BF +, Field = Qty | RF -, home group = 1 | PF+ | S, Set = +
        /// sc".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("I = {0}", this.PageIndex);

            foreach (BarcodeFocusChangeInfo barcodeFocusChangeInfo in this.BarcodeFocusChangeInfos)
            {
                sb.AppendFormat(" | {0}", barcodeFocusChangeInfo.ToString());
            }

            foreach (RowFocusChangeInfo rowFocusChangeInfo in this.RowFocusChangeInfos)
            {
                sb.AppendFormat(" | {0}", rowFocusChangeInfo.ToString());
            }

            if (this.PageFocusSet.HasValue)
                sb.AppendFormat(" | PF{0}", this.PageFocusSet.Value ? "+" : "-");

            if (this.SelectionChangeInfo != null)
                sb.AppendFormat(" | S{0}", this.SelectionChangeInfo.ToString());

            foreach (OpenedListItemChangeInfo openedListItemChangeInfo in this.OpenedListItemChangeInfos)
            {
                sb.AppendFormat(" | {0}", openedListItemChangeInfo.ToString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Set is fixed at construction, true for a set record and false for a remove record. IsClosed
    /// can be switched later to hide the record from FocusChangeInfo's Set and Remove getters.
    /// </summary>
    public abstract class FocusChangeInfoTypeBase
    {
        public bool Set { get; private set; }
        public bool IsClosed { get; set; }

        public FocusChangeInfoTypeBase(bool set)
        {
            this.Set = set;
        }
    }

    public class BarcodeFocusChangeInfo : FocusChangeInfoTypeBase
    {
        public string FieldName { get; set; }
        /// <summary>
        /// Null when the record does not say whether scrolling is needed; ToString then leaves it
        /// out.
        /// </summary>
        public bool? ScrollNeeded { get; set; }

        public BarcodeFocusSetType SetType { get; set; }

        public BarcodeFocusChangeInfo(bool set)
            : base(set)
        {
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("BF {0}", this.Set ? "+" : "-");

            if (this.FieldName != null)
                sb.AppendFormat(", Field = {0}", this.FieldName);

            if (this.ScrollNeeded.HasValue)
                sb.AppendFormat(", ScrollNeeded =  {0}", this.ScrollNeeded.Value);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Fields left null are omitted from ToString, so the log line shows only what was filled.
    /// </summary>
    public class RowFocusChangeInfo : FocusChangeInfoTypeBase
    {
        public RowFocusChangeInfo(bool set)
            : base(set)
        {
        }

        public ListItemIdentifier ListItemId { get; set; }

        public string CardItemFieldName { get; set; }
        public string CardGroupId { get; set; }

        public int? HomeGroupIndex { get; set; }
        public int? HomeItemIndex { get; set; }

        public SyncRowId SyncRowId { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("RF {0}", this.Set ? "+" : "-");

            if (this.ListItemId != null)
                sb.AppendFormat(", list item id: {0}", this.ListItemId.ToString());

            if (this.CardItemFieldName != null)
                sb.AppendFormat(", card item field = {0}", this.CardItemFieldName);

            if (this.CardGroupId != null)
                sb.AppendFormat(", card group id = {0}", this.CardGroupId);

            if (this.HomeGroupIndex.HasValue)
                sb.AppendFormat(", home group = {0}", this.HomeGroupIndex.Value);

            if (this.HomeItemIndex.HasValue)
                sb.AppendFormat(", home item = {0}", this.HomeItemIndex.Value);

            if (this.SyncRowId != null)
                sb.AppendFormat(", sync row = {0}", this.SyncRowId);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Unlike the other change records it has no closed state, and FocusChangeInfo holds at most
    /// one.
    /// </summary>
    public class SelectionChangeInfo
    {
        public SelectionChangeInfo(bool set)
        {
            this.Set = set;
        }

        public bool Set { get; private set; }
        public bool ScrollNeeded { get; set; }

        /// <summary>
        /// Output starts with ", Set = " because FocusChangeInfo.ToString prefixes " | S".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(", Set = {0}", this.Set ? "+" : "-");

            if (this.ScrollNeeded)
                sb.Append(" sc");

            return sb.ToString();
        }
    }

    public class OpenedListItemChangeInfo : FocusChangeInfoTypeBase
    {
        public ListItemIdentifier ListItemId { get; set; }

        public OpenedListItemChangeInfo(bool set)
            : base(set)
        {
        }

        /// <summary>
        /// Writes the identifier's own text after "OLI +" or "OLI -".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("OLI {0}", this.Set ? "+" : "-");
            sb.AppendFormat(", Id = {0}", this.ListItemId.ToString());

            return sb.ToString();
        }
    }
}
