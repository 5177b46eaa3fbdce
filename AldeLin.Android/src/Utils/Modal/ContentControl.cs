/*
 * Builds this view's child from a template selector once both a template and a binding context
 * exist. A change to either one can trigger the build, but content is only created while Content
 * is still null, so later changes keep the first view.
 */
using Sharpnado.Presentation.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AldeLin.Utils.Modal
{
	public class ContentControl : ContentView
	{
		public DataTemplate ContentTemplate
		{
			get { return (DataTemplate) GetValue(ContentTemplateProperty); }
			set { SetValue(ContentTemplateProperty, value); }
		}

		public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create("ContentTemplate",
			typeof (DataTemplate), typeof (ContentControl), null, defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnContentTemplateChanged);

		private static void OnContentTemplateChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			if (((ContentControl) bindable).BindingContext != null)
				BindContent(bindable);
		}

		private static void BindContent(BindableObject bindable)
		{
			ContentControl cc = (ContentControl) bindable;
			// The cast requires ContentTemplate to hold a DataTemplateSelector or null; the
			// selector picks a template from the current binding context.
			DataTemplateSelector dts = (DataTemplateSelector) cc.ContentTemplate;
			if (dts != null)
				if (cc.Content == null)
				{
					cc.Content = (View) dts.SelectTemplate(cc.BindingContext, cc).CreateContent();
				}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			BindContent(this);
		}
	}
}
