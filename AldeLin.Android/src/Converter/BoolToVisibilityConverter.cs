namespace AldeLin.Converter
{
    using Android.Views;

    /// <summary>
    /// Taken from: https://forums.xamarin.com/discussion/17142/data-binding-visibility
    /// </summary>
    public class BoolToVisibilityConverter
    {
        /// <summary>
        /// False maps to Gone, not Invisible, so the view takes no layout space.
        /// </summary>
        public static ViewStates Convert(bool value)
        {
            // Input: true/false
            // Output: taken from http://xamarin.github.io/monodroid-samples/Views/Visibility/
            return value ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
