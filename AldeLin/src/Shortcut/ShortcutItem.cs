/*
 * One row of the shortcut page: an enum member name in RealValue, its label, its assigned key code
 * if any, and the shortcut group it belongs to. The typed properties parse RealValue back into an
 * enum. Only the property matching ShortcutType should be read, because the others may throw when
 * the name is not one of their members.
 */
namespace AldeLin.Shortcut
{
    public class ShortcutItem
    {
        public string RealValue { get; set; }
        public string VisibleValue { get; set; }
        /// <summary>
        /// Null means no key is assigned. The controller uses this to choose between adding and
        /// removing.
        /// </summary>
        public int ? ShortcutKey { set; get; }
        public ShortcutType ShortcutType { get; set; }
        /// <summary>
        /// Set only for card field rows, whose settings are stored per page.
        /// </summary>
        public string PageName { get; set; }
        public bool IsEditable { get; set; }

        public ShortcutItem()
        {
            IsEditable = true;
        }

        public ShortcutItem(bool isEditable)
        {
            IsEditable = isEditable;
        }


        /// <summary>
        /// The parse is case-sensitive. Enum.Parse throws if RealValue is null or names no
        /// GlobalShortcut member.
        /// </summary>
        public GlobalShortcut GlobalShortcut
        {
            get
            {
                return (GlobalShortcut)System.Enum.Parse(typeof(GlobalShortcut), RealValue);
            }
        }

        public ListShortcut ListShortcut
        {
            get
            {
                return (ListShortcut)System.Enum.Parse(typeof(ListShortcut), RealValue);
            }
        }

        public CardShortcut CardShortcut
        {
            get
            {
                return (CardShortcut)System.Enum.Parse(typeof(CardShortcut), RealValue);
            }
        }

        public SynchronizationListShortcut SynchronizationListShortcut
        {
            get
            {
                return (SynchronizationListShortcut)System.Enum.Parse(typeof(SynchronizationListShortcut), RealValue);
            }
        }
    }
}
