/*
 * Hosts a native Android scroll view inside a Xamarin.Forms content view and fills a vertical
 * linear layout with one row per filter item of the bound FilterViewModel. Binding a model
 * subscribes to its events and calls OnLoaded. When the model raises a Fields change, all rows are
 * rebuilt on the dispatcher. Each item's own property changes redraw only its row, found by the
 * row's index in the layout. A SelectedItem change focuses the matching row and opens the soft
 * keyboard, and the model's OnDestroy event releases every row, unsubscribes and clears the
 * binding context.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AldeLin.Controls;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;
using static Android.Views.View;

namespace AldeLin.List.Filter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AndroidFilterView : ContentView
    {
        FilterViewModel _ViewModel;
        LinearLayout _LinearLayout;
        /// <summary>
        /// The model's Fields collection as of the last Fields change; its positions match
        /// _ItemViews and the layout's children one to one, which every index lookup here relies
        /// on.
        /// </summary>
        ObservableCollection<FilterItemViewModel> _Items;
        List<AndroidFilterItemView> _ItemViews;
        /// <summary>
        /// Row indexes that already have a redraw queued on the dispatcher, so several property
        /// changes before it runs give one redraw per row.
        /// </summary>
        List<int> _UpdateViewIndexes = new List<int>();

        public AndroidFilterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both native views take the current activity as their context, so an activity must exist
        /// when the first non-null binding context arrives.
        /// </summary>
        void InitAndroidView()
        {
            _ItemViews = new List<AndroidFilterItemView>();
            Android.Widget.ScrollView scrollView = new Android.Widget.ScrollView(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
            scrollView.FillViewport = true;
            _LinearLayout = new LinearLayout(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
            _LinearLayout.Orientation = Orientation.Vertical;
            scrollView.AddView(_LinearLayout);

            _HostGrid.Children.Add(scrollView);
            AndroidLayoutHelper.ApplyCustomScrollbar(scrollView);
            // Below API level 21 a touch handler keeps the parent scroll view from intercepting
            // touches during a gesture.
            if ((int)Android.OS.Build.VERSION.SdkInt < 21)
                _LinearLayout.Touch += _ListView_Touch;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // Handlers are removed from the previous model before the new one is cast and
                // subscribed, so swapping models leaves no duplicate subscriptions; a context that
                // is not a FilterViewModel makes the cast throw.
                if (_ViewModel != null)
                {
                    _ViewModel.PropertyChanged -= OnPropertyChanged;
                    _ViewModel.RelatedValueSetAction -= OnRelatedValueSetAction;
                    _ViewModel.OnDestroy -= OnDestroy;
                    _ViewModel.ScrollNeeded -= OnScrollNeeded;
                }
                _ViewModel = (FilterViewModel)BindingContext;
                _ViewModel.PropertyChanged += OnPropertyChanged;
                _ViewModel.RelatedValueSetAction += OnRelatedValueSetAction;
                // The scroll view is built once and added to the host grid on the first non-null
                // binding context.
                if (_LinearLayout == null)
                    InitAndroidView();
                _ViewModel.OnDestroy += OnDestroy;
                _ViewModel.ScrollNeeded += OnScrollNeeded;
                // The view is up: its controller loads the fields (LoadDelayedFields raises Fields),
                // as the other native views report their load.
                _ViewModel.OnLoaded();
            }
            else if (_ViewModel != null)
            {
                // A null context drops these handlers but keeps _ViewModel, so a later non-null
                // context removes them again before subscribing, which is harmless.
                _ViewModel.PropertyChanged -= OnPropertyChanged;
                _ViewModel.RelatedValueSetAction -= OnRelatedValueSetAction;
                _ViewModel.OnDestroy -= OnDestroy;
            }
        }

        void OnScrollNeeded()
        {
            if (_ViewModel != null)
            {
                MNPlatform.Inst.BeginInvoke(() =>
                {
                });
            }
        }

        void OnRelatedValueSetAction(FilterItemViewModel itemVm)
        {
            // The item must be in _Items and its row already built, since the index is used
            // unchecked.
            int index = _Items.IndexOf(itemVm);
            _ItemViews[index].SetFilterValue(_LinearLayout.GetChildAt(index), false);
        }

        void SetSelectedItem(FilterItemViewModel item)
        {
            // Given to each row as its selection callback; the resulting SelectedItem change
            // returns through OnPropertyChanged and focuses that row.
            _ViewModel.SelectedItem = item;
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    // An item not in _Items, null included, gives -1 and is ignored; the keyboard
                    // opens only when the row returns an editor.
                    int index = _Items.IndexOf(_ViewModel.SelectedItem);
                    if (index < 0)
                        return;
                    FilterValueEditText fEditor = _ItemViews[index].SetFocus(_LinearLayout.GetChildAt(index));
                    if (fEditor != null)
                        ShowSoftKeyboard(true, fEditor);
                });
            }
            else if (e.PropertyName == "Fields")
            {
                // _Items is swapped at once, while the rows are rebuilt later on the dispatcher.
                _Items = _ViewModel.Fields;
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    // Rows from an earlier Fields value are released before the new rows are added.
                    ReleaseItemViews();
                    for (int index = 0; index < _Items.Count; index++)
                    {
                        FilterItemViewModel itemVm = _Items[index];
                        // Each row keeps its position to find its native child later; the item
                        // handler captures this row, so that item's updates go to it.
                        AndroidFilterItemView itemView = new AndroidFilterItemView(itemVm, index, SetSelectedItem);
                        itemVm.PropertyChanged += (s, e1) => OnItemPropertyChanged(s, e1, itemView);
                        _ItemViews.Add(itemView);
                        _LinearLayout.AddView(itemView.GetView(null));
                        // All three callbacks answer zero-sized rectangles.
                        itemVm.GetBarcodeButtonRectFunc = GetBarcodeButtonRect;
                        itemVm.GetPopUpButtonRectFunc = GetPopUpButtonRect;
                        itemVm.GetTextFilterTypeButtonRectFunc = GetFilterTypeButtonRect;
                    }
                });
            }
        }

        void _ListView_Touch(object sender, TouchEventArgs e)
        {
            LinearLayout lLayout = (LinearLayout)sender;
            MotionEventActions action = e.Event.Action;
            // Interception stays off through down and move, and the Up turns it back on; Handled
            // false lets the event go on to the children.
            lLayout.Parent.RequestDisallowInterceptTouchEvent(true);
            if (action == MotionEventActions.Up)
                lLayout.Parent.RequestDisallowInterceptTouchEvent(false);
            e.Handled = false;
        }

        void OnDestroy()
        {
            // Unsubscribes itself first, so the event cannot run Destroy a second time.
            _ViewModel.OnDestroy -= OnDestroy;
            Destroy();
        }

        void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e, AndroidFilterItemView itemView)
        {
            // A row released by a later Fields value keeps its handler on a reused item; it no
            // longer redraws.
            if (!_ItemViews.Contains(itemView))
                return;
            // These four properties change the row's layout, so the row is rebuilt by GetView on
            // its current child; if FilterCriteria and IsEnabled change back to back on row 3,
            // index 3 is added once and one rebuild is queued. The index is removed as the rebuild
            // runs, so later changes queue again.
            if (e.PropertyName == "FilterSearchType" || e.PropertyName == "BarcodeIcon" || e.PropertyName == "IsEnabled" || e.PropertyName == "FilterCriteria")
            {
                if (!_UpdateViewIndexes.Contains(itemView.Index))
                {
                    _UpdateViewIndexes.Add(itemView.Index);
                    MNPlatform.Inst.BeginInvoke(() =>
                    {
                        _UpdateViewIndexes.Remove(itemView.Index);
                        itemView.GetView(_LinearLayout.GetChildAt(itemView.Index));
                    });
                }
            }
            // IsError and BackgroundColor are applied at once, on the calling thread, to the row's
            // current child.
            if (e.PropertyName == "IsError") itemView.ApplyFilterItemUI(_LinearLayout.GetChildAt(itemView.Index));
            if (e.PropertyName == "BackgroundColor") itemView.SetCriteriaItemBackroundColor(_LinearLayout.GetChildAt(itemView.Index));
        }

        MNRect GetFilterTypeButtonRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        MNRect GetPopUpButtonRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        MNRect GetBarcodeButtonRect()
        {
            return new MNRect(0, 0, 0, 0);
        }

        public void ShowSoftKeyboard(bool state, Android.Views.View view)
        {
            // Showing waits 500 ms on the dispatcher before forcing the keyboard open; hiding is
            // immediate and needs a view for its window token, so a null view with state false
            // does nothing.
            InputMethodManager imm = (InputMethodManager)CrossCurrentActivity.Current.AppContext.GetSystemService(Context.InputMethodService);
            if (state)
                MNPlatform.Inst.BeginInvoke(async () =>
                {
                    await Task.Delay(500);
                    imm.ShowSoftInput(view, Android.Views.InputMethods.ShowFlags.Forced);
                });
            else if (view != null)
                imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Detaches and destroys each row and disposes its native view, then empties the layout.
        /// </summary>
        void ReleaseItemViews()
        {
            // Child i is taken to belong to _ItemViews[i]; events are removed from the native view
            // before the row is destroyed and the view disposed, and null children are skipped.
            for (int index = 0; index < _LinearLayout.ChildCount; index++)
            {
                Android.Views.View view = _LinearLayout.GetChildAt(index);
                if (view != null)
                {
                    _ItemViews[index].RemoveEvents(view);
                    _ItemViews[index].Destroy();
                    view.Dispose();
                }
            }
            // Both lists are emptied so the next rebuild starts at index 0, and events from the
            // old rows are then dropped by OnItemPropertyChanged.
            _ItemViews.Clear();
            _LinearLayout.RemoveAllViews();
        }

        void Destroy()
        {
            // The layout serves only as the window token source for hiding the keyboard.
            ShowSoftKeyboard(false, _LinearLayout);
            if (_Items != null)
            {
                foreach (FilterItemViewModel itemVm in _Items)
                {
                    itemVm.GetBarcodeButtonRectFunc = GetBarcodeButtonRect;
                    itemVm.GetPopUpButtonRectFunc = GetPopUpButtonRect;
                    itemVm.GetTextFilterTypeButtonRectFunc = GetFilterTypeButtonRect;
                }
            }

            // Rows exist only if the native tree was built by an earlier binding.
            if (_LinearLayout != null)
            {
                ReleaseItemViews();
            }

            if (_ViewModel != null)
            {
                _ViewModel.ScrollNeeded -= OnScrollNeeded;
                _ViewModel.PropertyChanged -= OnPropertyChanged;
                _ViewModel.RelatedValueSetAction -= OnRelatedValueSetAction;
            }
            _UpdateViewIndexes.Clear();
            _ViewModel = null;
            // This runs OnBindingContextChanged with a null context, where _ViewModel is already
            // null, so nothing more happens there.
            BindingContext = null;
        }
    }
}
