/*
 * Declares an internal class with no members, state or behavior.
 */
using Android.Content;
using Android.Views.InputMethods;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Runtime;


namespace AldeLin.And.Native.Controls
{
    internal class ClearableEditText
    {
    }
}
