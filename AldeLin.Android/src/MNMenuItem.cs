/*
 * Describes one menu entry by id, title and optional image, and derives its text and background
 * colors from whether it has focus. Setting IsFocused raises PropertyChanged for BackgroundColor
 * and TextColor. Both getters build a fresh MNColor from IsFocused on each read, so bound views
 * pick up the new colors when notified.
 */
using System;
using System.ComponentModel;
using AldeLin.ViewModelController;

namespace AldeLin
{
    public class MNMenuItem : INotifyPropertyChanged
    {
        public string Title { get; set; }
        public string Id { get; private set; }
        public string ImageNameOrPath { get; set; }

        private bool _IsFocused;
        public bool IsFocused
        {
            get
            {
                return _IsFocused;
            }
            set
            {
                // Both notifications are raised on every set, even when the value is unchanged,
                // and none is raised under the name IsFocused itself.
                _IsFocused = value;
                NotifyPropertyChanged("BackgroundColor");
                NotifyPropertyChanged("TextColor");
            }
        }

        private MNColor _TextColor;
        public MNColor TextColor
        {
            get
            {

                // Focused items get TILE_COLOR text on a TILE_COLOR_FOCUS background; unfocused
                // items get TILE_TEXT_COLOR text on a TILE_COLOR background.
                return new MNColor(IsFocused ? MNColorType.TILE_COLOR : MNColorType.TILE_TEXT_COLOR);
            }
            set
            {
                _TextColor = value;
            }
        }

        private MNColor _BackgroundColor;
        public MNColor BackgroundColor
        {
            get
            {
                return new MNColor(IsFocused ? MNColorType.TILE_COLOR_FOCUS : MNColorType.TILE_COLOR);
            }
            set
            {
                _BackgroundColor = value;
            }
        }

        /// <summary>
        /// The base item returns false; a subclass can override this to return true.
        /// </summary>
        public virtual bool ExecuteDirectlyIfStandalone
        {
            get 
            { 
                return false; 
            }
        }
        
        public MNMenuItem(string id, string title, string imageNameOrPath)
        {
            ImageNameOrPath = imageNameOrPath;
            Title = title;
            Id = id;
        }

        /// <summary>
        /// Leaves ImageNameOrPath null.
        /// </summary>
        public MNMenuItem(string id, string title)
        {
            Title = title;
            Id = id;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
