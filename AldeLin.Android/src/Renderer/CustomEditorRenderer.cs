using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace AldeLin.Renderer
{
    /// <summary>
    /// The app's base for Editor renderers: the Android EditText that shows an Editor; SelectableLabelRenderer
    /// turns it into selectable, read-only text.
    /// </summary>
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }
    }
}
