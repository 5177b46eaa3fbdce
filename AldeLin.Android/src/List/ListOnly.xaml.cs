/*
 * A Xamarin.Forms view around the ListView LayoutRoot, bound to a ListViewModel, that scrolls the
 * list to its selected item. Scrolling happens when a row is selected or when the view model
 * raises ScrollToSelectedItem. Handlers are attached in the constructor and on binding-context
 * change, and detached in Destroy.
 */
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AldeLin.Utils;

using GalaSoft.MvvmLight.Messaging;

using AldeLin.Controls;

namespace AldeLin.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListOnly : ContentView, IListOnly
    {
        public ListOnly()
        {
            InitializeComponent();

            LayoutRoot.ItemSelected += OnLayoutRootItemSelected;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                ((ListViewModel)BindingContext).ScrollToSelectedItem += OnScrollToItem;
            }
        }

        void OnScrollToItem(ListItemRowViewModel item)
        {
            // BindingContext is read inside the action passed to BeginInvoke, not before it, so
            // the checks use the context current when the action runs.
            MNPlatform.Inst.BeginInvoke(() =>
            {
                if (this.BindingContext != null)
                {
                    // Scrolls only for non-selectable lists that have Items, and targets
                    // LayoutRoot.SelectedItem rather than the item passed in.
                    if (((ListViewModel)BindingContext).Selectable == false && ((ListViewModel)BindingContext).Items != null)
                    {
                        if (IsSelectedItemStillVisible() == false)
                            return;

                        LayoutRoot.ScrollTo(LayoutRoot.SelectedItem, ScrollToPosition.MakeVisible, animated: false);
                    }
                }
            });
        }

        /// <summary>
        /// True only when Items is non-null and some element equals LayoutRoot.SelectedItem under
        /// ==.
        /// </summary>
        bool IsSelectedItemStillVisible()
        {
            if (((ListViewModel)BindingContext).Items == null)
                return false;

            if (((ListViewModel)BindingContext).Items.FirstOrDefault(x => x == LayoutRoot.SelectedItem) == null)
                return false;

            return true;
        }

        /// <summary>
        /// With no binding context this scrolls unconditionally; otherwise only when the selection
        /// is still in Items.
        /// </summary>
        void OnLayoutRootItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (this.BindingContext != null)
            {
                if (IsSelectedItemStillVisible() == false)
                    return;
            }

            ((ListView)sender).ScrollTo(e.SelectedItem, ScrollToPosition.MakeVisible, animated: true);
        }

        /// <summary>
        /// Assumes BindingContext is a ListViewModel and arg1 a ListItemRowViewModel; either cast
        /// throws otherwise.
        /// </summary>
        void OnListItemClicked(object arg1, object arg2)
        {
            ((ListViewModel)BindingContext).OnListItemButtonCommand((ListItemRowViewModel)arg1);
        }

        /// <summary>
        /// Unhooks both handlers before clearing BindingContext, since the view model is reachable
        /// only through it.
        /// </summary>
        public void Destroy()
        {
            if (this.BindingContext != null)
            {
                ((ListViewModel)BindingContext).ScrollToSelectedItem -= OnScrollToItem;
            }

            LayoutRoot.ItemSelected -= OnLayoutRootItemSelected;

            this.BindingContext = null;
            this.Content = null;
        }
    }
}
