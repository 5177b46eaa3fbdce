/*
 * Shows a home page on Android as a native ListView of collapsible groups, each holding a grid of
 * item rows, bound to a HomeViewModel. The constructor copies the model's Groups into an
 * ObservableCollection that feeds an adapter whose row factory is GetView. Changes to "Groups"
 * refill that collection, and changes to "SelectedItem" redraw the list and then scroll it a step
 * at a time to keep the focused group or item on screen. Clicks on group headers and item rows are
 * passed back to the view model by index or by the row's tag. Appearing triggers the model's load
 * once, and the model's OnDestroy event tears down the handlers and native views.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using AldeLin.Converter;
using AldeLin.Controls;
using AldeLin.List;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Android.Views.View;
using static Android.Widget.AdapterView;
using static Xamarin.Forms.Platform.Android.LayoutExtensions;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;
using FontSizeConverter = AldeLin.Converter.FontSizeConverter;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace AldeLin.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeViewAndroid : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and set to null in Destroy; every handler reads styles,
        /// sizes and commands from it.
        /// </summary>
        private HomeViewModel _ViewModel = null;
        /// <summary>
        /// Adapter built over _HomeItems; it must be told with NotifyDataSetChanged after
        /// _HomeItems is refilled or after focus changes, because only GetView repaints rows.
        /// </summary>
        private ObservableAdapter<HomeGroupItemViewModel> _ListAdapter = null;
        /// <summary>
        /// Local copy of the model's Groups that the adapter reads; it is refilled in place, not
        /// replaced, so the adapter keeps pointing at the same collection.
        /// </summary>
        private ObservableCollection<HomeGroupItemViewModel> _HomeItems;
        /// <summary>
        /// Native list created in code and added to the _Home layout; its visible children are what
        /// the scroll math and Destroy inspect.
        /// </summary>
        private ListView _List;

        public HomeViewAndroid(): this(new HomeViewModel())
        {
        }
        /// <summary>
        /// Order matters: BindingContext and the list must exist before the adapter is attached,
        /// and the list is added to _Home only after the adapter and divider are set.
        /// </summary>
        public HomeViewAndroid(HomeViewModel viewModel)
        {
            InitializeComponent();
            _ViewModel = viewModel;
            BindingContext = _ViewModel;
            // The native list needs the current Android activity as its context, taken from
            // CrossCurrentActivity.
            _List = new ListView(CrossCurrentActivity.Current.Activity);
            AndroidLayoutHelper.ApplyCustomScrollbar(_List);
            _HomeItems = new ObservableCollection<HomeGroupItemViewModel>(_ViewModel.Groups);
            // GetView becomes the row factory, called once per visible position with the group at
            // that index and a recycled view or null.
            _ListAdapter = _HomeItems.GetAdapter(GetView);
            _List.Adapter = _ListAdapter;
            _List.DividerHeight = 0;

			_ViewModel.PropertyChanged += OnPropertyChanged;		
			_Home.Children.Add(_List);
			// OnLoaded unsubscribes itself, so the model's load runs on the first Appearing only.
			Appearing += OnLoaded;
			_ViewModel.OnDestroy += OnDestroy;
		}		
		private void OnItemClick(object sender, ItemClickEventArgs e)
        {
            _ViewModel.GroupItemClicked(e.Position);
        }

        /// <summary>
        /// Only the "Groups" and "SelectedItem" property names are handled; any other change is
        /// ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Groups")
            {
                // The refill is queued through MNPlatform.Inst.BeginInvoke instead of running
                // inside the event.
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    try
                    {
                        _HomeItems.Clear();
                        foreach (var group in _ViewModel.Groups)
                        {
                            _HomeItems.Add(group);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                    }
                    // Runs even if copying threw, so the list shows whatever was copied before the
                    // error.
                    _ListAdapter.NotifyDataSetChanged();
                });
            }
            else if (e.PropertyName == "SelectedItem")
            {
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    //need to do it for android to show focus, otherwise if channel has show all but no tasks, no focus shows
                    _ListAdapter.NotifyDataSetChanged();
                    try
                    {
                        // Starts from 42 density-scaled pixels, for example 84 at density 2, and
                        // is replaced by the real height of the first grid row when a child row
                        // has been laid out.
                        int itemHeight = (int)(42 * UIHelper.GetDensity());
                        if (_List != null && _List.ChildCount > 0)
                        {
                            using (var targetView = _List.GetChildAt(0).FindViewById<TableLayout>(Resource.Id.gridTable))
                            {
                                if (targetView.ChildCount != 0)
                                {
                                    itemHeight = targetView.GetChildAt(0).Height;
                                }
                            }
                        }
                        // The offset is the header size plus the focused item's index times the
                        // row height; groupIndex stays -1 when nothing is focused, which skips the
                        // scroll.
                        var position = GetSelectedItemPostion(out int groupIndex, itemHeight);
                        // The scroll is queued as a separate call instead of running inside this
                        // callback.
                        MNPlatform.Inst.BeginInvoke(() =>
                        {
                            if (groupIndex > -1 && GetScrollingPos(itemHeight, groupIndex, position, out int scrollTo))
                            {
                                _List.ScrollListBy(scrollTo);
                            }
                        });
                        
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Decides one step of scrolling, always exactly one row height up or down, so repeated
        /// selection changes walk the list toward the focused entry. The group row is first located
        /// relative to FirstVisiblePosition: above the visible range scrolls up, below it scrolls
        /// down. When visible, the row's Top plus the offset is checked against the list bounds.
        /// Example with itemHeight 84 and list Height 800: Top 400 and offset 346 give 830 &gt;
        /// 800, so scrollTo is 84; Top 100 gives 530 and 362, both within bounds, so it returns
        /// false.
        /// </summary>
        private bool GetScrollingPos(float itemHeight, int groupIndex, int position, out int scrollTo)
        {
            float actionBar = itemHeight;
            scrollTo = 0;
            if (groupIndex - _List.FirstVisiblePosition < 0)
            {
                scrollTo = -(int)actionBar; //$ not completly out of list
                return true;
            }
            else if (groupIndex - _List.FirstVisiblePosition >= _List.ChildCount)
            {
                scrollTo = (int)actionBar; //$ not completly out of list
                return true;
            }
            var item = _List.GetChildAt(groupIndex - _List.FirstVisiblePosition);
            int target = 0;
            // A missing child leaves target at 0, so the check measures from the top of the list.
            if (item != null)
            {
                target = item.Top;
            }
            if (target + position + actionBar > _List.Height)
            {
                scrollTo = (int)actionBar; //$ not completly out of list
                return true;
            }
            else if (target + position - itemHeight < 0)
            {
                scrollTo = -(int)actionBar;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans groups in order and stops at the first focus found: a focused group header gives
        /// add 0, a focused item gives its index within that group. The result is the header offset
        /// plus add rows, for example density 2, row height 84 and item index 3 give 94 + 3 * 84 =
        /// 346. When nothing is focused, groupIndex stays -1 and the caller ignores the result.
        /// </summary>
        private int GetSelectedItemPostion(out int groupIndex, float itemHeight)
        {
            groupIndex = -1;
            var targetPos = 47 * UIHelper.GetDensity();//add listview header size
            int add = 0;
            for (int i = 0; i < _HomeItems.Count; i++)
            {
                if (_HomeItems[i].IsFocused)
                {
                    groupIndex = i;
                    add = 0;
                    break;
                }
                else
                {
                    var find = false;
                    add = 0;
                    for (; add < _HomeItems[i].Items.Count; add++)
                    {
                        if (_HomeItems[i].Items[add].IsFocused)
                        {
                            groupIndex = i;
                            find = true;
                            break;
                        }
                    }
                    if (find)
                    {
                        break;
                    }
                }
            }
            return 0 + (int)targetPos + (add * (int)itemHeight) + 0;
        }


        /// <summary>
        /// A third of the cell padding, floored at 0; padding 10 gives 3 and any negative padding
        /// gives 0.
        /// </summary>
        public int ItemPadding
        {
            get { return Math.Max(0, _ViewModel.PageStyle.CellStyle.Padding / 3); }
        }

        /// <summary>
        /// Extra pixels added on top of ItemPadding for text margins when icons are hidden and for
        /// the gap to the right of item images.
        /// </summary>
        private static int ADDITIONAL_PADDING = 3;
        /// <summary>
        /// Builds or refreshes one group row: the group header, then a grid rebuilt from scratch
        /// with one inflated HomeItem view per item. A recycled convertView keeps its inflated
        /// structure, so everything that varies by group is set again on each call.
        /// </summary>
        private View GetView(int position, HomeGroupItemViewModel group, View convertView)
        {
            var isNewLayout = false;
            // A new layout is inflated only when Android has no view to recycle; isNewLayout
            // records this so the header click is subscribed once per view, not on every rebind.
            if (convertView == null)
            {
                // Icon size in pixels is GroupIconSize times display density, for example 24 at
                // density 2 gives 48.
                convertView = CreateHomeGroupItemLayout(group.ExpandedImagePath, (int)(_ViewModel.GroupIconSize * DeviceDisplay.MainDisplayInfo.Density));
                isNewLayout = true;
            }
            convertView.ContentDescription = group.Title;
            convertView.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.PageBackground));

            ///main group
            using (var main = convertView.FindViewById<ViewGroup>(Resource.Id.mainLayout))
            {
                main.SetBackgroundColor(ColorHelper.GetColor(group.BackgroundColor));

                ///group icon
                main.FindViewById<ImageView>(Resource.Id.image).Background = ImageLoader.GetIcon(group.ExpandedImagePath);
            }

            // Every group gets the style's separator as a top margin, and the group matching
            // LastHomeGroupItem also gets it as a bottom margin.
            using (var upper = convertView.FindViewById<RelativeLayout>(Resource.Id.upper))
            {
                (upper.LayoutParameters as LinearLayout.LayoutParams).TopMargin = _ViewModel.PageStyle.GroupSeparator;
                ///bottom
                if (_ViewModel.LastHomeGroupItem == group.Item)
                {
                    (upper.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _ViewModel.PageStyle.GroupSeparator;
                }
                ///group
                upper.Tag = group.Title;
                upper.Background = ImageLoader.LoadSelector();
                // Gone removes the header from layout entirely, so a hidden header leaves no gap.
                upper.Visibility = group.IsGroupAndHeaderVisible ? ViewStates.Visible : ViewStates.Gone;
                if (isNewLayout)
                {
                    upper.Click += GroupHeaderClick;
                }
            }

            ///group name
            using (var textView = convertView.FindViewById<TextView>(Resource.Id.title))
            {
                textView.Text = group.Title;
                textView.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.GroupHeaderFontStyle.Size);
                textView.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.GroupHeaderFontStyle.FontFormat));
                textView.SetTextColor(ColorHelper.GetColor(group.NameColor));

            // Header text uses the same ItemPadding as item rows, so both follow the style's cell
            // padding.
            UIHelper.SetPadding(textView, ItemPadding, ItemPadding); //$ dynamic padding        
        }

        /// <summary>
        /// HomePage Root list
        /// </summary>
        //$ step1 - getview of channel
        using (var targetView = convertView.FindViewById<TableLayout>(Resource.Id.gridTable))
        {
            //$ remove all page
            for (int i = 0; i < targetView.ChildCount; i++)
            {
                // Click handlers under the row id are detached before the grid is cleared, so a
                // reused view does not keep handlers pointing at removed rows.
                using (var row = targetView.FindViewById<TableRow>(Resource.Id.row))
                {
                    if (row == null)
                    {
                        continue;
                    }
                    row.Click -= OnHomeItemClick;
                }
            }
            // The grid is always rebuilt because a recycled view may hold another group's items.
            targetView.RemoveAllViews();

            //$ new page
            foreach (var item in group.Items)
            {
                // Each item gets its own freshly inflated HomeItem layout with no parent; it joins
                // the grid through AddView further down.
                using (var view = CrossCurrentActivity.Current.Activity.LayoutInflater.Inflate(Resource.Layout.HomeItem, null))
                {
                    view.ContentDescription = item.Title;
                    view.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.PageBackground));
                    ImageLoader.ApplySelector(view, Resource.Id.upper);

                    using (var textView = view.FindViewById<TextView>(Resource.Id.title))
                    {
                        textView.Text = item.Title;
                        textView.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.ItemFontStyle.Size);
                        textView.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.ItemFontStyle.FontFormat));
                        textView.SetTextColor(ColorHelper.GetColor(item.NameColor));
                        // With the icon hidden, the margin keeps text clear of the row edge: a
                        // fixed left inset plus ItemPadding plus the extra 3 above and below.
                        if (!group.IsItemIconVisible)
                        {
                            UIHelper.SetMargin(textView, HOME_ITEM_MARGIN_LEFT, ItemPadding + ADDITIONAL_PADDING, 0, ItemPadding + ADDITIONAL_PADDING); //$ add padding to text when no icon
                        }
                        UIHelper.SetPadding(textView, ItemPadding, ItemPadding); //$ dynamic padding
                    }

                    // The unread counter is styled like the item title, and is set to Gone when
                    // hidden so it takes no space.
                    using (var textView = view.FindViewById<TextView>(Resource.Id.unread))
                    {
                        if (item.IsUnreadCountVisible)
                        {
                            textView.Visibility = ViewStates.Visible;
                            textView.Text = item.UnreadCountText;
                            textView.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.ItemFontStyle.Size);
                            textView.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.ItemFontStyle.FontFormat));
                            textView.SetTextColor(ColorHelper.GetColor(item.NameColor));
                            UIHelper.SetPadding(textView, ItemPadding, ItemPadding); //$ dynamic padding
                        }
                        else
                        {
                            textView.Visibility = ViewStates.Gone;
                        }
                    }

                    // Icon size in pixels is HomePageIconSize times display density.
                    ApplyPageImage(item.HomeItem, view, ItemPadding, group.IsItemIconVisible, (int)(_ViewModel.HomePageIconSize * DeviceDisplay.MainDisplayInfo.Density));

                    // Rows are spaced by the cell separator as a bottom margin, and the focused
                    // item gets the highlight background; this is why SelectedItem changes refresh
                    // the adapter.
                    using (var rootView = view.FindViewById<LinearLayout>(Resource.Id.rootRowLayout))
                    {
                        (rootView.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = _ViewModel.PageStyle.CellStyle.Separator;
                        rootView.SetBackgroundColor(item.IsFocused ? ColorHelper.HighlightBackground : ColorHelper.PageBackground);
                    }

                    // OnHomeItemClick reads this tag back to find which item was clicked.
                    view.Tag = new AndroidHomeItem(item);
                    view.Click += OnHomeItemClick;

                    targetView.AddView(view);
                }
            }
            // Items show only when the group is both expanded and visible; otherwise the grid is
            // Gone and the row shrinks to its header.
            targetView.Visibility = group.IsExpanded && group.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

            return convertView;
        }

        /// <summary>
        /// Finds groups by comparing header titles, so every group sharing the clicked title is
        /// reported by its index.
        /// </summary>
        private void GroupHeaderClick(object sender, EventArgs e)
        {
            foreach (var group in _HomeItems)
            {
                if (group.Title == (string)(sender as View).Tag)
                {
                    _ViewModel.GroupItemClicked(_HomeItems.IndexOf(group));
                }
            }
        }

        /// <summary>
        /// Inflates the group layout and sizes its icon in pixels; GetView also sets the icon
        /// background again on every bind, so recycled views show the current group's icon.
        /// </summary>
        private static View CreateHomeGroupItemLayout(string expandedImagePath, int iconSize)
        {
            var view = CrossCurrentActivity.Current.Activity.LayoutInflater.Inflate(Resource.Layout.HomeGroup, null);
            using (var imageView = view.FindViewById<ImageView>(Resource.Id.image))
            {
                imageView.LayoutParameters.Width = iconSize;
                imageView.LayoutParameters.Height = iconSize;
                imageView.Background = ImageLoader.GetIcon(expandedImagePath);
            }
            return view;
        }

        /// <summary>
        /// Left text margin in pixels used when item icons are hidden.
        /// </summary>
        private static int HOME_ITEM_MARGIN_LEFT = 21;
        /// <summary>
        /// The image container's margins are applied whether or not it is visible. A null bitmap
        /// leaves whatever image the view already had, but the size is always set.
        /// </summary>
        private static void ApplyPageImage(HomeItemRow item, View view, int padding, bool isIconVisible, int homePageIconSize)
        {
            using (var pageImage = view.FindViewById<LinearLayout>(Resource.Id.imageLayout))
            {
                if (!isIconVisible)
                {
                    pageImage.Visibility = ViewStates.Gone;
                }
                else
                {
                    pageImage.Visibility = ViewStates.Visible;
                }
                UIHelper.SetMargin(pageImage, padding, padding, padding + ADDITIONAL_PADDING, padding); //$ add padding to image
            }

            using (var imageView = view.FindViewById<ImageView>(Resource.Id.pageImage))
            {
                var bitmap = ImageLoader.GetPageImage(item.ImagePath);
                if (bitmap != null)
                {
                    imageView.SetImageBitmap(bitmap);
                }
                imageView.LayoutParameters.Width = homePageIconSize;
                imageView.LayoutParameters.Height = homePageIconSize;
            }
        }

        /// <summary>
        /// The tag is the AndroidHomeItem set in GetView, and its Item goes to the model's item
        /// command.
        /// </summary>
        private void OnHomeItemClick(object sender, EventArgs e)
        {
            var data = (AndroidHomeItem)(sender as View).Tag;
            _ViewModel.OnItemButtonCommand(data.Item);
        }

        /// <summary>
        /// Unsubscribes first, so a second raise of the model's OnDestroy does not run Destroy
        /// again.
        /// </summary>
        private void OnDestroy()
        {
            _ViewModel.OnDestroy -= OnDestroy;
            Destroy();
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            Appearing -= OnLoaded;
            _ViewModel.OnLoaded();
        }

        /// <summary>
        /// Tears down in order: the header, the model subscription, header click handlers on the
        /// visible rows (each row view is disposed), then the references, binding context, adapter,
        /// list and page content. Only currently visible children are walked, because the list
        /// holds only those.
        /// </summary>
        private void Destroy()
        {
            _Header.Destroy();
            _Header = null;

            _ViewModel.PropertyChanged -= OnPropertyChanged;

            if (_List != null)
            {
                for (int i = 0; i < _List.ChildCount; i++)
                {
                    var view = _List.GetChildAt(i);
                    if (view != null)
                    {
                        using(var upper = view.FindViewById<RelativeLayout>(Resource.Id.upper))
                        {
                            upper.Click -= GroupHeaderClick;
                        }
                        view.Dispose();
                    }
                }
            }

            if (_HomeItems != null)
            {
                _HomeItems = null;
            }

            _ViewModel = null;
            BindingContext = null;
            _ListAdapter.Dispose();
            _List.Dispose();
            Content = null;
        }
    }
}
