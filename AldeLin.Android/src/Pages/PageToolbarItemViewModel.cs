/*
 * Wraps a menu item for one toolbar button, exposing its Title, Id and image path as bindable
 * properties and working out IsShowMore from the item through ToolbarHelper. InitItem only stores
 * the item. SetItem, SetImageNameOrPath and SetTitle also raise PropertyChanged so that a bound
 * view refreshes.
 */
using GalaSoft.MvvmLight;
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.Pages
{
    public class PageToolbarItemViewModel : ViewModelBase, IToolbarButton
    {
        // =================================================================================================================
        //                       PROPERTIES
        // =================================================================================================================

        public MNMenuItem Item { get; private set; }

        /// <summary>
        /// Title, Id and ImageNameOrPath read through Item, so they need Item to be non-null.
        /// </summary>
        public string Title => Item.Title;
        public string Id => Item.Id;
        public string ImageNameOrPath => Item.ImageNameOrPath;
        public bool IsShowMore { get; private set; }
        /// <summary>
        /// Leaves Item null, so InitItem or SetItem must run before the pass-through properties are
        /// read.
        /// </summary>
        public PageToolbarItemViewModel() { }

        public PageToolbarItemViewModel (MNMenuItem item)
        {
            InitItem(item);
        }

        // =================================================================================================================
        //                       PUBLIC METHODS
        // =================================================================================================================

        public void InitItem(MNMenuItem item)
        {
            Item = item;
            // IsShowMore is worked out again on each InitItem, but no change notification is
            // raised for it.
            IsShowMore = ToolbarHelper.IsMore(item);
        }

        // set the underlying menuitem object
        public void SetItem(MNMenuItem item)
        {
            // The differences are collected before InitItem replaces Item, because comparing
            // afterwards would find no change. For example, a new item with the same Id and title
            // but another image raises only ImageNameOrPath.
            List<string> changedProperties = new List<string>();
            if (Item.Id != item.Id)
                changedProperties.Add(nameof(Id));
            if (Item.ImageNameOrPath != item.ImageNameOrPath)
                changedProperties.Add(nameof(ImageNameOrPath));
            if (Item.Title != item.Title)
                changedProperties.Add(nameof(Title));

            InitItem(item);
            foreach (string changedProperty in changedProperties)
            {
                RaisePropertyChanged(changedProperty);
            }
        }

        public void SetImageNameOrPath(string imageNameOrPath)
        {
            // Changes the held item itself rather than replacing it.
            Item.ImageNameOrPath = imageNameOrPath;
            RaisePropertyChanged(nameof(ImageNameOrPath));
        }

        public void SetTitle(string title)
        {
            Item.Title = title;
            RaisePropertyChanged(nameof(Title));
        }

        public void Destroy()
        {
            Item = null;
        }

        public override string ToString()
        {
            // The null check keeps ToString usable after Destroy has cleared Item.
            if (Item == null)
                return "Menu item is null";

            return Item.ToString();
        }
    }
}
