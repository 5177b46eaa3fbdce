/*
 * Replaces the stock Xamarin.Forms picker popup on Android with an AlertDialog that holds a
 * NumberPicker wheel, tinted with the app's button color. OnElementChanged tints the control and
 * subscribes Control_Click, and Dispose unsubscribes it. Each click builds a fresh dialog from the
 * element's Items and marks the element focused while the dialog is open. On OK, the chosen index
 * is written back through the element controller before focus is cleared. _Dialog holds the dialog
 * only while it is shown.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Widget.NumberPicker;
using Orientation = Android.Widget.Orientation;

namespace AldeLin.Renderer
{
    public class CustomPickerRenderer : PickerRenderer
    {
        Android.Graphics.Color _Color;
        AlertDialog _Dialog;

        /// <summary>
        /// Element is cast to IElementController so that bindable properties can be set from the
        /// renderer side through SetValueFromRenderer.
        /// </summary>
        IElementController ElementController => Element;

        public CustomPickerRenderer(Context context)
            : base(context)
        {
            _Color = ColorHelper.ButtonTitleBackground;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // Wiring happens only on the first attach, so the Click handler is not added again
            // when an element is replaced.
            if (e.NewElement == null || e.OldElement != null)
                return;

            if (Control != null)
            {
                Control.Click += Control_Click;
                // BackgroundTintList exists only from API 21 (Lollipop); older versions get the
                // same color through a color filter on the background drawable.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Control.BackgroundTintList = ColorStateList.ValueOf(_Color);
                }
                else
                {
                    Control.Background.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Control may already be null here, so it is checked before the handler is removed.
            if (Control != null)
                Control.Click -= Control_Click;
            base.Dispose(disposing);
        }

        void Control_Click(object sender, EventArgs e)
        {
            var model = Element;

            NumberPicker picker = new NumberPicker(Context);

            // With no items the wheel keeps its default range, and the dialog still opens. For
            // example, items A, B and C give MinValue 0, MaxValue 2 and those labels in order.
            if (model.Items != null && model.Items.Any())
            {
                picker.MaxValue = model.Items.Count - 1;
                picker.MinValue = 0;
                picker.SetDisplayedValues(model.Items.ToArray());
                picker.WrapSelectorWheel = false;
                // BlockDescendants keeps the wheel's inner text field from taking focus, so values
                // are picked by scrolling rather than typing.
                picker.DescendantFocusability = Android.Views.DescendantFocusability.BlockDescendants;
                picker.Value = model.SelectedIndex;
            }

            LinearLayout layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            layout.AddView(picker);

            ElementController.SetValueFromRenderer(VisualElement.IsFocusedProperty, true);

            var builder = new AlertDialog.Builder(Context);
            builder.SetView(layout);
            builder.SetTitle(model.Title ?? "");
            builder.SetNegativeButton(Strings.CANCEL_BUTTON_TEXT, (s, a) =>
            {
                ElementController.SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
                Control?.ClearFocus();
                _Dialog = null;
            });
            builder.SetPositiveButton(Strings.OK_BUTTON_TEXT, (s, a) =>
            {
                // The index is written first so that Element.SelectedIndex, read below, already
                // holds the new value.
                ElementController.SetValueFromRenderer(Picker.SelectedIndexProperty, picker.Value);

                if (Element != null)
                {
                    // The text is set only for a non-empty list and an index of 0 or more, so a -1
                    // index never reaches the Items lookup.
                    if ((model.Items as System.Collections.Generic.ICollection<string>).Count > 0 &&
                        Element.SelectedIndex >= 0)
                    {
                        Control.Text = model.Items[Element.SelectedIndex];
                    }

                    ElementController.SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
                    Control?.ClearFocus();
                }
                _Dialog = null;
            });
            _Dialog = builder.Create();
            // Dismissal by the back key or a tap outside also reaches this handler, so focus is
            // cleared however the dialog closes.
            _Dialog.DismissEvent += (ssender, args) =>
            {
                ElementController?.SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
            };
            _Dialog.Show();

            // AlertDialog creates its buttons only once it is shown, so the text colors are
            // applied after Show.
            _Dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(_Color);
            _Dialog.GetButton((int)DialogButtonType.Negative).SetTextColor(_Color);
        }
    }
}
