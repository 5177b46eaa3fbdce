/*
 * Binds a filter view model to an Android row view that is either inflated from the layout or
 * recycled from a list. A static weak table records which binder last attached handlers to each
 * view. When a view is recycled, the previous binder's handlers are removed before the new ones
 * are added. GetView binds the background, caption, search type, switch, value field, barcode and
 * popup parts in turn, then repaints the value border. User events write back into the view model
 * or invoke its commands, and turning the switch on also reports the item through a callback.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AldeLin.List;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Platform.Android;
using static Android.Widget.EditText;
using Color = Android.Graphics.Color;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// One instance per view model and row index. It keeps no reference to a view; each method is
    /// handed the view to work on.
    /// </summary>
    public class AndroidFilterItemView
    {
        /// <summary>
        /// The view model that every handler reads and writes. Destroy sets it to null.
        /// </summary>
        private FilterItemViewModel _Item;
        /// <summary>
        /// Called with the item when its switch is turned on. It may be null, since the handler
        /// invokes it with ?.
        /// </summary>
        Action<FilterItemViewModel> _SetSelectedItem;

        /// <summary>
        /// Maps a view to the binder whose handlers are on it. The table holds views weakly, so an
        /// entry does not keep a dropped view alive. It is shared by all instances.
        /// </summary>
        private static readonly ConditionalWeakTable<View, AndroidFilterItemView> _Owners = new ConditionalWeakTable<View, AndroidFilterItemView>();

        /// <summary>
        /// Row position given to the constructor; only the constructor sets it.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Paired by position with _SearchTypeColors into a ColorStateList. A negated attribute
        /// matches when the state is absent, so the first entry means not pressed and the second
        /// means pressed.
        /// </summary>
        int[][] _States = new int[][] { new int[] { -Android.Resource.Attribute.StatePressed }, new int[] { Android.Resource.Attribute.StatePressed } };
        /// <summary>
        /// Not pressed uses ButtonTitleForeground; pressed uses HighlightForeground.
        /// </summary>
        int[] _SearchTypeColors = new int[] { ColorHelper.ButtonTitleForeground, ColorHelper.HighlightForeground };

        public AndroidFilterItemView(FilterItemViewModel item, int index, Action<FilterItemViewModel> setSelectedItem)
        {
            _Item = item;
            Index = index;
            this._SetSelectedItem = setSelectedItem;
        }

        /// <summary>
        /// Returns convertView bound to this item, or a newly inflated view when convertView is
        /// null.
        /// </summary>
        public View GetView(View convertView)
        {
            // Passed to each Set method. It is true here, so every bind attaches handlers, and the
            // detach step below balances them.
            bool needEventAttach = true;

            // Handlers are attached on every bind. A recycled convertView first has the handlers
            // of its previous owner detached, so each handler fires once per event.
            if (convertView == null)
            {
                var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                // Inflated without a parent, using the current activity as context.
                convertView = LayoutInflater.From(context).Inflate(Resource.Layout.criteriafilteritem, null);
            }
            else if (_Owners.TryGetValue(convertView, out var owner))
            {
                owner.RemoveEvents(convertView);
                _Owners.Remove(convertView);
            }
            // ConditionalWeakTable.Add throws on an existing key, so the previous entry must be
            // removed first.
            _Owners.Add(convertView, this);

            convertView.ContentDescription = _Item.FilterItem.Caption;
            SetCriteriaItemBackroundColor(convertView);
            SetCriteriaItemCaption(convertView);
            SetSearchType(convertView, needEventAttach);
            SetCriteriaCheckBox(convertView, needEventAttach);
            SetFilterValue(convertView, needEventAttach);
            SetBarcode(convertView, needEventAttach);
            SetPopupButton(convertView, needEventAttach);

            // Runs after all parts are bound so that the value border reflects IsError.
            ApplyFilterItemUI(convertView);
            return convertView;
        }

        /// <summary>
        /// Undoes the attach done in the Set methods. Removal with -= matches on both target and
        /// method, so it only removes handlers when called on the instance that added them, which
        /// is how GetView calls it on the previous owner.
        /// </summary>
        public void RemoveEvents(View view)
        {
            using (var criteriaValueTextbox = view.FindViewById<Controls.FilterValueEditText>(Resource.Id.FilterItemValue))
            {
                criteriaValueTextbox.TextChanged -= this.OnTextChanged;
                criteriaValueTextbox.OnClicked -= this.OnFilterValueOnClicked;
            }

            using (var criteriaSwitch = view.FindViewById<Switch>(Resource.Id.FilterItemCheck))
            {
                criteriaSwitch.CheckedChange -= this.OnSwitchCheckedChange;
            }

            using (var filterItemType = view.FindViewById<Button>(Resource.Id.FilterItemType))
            {
                filterItemType.Click -= this.OnSearchTypeClick;
            }

            using (var filterItemBarcode = view.FindViewById<Button>(Resource.Id.FilterItemBarcode))
            {
                filterItemBarcode.Click -= this.OnBarcodeClick;
            }

            using (var filterItemPopup = view.FindViewById<Button>(Resource.Id.FilterItemPopup))
            {
                filterItemPopup.Click -= OnPopupButtonClick;
            }
        }

        /// <summary>
        /// Runs the view model's search type command with a null parameter.
        /// </summary>
        void OnSearchTypeClick(object sender, EventArgs e)
        {
            _Item.OnSelectSearchTypeCommand(null);
        }

        /// <summary>
        /// Turning the switch off only clears IsEnabled. Turning it on also runs the text field
        /// command and reports the item as selected.
        /// </summary>
        void OnSwitchCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            _Item.IsEnabled = e.IsChecked;
            if (e.IsChecked)
            {
                _Item.OnTextFieldCommand();
                _SetSelectedItem?.Invoke(_Item);
            }
        }

        /// <summary>
        /// Acts on the item the control passes back, which SetFilterValue gave it through
        /// SetFilterItem. The command runs before IsEnabled is set, the opposite order from the
        /// switch handler.
        /// </summary>
        void OnFilterValueOnClicked(FilterItemViewModel item)
        {
            item.OnTextFieldCommand();
            item.IsEnabled = true;
        }

        /// <summary>
        /// Every edit copies the field's whole text into FilterCriteria.
        /// </summary>
        void OnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            _Item.FilterCriteria = e.Text.ToString();
        }

        void OnBarcodeClick(object sender, EventArgs e)
        {
            _Item.OnBarcodeCommand(null);
        }

        void OnPopupButtonClick(object sender, EventArgs e)
        {
            _Item.OnPopUpCommand(null);
        }

        /// <summary>
        /// Builds a new drawable on each call: a page-colored fill with a 2-pixel stroke, red when
        /// IsError and the fixed color otherwise.
        /// </summary>
        public void ApplyFilterItemUI(View convertView)
        {
            Controls.FilterValueEditText editText = convertView.FindViewById<Controls.FilterValueEditText>(Resource.Id.FilterItemValue);
            using (var editTextDrawable = new GradientDrawable())
            {
                // Replacing the background can change the view's padding, so the four paddings are
                // saved here and restored after SetBackground.
                int l = editText.PaddingLeft;
                int p = editText.PaddingTop;
                int r = editText.PaddingRight;
                int b = editText.PaddingBottom;
                editTextDrawable.SetColor(ColorHelper.PageBackground);
                editTextDrawable.SetStroke(2, _Item.IsError ? Color.Red : Color.ParseColor("#888888"));
                editText.SetBackground(editTextDrawable);
                editText.SetPadding(l, p, r, b);
            }
        }

        /// <summary>
        /// Returns the editor only when this call moved focus to it. It returns null when the
        /// editor already had focus, so the caller can tell the two cases apart.
        /// </summary>
        public Controls.FilterValueEditText SetFocus(View convertView)
        {
            Controls.FilterValueEditText editText = convertView.FindViewById<Controls.FilterValueEditText>(Resource.Id.FilterItemValue);
            if (!editText.HasFocus)
            {
                editText.RequestFocus();

                // A zero SelectionLength keeps the caret where focus put it. SetSelection receives
                // start and end as its two arguments, so for start 2 and length 3 the range is
                // 2 to 5.
                if (_Item.SelectionLength != 0)
                {
                    editText.SetSelection(_Item.SelectionStart, _Item.SelectionStart + _Item.SelectionLength);
                }

                editText.RequestFocus();
                return editText;
            }

            return null;
        }

        /// <summary>
        /// The outer container takes the item's own color, while the inner value container always
        /// takes the window background.
        /// </summary>
        public void SetCriteriaItemBackroundColor(View convertView)
        {
            using (var filterItemLevelContainer = convertView.FindViewById<RelativeLayout>(Resource.Id.FilterItemLevelContainter))
            {
                filterItemLevelContainer.SetBackgroundColor(ColorHelper.GetColor(_Item.BackgroundColor));
            }

            using (var innerFilterPannel = convertView.FindViewById<LinearLayout>(Resource.Id.FilterItemValueContainer))
            {
                innerFilterPannel.SetBackgroundColor(ColorHelper.GetColor(NewColorArea.WindowBackground));
            }
        }

        /// <summary>
        /// Loads the popup icon from the item's path. Gone removes the button from the layout, not
        /// just from sight.
        /// </summary>
        public void SetPopupButton(View convertView, bool needEventAttach)
        {
            using (var filterItemPopup = convertView.FindViewById<Button>(Resource.Id.FilterItemPopup))
            {
                filterItemPopup.SetBackground(ImageLoader.GetIcon(_Item.PopupImagePath));
                filterItemPopup.Visibility = _Item.ShowPopUpIcon ? ViewStates.Visible : ViewStates.Gone;
                if (needEventAttach)
                {
                    filterItemPopup.Click += OnPopupButtonClick;
                }
            }
        }

        /// <summary>
        /// Same pattern as the popup button, driven by BarcodeIcon and ShowBarcodeIcon.
        /// </summary>
        public void SetBarcode(View convertView, bool needEventAttach)
        {
            using (var filterItemBarcode = convertView.FindViewById<Button>(Resource.Id.FilterItemBarcode))
            {
                filterItemBarcode.SetBackground(ImageLoader.GetIcon(_Item.BarcodeIcon));
                filterItemBarcode.Visibility = _Item.ShowBarcodeIcon ? ViewStates.Visible : ViewStates.Gone;
                if (needEventAttach)
                {
                    filterItemBarcode.Click += this.OnBarcodeClick;
                }
            }
        }

        /// <summary>
        /// Text is shown in the window foreground color when the item is enabled, and in the
        /// disabled caption color when it is not.
        /// </summary>
        public void SetFilterValue(View convertView, bool needEventAttach)
        {
            var criteriaValueTextbox = convertView.FindViewById<Controls.FilterValueEditText>(Resource.Id.FilterItemValue);
            criteriaValueTextbox.SetFilterItem(_Item);
            criteriaValueTextbox.SetTextColor(_Item.IsEnabled ? ColorHelper.GetColor(NewColorArea.WindowForeground) : ColorHelper.GetColor(NewColorArea.CardDisabledCaption));

            string filterCriteria = _Item.FilterCriteria;
            // Text is set only when it differs, so rebinding unchanged text leaves the field as it
            // is. By this point the old owner's handlers are detached and the new ones are not yet
            // attached, so SetText does not write back into either view model.
            if(criteriaValueTextbox.Text != filterCriteria)
            {
                criteriaValueTextbox.SetText(filterCriteria, TextView.BufferType.Spannable);
            }

            if (needEventAttach)
            {
                criteriaValueTextbox.TextChanged += OnTextChanged;
                criteriaValueTextbox.OnClicked += this.OnFilterValueOnClicked;
            }

            ApplyFilterItemUI(convertView);
        }

        /// <summary>
        /// The switch stays checked to match IsEnabled even when it is hidden.
        /// </summary>
        public void SetCriteriaCheckBox(View convertView, bool needEventAttach)
        {
            using (var criteriaSwitch = convertView.FindViewById<Switch>(Resource.Id.FilterItemCheck))
            {
                // Checked is set before CheckedChange is attached, so binding does not raise it.
                criteriaSwitch.Checked = _Item.IsEnabled;
                criteriaSwitch.Visibility = _Item.ShowEnabledCheckbox ? ViewStates.Visible : ViewStates.Gone;
                // The thumb is tinted with ExtraActionColor in both states; SrcAtop keeps the
                // thumb's shape while replacing its color.
                if (criteriaSwitch.Checked)
                {
                    criteriaSwitch.ThumbDrawable.SetColorFilter(ColorHelper.ExtraActionColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
                else
                {
                    criteriaSwitch.ThumbDrawable.SetColorFilter(ColorHelper.ExtraActionColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
                if (needEventAttach)
                {
                    criteriaSwitch.CheckedChange += this.OnSwitchCheckedChange;
                }
            }
        }

        public void SetSearchType(View convertView, bool needEventAttach)
        {
            using (var button = convertView.FindViewById<LinearLayout>(Resource.Id.FilterTypeContainer))
            {
                // Visibility is set on the whole container, so the button disappears with it when
                // FilterTypeVisible is false.
                button.Visibility = _Item.FilterItem.FilterTypeVisible ? ViewStates.Visible : ViewStates.Gone;
                button.SetBackgroundColor(ColorHelper.ButtonTitleBackground);
            }

            using (var filterItemType = convertView.FindViewById<Button>(Resource.Id.FilterItemType))
            {
                filterItemType.Text = FilterHelper.GetFilterTypeString(_Item.FilterSearchType);
                // A new ColorStateList is built from the shared arrays on every bind.
                filterItemType.SetTextColor(new Android.Content.Res.ColorStateList(_States, _SearchTypeColors));
                filterItemType.SetBackground(ImageLoader.LoadSelector());
                if (needEventAttach)
                    filterItemType.Click += this.OnSearchTypeClick;
            }
        }

        /// <summary>
        /// Shows the caption, the same text GetView uses as the content description.
        /// </summary>
        public void SetCriteriaItemCaption(View convertView)
        {
            using (var filterItemName = convertView.FindViewById<TextView>(Resource.Id.FilterItemName))
            {
                filterItemName.Text = _Item.FilterItem.Caption;
                filterItemName.SetTextColor(ColorHelper.WindowForeground);
            }
        }

        /// <summary>
        /// Clears only the view model and callback. Handlers stay on the views, and the _Owners
        /// entries remain until those views are rebound and RemoveEvents is called through GetView.
        /// </summary>
        public void Destroy()
        {
            _Item = null;
            _SetSelectedItem = null;
        }
    }
}
