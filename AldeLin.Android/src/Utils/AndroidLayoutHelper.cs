/*
 * Recolors the thumbs of a view's built-in scrollbars by reaching into private framework members
 * with Java reflection. A solid rectangle in the highlight background color is set as both the
 * vertical and the horizontal thumb of the view's scrollbar drawable.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Java.Lang.Reflect;
using AldeLin.Utils.UI;
using System;

namespace AldeLin.Utils
{
    public static class AndroidLayoutHelper
    {
        /// <summary>
        /// Apply cusom MN scrollbar style to Android Scrollbar object, things that are changed:
        /// scrollbar thumb color
        /// </summary>
        public static void ApplyCustomScrollbar(Android.Views.View scrollbar)
        {

            //need a new drawable each time
            GradientDrawable drawable = new GradientDrawable
                (GradientDrawable.Orientation.TopBottom, new int[] { (int)ColorHelper.HighlightBackground, (int)ColorHelper.HighlightBackground });
            drawable.SetShape(ShapeType.Rectangle);

            try
            {
                // The path runs from View.mScrollCache to a cache object, then to its scrollBar
                // field, which holds the drawable that paints the bars. Both fields are private,
                // so Accessible must be set before each Get.
                Java.Lang.Class viewClass = Java.Lang.Class.FromType(typeof(Android.Views.View));
                Field mScrollCache = viewClass.GetDeclaredField("mScrollCache");
                mScrollCache.Accessible = true;

                Java.Lang.Object scrollabilityCache = mScrollCache.Get(scrollbar);
                Field fieldScrollBar = scrollabilityCache.Class.GetDeclaredField("scrollBar");

                fieldScrollBar.Accessible = true;
                Java.Lang.Object scrollBar = fieldScrollBar.Get(scrollabilityCache);
                Java.Lang.Class drawableClass = Java.Lang.Class.FromType(typeof(Android.Graphics.Drawables.Drawable));

                // Both setters take a Drawable parameter, so the lookup must pass the Drawable
                // class or GetDeclaredMethod finds no match.
                Method method1 = scrollBar.Class.GetDeclaredMethod("setVerticalThumbDrawable", drawableClass);
                Method method2 = scrollBar.Class.GetDeclaredMethod("setHorizontalThumbDrawable", drawableClass);

                method1.Accessible = true;
                method2.Accessible = true;
                method1.Invoke(scrollBar, drawable);
                method2.Invoke(scrollBar, drawable);
            }
            catch (Exception)
            {
                // Any failure only logs, and the scrollbar keeps its default look. Examples are a
                // framework without these private members, or a view whose scroll cache is null.
                Trace.LogError("setVerticalThumbDrawable or setHorizontalThumbDrawable failed.");
            }
           
        }
    }
}
