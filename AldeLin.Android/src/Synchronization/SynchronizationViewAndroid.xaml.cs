/*
 * Shows the synchronization changelog as a native Android ListView added to the page's grid, with
 * rows drawn by an adapter over the view model's item collection. The constructor sets the view
 * model as binding context, builds the list, calls the view model's OnLoaded, then subscribes to
 * its property changes and its destroy event. Each row view subscribes to its current item's
 * PropertyChanged, so a single changed property redraws only that part of the row. Destroy runs
 * when the view model raises OnDestroy and removes every subscription before disposing the list.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using AldeLin.List;
using AldeLin.Converter;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;
using FontSizeConverter = AldeLin.Converter.FontSizeConverter;

namespace AldeLin.Synchronization
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SynchronizationViewAndroid : ContentPage
	{
		private ObservableAdapter<VisibleChangelogItemRowViewModel> _ListAdapter;
		private ListView _ListView;
		private ObservableCollection<VisibleChangelogItemRowViewModel> _Items;
		/// <summary>
		/// Maps each row view to the item and handler it is currently subscribed to, so a recycled
		/// row can drop its old item's handler and Destroy can remove them all.
		/// </summary>
		private readonly Dictionary<View, (VisibleChangelogItemRowViewModel Item, PropertyChangedEventHandler Handler)> _RowHandlers = new Dictionary<View, (VisibleChangelogItemRowViewModel Item, PropertyChangedEventHandler Handler)>();
		private readonly SynchronizationViewModel _ViewModel;

		public SynchronizationViewAndroid(SynchronizationViewModel viewModel)
		{
			InitializeComponent();

			_ViewModel = viewModel;
			BindingContext = _ViewModel;

			InitAndroidView();
		}

		private int IconSize => (int)(_ViewModel.IconSize * DeviceDisplay.MainDisplayInfo.Density);

		private void InitAndroidView()
		{
			_Items = _ViewModel.Items;
			_ListView = new Android.Widget.ListView(CrossCurrentActivity.Current.Activity);

			AndroidLayoutHelper.ApplyCustomScrollbar(_ListView);

			// The adapter is bound to this collection instance, which is why later item changes
			// are copied into it rather than assigning a new one.
			_ListAdapter = _Items.GetAdapter(GetView);
			_ListView.Adapter = _ListAdapter;

			_ListView.DividerHeight = 0;
			_ListView.ItemClick += OnItemClick;

			_Grid.Children.Add(_ListView);

			_ViewModel.OnLoaded();

			_ViewModel.PropertyChanged += OnPropertyChanged;
			_ViewModel.OnDestroy += OnDestroy;
		}

		private void OnDestroy()
		{
			// Unsubscribing here first keeps a second OnDestroy event from running Destroy again.
			_ViewModel.OnDestroy -= OnDestroy;
			Destroy();
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any other property is ignored, so changes to other properties never refresh or
			// scroll the list.
			if (e.PropertyName != nameof(_ViewModel.Items) && e.PropertyName != nameof(_ViewModel.SelectedIndex))
			{
				return;
			}

			if (e.PropertyName == nameof(_ViewModel.Items))
			{
				if (BindingContext == null || _ViewModel.Items == null)
				{
					return;
				}

				// _Items still holds the collection the adapter was built on, so the new items are
				// copied into it; for example, a new Items list with three rows leaves _Items
				// holding those three.
				_Items.Clear();
				foreach (var changelogItemRowViewModel in _ViewModel.Items)
				{
					_Items.Add(changelogItemRowViewModel);
				}
			}

			_ListAdapter.NotifyDataSetChanged();

			ScrollToItem(_ViewModel.SelectedIndex);
		}

		private void ScrollToItem(int selectedItemPosition)
		{
			if (IsSelectedItemStillVisible(selectedItemPosition))
			{
				return;
			}

			_ListView.SetSelection(selectedItemPosition);
		}

		private bool IsSelectedItemStillVisible(int index)
		{
			// An index of -1 counts as visible, so no scrolling happens when nothing is selected.
			if (index == -1)
			{
				return true;
			}

			// The last visible row is not counted: with rows 3 to 10 on screen, indexes 3 to 9
			// pass, while 10 fails and is scrolled to with SetSelection.
			return _ListView.FirstVisiblePosition <= index && _ListView.LastVisiblePosition - 1 >= index;
		}

		private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			((SynchronizationViewModel)BindingContext).OnItemButtonCommand(_Items[e.Position]);
		}

		private View GetView(int position, VisibleChangelogItemRowViewModel item, View convertView)
		{
			// A null convertView means no row can be recycled, so a new one is inflated; otherwise
			// the row was built for an earlier item and all its content and styling are set again
			// below.
			if (convertView == null)
			{
				convertView = LayoutInflater.From(CrossCurrentActivity.Current.Activity)
					.Inflate(Resource.Layout.LayoutListRowComplex, null);
			}

			var contentLayout = convertView.FindViewById<LinearLayout>(Resource.Id.Content);
			contentLayout.SetBackgroundColor(ColorHelper.Separator);

			var container = convertView.FindViewById<ViewGroup>(Resource.Id.Container);
			var containerLayoutParams = (LinearLayout.LayoutParams)container.LayoutParameters;
			containerLayoutParams.TopMargin = _ViewModel.PageStyle.CellStyle.Separator;

			ImageLoader.ApplySelector(convertView, Resource.Id.Selector);

			convertView.ContentDescription = item.FirstLine;
			UpdateStatusIcon(convertView, item);
			UpdateFirstLine(item, convertView, _ViewModel.PageStyle.FirstLineStyle);
			UpdateSecondLine(item, convertView, _ViewModel.PageStyle.SecondLineStyle);
			UpdateErrorLine(item, convertView);

			// A recycled row is still subscribed to its previous item, and that handler must go
			// before the new item is attached, or updates from the old item would redraw this row.
			if (_RowHandlers.TryGetValue(convertView, out var previous))
			{
				previous.Item.PropertyChanged -= previous.Handler;
			}

			// The lambda captures this row view, so item updates redraw the view the item is
			// currently shown in.
			PropertyChangedEventHandler handler = (sender, e) => OnRowPropertyChanged(sender, e, convertView);
			item.PropertyChanged += handler;
			_RowHandlers[convertView] = (item, handler);

			return convertView;
		}

		private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e, View view)
		{
			var item = (VisibleChangelogItemRowViewModel)sender;
			if (e.PropertyName == nameof(item.Status))
			{
				UpdateStatusIcon(view, item);
			}

			if (e.PropertyName == nameof(item.FirstLine))
			{
				UpdateFirstLine(item, view, _ViewModel.PageStyle.FirstLineStyle);
			}

			if (e.PropertyName == nameof(item.SecondLine))
			{
				UpdateSecondLine(item, view, _ViewModel.PageStyle.SecondLineStyle);
			}

			if (e.PropertyName == nameof(item.ErrorText))
			{
				UpdateErrorLine(item, view);
			}

			if (e.PropertyName == nameof(item.IsError))
			{
				// IsError drives both the error line's visibility and the status icon, so both are
				// refreshed.
				UpdateErrorLine(item, view);
				UpdateStatusIcon(view, item);
			}
		}

		private void UpdateStatusIcon(View view, VisibleChangelogItemRowViewModel item)
		{
			// Disposing releases only the C# wrapper that FindViewById returned; the ImageView
			// itself stays in the row layout.
			using var imageView = view.FindViewById<ImageView>(Resource.Id.SyncStatusIndicator);
			imageView.SetBackground(ImageLoader.GetIcon(item.IconPath));
			imageView.ContentDescription = item.Status.ToString();
			imageView.SetMargin(_ViewModel.PageStyle.CellStyle.Padding);
			// IconSize turns the view model's size into pixels by display density, for example 24
			// at density 2.625 gives 63.
			imageView.LayoutParameters!.Width = IconSize;
			imageView.LayoutParameters!.Height = IconSize;
		}

		private static void UpdateErrorLine(VisibleChangelogItemRowViewModel item, View convertView)
		{
			using var lineView = convertView.FindViewById<TextView>(Resource.Id.Mandatory);
			// Gone rather than Invisible, so rows without an error take up no space for this line.
			lineView.Visibility = item.IsError ? ViewStates.Visible : ViewStates.Gone;
			lineView.Text = item.ErrorText;
			lineView.SetTextColor(ColorHelper.CardMandatoryName);
		}

		private void UpdateSecondLine(VisibleChangelogItemRowViewModel item, View convertView, FontStyle fontStyle)
		{
			using var lineView = convertView.FindViewById<TextView>(Resource.Id.Description);
			lineView.Text = item.SecondLine;
			lineView.SetTextColor(ColorHelper.GetColor(fontStyle.TextColor));
			// The top margin is zero, so the second line sits directly under the first line, whose
			// margin is set on all sides.
			lineView.SetMargin(_ViewModel.PageStyle.CellStyle.Padding, 0, _ViewModel.PageStyle.CellStyle.Padding, _ViewModel.PageStyle.CellStyle.Padding);
			lineView.TextSize = FontSizeConverter.Convert(fontStyle.Size);
			lineView.SetTypeface(Typeface.Default, FontFormatConverter.Convert(fontStyle.FontFormat));
		}

		private void UpdateFirstLine(VisibleChangelogItemRowViewModel item, View convertView, FontStyle fontStyle)
		{
			using var lineView = convertView.FindViewById<TextView>(Resource.Id.Name);
			lineView.Text = item.FirstLine;
			lineView.SetTextColor(ColorHelper.GetColor(fontStyle.TextColor));
			lineView.SetMargin(_ViewModel.PageStyle.CellStyle.Padding);
			lineView.TextSize = FontSizeConverter.Convert(fontStyle.Size);
			lineView.SetTypeface(Typeface.Default, FontFormatConverter.Convert(fontStyle.FontFormat));
		}

		private void Destroy()
		{
			_ListView.ItemClick -= OnItemClick;
			_ViewModel.PropertyChanged -= OnPropertyChanged;
			// Every row view still subscribed to an item is unsubscribed here, then the map is
			// cleared so no row view keeps a handler.
			foreach (var row in _RowHandlers.Values)
			{
				row.Item.PropertyChanged -= row.Handler;
			}
			_RowHandlers.Clear();

			_Header.Destroy();
			_Toolbar.Destroy();

			_ListView.Dispose();
		}
	}
}
