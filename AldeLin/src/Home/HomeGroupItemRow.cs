/*
 * Wraps one home group for the view as a list holding one HomeItemRow per entry of the group.
 * Property setters write through to the underlying HomeGroupItem. Only on an actual change do they
 * record the affected property names, in a dictionary passed in by the caller and keyed by the
 * group's row id. Item rows record theirs in a second shared dictionary.
 */
using System.Collections.Generic;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    /// <summary>
    /// One group of the home page as the view shows it: the header and its entries (the row is
    /// the list of its item rows). A change of a shown property is written to the changes shared
    /// with the controller, under the group's id.
    /// </summary>
    public class HomeGroupItemRow : List<HomeItemRow>
    {
        /// <summary>
        /// Not created here: the caller's dictionary is kept, so every row built with it writes
        /// into the same one.
        /// </summary>
        private readonly Dictionary<HomeRowId, List<HomeGroupItemRowProperty>> _Changes;

        public HomeGroupItem Group { get; private set; }
        public HomeRowId RowId { get { return Group.RowId; } }

        public HomeGroupItemRow(HomeGroupItem group, Dictionary<HomeRowId, List<HomeGroupItemRowProperty>> groupChanges,
            Dictionary<HomeRowId, List<HomeItemRowProperty>> itemChanges)
        {
            Group = group;
            _Changes = groupChanges;
            // Item ids reuse the group's GroupId with the entry index, so a group of three entries
            // yields rows 0, 1 and 2.
            for (int i = 0; i < group.Count; i++)
                Add(new HomeItemRow(group[i], new HomeRowId(group.RowId.GroupId, i), itemChanges));
        }

        public string Title { get { return Group.Title; } }
        public bool IsVisible { get { return Group.IsVisible; } }
        /// <summary>
        /// True as soon as the group has at least one item row.
        /// </summary>
        public bool IsItemIconVisible { get { return Count > 0; } }
        public MNColor BackgroundColor { get { return Group.BackgroundColor; } }
        public MNColor NameColor { get { return Group.NameColor; } }

        public string ExpandedImagePath
        {
            get { return IconFactory.Instance.GetAppImagePath(IsExpanded ? AppImageType.expand_less : AppImageType.expand_more, IconViewType.HomeGroupNormal); }
        }

        public bool IsExpanded
        {
            get { return Group.IsExpanded; }
            set
            {
                if (Group.IsExpanded == value)
                    return;
                Group.IsExpanded = value;
                // The image path follows IsExpanded, so it is recorded as changed along with it.
                StoreChange(HomeGroupItemRowProperty.IsExpanded);
                StoreChange(HomeGroupItemRowProperty.ExpandedImagePath);
            }
        }

        public bool IsFocused
        {
            get { return Group.IsFocused; }
            set
            {
                if (Group.IsFocused == value)
                    return;
                Group.IsFocused = value;
                StoreChange(HomeGroupItemRowProperty.IsFocused);
                // The colours come from Group and are recorded so the view reads them again after
                // a focus change.
                StoreChange(HomeGroupItemRowProperty.BackgroundColor);
                StoreChange(HomeGroupItemRowProperty.NameColor);
            }
        }

        public bool IsHiddenOnPurpose
        {
            get { return Group.IsHiddenOnPurpose; }
            set
            {
                if (Group.IsHiddenOnPurpose == value)
                    return;
                Group.IsHiddenOnPurpose = value;
                StoreChange(HomeGroupItemRowProperty.IsHiddenOnPurpose);
            }
        }

        /// <summary>
        /// Creates the row's list on the first change and never adds a property twice, so expanding
        /// and collapsing before the view reads the changes leaves IsExpanded and ExpandedImagePath
        /// listed once each.
        /// </summary>
        private void StoreChange(HomeGroupItemRowProperty property)
        {
            List<HomeGroupItemRowProperty> properties;
            if (!_Changes.TryGetValue(RowId, out properties))
                _Changes[RowId] = properties = new List<HomeGroupItemRowProperty>();
            if (!properties.Contains(property))
                properties.Add(property);
        }
    }
}
