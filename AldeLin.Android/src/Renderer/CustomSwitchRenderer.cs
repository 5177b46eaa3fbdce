/*
 * Tints the native Android switch's track and thumb with one color, kept in _Color. The color
 * starts as ColorHelper.ExtraActionColor. For the switch whose AutomationId is
 * "_MessageBoxSwitch", the element's ThumbColor replaces it, and it is re-read from ColorHelper
 * when OnColor changes. OnElementChanged applies the tint and subscribes OnCheckedChange, which
 * re-tints the thumb and copies the checked state back to IsToggled. Dispose removes that
 * subscription.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AldeLin.Utils.UI;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AldeLin.Renderer
{
    public class CustomSwitchRenderer : SwitchRenderer
    {
        Android.Graphics.Color _Color;

        public CustomSwitchRenderer(Context context)
            : base(context)
        {
            _Color = ColorHelper.ExtraActionColor;
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
                Control.CheckedChange -= OnCheckedChange;
            base.Dispose(disposing);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The element's own OnColor value is not used; the color comes from ColorHelper.
            // Nothing is redrawn when its red, green and blue match the current color, and alpha
            // is not compared.
            if (e.PropertyName == Xamarin.Forms.Switch.OnColorProperty.PropertyName)
            {
                Android.Graphics.Color c = ColorHelper.ExtraActionColor;
                if (_Color.R == c.R && _Color.G == c.G && _Color.B == c.B)
                    return;

                _Color = c;

                if (Control != null)
                {
                    Control.TrackDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                    if (Control.Checked)
                    {
                        Control.ThumbDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                    }
                    else
                    {
                        Control.ThumbDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                    }
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            // Only this one AutomationId takes its color from the element; every other switch
            // keeps the ColorHelper color set in the constructor.
            if (e.NewElement != null && e.NewElement.AutomationId == "_MessageBoxSwitch")
            {
                _Color = e.NewElement.ThumbColor.ToAndroid();
            }

            if (Control != null)
            {
                Control.TrackDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                if (Control.Checked)
                {
                    Control.ThumbDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
                }
                Control.CheckedChange += OnCheckedChange;
            }
        }

        void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (Control.Checked)
            {
                Control.ThumbDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
            }
            else
            {
                Control.ThumbDrawable.SetColorFilter(_Color, PorterDuff.Mode.SrcAtop);
            }
            // Writing IsToggled keeps the Forms element in step with taps on the native control.
            Element.IsToggled = Control.Checked;
        }
    }
}
