using AldeLin.Model.Configuration;

namespace AldeLin.List
{
    /// <summary>
    /// One quick action of a list row: a menu item (id, caption, icon) with the field it acts on.
    /// </summary>
    public class QuickActionMenuItem : MNMenuItem
    {
        public Field Field { get; private set; }

        public QuickActionMenuItem(string id, string title, string imageNameOrPath, Field field)
            : base(id, title, imageNameOrPath)
        {
            Field = field;
        }
    }
}
