/*
 * Extends a text entry so its cursor position and selection length can be bound as ordinary
 * bindable properties, kept in step in both directions. Values coming from a binding are pushed
 * into CursorPosition and SelectionLength. Changes made in the UI are written back through the
 * PropertyChanged handler, and the _ChangeFromUI flag marks such a write-back so the changing
 * callback consumes it instead of pushing it into the control again. On Samsung devices with
 * IsNumeric set, each text change that does not parse as a number in the current culture has its
 * decimal separator swapped to that culture's separator.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using System.ComponentModel;

namespace AldeLin.Controls.SelectionBindingEntry
{
    public class SelectionBindingEntry : Entry
    {
        public String EntryName { get; set; }
        /**
         * Bindable Property Selection Start
         **/
        public static BindableProperty BindableSelectionStartProperty = BindableProperty.Create(
            propertyName: "BindableSelectionStart",
            returnType: typeof(int),
            declaringType: typeof(SelectionBindingEntry),
             defaultValue: 0,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: null,
             propertyChanging: OnBindableSelectionStartChanged);
        public int BindableSelectionStart
        {
            get { return (int)GetValue(BindableSelectionStartProperty); }
            set { SetValue(BindableSelectionStartProperty, value); }
        }

        /**
         * Bindable Property Selection Length
         **/
        public static BindableProperty BindableSelectionLengthProperty = BindableProperty.Create(
            propertyName: "BindableSelectionLength",
            returnType: typeof(int),
            declaringType: typeof(SelectionBindingEntry),
            defaultValue: 0,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: null,
            propertyChanging: OnBindableSelectionLengthChanged);

        public int BindableSelectionLength
        {
            get { return (int)GetValue(BindableSelectionLengthProperty); }
            set { SetValue(BindableSelectionLengthProperty, value); }
        }

        /// <summary>
        /// Runs as a propertyChanging callback, before the new value is stored. If the write came
        /// from the UI sync it only resets the flag; otherwise it moves the cursor.
        /// </summary>
        private static void OnBindableSelectionStartChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            var entry = bindable as SelectionBindingEntry;
            if (!entry._ChangeFromUI)
            {
                entry.CursorPosition = (int)newValue;
            }
            else
            {
                entry._ChangeFromUI = false;
            }
        }
        /// <summary>
        /// Same scheme as the start callback, applied to the selection length.
        /// </summary>
        private static void OnBindableSelectionLengthChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            var entry = bindable as SelectionBindingEntry;
            if (!entry._ChangeFromUI)
            {
                entry.SelectionLength = (int)newValue;
            }

            else
            {
                entry._ChangeFromUI = false;
            }
        }

        /// <summary>
        /// Set just before a UI-driven write to a bindable selection property and cleared by that
        /// property's changing callback.
        /// </summary>
        private bool _ChangeFromUI = false;
        private bool IsSamsung => DeviceInfo.Manufacturer != null &&
            DeviceInfo.Manufacturer.ToLower().Contains("samsung");
        public bool IsNumeric = false;
        /// <summary>
        /// Only when both conditions hold does the constructor route text changes to
        /// EditorTextChanged.
        /// </summary>
        public bool IsSamsungAndNumeric => IsNumeric && IsSamsung;

        public SelectionBindingEntry()
        {
            PropertyChanged += SelectionBindingEntry_PropertyChanged;
            TextChanged += (sender, o) =>
            {
                if (o.NewTextValue != null)
                {
                    if (IsSamsungAndNumeric)
                        EditorTextChanged(sender, o);
                }
            };
        }

        void EditorTextChanged(object sender,TextChangedEventArgs e)
        {

            // Returns early on text that already parses with a sign and a decimal point allowed.
            // This also ends the loop that starts when the replaced Text raises TextChanged again.
            if (double.TryParse(e.NewTextValue, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out double dParse)) return;
            // Example: in a culture that uses a comma separator, "3.5" fails to parse because
            // group separators are not allowed. It becomes "3,5", and that new text then parses
            // and returns.
            var divierSwap = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "." ? "," : ".";
            (sender as SelectionBindingEntry).Text  = e.NewTextValue.Replace(divierSwap, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }


        private void SelectionBindingEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            //test for cursor position change
            if (e.PropertyName == "CursorPosition" || e.PropertyName == "SelectionLength")
            {
                //CursorPosition changed
                if (BindableSelectionStart != CursorPosition)
                {
                    // The flag is set before the write so the propertyChanging callback does not
                    // echo CursorPosition back into the control.
                    _ChangeFromUI = true;
                    BindableSelectionStart = CursorPosition;
                }

                // Selection length is synced when CursorPosition or SelectionLength changes.
                if (BindableSelectionLength != SelectionLength)
                {
                    _ChangeFromUI = true;
                    BindableSelectionLength = SelectionLength;
                }

            }
        }
    }
}
