/*
 * Shows a view model's rows as native Android cells, either in a single-column ListView or, where
 * the platform supports full screen, in a FullScreenLayout grid that the view toggles between.
 * Both containers render cells through the same GetView method, which binds a ListItemRowViewModel
 * to an inflated list_cell layout; the column argument is null for the list and set for the grid.
 * OnBindingContextChanged must run before any row is drawn, because it caches the ListViewModel,
 * subscribes to its events and computes the paddings GetView reads. _Items mirrors the view
 * model's Items and backs the adapter, and the int Tag on quick-action widgets indexes into it.
 * Destroy detaches the handlers and empties the collections.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using GalaSoft.MvvmLight.Helpers;
using AldeLin.Controls.RSSI;
using AldeLin.Converter;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;
using DrawableCompat = AndroidX.Core.Graphics.Drawable.DrawableCompat;

namespace AldeLin.List
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListOnlyAndroid : Xamarin.Forms.ContentView, IListOnly
	{

		/// <summary>
		/// Local copy of the view model's Items. The adapter is built over it, and every Tag index
		/// and click position is resolved against it.
		/// </summary>
		private ObservableCollection<ListItemRowViewModel> _Items;
		private ListView _ListView;
		private FullScreenLayout _FullScreenLayout;
		/// <summary>
		/// Adapter over _Items. Its callback calls GetView with a null column number, so cells are
		/// drawn in list mode.
		/// </summary>
		private ObservableAdapter<ListItemRowViewModel> _ListAdapter;
		private ListViewModel _ListViewModel;
		/// <summary>
		/// True only while GetView is running. OnQuickEditBoolCheckedChange uses it to ignore the
		/// CheckedChange events raised when a Switch's Checked value is set during binding.
		/// </summary>
		private bool _DrawInProgress;

		/// <summary>
		/// Converts the view model's IconSize to pixels using the display density. For example, 24
		/// at density 2.0 gives 48 px. It casts BindingContext, so it only works while a
		/// ListViewModel is bound.
		/// </summary>
		private int IconSize => (int) (((ListViewModel) BindingContext).IconSize * DeviceDisplay.MainDisplayInfo.Density);
		/// <summary>
		/// Set by OnListViewScrollChange and read by GetVisibleItemIndex, which uses it to choose
		/// the last or the first visible row.
		/// </summary>
		private bool _ScrollDirectionIsDown;

		#region Colors

		/// <summary>
		/// Two states, unchecked (the negated attribute) and checked. They are paired index by
		/// index with the two-entry color arrays below, so both states get the same color.
		/// </summary>
		private readonly int[][] _States = new[]
		{
			new[] { -global::Android.Resource.Attribute.StateChecked },
			new[] { global::Android.Resource.Attribute.StateChecked }
		};

		/// <summary>
		/// Thumb and track colors start with the extra action color. GetView replaces both arrays
		/// when a row asks for a different switch color.
		/// </summary>
		private int[] _ThumbColors = {ColorHelper.ExtraActionColor.ToArgb(), ColorHelper.ExtraActionColor.ToArgb() };
		private int[] _TrackColors = {ColorHelper.ExtraActionColor.ToArgb(), ColorHelper.ExtraActionColor.ToArgb() };
		/// <summary>
		/// Cached tint list, rebuilt only when the first thumb color changes. Rows with the same
		/// color therefore reuse one instance.
		/// </summary>
		private ColorStateList _ColorStateList;
		#endregion
		public ListOnlyAndroid()
		{
			InitializeComponent();
			// Needs _HostOfAndroidControl from InitializeComponent, so the order of these two
			// calls matters.
			InitAndroidListView();
		}
		private void AddVerticalGridView()
		{
			// The grid gets the four-argument GetView and the long-click handler. Grid cells are
			// therefore drawn by the same code as list cells, with a column number supplied.
			_FullScreenLayout = new FullScreenLayout(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, 3, GetView, ListItemLongClicked);
			AndroidLayoutHelper.ApplyCustomScrollbar(_FullScreenLayout.View);
			_HostOfAndroidControl.Children.Add(_FullScreenLayout.View);
		}

		private DateTime _LastClickedTime;
		private int _CacheablePadding;
		private int _ListItemPadding;
		private int _InnerPadding;

		private void InitAndroidListView()
		{
			_Items = new ObservableCollection<ListItemRowViewModel>();
			// The adapter hands GetView the position, the row and the recycled view, with no
			// column, which selects list-mode layout.
			_ListAdapter = _Items.GetAdapter((position, itemRow, view) => GetView(position, itemRow, view, null));
			// DividerHeight is 0 because each cell draws its own separator line in list mode.
			_ListView = new ListView(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity)
			{
				DividerHeight = 0,
				Adapter = _ListAdapter,
				CacheColorHint = Color.Transparent
			};

			AndroidLayoutHelper.ApplyCustomScrollbar(_ListView);
			_ListView.ItemClick += OnListItemClicked;
			// ScrollChange is subscribed only on API 23 and newer. On older versions the scroll
			// direction stays "up".
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				_ListView.ScrollChange += OnListViewScrollChange;
			}
			_ListView.ItemLongClick += OnItemLongClick;
			_HostOfAndroidControl.Children.Add(_ListView);
			// The grid exists only on platforms that support full screen. Elsewhere
			// _FullScreenLayout stays null, which is why later code null-checks it.
			if (MNPlatform.Inst.PlatformBehavior.IsFullScreenSupported)
			{
				AddVerticalGridView();
				// The grid starts hidden. OnFullScreenChanged swaps its visibility with the
				// list's.
				_FullScreenLayout.View.Visibility = ViewStates.Gone;
			}

			// Initial tint built from the default thumb colors. GetView replaces it when a row's
			// switch color differs.
			_ColorStateList = new ColorStateList(_States, _ThumbColors);
		}

		/// <param name="position">The position of the item within the adapter's data set</param>
		/// <param name="itemRow"></param>
		/// <param name="convertView">Cell that can be recycled</param>
	    /// <param name="columnNumber">Set if rendering in vertical grid in Tablet Mode</param>
		private View GetView(int position, ListItemRowViewModel itemRow, View convertView, int? columnNumber)
		{
			// The try/finally clears _DrawInProgress on every exit path, including the early
			// return for destroyed rows and any exception.
			try
			{
				_DrawInProgress = true;
				// 'added' marks when event handlers may be attached. For the list it is true only
				// for a freshly inflated view, so recycled views don't gain duplicate
				// subscriptions. For the grid it is true on every call.
				var added = columnNumber != null;
				if (convertView == null)
				{
					convertView = LayoutInflater.From(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity).Inflate(Resource.Layout.list_cell, null);
					added = true;
				}
				if (itemRow != null)
				{
					// A row with no Row, or a destroyed one, returns the view as it is, so a
					// recycled view keeps its previous content.
					if (itemRow.Row == null || itemRow.Row.IsDestroyed)
					{
						return convertView;
					}
				}
				// Only grid cells get a Click handler here. List clicks arrive through the
				// ListView's ItemClick event instead.
				if (added && columnNumber != null)
				{
					convertView.Click += OnListItemClick;
				}
				//Set list cell border
				convertView.ContentDescription = itemRow.FirstLine;
				convertView.FindViewById<LinearLayout>(Resource.Id.innerborders).SetBackgroundColor(ColorHelper.GetColor(itemRow.BorderColor));

				//Set List cell background
				convertView.FindViewById<LinearLayout>(Resource.Id.innercolor).SetBackgroundColor(ColorHelper.GetColor(itemRow.BackgroundColor));
				// Grid cells stretch their three nested layouts to the parent's height. List cells
				// instead show a separator padded by CellStyle.Separator.
				if (columnNumber != null)
				{
					convertView.FindViewById<LinearLayout>(Resource.Id.innerborders).LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
					convertView.FindViewById<LinearLayout>(Resource.Id.innercolor).LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
					convertView.FindViewById<LinearLayout>(Resource.Id.inner).LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
				}
				else
				{
					//Set List cell separator
					convertView.FindViewById<LinearLayout>(Resource.Id.separatorline).SetBackgroundColor(ColorHelper.Separator);
					convertView.FindViewById<LinearLayout>(Resource.Id.separatorline).SetPadding(0, _ListViewModel.PageStyle.CellStyle.Separator, 0, 0);
				}
				// While an update is in progress, the pressed-state selector background is
				// removed. Otherwise it is reapplied, because recycled views may have lost it.
				if (itemRow.IsUpdateInProgress)
				{
					convertView.FindViewById<ViewGroup>(Resource.Id.inner).Background = null;
				}
				else
				{
					ImageLoader.ApplySelector(convertView, Resource.Id.selectorstyle);
				}

				// Horizontal padding comes from _ListItemPadding, which OnBindingContextChanged
				// computes.
				convertView.FindViewById<ViewGroup>(Resource.Id.inner).SetPadding(_ListItemPadding, 0);

				//Set List item cacheable image
				convertView.FindViewById<RelativeLayout>(Resource.Id.cacheableimageholder).Visibility = 
					_ListViewModel.DisplayImage
					? ViewStates.Visible 
					: ViewStates.Gone;
				convertView.FindViewById<ImageView>(Resource.Id.cacheableimage).SetBackground(ImageLoader.LoadCacheableImage(itemRow.ImagePath, true));
				// The image holder's margin is 5 plus the cell padding, clamped at 0 (see
				// _CacheablePadding).
				convertView.FindViewById<RelativeLayout>(Resource.Id.cacheableimageholder).SetMargin(_CacheablePadding, _CacheablePadding, 0, _CacheablePadding);

				convertView.FindViewById<RelativeLayout>(Resource.Id.iconholder).Visibility = 
					_ListViewModel.IsPlaceNeededForRowIcon 
					? ViewStates.Visible 
					: ViewStates.Gone;
				// The row icon is shown and sized only when a name is set. The holder's visibility
				// is decided separately by IsPlaceNeededForRowIcon, so space can be reserved even
				// without an icon.
				if (!string.IsNullOrEmpty(itemRow.Icon))
				{
					using (var image = convertView.FindViewById<ImageView>(Resource.Id.icon))
					{
						image.Visibility = ViewStates.Visible;
						image.SetBackground(ImageLoader.GetIcon(itemRow.Icon));
						image.LayoutParameters.Width = IconSize;
						image.LayoutParameters.Height = IconSize;
					}
				}
				else
				{
					convertView.FindViewById<ImageView>(Resource.Id.icon).Visibility = ViewStates.Gone;
				}
				//Set List checkbox
				var isCheckBoxVisible = _ListViewModel.MultiSelectMode || _ListViewModel.IsRFIDPage;

				// The unread strip appears only for rows flagged unread, colored with
				// UnreadStripColor.
				using (var multiSelectUnreadStrip = convertView.FindViewById<RelativeLayout>(Resource.Id.multiselectunreadstrip))
				{
					if (itemRow.IsUnreadVisible)
					{
						multiSelectUnreadStrip.SetBackgroundColor(ColorHelper.GetColor(itemRow.UnreadStripColor));
						multiSelectUnreadStrip.Visibility = ViewStates.Visible;
					}
					else
					{
						multiSelectUnreadStrip.Visibility = ViewStates.Gone;
					}
				}
				// The check column shows in multi-select mode, on RFID pages, or when rows are
				// selectable. The check image is drawn only for selected rows.
				if (_ListViewModel.Selectable || isCheckBoxVisible)
				{
					convertView.FindViewById<LinearLayout>(Resource.Id.multiselectcheckholder).Visibility = ViewStates.Visible;
					using (var multiSelectCheck = convertView.FindViewById<ImageView>(Resource.Id.multiselectcheck)) 
					{
						multiSelectCheck.SetBackground(itemRow.Selected
							                               ? ImageLoader.GetIcon(itemRow.SelectedImagePath)
							                               : null);
						multiSelectCheck.LayoutParameters.Height = IconSize;
						multiSelectCheck.LayoutParameters.Width = IconSize;
					}
				}
				else
				{
					convertView.FindViewById<LinearLayout>(Resource.Id.multiselectcheckholder).Visibility = ViewStates.Gone;
				}
				convertView.FindViewById<LinearLayout>(Resource.Id.multiselectcheckholder).SetBackgroundColor(ColorHelper.GetColor(itemRow.MultiSelectBorderColor));
				// When the checkbox column is active, both quick-action widgets are hidden and the
				// multi-select layers take the row's colors.
				if (isCheckBoxVisible)
				{
					//MultiSelect Check

					convertView.FindViewById<ImageView>(Resource.Id.quickactionimage).Visibility = ViewStates.Gone;
					convertView.FindViewById<Switch>(Resource.Id.quickactionbool).Visibility = ViewStates.Gone;

					convertView.FindViewById<LinearLayout>(Resource.Id.multiselectinnerborder).SetBackgroundColor(ColorHelper.GetColor(itemRow.BackgroundColor));
					convertView.FindViewById<LinearLayout>(Resource.Id.multiselectinnercolor).SetBackgroundColor(ColorHelper.GetColor(itemRow.MultiSelectBackgroundColor));
				}
				else
				{
					convertView.FindViewById<LinearLayout>(Resource.Id.multiselectinnerborder).SetBackgroundColor(ColorHelper.GetColor(itemRow.MultiSelectBorderColor));
					convertView.FindViewById<LinearLayout>(Resource.Id.multiselectinnerborder).SetBackgroundColor(Color.Transparent);

					var isQuickActionIconProvided = !string.IsNullOrEmpty(itemRow.QuickActionIcon);

					//Quick action image
					using (var quickActionImage = convertView.FindViewById<ImageView>(Resource.Id.quickactionimage))
					{
						// OnQuickActionClicked reads this Tag as an index into _Items. The Tag is
						// refreshed on every bind, so recycled views point at their current row.
						quickActionImage.Tag = _Items.IndexOf(itemRow);
						// Exactly one quick-action widget can show: the image when
						// OneBoolQuickAction is false, the Switch when it is true. Neither shows
						// when no icon is set.
						quickActionImage.Visibility = isQuickActionIconProvided && itemRow.OneBoolQuickAction == false ? ViewStates.Visible : ViewStates.Gone;
						if (isQuickActionIconProvided)
						{
							quickActionImage.LayoutParameters.Width = IconSize;
							quickActionImage.LayoutParameters.Height = IconSize;
							// A resource icon is loaded directly. Any other name is loaded as a
							// page image, and the "icon" resource is used when that returns null.
							if (ResourceHelper.IsResourceImage(itemRow.QuickActionIcon))
							{
								quickActionImage.SetImageDrawable(ImageLoader.GetIcon(itemRow.QuickActionIcon));
							}
							else
							{
								var bitmap = ImageLoader.GetPageImage(itemRow.QuickActionIcon);
								if (bitmap != null)
								{
									quickActionImage.SetImageBitmap(bitmap);
								}
								else
								{
									var floId = ImageLoader.GetResoureId(@"##RES##icon");
									quickActionImage.SetImageResource(floId);
								}
							}
						}
						if (added)
						{
							quickActionImage.Click += OnQuickActionClicked;
						}
					}

					//Quick action boolean
					using (var qaBoolean = convertView.FindViewById<Switch>(Resource.Id.quickactionbool))
					{
						qaBoolean.Enabled = !itemRow.IsUpdateInProgress;
						// Switch tinting runs only on API 21 and newer. Older devices keep the
						// default switch colors.
						if ((int) Build.VERSION.SdkInt >= 21)
						{
							var newColor = ColorHelper.GetColor(itemRow.QuickEditBoolColor);
							// The cached arrays and tint list are rebuilt only when this row's
							// color differs from the cached one. Consecutive rows with equal
							// colors reuse them.
							if (_ThumbColors.First() != (int)newColor)
							{
								_ThumbColors = new[] { (int) newColor, (int) newColor };
								_TrackColors = new[] { (int) newColor, (int) newColor };
								_ColorStateList = new ColorStateList(_States, _ThumbColors);

							}

							qaBoolean.ButtonTintList = _ColorStateList;

							DrawableCompat.SetTintList(DrawableCompat.Wrap(qaBoolean.ThumbDrawable), new ColorStateList(_States, _ThumbColors));
							DrawableCompat.SetTintList(DrawableCompat.Wrap(qaBoolean.TrackDrawable), new ColorStateList(_States, _TrackColors));
						}
						// The index is read back by OnQuickEditBoolCheckedChange to tell the view
						// model which row was toggled.
						qaBoolean.Tag = _Items.IndexOf(itemRow);
						qaBoolean.Visibility = isQuickActionIconProvided && itemRow.OneBoolQuickAction == true ? ViewStates.Visible : ViewStates.Gone;
						// Setting Checked can raise CheckedChange. _DrawInProgress is true here,
						// so that handler returns without reporting a change.
						qaBoolean.Checked = itemRow.QuickEditBoolValue;
						if (added)
						{
							qaBoolean.CheckedChange += OnQuickEditBoolCheckedChange;
						}
					}
				}
				convertView.FindViewById<LinearLayout>(Resource.Id.holderforquickactions).Visibility = 
					itemRow.HoldPlaceForQuickAE
					? ViewStates.Visible 
					: ViewStates.Gone;
				//Modified sign
				using (var modifiedSign = convertView.FindViewById<ImageView>(Resource.Id.modifiedicon))
				{
					modifiedSign.Visibility = itemRow.IsModified ? ViewStates.Visible : ViewStates.Gone;
					if (itemRow.IsModified)
					{
						modifiedSign.SetBackground(ImageLoader.GetIcon(itemRow.ModifiedImagePath));
					}
					else
					{
						modifiedSign.SetBackground(null);
					}
				}
				// Grid margins are 2 plus the cell padding, clamped at 0. For example, padding 3
				// gives 5, and padding -5 gives 0. Vertical margins use _InnerPadding.
				using (var gridLayout = convertView.FindViewById<GridLayout>(Resource.Id.rowsholder))
				{
					gridLayout.SetMargin(Math.Max(0, 2 + _ListViewModel.PageStyle.CellStyle.Padding), _InnerPadding,
					                     Math.Max(0, 2 + _ListViewModel.PageStyle.CellStyle.Padding), _InnerPadding);
				}

				var paddings = itemRow.GetPaddingsForListItemGrid(_InnerPadding);
				var firstColumnWeight = _ListViewModel.PageStyle.ListItemGridStyle.FirstColumnPercentage;
				using (var firstLineFirstColumnTextView = convertView.FindViewById<TextView>(Resource.Id.rowsrowc1))
				using (var firstLineSecondColumnTextView = convertView.FindViewById<TextView>(Resource.Id.rowsrowc2))
				{
					// Each of the three lines passes its two texts, colors, font styles and the
					// first column's weight. SetTextView derives the second column's weight.
					SetTextView(firstLineFirstColumnTextView, firstLineSecondColumnTextView,
					            itemRow.TopLeftText, itemRow.TopRightText,
					            GetColor(0, 0, () => itemRow.TopLeftColor),
					            GetColor(0, 1, () => itemRow.TopRightColor),
					            _ListViewModel.PageStyle.ListItemGridStyle.TopLeftFontStyle,
					            _ListViewModel.PageStyle.ListItemGridStyle.TopRightFontStyle,
					            firstColumnWeight,
					            _ListViewModel.PageStyle.ListItemGridStyle.IsAllowMultiLine,
					            _ListViewModel.GridLineCount,
					            paddings[0, 0], paddings[0, 1],
					            added,
					            itemRow.IsTopLeftCellVisible,
					            itemRow.IsTopRightCellVisible);
				}
				using (var secondLineFirstColumnTextView = convertView.FindViewById<TextView>(Resource.Id.rowsrowd1))
				using (var secondLineSecondColumnTextView = convertView.FindViewById<TextView>(Resource.Id.rowsrowd2))
				{
					SetTextView(secondLineFirstColumnTextView, secondLineSecondColumnTextView,
					            itemRow.MiddleLeftText, itemRow.MiddleRightText,
					            GetColor(1, 0, () => itemRow.MiddleLeftColor),
					            GetColor(1, 1, () => itemRow.MiddleRightColor),
					            _ListViewModel.PageStyle.ListItemGridStyle.MiddleLeftFontStyle,
					            _ListViewModel.PageStyle.ListItemGridStyle.MiddleRightFontStyle,
					            firstColumnWeight,
					            _ListViewModel.PageStyle.ListItemGridStyle.IsAllowMultiLine,
					            _ListViewModel.GridLineCount,
					            paddings[1, 0], paddings[1, 1],
					            added,
					            itemRow.IsMiddleLeftCellVisible,
					            itemRow.IsMiddleRightCellVisible);
				}
				using (var thirdLineFirstColumnTextView = convertView.FindViewById<TextView>(Resource.Id.rowsrowe1))
				using (var thirdLineSecondColumnTextView = convertView.FindViewById<TextView>(Resource.Id.rowsrowe2))
				{
					SetTextView(thirdLineFirstColumnTextView, thirdLineSecondColumnTextView,
					            itemRow.BottomLeftText, itemRow.BottomRightText,
					            GetColor(2, 0, () => itemRow.BottomLeftColor),
					            GetColor(2, 1, () => itemRow.BottomRightColor),
					            _ListViewModel.PageStyle.ListItemGridStyle.BottomLeftFontStyle,
					            _ListViewModel.PageStyle.ListItemGridStyle.BottomRightFontStyle,
					            firstColumnWeight,
					            _ListViewModel.PageStyle.ListItemGridStyle.IsAllowMultiLine,
					            _ListViewModel.GridLineCount,
					            paddings[2, 0], paddings[2, 1],
					            added,
					            itemRow.IsBottomLeftCellVisible,
					            itemRow.IsBottomRightCellVisible);
				}

				// During an update, a progress indicator and an overlay holder are shown over the
				// cell.
				convertView.FindViewById<ProgressBar>(Resource.Id.preloader).Visibility = 
					itemRow.IsUpdateInProgress
					? ViewStates.Visible
					: ViewStates.Gone;
				convertView.FindViewById<RelativeLayout>(Resource.Id.blackholder).Visibility = 
					itemRow.IsUpdateInProgress
					? ViewStates.Visible
					: ViewStates.Gone;

				ApplyRFIDUIElements(itemRow, convertView);
				return convertView;
			}
			finally
			{
				_DrawInProgress = false;
			}
		}

	    /// <summary>
	    /// Falls back to black when the FontStyles table has no entry for the cell. For example,
	    /// with a 2x2 table the third line (rowIndex 2) is black. Otherwise the delegate reads the
	    /// row's color.
	    /// </summary>
	    private MNColor GetColor(int rowIndex, int colIndex, Func<MNColor> getColorFunc)
	    {
            if ((_ListViewModel.PageStyle.ListItemGridStyle.FontStyles.GetLength(0) <= rowIndex ||
                 _ListViewModel.PageStyle.ListItemGridStyle.FontStyles.GetLength(1) <= colIndex))
            {
                return new MNColor(MNColorType.Black);
            }
            return getColorFunc();
        }

        /// <summary>
        /// Binds one line of two columns. The second column gets 100 minus the first column's
        /// weight: a first column of 60 leaves 40. A column is hidden when its visible flag is
        /// false. An empty string makes that column span the whole line.
        /// </summary>
        private static void SetTextView(TextView firstColumnTextView, TextView secondColumnTextView,
                                        string firstString,  string secondString,
                                        MNColor firstColor,  MNColor secondColor,
                                        FontStyle firstStyle,  FontStyle secondStyle,  
                                        float firstColumn, bool isAllowMultiLine, int maxLineCount,
                                        MNThickness firstPadding, MNThickness secondPadding,  bool needSetPadding,
                                        bool isFirstColumnVisible, bool isSecondColumnVisible)
		{
			
			SetText(firstString, firstColumnTextView, firstColor, firstStyle, firstColumn, isAllowMultiLine, maxLineCount,firstPadding, false, needSetPadding, !isFirstColumnVisible, string.IsNullOrEmpty(firstString));
			SetText(secondString, secondColumnTextView, secondColor, secondStyle, 100 - firstColumn, isAllowMultiLine, maxLineCount, secondPadding, true, needSetPadding, !isSecondColumnVisible, string.IsNullOrEmpty(secondString));
		}

		/// <summary>
		/// Layout parameters and margins are rebuilt only when padding must be set, the text
		/// differs, or the visibility would change. Text, color, size, line limits and typeface are
		/// applied on every visible bind.
		/// </summary>
		private static void SetText(string text, TextView view,  MNColor color, FontStyle fontStyle,  float columnWeight, bool isAllowMultiLine, int maxLineCount,  MNThickness padding,  bool isRight, bool needSetPadding, bool makeInvisible, bool makeWholeLine)
		{
		    var visibilityChanged = view.Visibility != (makeInvisible ? ViewStates.Gone : ViewStates.Visible);
			var needsUpdate = (needSetPadding || view.Text != text) || visibilityChanged;
			if (needsUpdate)
			{
				//Set colspan
				if ((int) Build.VERSION.SdkInt >= 21)
				{
					// On API 21 and newer the column gets a weighted Fill spec. A whole-line cell
					// gets weight 0, so the other column takes the remaining space.
					view.LayoutParameters = new GridLayout.LayoutParams(view.LayoutParameters)
					{
						ColumnSpec = GridLayout.InvokeSpec(GridLayout.Undefined,
							GridLayout.Fill,
							makeWholeLine ? 0 : columnWeight)
					};
				}
				else
				{
					// Before API 21, the cell is placed by index instead: row 0, column 1 for the
					// right cell or 0 for the left, with span 0 for a whole-line cell and 1
					// otherwise.
					view.LayoutParameters = new GridLayout.LayoutParams(
					                                                    GridLayout.InvokeSpec(0, makeWholeLine ? 0 : 1),
					                                                    GridLayout.InvokeSpec(isRight ? 1 : 0, makeWholeLine ? 0 : 1));
				}
			}
			if (!makeInvisible)
			{
				//Set text
				view.SetText(text, TextView.BufferType.Normal);
				//Set text color
				view.SetTextColor(ColorHelper.GetColor(color));
				//Set font size
				view.SetTextSize(ComplexUnitType.Sp, FontSizeConverter.Convert(fontStyle.Size));
				//Allow multiline
				view.SetSingleLine(!isAllowMultiLine);
				// Multi-line text is capped at the view model's GridLineCount. Otherwise one line
				// is allowed.
				view.SetMaxLines(isAllowMultiLine ? maxLineCount : 1);
				//Font format
				view.SetTypeface(Typeface.Default, FontFormatConverter.Convert(fontStyle.FontFormat));
				if (needsUpdate)
				{
					//Set margins
					view.SetMargin((int)padding.Left, (int)padding.Top, (int)padding.Right, (int)padding.Bottom);
				}
			}
			if (makeInvisible)
			{
				view.Visibility = ViewStates.Gone;
				// Hidden cells are reset to a single line.
				view.SetSingleLine(true);
			}
			else
			{
				view.Visibility = ViewStates.Visible;
			}
		}

		/// <param name="position">The position of the item within the adapter's data set</param>
		/// <param name="convertView">Cell that can be recycled</param>
	    /// <param name="parent"></param>
		/// <param name="columnNumber">Set if rendering in vertical grid in Tablet Mode</param>
		private View GetView(int position, View convertView, ViewGroup parent, int? columnNumber)
		{
			// Looks up the row in _Items. The position must be a valid index, otherwise the
			// indexer throws.
			var itemRow = _Items[position];

			return GetView(position, itemRow, convertView, columnNumber);
		}

		private void ApplyRFIDUIElements(ListItemRowViewModel itemRow, View convertView)
		{
			// RFID parts are hidden for non-RFID pages, and the method returns before touching
			// them.
			convertView.FindViewById<RelativeLayout>(Resource.Id.rfidholder).Visibility = 
				_ListViewModel.IsRFIDPage 
				? ViewStates.Visible
				: ViewStates.Gone;
			if (!_ListViewModel.IsRFIDPage)
			{
				return;
			}
			using (var rfidNewText = convertView.FindViewById<TextView>(Resource.Id.rfidnew))
			{
				rfidNewText.Visibility = itemRow.IsRFIDNewSignVisible ? ViewStates.Visible : ViewStates.Gone;
				rfidNewText.SetTextColor(ColorHelper.GetColor(itemRow.RFIDNewIndicatorColor));
			}
			using (var rfidRSSI = convertView.FindViewById<ImageView>(Resource.Id.rfidsignalstrength))
			{
				rfidRSSI.Visibility = itemRow.IsRFIDRSSIValueVisible ? ViewStates.Visible : ViewStates.Gone;
				AddRFIDSignalStrength(rfidRSSI, itemRow);
			}
			using (var rfidFailedText = convertView.FindViewById<TextView>(Resource.Id.rfidfailed))
			{
				rfidFailedText.Visibility = itemRow.IsRFIDFailedSignVisible == true ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		/// <summary>
		/// Draws a 64x64 signal meter. The outline is a top bar at y 5 to 7, sides at x 18 to 20
		/// and 43 to 45, and a bottom at y 62 to 64. The fill spans x 21 to 42.
		/// </summary>
		private void AddRFIDSignalStrength(ImageView image, ListItemRowViewModel itemRow)
		{
			
			//Calc signal strength
			int power = itemRow.RFIDRSSI + 100;
			using (var barPaint = new Paint())
			{
				//Rozmetka
				barPaint.Color = itemRow.IsFocused ? ColorHelper.GetColor(itemRow.FirstLineColor) : ColorHelper.HighlightBackground;
				using (var barPaintInside = new Paint())
				{
					// The fill color comes from RSSIColorHelper, which receives the shifted power
					// value rather than the raw RSSI.
					barPaintInside.Color = ColorHelper.GetColor(RSSIColorHelper.GetRSSIColor(power));
					using (var barImg = Bitmap.CreateBitmap(64, 64, Bitmap.Config.Argb8888))
					{
						using (var barCanvas = new Canvas(barImg))
						{
							barCanvas.DrawRect(18, 5, 45, 7, barPaint);
							//rigla lijeva
							barCanvas.DrawRect(18, 5, 20, 64, barPaint);
							//rigla desna
							barCanvas.DrawRect(43, 5, 45, 64, barPaint);
							//rigla donja
							barCanvas.DrawRect(18, 62, 45, 64, barPaint);
							//Set proper size
							if (power > 0)
							{
								// The fill top drops as power falls. For RSSI -40, power is 60, so
								// 61 - 55*60/100 = 28 and the fill spans y 28 to 61. For power 100
								// the top is 6. Power 0 or below draws no fill.
								var heightInside = 61 - 55 * power / 100;
								barCanvas.DrawRect(21, heightInside, 42, 61, barPaintInside);
								// A 2-pixel cap line in the outline color marks the fill top,
								// clamped so it never starts above y 5.
								barCanvas.DrawRect(21, Math.Max(heightInside, 5), 42, Math.Max(heightInside, 5) + 2, barPaint);
							}
							image.Background = new BitmapDrawable(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources, barImg);
						}
					}
				}
			}

		}

		/// <summary>
		/// Grid cell click: reads the view's Tag as an int index and goes through the same
		/// debounced path as list clicks.
		/// </summary>
		private void OnListItemClick(object sender, EventArgs e)
		{
			var senderView = (View) sender;
			var index = (int)senderView.Tag;
			ListItemClicked(index);
		}
		private void OnQuickActionClicked(object sender, EventArgs e)
		{
			// The quick action is debounced with the shared 800 ms window.
			if (!IsClickValid)
			{
				return;
			}
			var senderView=(View)sender;
			var index = (int)senderView.Tag;
			// The sender argument passed to the view model is null, and the row is identified only
			// by the index taken from the Tag.
			_ListViewModel.OnQuickActionClicked(null, index);
		}
		private void OnQuickEditBoolCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if (_DrawInProgress)
			{
                // When Android redraws the list view, it modifies the quick edit bool value, which would trigger an unnecessary change.
                return;
			}
            // This check also stops re-entry. When the view model rejects a change, reverting
            // Checked raises CheckedChange again, but IsClickValid has just stamped the time, so
            // the nested call returns.
            if (!IsClickValid)
            {
                return;
            }

            var senderView =(Switch)sender;
			var index=(int)senderView.Tag;
			// A false result from the view model means the toggle is refused, so the Switch is
			// flipped back to its previous state.
			if (!_ListViewModel.OnQuickEditBoolChanged(index, senderView.Checked))
			{
				senderView.Checked = !senderView.Checked;
			}
		}
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext != null)
			{
				// The cast assumes the binding context is always a ListViewModel.
				_ListViewModel = (ListViewModel)BindingContext;
				if (_FullScreenLayout != null)
				{
					// Grid separators use the same thickness and color as the list's cell
					// separator line.
					_FullScreenLayout.AddItemDecoration(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _ListViewModel.PageStyle.CellStyle.Separator, ColorHelper.Separator);
				}
				_ListViewModel.ScrollToSelectedItem += OnScrollToItem;
				_ListViewModel.ItemsChanged += OnItemsChanged;
				_ListViewModel.PropertyChanged += OnPropertyChanged;
				_ListViewModel.OnFullScreenChanged += OnFullScreenChanged;
				// the toolbar buttons' places anchor the barcode field menu, as the card view's do
				_ListViewModel.GetToolbarBarcodeButtonRectFunc = i => new MNRect(0, 0, 0, 0);
				// Image margin is 5 plus the cell padding, never negative. For example, padding 3
				// gives 8, and padding -8 gives 0.
				_CacheablePadding = Math.Max(0, 5 + _ListViewModel.PageStyle.CellStyle.Padding);
				// The horizontal margin dimension is divided by density, converting pixels back to
				// dp.
				var defValue = global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources.GetDimension(Resource.Dimension.activity_horizontal_margin) / global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources.DisplayMetrics.Density;
				if (_ListViewModel.PageStyle.CellStyle.Padding < 0)
				{
					_ListItemPadding = (int)Math.Max(defValue, defValue + _ListViewModel.PageStyle.CellStyle.Padding);
				}
				else
				{
					_ListItemPadding = (int)defValue;
				}
				// Inner padding is the cell padding clamped at 0. It is used for the grid's
				// vertical margins and as the base for per-cell paddings.
				_InnerPadding = Math.Max(0, _ListViewModel.PageStyle.CellStyle.Padding);
				// Refills _Items from the new view model so the adapter and the Tag indexes match
				// its Items.
				_Items.Clear();
				foreach (var item in _ListViewModel.Items)
				{
					_Items.Add(item);
				}
				if(_FullScreenLayout != null && _FullScreenLayout.View.Visibility == ViewStates.Visible && _FullScreenLayout.View.Visibility==ViewStates.Visible)
				{
					_FullScreenLayout.RefreshData(_ListViewModel, _Items);
				}
			}
			else
			{
				// Clearing the context unsubscribes from the old view model before dropping the
				// reference.
				if (_ListViewModel != null)
				{
					_ListViewModel.ScrollToSelectedItem -= OnScrollToItem;
					_ListViewModel.ItemsChanged -= OnItemsChanged;
					_ListViewModel.PropertyChanged -= OnPropertyChanged;
				}
				_ListViewModel = null;
			}
		}
		
		/// <summary>
		/// Switches between grid and list, carrying the scroll position across.
		/// </summary>
		private void OnFullScreenChanged(bool isFullScreen, int column)
		{
			if (isFullScreen)
			{
				//do higher scroll so vertical grid will be presented
				var position = GetVisibleItemIndex();

				_FullScreenLayout.RefreshData(_ListViewModel, _Items, column);
				_FullScreenLayout.View.Visibility = ViewStates.Visible;
				_ListView.Visibility = ViewStates.Gone;
				if (_ListViewModel.SelectedItem != null)
				{
					position = _ListViewModel.SelectedItem.Index;
				}
				_FullScreenLayout.View.ScrollToPosition(position);
			}
			else
			{
                // Leaving the grid defaults to position 1. A selected item with a live Row
                // replaces it, and the bounds check prevents indexing past _Items.
                int position = 1;
				if (_FullScreenLayout != null)
				{
					_FullScreenLayout.GetFirstVisibleItemPosition();
					_FullScreenLayout.View.Visibility = ViewStates.Gone;
				}
				_ListView.Visibility = ViewStates.Visible;
				// The list is refreshed after becoming visible again, because rows may have
				// changed while the grid was shown.
				_ListAdapter.NotifyDataSetChanged();
				if (_ListViewModel.SelectedItem != null && _ListViewModel.SelectedItem.Row != null)
				{
					position = _ListViewModel.SelectedItem.Index;
				}
				if (position != -1 && _Items.Count() > position)
				{
					OnScrollToItem(_Items[position]);
				}
			}
		}

		/// <summary>
		/// Returns LastVisiblePosition when the scroll flag is set, and FirstVisiblePosition
		/// otherwise, including before any scroll event.
		/// </summary>
		private int GetVisibleItemIndex()
		{
			if (_ScrollDirectionIsDown)
			{
				return _ListView.LastVisiblePosition;
			}
			return _ListView.FirstVisiblePosition;
		}

		private void OnListViewScrollChange(object sender, View.ScrollChangeEventArgs e)
		{
			// The flag is true when the previous Y offset is greater than the new one.
			_ScrollDirectionIsDown = e.OldScrollY > e.ScrollY;
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (BindingContext == null)
			{
				return;
			}
			// A selection change scrolls to the new item and redraws, so check images and
			// highlights update.
			if (e.PropertyName == "SelectedItem")
			{
				OnScrollToItem(_ListViewModel.SelectedItem);
				_ListAdapter.NotifyDataSetChanged();
			}
			// "NotifyDataSet" refreshes whichever container is visible: the grid when it is shown,
			// the list adapter otherwise.
			if (e.PropertyName == "NotifyDataSet")
			{
				if(_FullScreenLayout != null && _FullScreenLayout.View.Visibility==ViewStates.Visible)
				{
					_FullScreenLayout.RefreshData(_ListViewModel, _Items);
				}
				else
				{
				_ListAdapter.NotifyDataSetChanged();
			}
		}
		}

		private void OnItemsChanged()
		{
			if (BindingContext == null)
			{
				return;
			}
			// The rebuild is queued through the platform's BeginInvoke. BindingContext is checked
			// again inside because it may be cleared before the action runs.
			MNPlatform.Inst.BeginInvoke.Invoke(() =>
			{
				if (BindingContext == null || _ListViewModel.Items == null)
				{
					return;
				}
				_Items.Clear();
				foreach (var item in _ListViewModel.Items)
				{
					_Items.Add(item);
				}
				if (_FullScreenLayout != null && _FullScreenLayout.View.Visibility == ViewStates.Visible)
				{
					_FullScreenLayout.RefreshData(_ListViewModel, _Items);
			}
				else
			{
				_ListAdapter.NotifyDataSetChanged();
			}
			});
		}

		private void OnScrollToItem(ListItemRowViewModel item)
		{
			// Queued through BeginInvoke. Rows that are null, have no Row, or have a destroyed Row
			// are skipped. The visible container decides whether the list or the grid scrolls.
			MNPlatform.Inst.BeginInvoke.Invoke(() =>
			{
				if (BindingContext == null)
				{
					return;
				}

				if (_ListViewModel.Items != null)
				{
					if (item == null || item.Row == null || item.Row.IsDestroyed)
					{
						return;
					}
					if (_ListView.Visibility == ViewStates.Visible)
					{
						ScrollToItemOnList(item);
					}
					else
					{
						_FullScreenLayout?.ScrollToItem(item);
					}
				}

			});
		}

		private void ScrollToItemOnList(ListItemRowViewModel item)
		{
			// Returns early when the row is already on screen. A VisibleIndex of -1 counts as
			// visible, so nothing scrolls.
			if (IsSelectedItemStillVisible((item != null) ? item.VisibleIndex : -1))
			{
				return;
			}
			if (item != null && item.Index != -1)
			{
				#region Scroll to position and center if possible
				// A row contained in the view model's Items jumps straight to its position with
				// SetSelection. Otherwise the list scrolls smoothly to it.
				if (_ListViewModel.Items.Contains(item))
				{
					_ListView.SetSelection(item.VisibleIndex);
				}
				else
				{
					_ListView.SmoothScrollToPositionFromTop(item.VisibleIndex, 0);
				}
				#endregion
			}
		}


		/// <summary>
		/// Treats the last visible position as off screen. For example, with positions 10 to 20
		/// showing, index 19 counts as visible and index 20 does not.
		/// </summary>
		private bool IsSelectedItemStillVisible(int index)
		{
			if (index == -1)
			{
				return true;
			}
			return !(this._ListView.FirstVisiblePosition > index || this._ListView.LastVisiblePosition - 1 < index);
		}

		private void OnListItemClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			ListItemClicked(e.Position);
		}

		/// <summary>
		/// Debounced, and ignored for rows whose update is still in progress.
		/// </summary>
		private void ListItemClicked(int position)
		{
			if (!IsClickValid)
			{
				return;
			}
			if (_Items[position].IsUpdateInProgress)
			{
				return;
			}
			_ListViewModel.OnListItemButtonCommand(_Items[position]);
		}

		/// <summary>
		/// A getter with a side effect: it returns false within 800 ms of the last accepted click,
		/// and otherwise stamps the time. List clicks, grid clicks, quick actions and switches all
		/// share this one window.
		/// </summary>
		private bool IsClickValid
		{
			get
			{
				if ((DateTime.Now - _LastClickedTime).TotalMilliseconds < 800)
				{
					return false;
				}
				_LastClickedTime = DateTime.Now;
				return true;
			}
		}

		/// <summary>
		/// Long clicks skip the debounce and the in-progress check.
		/// </summary>
		private void OnItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			_ListViewModel.OnListItemButtonLongCommand(_Items[e.Position]);
		}

		private void ListItemLongClicked(int position)
		{
			_ListViewModel.OnListItemButtonLongCommand(_Items[position]);
		}

		/// <summary>
		/// Detaches the quick-action handlers from a cell view before it is disposed.
		/// </summary>
		private void RemoveEvenets(View view)
		{
			view.Click -= OnQuickActionClicked;
			using (var quickActionBool = view.FindViewById<Switch>(Resource.Id.quickactionbool))
			{
				quickActionBool.CheckedChange -= OnQuickEditBoolCheckedChange;
			}
		}

		/// <summary>
		/// Unsubscribes from the view model while it is still bound. Setting BindingContext to null
		/// afterwards runs OnBindingContextChanged's clearing branch.
		/// </summary>
		public void Destroy()
		{
			if (BindingContext != null) {
				_ListViewModel.ScrollToSelectedItem -= OnScrollToItem;
				_ListViewModel.ItemsChanged -= OnItemsChanged;
				_ListViewModel.PropertyChanged -= OnPropertyChanged;
			}
			if (_ListView != null)
			{
				_ListView.ItemClick -= OnListItemClicked;
				_ListView.ScrollChange -= OnListViewScrollChange;
				// Only the currently attached list children are cleaned and disposed.
				for (int i = 0; i < _ListView.ChildCount; i++)
				{
					var child = _ListView.GetChildAt(i);
					if (child != null)
					{
						RemoveEvenets(child);
						child.Dispose();
					}
				}
				_ListView.Adapter = null;
			}
			if (_FullScreenLayout != null)
			{
				_FullScreenLayout.Destroy();
			}
			this.BindingContext = null;
			this.Content = null;
			_Items?.Clear();
			// The adapter's data source is cleared and released last, after the adapter has been
			// detached from the ListView.
			if (_ListAdapter.DataSource != null)
			{
				_ListAdapter.DataSource.Clear();
				_ListAdapter.DataSource = null;
			}
		}

	}
}
