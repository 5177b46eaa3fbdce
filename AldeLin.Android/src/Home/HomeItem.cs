/*
 * Holds one entry of the home screen, which is either a page link or a group heading. It raises
 * change notifications so a bound view can restyle the entry when focus moves. The colour
 * properties are computed from IsFocused on every read, so only IsFocused stores state and drives
 * the notifications.
 */
using System.ComponentModel;
using AldeLin.Favorite;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    public class HomeItem : INotifyPropertyChanged
    {
        public string Title { get; private set; }
        public string PageName { get; private set; }
        public FavoriteId FavoriteId { get; private set; }
        public bool IsGroup { get; private set; }
        private bool _IsFocused;

        public MNColor BackgroundColor
        {
            get
            {
                // Focused items use the highlight background and unfocused items use the normal
                // window background.
                return new MNColor(IsFocused ? MNColorType.HighlightBackground : MNColorType.WindowBackground);
            }
        }

        public MNColor NameColor
        {
            get
            {
                // The name colour swaps to the window background when focused, so the text stays
                // readable on the highlight colour.
                return new MNColor(IsFocused ? MNColorType.WindowBackground : MNColorType.WindowForeground);
            }
        }

        public bool IsFocused
        {
            get
            {
                return _IsFocused;
            }
            set
            {
                // Notifications fire only on a real change, so setting the same value twice raises
                // no events.
                if (value != _IsFocused)
                {
                    _IsFocused = value;
                    
                    // BackgroundColor and NameColor have no setters of their own, so they must be
                    // announced here or bound views would keep the old colours.
                    NotifyPropertyChanged("IsFocused");
                    NotifyPropertyChanged("BackgroundColor");
                    NotifyPropertyChanged("NameColor");
                }
            }
        }

        public string ImagePath { get; private set; }

        public HomeItem(string title) 
        {
            this.Title = title;
        }

        public HomeItem(string pageName, string title, string imagePath)
            : this(title)
        {
            this.PageName = pageName;
            this.ImagePath = imagePath;
        }

        public HomeItem(string pageName, string title, string imagePath, FavoriteId favoriteId)
            : this(pageName, title, imagePath)
        {
            this.FavoriteId = favoriteId;
        }

        /// <summary>
        /// The copy takes page name, title, image path and favorite id. IsGroup and focus are not
        /// copied and start false.
        /// </summary>
        public HomeItem(HomeItem item)
        {
            this.PageName = item.PageName;
            this.Title = item.Title;
            this.ImagePath = item.ImagePath;
            this.FavoriteId = item.FavoriteId;
        }

        /// <summary>
        /// Used for group headings: no page, image or favorite is set.
        /// </summary>
        public HomeItem(string title, bool isGroup)
        {
            this.Title = title;
            this.IsGroup = isGroup;
        }

        public HomeItem Clone()
        {
            return new HomeItem(this);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region PropertyEventHandlers

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Destroy

        /// <summary>
        /// Clears the references this item holds. The object keeps its focus and group flags.
        /// </summary>
        public void Destroy()
        {
            this.Title = null;
            this.PageName = null;
            this.FavoriteId = null;
            this.ImagePath = null;
        }

        #endregion
    }
}
