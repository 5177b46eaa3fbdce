/*
 * Converts a map of theme colours into Xamarin.Forms colours and reads the extra-action colour
 * from ThemeManager. SetColors is virtual, so subclasses can extend the conversion.
 */
using AldeLin.Converter;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AldeLin.Utils
{
    public class ColorHelperBase
    {
        public Dictionary<NewColorArea, Color> XamarinColors { get; private set; }

        public virtual void SetColors(Dictionary<NewColorArea, AldeLin.ViewModelController.MNColor> colors)
        {
            // Each call builds a new map, so colours from an earlier call are dropped. Keys cannot
            // repeat because the source is itself a dictionary.
            XamarinColors = new Dictionary<NewColorArea, Color>();
            foreach (KeyValuePair<NewColorArea, AldeLin.ViewModelController.MNColor> item in colors)
            {
                XamarinColors.Add(item.Key, MNColorToColorConverter.GetColorFromMNThemeColor(item.Value));
            }
        }

        protected static Color GetExtraActionColor()
        {
            ViewModelController.MNColor c = ThemeManager.Instance.GetExtraActionColor();

            return Color.FromRgba(c.R, c.G, c.B, c.A);
        }
    }
}
