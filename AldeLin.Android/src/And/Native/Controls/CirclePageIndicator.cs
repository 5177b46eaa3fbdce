/*
 * Receives page-position updates from the horizontal fragment scroller; both methods have empty
 * bodies, so these calls change nothing.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AldeLin.Utils;
using Android.Views.Animations;

namespace AldeLin.And.Native.Controls
{
    public class CirclePageIndicator
    {
        internal void SetCurrentItem2(int v)
        {
        }

        internal void SetVisiblePagesCount(int v)
        {
        }
    }
}
