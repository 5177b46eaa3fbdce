/*
 * Gives Xamarin.Forms sliders on Android a custom thumb image, loaded from the Slider drawable
 * resource whenever the element changes and a native control exists.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using AldeLin.List;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AldeLin.Renderer
{
	public class CustomSliderRenderer : SliderRenderer
	{
        public CustomSliderRenderer(Context context) : base(context)
		{
		}

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
                Control.SetThumb(ImageLoader.LoadResourceImage(Resource.Drawable.Slider));
        }

    }
}
