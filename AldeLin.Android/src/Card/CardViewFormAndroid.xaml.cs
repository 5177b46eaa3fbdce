/*
 * Shows a card page on Android as a native ListView inside a Xamarin.Forms ContentPage. Each entry
 * of a flat item list is either a group header or a card row. The constructor copies the view
 * model's items into an ObservableCollection and wraps it in an adapter; the adapter's GetView
 * callback builds headers through GetViewForGroup and rows through GetCardItemView. The page also
 * hands the view model delegates for scrolling and rectangle queries. Click and switch handlers
 * read the row index or group id stored in a view's Tag, find the matching view model in _Items
 * and call a view model command. ItemsChanged, or a PropertyChanged from a bound row or group,
 * rebuilds the list from ResetItems, and Destroy, reached through the view model's OnDestroy
 * event, detaches what the page attached.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Helpers;
using AldeLin.Converter;
using AldeLin.Utils;
using Xamarin.Essentials;
using AldeLin.List;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using Android.Content.Res;
using AndroidX.Core.Graphics.Drawable;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;
using Color = Android.Graphics.Color;
using Switch = Android.Widget.Switch;
using RelativeLayout = Android.Widget.RelativeLayout;
using ProgressBar = Android.Widget.ProgressBar;
using FontSizeConverter = AldeLin.Converter.FontSizeConverter;

namespace AldeLin.Card
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardViewFormAndroid : ContentPage
    {
        /// <summary>
        /// Adapter over _Items created in InitAndroidCardView; it asks GetView for each visible
        /// position, and RefreshItems, ScrollToItem and the quantity handlers call
        /// NotifyDataSetChanged on it to redraw.
        /// </summary>
        private ObservableAdapter<AndroidCardItem> _ListAdapter;
        /// <summary>
        /// Ordered list the ListView shows: an entry with a null RowViewModel is a group header and
        /// any other entry is a card row. The index lookups and click handlers search it linearly.
        /// </summary>
        private ObservableCollection<AndroidCardItem> _Items;
        private ListView _ListView;
        /// <summary>
        /// Tint for the switch button, built once in InitAndroidCardView from _States and
        /// _ThumbColors.
        /// </summary>
        private ColorStateList _ColorStateList;

        /// <summary>
        /// State sets for ColorStateList, matched in order: the first entry applies when the view
        /// is not checked, the second when it is. The colour arrays below pair with these two
        /// entries by index.
        /// </summary>
        private int[][] _States = new[]
        {
            new[] { -Android.Resource.Attribute.StateChecked }, // unchecked
            new[] { Android.Resource.Attribute.StateChecked },  // checked
        };

        /// <summary>
        /// Both entries are the same colour, so the switch thumb keeps one colour whether it is on
        /// or off.
        /// </summary>
        private int[] _ThumbColors = new int[]
        {
            ColorHelper.ExtraActionColor,
            ColorHelper.ExtraActionColor,
        };

        /// <summary>
        /// Track colours paired by index with _States; as for the thumb, both entries are equal.
        /// </summary>
        private int[] _TrackColors = new int[]
        {
            ColorHelper.ExtraActionColor,
            ColorHelper.ExtraActionColor,
        };

        private AndroidCardViewModel _ViewModel;
        /// <summary>
        /// True only while GetCardItemView binds a row, so that setting the switch's Checked value
        /// during binding is not handled as a user toggle in OnQuickEditBoolCheckedChange.
        /// </summary>
        private bool _DrawInProgress;
        /// <summary>
        /// Converts the view model's icon size to pixels by multiplying by the display density and
        /// truncating; for example 24 at density 2.625 gives 63.0, so 63 pixels.
        /// </summary>
        private int IconSize => (int) (_ViewModel.ExtraActionIconSize * DeviceDisplay.MainDisplayInfo.Density);
        /// <summary>
        /// Same conversion, applied to the icons in group header rows.
        /// </summary>
        private int GroupIconSize => (int) (_ViewModel.GroupExtraActionIconSize * DeviceDisplay.MainDisplayInfo.Density);
        /// <summary>
        /// Cell padding from the page style, used as the vertical padding of a card row and inside
        /// several margin formulas below.
        /// </summary>
        public int MNPadding => _ViewModel.PageStyle.CellStyle.Padding;

        public CardViewFormAndroid(AndroidCardViewModel viewModel)
        {
            // Creates the XAML-declared elements, including _HostOfAndroidControl, which receives
            // the ListView in InitAndroidCardView.
            InitializeComponent();
            _ViewModel = viewModel;
            InitAndroidCardView();
            // Setting the binding context runs OnBindingContextChanged and so RefreshItems, which
            // needs _Items and _ListAdapter; that is why this line comes after
            // InitAndroidCardView.
            BindingContext = _ViewModel;

            // The view model asks for geometry and scrolling through these delegates; Destroy sets
            // each of them back to null so the view model no longer calls into this page.
            viewModel.GetBarcodeButtonRectFunc = (groupIndex, cardIndex, barcodeIndex) => GetBarcodeButtonRect(groupIndex, cardIndex, barcodeIndex);
            viewModel.GetRowListRectFunc = () => GetRowListRect();
            viewModel.GetToolbarItemsRectFunc = () => GetToolbarItemsRect();
            viewModel.GetToolbarButtonRectFunc = (id) => GetToolbarItemRect(id);
            viewModel.GetRowItemsRectFunc = (groupIndex, rowIndex) => GetRowItemRect(groupIndex, rowIndex);
            // These event subscriptions are undone in Destroy, and OnDestroy is the entry point
            // that triggers that teardown.
            viewModel.OnDestroy += OnDestroy;
            viewModel.ItemsChanged += OnItemsChanged;
            viewModel.PropertyChanged += OnPropertyChanged;
            viewModel.ScrollToItemAction = ScrollToItem;
            // Runs the view model's load step when the page first appears.
            Appearing += OnLoaded;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // The handler removes itself first, so later Appearing events do not call OnLoaded on
            // the view model again.
            Appearing -= OnLoaded;
            _ViewModel.OnLoaded();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Maps a group number to its list position by counting entries until that group's header
        /// is reached. Example: for items [group0, row, row, group1, row] and selectedGroupIndex 1,
        /// the loop passes group0 (groupIndex becomes 1, index 1) and two rows (index 3), then
        /// stops at group1 and returns 3. If no such group exists, the result equals the number of
        /// items.
        /// </summary>
        private int GetGroupRowIndex(int selectedGroupIndex)
        {
            int index = 0;
            int groupIndex = 0;
            foreach (AndroidCardItem item in _Items)
            {
                if (item.GroupRowViewModel == null)
                {
                    index++;
                    continue;
                }

                if (groupIndex == selectedGroupIndex)
                {
                    break;
                }

                groupIndex++;
                index++;
            }

            return index;
        }

        /// <summary>
        /// Finds the list position of a card from its group and its CardIndex within that group.
        /// Group headers and rows of other groups are skipped. The result is the matching item's
        /// own Index, not a loop counter, and 0 (the first position) when no card matches.
        /// </summary>
        private int GetItemRowIndex(int groupIndex, int selectedItemIndex)
        {
            foreach (AndroidCardItem item in _Items)
            {
                if (item.RowViewModel == null || item.RowViewModel.GroupIndex != groupIndex)
                {
                    continue;
                }

                if (item.CardIndex.Value == selectedItemIndex)
                {
                    return item.Index.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reached by the view model through ScrollToItemAction. With an item index it jumps to
        /// that card only when it is not already in view; without one it scrolls smoothly to the
        /// group header.
        /// </summary>
        private void ScrollToItem(int groupIndex, int? itemIndex)
        {
            // Redraws first so the positions looked up below match the current contents of _Items.
            _ListAdapter.NotifyDataSetChanged();

            // The lookup and scrolling are queued through BeginInvoke instead of running inline,
            // after the redraw has been requested.
            MNPlatform.Inst.BeginInvoke(() =>
            {
                if (itemIndex != null)
                {
                    int index = GetItemRowIndex(groupIndex, itemIndex.Value);
                    // SetSelection jumps without animation, so the list moves only when the target
                    // is outside the visible range.
                    if (!IsSelectedItemStillVisible(index))
                    {
                        _ListView.SetSelection(index);
                    }

                    return;
                }

                // Requests for a whole group scroll with animation to the header position found by
                // GetGroupRowIndex.
                _ListView.SmoothScrollToPosition(GetGroupRowIndex(groupIndex));
            });
        }

        /// <summary>
        /// Treats -1 as visible. The last visible position is left out of the range, so the bottom
        /// row on screen counts as not visible; for example, with first 5 and last 12, indexes 5 to
        /// 11 count as visible and 12 does not.
        /// </summary>
        private bool IsSelectedItemStillVisible(int index)
        {
            if (index == -1)
            {
                return true;
            }

            return _ListView.FirstVisiblePosition <= index && _ListView.LastVisiblePosition - 1 >= index;
        }

        /// <summary>
        /// Builds the native list once: copies the view model's initial items, creates the adapter
        /// with GetView as its view factory, removes the dividers and adds the list to the XAML
        /// host.
        /// </summary>
        private void InitAndroidCardView()
        {
            // The page keeps its own collection; later updates refill it from ResetItems rather
            // than reading AndroidCardItems again.
            _Items = new ObservableCollection<AndroidCardItem>(_ViewModel.AndroidCardItems);
            _ListAdapter = _Items.GetAdapter(GetView);
            // With a divider height of 0, the gaps between rows come only from each row layout's
            // own separator view and margins.
            _ListView = new ListView(CrossCurrentActivity.Current.Activity) {DividerHeight = 0};
            _ListView.Adapter = _ListAdapter;
            // A transparent cache colour hint stops the list from filling the area behind rows
            // with a solid hint colour while scrolling.
            _ListView.CacheColorHint = Color.Transparent;
            AndroidLayoutHelper.ApplyCustomScrollbar(_ListView);
            _HostOfAndroidControl.Children.Add(_ListView);
            _ColorStateList = new ColorStateList(_States, _ThumbColors);
        }

        /// <summary>
        /// A non-null binding context reloads the items. Destroy sets the context to null, and the
        /// check skips the reload during teardown.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                RefreshItems();
            }
        }

        /// <summary>
        /// Rebuilds the whole list from ResetItems instead of patching single entries, then tells
        /// the adapter to redraw. It runs for every view model ItemsChanged and for every
        /// PropertyChanged of a bound row or group, so any such change rebinds all visible rows.
        /// </summary>
        private void RefreshItems()
        {
            _Items.Clear();
            foreach (AndroidCardItem item in _ViewModel.ResetItems())
            {
                _Items.Add(item);
            }

            _ListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Queued through BeginInvoke; the binding context check drops refreshes that arrive after
        /// Destroy has cleared the context.
        /// </summary>
        private void OnItemsChanged()
        {
            MNPlatform.Inst.BeginInvoke(() =>
            {
                if (BindingContext == null)
                {
                    return;
                }

                RefreshItems();
            });
        }

        /// <summary>
        /// Binds a group header row. A recycled view is reused only when its Id equals the group
        /// layout resource; otherwise a new view is inflated. initView then marks one-time setup:
        /// icon sizes, the selector and the click handler, which a reused view must not get twice
        /// or one tap would call the command twice.
        /// </summary>
        private View GetViewForGroup(int position, CardItemGroupRowViewModel groupItem, View convertView)
        {
            bool initView = false;
            if (convertView == null || convertView.Id != Resource.Layout.GroupCardItemLayout)
            {
                convertView = LayoutInflater.From(CrossCurrentActivity.Current.Activity).Inflate(Resource.Layout.GroupCardItemLayout, null);
                initView = true;
            }

            // The title also serves as the accessibility description of the header.
            convertView.ContentDescription = groupItem.Title;
            RelativeLayout liRowLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.rlRowLayout);
            liRowLayout.SetBackgroundColor(ColorHelper.GetColor(groupItem.BackgroundColor));

            // Each using block disposes the managed wrapper of the looked-up child when the block
            // ends; the native view itself stays in the layout.
            using (ImageView ivIcon = convertView.FindViewById<ImageView>(Resource.Id.ivIcon))
            {
                ivIcon.SetBackground(ImageLoader.GetIcon(groupItem.ExpandedImagePath));

                if (initView)
                {
                    ivIcon.LayoutParameters.Width = GroupIconSize;
                    ivIcon.LayoutParameters.Height = GroupIconSize;
                }
            }

            using (LinearLayout llSeparator = convertView.FindViewById<LinearLayout>(Resource.Id.llSeparator))
            {
                llSeparator.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.WindowBackground));
            }

            if (liRowLayout != null)
            {
                // A top margin of GroupSeparator is applied only when the group is expanded,
                // visible and IsPreviousExpanded is false; in every other case the top margin is
                // 0.
                int separator = groupItem.IsExpanded && groupItem.IsVisible && !groupItem.IsPreviousExpanded ? _ViewModel.PageStyle.GroupSeparator : 0;
                ((LinearLayout.LayoutParams) liRowLayout.LayoutParameters).TopMargin = separator;
                ((LinearLayout.LayoutParams) liRowLayout.LayoutParameters).BottomMargin = 0;
            }

            using (RelativeLayout rlContent = convertView.FindViewById<RelativeLayout>(Resource.Id.rlContent))
            {
                rlContent.Visibility = groupItem.IsVisible ? ViewStates.Visible : ViewStates.Gone;
                // The group definition Id in Tag lets OnGroupItemClick find this group's view
                // model even after the view has been rebound.
                rlContent.Tag = groupItem.GroupRow.Definition.Id;
                if (initView)
                {
                    rlContent.Background = ImageLoader.LoadSelector();
                    rlContent.Click += OnGroupItemClick;
                }
            }

            using (RelativeLayout rlButton = convertView.FindViewById<RelativeLayout>(Resource.Id.rlButton))
            {
                rlButton.Tag = groupItem.GroupRow.Definition.Id;
            }

            // tvName.Tag keeps the IsExpanded value from the previous bind. update becomes true
            // when that value differs, so gravity, layout size and margins are redone only when a
            // reused header switches between expanded and collapsed.
            bool update = false;
            using (TextView tvName = convertView.FindViewById<TextView>(Resource.Id.tvName))
            {
                tvName.Text = groupItem.Title;
                if (tvName.Tag != null)
                {
                    update = ((bool) tvName.Tag != groupItem.IsExpanded);
                }

                tvName.Tag = groupItem.IsExpanded;
                tvName.SetTextColor(ColorHelper.GetColor(groupItem.NameColor));
                tvName.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.GroupFontStyle.Size);
                tvName.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.GroupFontStyle.FontFormat));
                GravityFlags gravityFlags = groupItem.IsExpanded ? GravityFlags.Center : GravityFlags.Left;
                if (initView || update)
                {
                    tvName.Gravity = gravityFlags;
                    tvName.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, groupItem.IsExpanded ? LinearLayout.LayoutParams.MatchParent : LinearLayout.LayoutParams.WrapContent);
                    // A collapsed header gets max(6, 17 + padding) as its first margin: padding 4
                    // gives 21 and padding -20 gives 6. An expanded header gets 0 and centred
                    // text.
                    tvName.SetMargin(groupItem.IsExpanded ? 0 : System.Math.Max(6, 17 + _ViewModel.PageStyle.CellStyle.Padding), 0);
                }
            }

            using (TextView tvValue = convertView.FindViewById<TextView>(Resource.Id.tvValue))
            {
                tvValue.Text = groupItem.Value;
                tvValue.SetTextColor(ColorHelper.GetColor(groupItem.ValueColor));
                tvValue.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.ValueFontStyle.Size);
                tvValue.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.ValueFontStyle.FontFormat));
                // The value text is shown unless the header is both expanded and visible.
                tvValue.Visibility = groupItem.IsExpanded && groupItem.IsVisible ? ViewStates.Gone : ViewStates.Visible;
                if (initView || update)
                {
                    // The value margin uses the same floor of 6 with a base of 34; padding 4 gives
                    // 38.
                    tvValue.SetMargin(System.Math.Max(6, 34 + _ViewModel.PageStyle.CellStyle.Padding), 0);
                }
            }

            using (ImageView ivButton = convertView.FindViewById<ImageView>(Resource.Id.barcodeImageView))
            {
                ivButton.Visibility = groupItem.IsBarcodeVisible ? ViewStates.Visible : ViewStates.Gone;
                if (groupItem.IsBarcodeVisible)
                {
                    ivButton.SetBackground(ImageLoader.GetIcon(groupItem.BarcodeIconPath));
                }

                if (initView)
                {
                    ivButton.LayoutParameters.Width = GroupIconSize;
                    ivButton.LayoutParameters.Height = GroupIconSize;
                }
            }

            // Removing the handler before adding it keeps one subscription per group view model,
            // however often the same header is rebound; any property change then calls
            // RefreshItems.
            groupItem.PropertyChanged -= OnCardGroupItemPropertyChanged;
            groupItem.PropertyChanged += OnCardGroupItemPropertyChanged;
            return convertView;
        }

        /// <summary>
        /// Adapter callback for each position: group entries go to GetViewForGroup and card entries
        /// to GetCardItemView. For a card, the row index is stored in the returned view's Tag.
        /// </summary>
        private View GetView(int position, AndroidCardItem item, View convertView)
        {
            if (item.RowViewModel == null)
            {
                return GetViewForGroup(position, item.GroupRowViewModel, convertView);
            }

            // A recycled view is discarded when its Id is rowLayout, or when this card has
            // CardIndex 0 and its group header is hidden. The argument below forwards a recycled
            // view only if it still carries the rowLayout Id.
            if (convertView != null && ((convertView.Id == Resource.Id.rowLayout) || (item.CardIndex == 0 && !item.IsGroupItemVisible)))
            {
                convertView = null;
            }

            View vh = GetCardItemView(item.RowViewModel, convertView != null && convertView.Id == Resource.Id.rowLayout ? convertView : null, item.IsLast.Value, item.IsGroupItemVisible);
            vh.Tag = item.RowViewModel.Row.Index;
            return vh;
        }

        /// <summary>
        /// Linear search of group headers by definition Id. It returns null when no header matches,
        /// and the caller passes that null to the view model unchanged.
        /// </summary>
        private CardItemGroupRowViewModel GetCardGroupItemRowViewModel(string id)
        {
            foreach (AndroidCardItem item in _Items)
            {
                if (item.RowViewModel == null && item.GroupRowViewModel.GroupRow.Definition.Id == id)
                {
                    return item.GroupRowViewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search for the card row whose Row.Index equals the index read from a view Tag;
        /// returns null when none matches.
        /// </summary>
        private CardItemRowViewModel GetCardItemRowViewModel(int index)
        {
            foreach (AndroidCardItem item in _Items)
            {
                if (item.RowViewModel != null && item.RowViewModel.Row.Index == index)
                {
                    return item.RowViewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Binds every sub-view of a card row from its view model. When convertView is null, a new
        /// layout is inflated and initView enables the one-time work: click and CheckedChange
        /// handlers, icon sizes and fixed margins. The try/finally clears _DrawInProgress even if
        /// binding throws, so later user toggles still reach the view model.
        /// </summary>
        private View GetCardItemView(CardItemRowViewModel cardItem, View convertView, bool isLastItemInGroup, bool isGroupItemVisible)
        {
            bool initView = false;
            _DrawInProgress = true;
            try
            {
                if (convertView == null)
                {
                    convertView = LayoutInflater.From(CrossCurrentActivity.Current.Activity).Inflate(Resource.Layout.cardItemLayout, null);
                    initView = true;
                }

                ImageLoader.ApplySelector(convertView, Resource.Id.tapControl);
                LinearLayout liRowLayout = convertView.FindViewById<LinearLayout>(Resource.Id.rowLayout);
                liRowLayout.Tag = cardItem.Row.Index;
                // setMargin marks the last card of a group whose header is visible, when
                // IsLastItemInOpenedGroup is false. Such a row ends with a GroupSeparator gap
                // below its separator line instead of a bottom margin on the table.
                bool setMargin = isGroupItemVisible && isLastItemInGroup && !cardItem.IsLastItemInOpenedGroup;
                liRowLayout.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.Separator));
                using (TableLayout tlTableLayout = convertView.FindViewById<TableLayout>(Resource.Id.tableLayout))
                {
                    tlTableLayout.Tag = cardItem.Row.Index;
                    // A cacheable image row hides the table and shows cacheableImageLayout further
                    // down instead.
                    tlTableLayout.Visibility = cardItem.Row.IsCacheableImage ? ViewStates.Gone : ViewStates.Visible;
                    tlTableLayout.ContentDescription = cardItem.Name;
                    ((LinearLayout.LayoutParams) tlTableLayout.LayoutParameters).TopMargin = cardItem.IsFirstItemInOpenedGroup ? _ViewModel.PageStyle.CellStyle.Separator : 0;
                    // The table's top margin is the cell separator only for the first card of an
                    // opened group. Its bottom margin is the separator only for the last one,
                    // unless setMargin already handles the end of the group.
                    if (setMargin)
                    {
                        ((LinearLayout.LayoutParams) tlTableLayout.LayoutParameters).BottomMargin = 0;
                    }
                    else
                    {
                        ((LinearLayout.LayoutParams) tlTableLayout.LayoutParameters).BottomMargin = cardItem.IsLastItemInOpenedGroup ? _ViewModel.PageStyle.CellStyle.Separator : 0;
                    }

                    if (initView)
                    {
                        tlTableLayout.Click += NormalItemClick;
                    }
                }

                // The row background switches to the window colour so the GroupSeparator gap below
                // the separator line matches the page; other rows keep the separator colour set
                // above and get no gap.
                if (setMargin)
                {
                    liRowLayout.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.WindowBackground));
                    using (LinearLayout llSeparator = convertView.FindViewById<LinearLayout>(Resource.Id.llSeparator))
                    {
                        llSeparator.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.Separator));
                        ((LinearLayout.LayoutParams) llSeparator.LayoutParameters).BottomMargin = _ViewModel.PageStyle.GroupSeparator;
                    }
                }
                else
                {
                    using (LinearLayout llSeparator = convertView.FindViewById<LinearLayout>(Resource.Id.llSeparator))
                    {
                        llSeparator.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.Separator));
                        ((LinearLayout.LayoutParams) llSeparator.LayoutParameters).BottomMargin = 0;
                    }
                }

                using (TableLayout tlPaddingLayout = convertView.FindViewById<TableLayout>(Resource.Id.paddingLayout))
                {
                    if (initView)
                    {
                        // Vertical padding is set only when the layout is inflated.
                        tlPaddingLayout.SetPadding(0, MNPadding);
                    }

                    tlPaddingLayout.SetBackgroundColor(ColorHelper.GetColor(cardItem.BackgroundColor));
                }

                using (ImageView ivFilter = convertView.FindViewById<ImageView>(Resource.Id.ivFilter))
                {
                    ivFilter.Visibility = cardItem.IsFilter ? ViewStates.Visible : ViewStates.Gone;
                    if (initView)
                    {
                        // Filter icon margin is max(6, 14 + padding); padding 2 gives 16.
                        ivFilter.SetMargin(System.Math.Max(6, 14 + _ViewModel.PageStyle.CellStyle.Padding), 0, 14, 0);
                    }
                    if (cardItem.IsFilter)
                    {
                        ivFilter.SetBackground(ImageLoader.GetIcon(cardItem.FilterImagePath));
                    }
                    else
                    {
                        ivFilter.SetBackground(null);
                    }

                }

                // nameView's Tag keeps the IsFilter value of the previous bind. A view last bound
                // to a filter row had its margins zeroed, so update restores the normal margins
                // when it is rebound to a non-filter row.
                bool update = false;
                using (TextView tvNameView = convertView.FindViewById<TextView>(Resource.Id.nameView))
                {
                    update = tvNameView.Tag != null && (bool) tvNameView.Tag;
                    tvNameView.Tag = cardItem.IsFilter;
                    tvNameView.Text = cardItem.Name;
                    tvNameView.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.NameFontStyle.Size);
                    tvNameView.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.NameFontStyle.FontFormat));
                    tvNameView.SetTextColor(ColorHelper.GetColor(cardItem.NameColor));
                    if ((update || initView) && !cardItem.IsFilter)
                    {
                        // Normal name margin is max(6, 19 + padding) first and MNPadding last;
                        // padding 4 gives 23.
                        tvNameView.SetMargin(System.Math.Max(6, 19 + _ViewModel.PageStyle.CellStyle.Padding), 0, 2, MNPadding);
                    }

                    if (cardItem.IsFilter)
                    {
                        tvNameView.SetMargin(0, 0, 0, 0);
                    }
                }

                using (TextView tvValueView1 = convertView.FindViewById<TextView>(Resource.Id.valueView1))
                {
                    tvValueView1.Text = cardItem.Value.Text;
                    tvValueView1.SetTextColor(ColorHelper.GetColor(cardItem.ValueColor));
                    tvValueView1.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.ValueFontStyle.Size);
                    tvValueView1.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.ValueFontStyle.FontFormat));
                    // valueView1 shows single-line values and valueView2 multi-line ones; the two
                    // visibility rules are opposite, so exactly one of them is shown per row.
                    tvValueView1.Visibility = cardItem.IsMultilineText ? ViewStates.Gone : ViewStates.Visible;
                    tvValueView1.Selected = true;
                    if (initView)
                    {
                        tvValueView1.SetMargin(System.Math.Max(6, 34 + _ViewModel.PageStyle.CellStyle.Padding), 0);
                    }
                }

                using (TextView tvValueView2 = convertView.FindViewById<TextView>(Resource.Id.valueView2))
                {
                    tvValueView2.Text = cardItem.Value.Text;
                    tvValueView2.TextSize = FontSizeConverter.Convert(_ViewModel.PageStyle.NameFontStyle.Size);
                    tvValueView2.SetTypeface(Typeface.Default, FontFormatConverter.Convert(_ViewModel.PageStyle.ValueFontStyle.FontFormat));
                    tvValueView2.SetTextColor(ColorHelper.GetColor(cardItem.ValueColor));
                    tvValueView2.Visibility = cardItem.IsMultilineText ? ViewStates.Visible : ViewStates.Gone;

                    if (initView)
                    {
                        tvValueView2.SetMargin(System.Math.Max(6, 34 + _ViewModel.PageStyle.CellStyle.Padding), 0);
                    }
                }

                using (ImageView ivModified = convertView.FindViewById<ImageView>(Resource.Id.ivModified))
                {
                    ivModified.Visibility = cardItem.IsModified ? ViewStates.Visible : ViewStates.Gone;
                    if (cardItem.IsModified)
                    {
                        ivModified.SetBackground(ImageLoader.GetIcon(cardItem.ModifiedImagePath));
                    }
                    else
                    {
                        ivModified.SetBackground(null);
                    }
                }

                using (ProgressBar pb = convertView.FindViewById<ProgressBar>(Resource.Id.pbBounceBall))
                {
                    pb.Visibility = cardItem.IsUpdateInProgress ? ViewStates.Visible : ViewStates.Gone;
                }

                using (RelativeLayout llIncreaseButtonLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.increaseButtonLayout))
                {
                    llIncreaseButtonLayout.Tag = cardItem.Row.Index;
                    llIncreaseButtonLayout.Visibility = cardItem.IsQuantityVisible ? ViewStates.Visible : ViewStates.Gone;
                    if (initView)
                    {
                        llIncreaseButtonLayout.Click += OnIncreaseClick;
                    }
                }

                using (ImageView ivIncreaseButtonLayout = convertView.FindViewById<ImageView>(Resource.Id.increaseButtonImage))
                {
                    ivIncreaseButtonLayout.SetBackground(ImageLoader.GetIcon(cardItem.QuantityIncreaseImagePath));
                    if (initView)
                    {
                        ivIncreaseButtonLayout.LayoutParameters.Width = IconSize;
                        ivIncreaseButtonLayout.LayoutParameters.Height = IconSize;
                    }
                }

                using (RelativeLayout llDecreaseButtonLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.decreaseButtonLayout))
                {
                    llDecreaseButtonLayout.Tag = cardItem.Row.Index;
                    llDecreaseButtonLayout.Visibility = cardItem.IsQuantityVisible ? ViewStates.Visible : ViewStates.Gone;
                    if (initView)
                    {
                        llDecreaseButtonLayout.Click += OnDecreaseClick;
                    }
                }

                using (ImageView ivDecreaseButtonLayout = convertView.FindViewById<ImageView>(Resource.Id.decreaseButtonImage))
                {
                    ivDecreaseButtonLayout.SetBackground(ImageLoader.GetIcon(cardItem.QuantityDecreaseImagePath));
                    if (initView)
                    {
                        ivDecreaseButtonLayout.LayoutParameters.Width = IconSize;
                        ivDecreaseButtonLayout.LayoutParameters.Height = IconSize;
                    }
                }

                using (RelativeLayout rlExraActionLayout = convertView.FindViewById<RelativeLayout>(Resource.Id.extraActionButtonLayout))
                {
                    rlExraActionLayout.Tag = cardItem.Row.Index;
                    rlExraActionLayout.Visibility = cardItem.HasExtraAction ? ViewStates.Visible : ViewStates.Gone;
                    if (initView)
                    {
                        rlExraActionLayout.Click += OnExtraActionClick;
                    }
                }

                using (ImageView ivExtraActionImage = convertView.FindViewById<ImageView>(Resource.Id.extraActionButtonImage))
                {
                    // Icon source order: a named resource if ResourceHelper recognises the path as
                    // one; otherwise a page bitmap; if that is null, a resource looked up by a
                    // fixed name. Without an extra action the drawable is cleared so a reused view
                    // does not keep the previous row's icon.
                    if (cardItem.HasExtraAction)
                    {
                        if (ResourceHelper.IsResourceImage(cardItem.ExtraActionIcon))
                        {
                            ivExtraActionImage.SetImageDrawable(ImageLoader.GetIcon(cardItem.ExtraActionIcon));
                        }
                        else
                        {
                            Bitmap btm = ImageLoader.GetPageImage(cardItem.ExtraActionIcon);
                            if (btm != null)
                            {
                                ivExtraActionImage.SetImageBitmap(btm);
                            }
                            else
                            {
                                int imgId = ImageLoader.GetResoureId("##RES##icon");
                                ivExtraActionImage.SetImageResource(imgId);
                            }
                        }
                    }
                    else
                    {
                        ivExtraActionImage.SetImageDrawable(null);
                    }

                    if (initView)
                    {
                        ivExtraActionImage.LayoutParameters.Width = IconSize;
                        ivExtraActionImage.LayoutParameters.Height = IconSize;
                    }
                }

                using (Switch switchButton = convertView.FindViewById<Switch>(Resource.Id.quickEditBoolSwitch))
                {
                    // Tint lists are applied only on API level 21 and later.
                    if ((int) Android.OS.Build.VERSION.SdkInt >= 21)
                    {
                        switchButton.ButtonTintList = _ColorStateList;
                        DrawableCompat.SetTintList(DrawableCompat.Wrap(switchButton.ThumbDrawable), new ColorStateList(_States, _ThumbColors));
                        DrawableCompat.SetTintList(DrawableCompat.Wrap(switchButton.TrackDrawable), new ColorStateList(_States, _TrackColors));
                    }

                    switchButton.Tag = cardItem.Row.Index;
                    switchButton.Visibility = cardItem.IsBooleanControlVisible ? ViewStates.Visible : ViewStates.Gone;
                    // A null BooleanValue shows as unchecked. If this changes the state,
                    // CheckedChange fires, and OnQuickEditBoolCheckedChange ignores it because
                    // _DrawInProgress is true.
                    switchButton.Checked = cardItem.Row.BooleanValue.HasValue ? cardItem.Row.BooleanValue.Value : false;
                    if (initView)
                    {
                        switchButton.CheckedChange += OnQuickEditBoolCheckedChange;
                    }
                }

                using (RelativeLayout btb = convertView.FindViewById<RelativeLayout>(Resource.Id.barcodeButton))
                {
                    btb.Tag = cardItem.Row.Index;
                    btb.Visibility = cardItem.IsBarcode ? ViewStates.Visible : ViewStates.Gone;
                    if (initView)
                    {
                        btb.Click += OnBarcodeImageClick;
                    }
                }

                using (ImageView barcodeImageView = convertView.FindViewById<ImageView>(Resource.Id.barcodeImageView))
                {
                    // The image is not clickable, so taps reach the surrounding barcodeButton
                    // layout, which carries the handler and the row index.
                    barcodeImageView.Clickable = false;
                    if (cardItem.IsBarcode)
                    {
                        barcodeImageView.SetBackground(ImageLoader.GetIcon(cardItem.BarcodeIcon));
                    }
                    else
                    {
                        barcodeImageView.SetBackground(null);
                    }

                    if (initView)
                    {
                        barcodeImageView.LayoutParameters.Width = IconSize;
                        barcodeImageView.LayoutParameters.Height = IconSize;
                    }
                }

                using (LinearLayout ll = convertView.FindViewById<LinearLayout>(Resource.Id.extraButtonLayout))
                {
                    ll.SetBackgroundColor(ColorHelper.GetColor(cardItem.BackgroundColor));
                }

                using (LinearLayout llCacheableImageLayout = convertView.FindViewById<LinearLayout>(Resource.Id.cacheableImageLayout))
                {
                    llCacheableImageLayout.Visibility = cardItem.Row.IsCacheableImage ? ViewStates.Visible : ViewStates.Gone;
                    // The bottom margin is fixed at inflation: 0 for the last card of a group,
                    // otherwise the cell separator.
                    if (initView)
                    {
                        ((LinearLayout.LayoutParams) llCacheableImageLayout.LayoutParameters).BottomMargin = isLastItemInGroup ? 0 : _ViewModel.PageStyle.CellStyle.Separator;
                    }
                }

                // Previous and next buttons, the image and its title are bound only for cacheable
                // image rows; for other rows these views keep their old values inside the hidden
                // cacheableImageLayout.
                if (cardItem.Row.IsCacheableImage)
                {
                    using (LinearLayout llPrevCacheableButton = convertView.FindViewById<LinearLayout>(Resource.Id.prevLayoutButton))
                    {
                        llPrevCacheableButton.Tag = cardItem.Row.Index;
                        llPrevCacheableButton.Visibility = cardItem.IsPrevImage ? ViewStates.Visible : ViewStates.Gone;
                        if (initView)
                        {
                            llPrevCacheableButton.Click += OnPrevCacheableImageButtonClick;
                        }
                    }

                    using (ImageView ivPrevCacheable = convertView.FindViewById<ImageView>(Resource.Id.prevLayoutImage))
                    {
                        ivPrevCacheable.SetBackground(ImageLoader.GetIcon(cardItem.CacheableArrowPrevImagePath));
                    }

                    using (ImageView cacheableImageButton = convertView.FindViewById<ImageView>(Resource.Id.cacheableImageButton))
                    {
                        cacheableImageButton.Tag = cardItem.Row.Index;
                        cacheableImageButton.SetImageDrawable(ImageLoader.LoadCacheableImage(cardItem.CurrentImagePath, false));
                        if (initView)
                        {
                            cacheableImageButton.SetMargin(0, MNPadding);
                        }

                        if (initView)
                        {
                            cacheableImageButton.Click += OnCacheableImageClick;
                        }
                    }

                    using (LinearLayout nextLayoutButton = convertView.FindViewById<LinearLayout>(Resource.Id.nextLayoutButton))
                    {
                        nextLayoutButton.Tag = cardItem.Row.Index;
                        nextLayoutButton.Visibility = cardItem.IsNextImage ? ViewStates.Visible : ViewStates.Gone;
                        if (initView)
                        {
                            nextLayoutButton.Click += OnNextCacheableImageButtonClick;
                        }
                    }

                    using (ImageView nextLayoutImage = convertView.FindViewById<ImageView>(Resource.Id.nextLayoutImage))
                    {
                        nextLayoutImage.SetBackground(ImageLoader.GetIcon(cardItem.CacheableArrowNextImagePath));
                    }

                    using (TextView generalBarcodeTextView = convertView.FindViewById<TextView>(Resource.Id.generalBarcodeTextView))
                    {
                        generalBarcodeTextView.Text = cardItem.CurrentImageTitle;
                        generalBarcodeTextView.SetTextColor(ColorHelper.GetColor(cardItem.CacheableFontColor));
                        generalBarcodeTextView.ContentDescription = cardItem.CurrentImageTitle; 
                        if (initView)
                        {
                            generalBarcodeTextView.SetMargin(0, 0, 0, MNPadding);
                        }
                    }
                }

                // As for groups, removing and then adding leaves one subscription per row view
                // model, and any of its property changes triggers RefreshItems.
                cardItem.PropertyChanged -= OnCardItemPropertyChanged;
                cardItem.PropertyChanged += OnCardItemPropertyChanged;
                return convertView;
            }
            finally
            {
                _DrawInProgress = false;
            }
        }

        /// <summary>
        /// Ignores changes raised while a row is being bound. Otherwise the Tag holds the row index
        /// set in GetCardItemView, which is mapped back to its row view model before the view model
        /// command runs.
        /// </summary>
        private void OnQuickEditBoolCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (_DrawInProgress)
            {
                return;
            }

            int position = (int) ((View) sender).Tag;
            _ViewModel.OnBooleanActionButtonCommand(GetCardItemRowViewModel(position));
        }

        private void OnGroupItemClick(object sender, EventArgs e)
        {
            // Group header Tags hold the definition Id string set in GetViewForGroup, not an int
            // index.
            string position = (string) ((View) sender).Tag;
            _ViewModel.OnGroupButtonCommand(GetCardGroupItemRowViewModel(position));
        }

        private void OnNextCacheableImageButtonClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnNextImageButtonCommand(GetCardItemRowViewModel(position));
        }

        private void OnCacheableImageClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnCardItemButtonCommand(GetCardItemRowViewModel(position), null);
        }

        private void OnPrevCacheableImageButtonClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnPreviousImageButtonCommand(GetCardItemRowViewModel(position));
        }

        private void OnBarcodeImageClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnBarcodeButtonCommand(GetCardItemRowViewModel(position), null);
        }

        private void OnExtraActionClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnExtraActionButtonCommand(GetCardItemRowViewModel(position));
        }

        /// <summary>
        /// After the view model changes the quantity, the list is redrawn so the row shows the new
        /// value.
        /// </summary>
        private void OnDecreaseClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnDecreaseButtonCommand(GetCardItemRowViewModel(position));
            _ListAdapter.NotifyDataSetChanged();
        }

        private void OnIncreaseClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnIncreaseButtonCommand(GetCardItemRowViewModel(position));
            _ListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// A tap on the table area runs the same card item command as a tap on a cacheable image.
        /// </summary>
        private void NormalItemClick(object sender, EventArgs e)
        {
            int position = (int) ((View) sender).Tag;
            _ViewModel.OnCardItemButtonCommand(GetCardItemRowViewModel(position), null);
        }


        /// <summary>
        /// Detaches the handlers that GetCardItemView attaches when it inflates a row; Destroy
        /// passes only views whose Id is rowLayout.
        /// </summary>
        private void RemoveEvents(View view)
        {
            using (TableLayout tlTableLayout = view.FindViewById<TableLayout>(Resource.Id.tableLayout))
            {
                tlTableLayout.Click -= NormalItemClick;
            }

            using (RelativeLayout llIncreaseButtonLayout = view.FindViewById<RelativeLayout>(Resource.Id.increaseButtonLayout))
            {
                llIncreaseButtonLayout.Click -= OnIncreaseClick;
            }

            using (RelativeLayout llDecreaseButtonLayout = view.FindViewById<RelativeLayout>(Resource.Id.decreaseButtonLayout))
            {
                llDecreaseButtonLayout.Click -= OnDecreaseClick;
            }

            using (RelativeLayout rlExraActionLayout = view.FindViewById<RelativeLayout>(Resource.Id.extraActionButtonLayout))
            {
                rlExraActionLayout.Click -= OnExtraActionClick;
            }

            using (Switch switchButton = view.FindViewById<Switch>(Resource.Id.quickEditBoolSwitch))
            {
                switchButton.CheckedChange -= OnQuickEditBoolCheckedChange;
            }

            using (RelativeLayout btb = view.FindViewById<RelativeLayout>(Resource.Id.barcodeButton))
            {
                btb.Click -= OnBarcodeImageClick;
            }

            using (LinearLayout llPrevButton = view.FindViewById<LinearLayout>(Resource.Id.prevLayoutButton))
            {
                llPrevButton.Click -= OnPrevCacheableImageButtonClick;
            }

            using (ImageView cacheableImageButton = view.FindViewById<ImageView>(Resource.Id.cacheableImageButton))
            {
                cacheableImageButton.Click -= OnCacheableImageClick;
            }

            using (LinearLayout llNextImageLayout = view.FindViewById<LinearLayout>(Resource.Id.nextLayoutButton))
            {
                llNextImageLayout.Click -= OnNextCacheableImageButtonClick;
            }
        }

        /// <summary>
        /// A change on any bound row rebuilds the whole list.
        /// </summary>
        private void OnCardItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshItems();
        }

        private void OnCardGroupItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshItems();
        }

        /// <summary>
        /// Raised by the view model. Unsubscribes while the binding context is still set, then
        /// tears the page down. Destroy unsubscribes again, which does no harm because removing a
        /// handler that is not attached has no effect in C#.
        /// </summary>
        private void OnDestroy()
        {
            if (BindingContext != null)
            {
                ((CardViewModel) BindingContext).OnDestroy -= OnDestroy;
            }

            Destroy();
        }


        /// <summary>
        /// Rectangle queries handed to the view model in the constructor. Each one returns a
        /// rectangle with all four values zero, whatever arguments it receives.
        /// </summary>
        MNRect GetBarcodeButtonRect(int groupIndex, int rowIndex, int buttonIndex)
        {
            return new MNRect(0, 0, 0, 0);
        }

        MNRect GetRowListRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        MNRect GetToolbarItemRect(string id)
        {
            return new MNRect(0, 0, 0, 0);
        }

        MNRect GetToolbarItemsRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        MNRect GetRowItemRect(int groupIndex, int rowIndex)
        {
            return new MNRect(0, 0, 0, 0);
        }

        /// <summary>
        /// Teardown in order: dispose the native child views, detaching row handlers first;
        /// unsubscribe from each row and group in _Items; clear the delegates and events set on the
        /// view model; destroy the XAML header, toolbar and navigation; then drop the references.
        /// </summary>
        private void Destroy()
        {
            if (_ListView != null)
            {
                // Only the child views currently attached to the list are visited.
                for (int i = 0; i < _ListView.ChildCount; i++)
                {
                    View vh = _ListView.GetChildAt(i);
                    if (vh != null)
                    {
                        if (vh.Id == Resource.Id.rowLayout)
                        {
                            RemoveEvents(vh);
                        }

                        vh.Dispose();
                    }
                }
            }

            if (_Items != null)
            {
                foreach (AndroidCardItem item in _Items)
                {
                    if (item.RowViewModel != null)
                    {
                        item.RowViewModel.PropertyChanged -= OnCardItemPropertyChanged;
                    }
                    else if (item.GroupRowViewModel != null)
                    {
                        item.GroupRowViewModel.PropertyChanged -= OnCardGroupItemPropertyChanged;
                    }
                }
            }

            // Goes through BindingContext cast to CardViewModel rather than _ViewModel; this step
            // is skipped when the context is already null.
            if (BindingContext != null)
            {
                ((CardViewModel) BindingContext).GetBarcodeButtonRectFunc = null;
                ((CardViewModel) BindingContext).GetRowListRectFunc = null;
                ((CardViewModel) BindingContext).GetToolbarItemsRectFunc = null;
                ((CardViewModel) BindingContext).GetToolbarButtonRectFunc = null;
                ((CardViewModel) BindingContext).GetRowItemsRectFunc = null;
                ((CardViewModel) BindingContext).ScrollToItemAction = null;
                ((CardViewModel) BindingContext).OnDestroy -= OnDestroy;
                ((CardViewModel) BindingContext).PropertyChanged -= OnPropertyChanged;
                ((CardViewModel) BindingContext).ItemsChanged -= OnItemsChanged;
            }

            _Header.Destroy();
            _Toolbar.Destroy();
            _Navigation.Destroy();
            _ViewModel = null;
            // Clearing the binding context runs OnBindingContextChanged, which skips RefreshItems
            // for null; an ItemsChanged refresh still queued also returns early on its own null
            // check.
            BindingContext = null;
            Content = null;
        }
    }
}
