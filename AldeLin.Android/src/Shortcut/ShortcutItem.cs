/*
 * Holds one shortcut entry, an underlying value and its display form plus key, type and page.
 * Typed accessors turn the value into one of four enums on demand.
 */
namespace AldeLin.Shortcut
{
    public class ShortcutItem
    {
        public string RealValue { get; set; }

        public string VisibleValue { get; set; }

        public int? ShortcutKey { get; set; }

        public ShortcutType ShortcutType { get; set; }

        public string PageName { get; set; }

        public bool IsEditable { get; set; }

        /// <summary>
        /// Items built with no arguments, such as those made by a serializer, start out editable.
        /// </summary>
        public ShortcutItem()
        {
            IsEditable = true;
        }

        public ShortcutItem(bool isEditable)
        {
            IsEditable = isEditable;
        }

        /// <summary>
        /// Parsing is case-sensitive, because `ignoreCase` is false. It throws if `RealValue` is
        /// null or names no member of the enum, so read only the accessor that matches
        /// `ShortcutType`.
        /// </summary>
        public GlobalShortcut GlobalShortcut
        {
            get{return(GlobalShortcut)System.Enum.Parse(typeof(GlobalShortcut), RealValue, false);}
        }

        public ListShortcut ListShortcut
        {
            get { return (ListShortcut)System.Enum.Parse(typeof(ListShortcut), RealValue, false); }
        }

        public CardShortcut CardShortcut
        {
            get { return (CardShortcut)System.Enum.Parse(typeof(CardShortcut), RealValue, false); }
        }

        public SynchronizationListShortcut SynchronizationListShortcut
        {
            get { return (SynchronizationListShortcut)System.Enum.Parse(typeof(SynchronizationListShortcut), RealValue, false); }
        }
    }
}
