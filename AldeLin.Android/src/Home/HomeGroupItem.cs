using System.Collections.Generic;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    /// <summary>
    /// The group is itself the list of its home items, so it can be bound directly as a grouped
    /// collection.
    /// </summary>
    public class HomeGroupItem : List<HomeItem>
    {
        public string Title { get; set; }
        /// <summary>
        /// Built fresh on every read from IsFocused, so changing focus changes the colour on the
        /// next read.
        /// </summary>
        public MNColor BackgroundColor { get { return new MNColor(IsFocused ? MNColorType.HighlightBackground : MNColorType.WindowBackground); } }
        /// <summary>
        /// The highlight text while focused and the window text otherwise, following the background
        /// choice.
        /// </summary>
        public MNColor NameColor { get { return new MNColor(IsFocused ? MNColorType.HighlightForeground : MNColorType.WindowForeground); } }
        public bool IsExpanded { get; set; }
        public bool IsFocused { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// A group the user chose to hide; focus skips its header.
        /// </summary>
        public bool IsHiddenOnPurpose { get; set; }
        public HomeRowId RowId { get; set; }

        /// <summary>
        /// Equality looks only at Title and ignores the contained items and flags, so two groups
        /// with the same title compare equal. Title must be non-null on this instance before
        /// comparing.
        /// </summary>
        public override bool Equals(object obj)
        {
            HomeGroupItem groupItem = obj as HomeGroupItem;
            return groupItem != null && Title.Equals(groupItem.Title);
        }

        /// <summary>
        /// Must stay in step with Equals and hash only Title, and Title must be set before the
        /// group is put in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return Title.GetHashCode();
        }
    }
}
