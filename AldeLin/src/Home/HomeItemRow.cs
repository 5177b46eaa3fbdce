/*
 * Wraps one home entry for the view, reading its title, page, favourite id and image from HomeItem
 * while keeping focus, selection and unread count state of its own. Every setter returns early
 * when the value does not change. Otherwise it stores the value and adds the affected property
 * names to the shared changes dictionary under RowId.
 */
using System.Collections.Generic;
using AldeLin.Favorite;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    /// <summary>
    /// One entry of a home group as the view shows it. A change of a shown property is written to
    /// the changes shared with the controller, under the row's id, so the view redraws only that.
    /// </summary>
    public class HomeItemRow
    {
        private readonly Dictionary<HomeRowId, List<HomeItemRowProperty>> _Changes;
        private bool _IsRowFocused;
        private bool _Selected;
        /// <summary>
        /// Null means no count is known; the text is then empty and the count is never shown.
        /// </summary>
        private int? _UnreadCount;
        private bool _IsUnreadCountVisible;

        public HomeItem HomeItem { get; private set; }
        public HomeRowId RowId { get; private set; }

        public HomeItemRow(HomeItem homeItem, HomeRowId rowId, Dictionary<HomeRowId, List<HomeItemRowProperty>> changes)
        {
            HomeItem = homeItem;
            RowId = rowId;
            _Changes = changes;
        }

        public string Title { get { return HomeItem.Title; } }
        public string PageName { get { return HomeItem.PageName; } }
        public FavoriteId FavoriteId { get { return HomeItem.FavoriteId; } }
        public bool IsGroup { get { return HomeItem.IsGroup; } }
        public string ImagePath { get { return HomeItem.ImagePath; } }
        public bool IsImageVisible { get { return !string.IsNullOrEmpty(HomeItem.ImagePath); } }

        public MNColor BackgroundColor
        {
            // A focused row shows the highlight background with the window background colour as
            // text; otherwise it shows window background with window foreground text.
            get { return new MNColor(_IsRowFocused ? MNColorType.HighlightBackground : MNColorType.WindowBackground); }
        }

        public MNColor NameColor
        {
            get { return new MNColor(_IsRowFocused ? MNColorType.WindowBackground : MNColorType.WindowForeground); }
        }

        public bool IsRowFocused
        {
            get { return _IsRowFocused; }
            set
            {
                if (_IsRowFocused == value)
                    return;
                _IsRowFocused = value;
                // The focus is also written to HomeItem, while selection and unread count stay on
                // the row only.
                HomeItem.IsFocused = value;
                StoreChange(HomeItemRowProperty.IsFocused);
                StoreChange(HomeItemRowProperty.BackgroundColor);
                StoreChange(HomeItemRowProperty.NameColor);
            }
        }

        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (_Selected == value)
                    return;
                _Selected = value;
                StoreChange(HomeItemRowProperty.Selected);
            }
        }

        public int? UnreadCount
        {
            get { return _UnreadCount; }
            set
            {
                // Lifted comparison of nullable ints: null equals null, and null differs from 0,
                // so going from no count to 0 is recorded.
                if (_UnreadCount == value)
                    return;
                _UnreadCount = value;
                StoreChange(HomeItemRowProperty.UnreadCount);
            }
        }

        public string UnreadCountText
        {
            get { return _UnreadCount.HasValue ? _UnreadCount.Value.ToString() : string.Empty; }
        }

        public bool IsUnreadCountVisible
        {
            // Shown only when the flag is set and the count is above zero; a set flag with a count
            // of 0 or null gives false.
            get { return _IsUnreadCountVisible && _UnreadCount.HasValue && _UnreadCount.Value > 0; }
            set
            {
                if (_IsUnreadCountVisible == value)
                    return;
                _IsUnreadCountVisible = value;
                StoreChange(HomeItemRowProperty.IsUnreadCountVisible);
            }
        }

        /// <summary>
        /// Creates the row's list on its first change and skips properties already listed, so the
        /// view gets each name once.
        /// </summary>
        private void StoreChange(HomeItemRowProperty property)
        {
            List<HomeItemRowProperty> properties;
            if (!_Changes.TryGetValue(RowId, out properties))
                _Changes[RowId] = properties = new List<HomeItemRowProperty>();
            if (!properties.Contains(property))
                properties.Add(property);
        }
    }
}
