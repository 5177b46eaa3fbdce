/*
 * Links the view to its HtmlViewModel once a binding context is set. When the model raises
 * OnDestroy, the view clears its binding context and its content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HtmlView : ContentView
	{
		public HtmlView()
		{
			InitializeComponent();

			BindingContextChanged += HtmlViewBindingContextChanged;
		}

		private void HtmlViewBindingContextChanged(object sender, System.EventArgs e)
		{
			// The handler removes itself first, so only the first context change subscribes to
			// OnDestroy. A later context is not hooked.
			BindingContextChanged -= HtmlViewBindingContextChanged;
			if (BindingContext != null)
			{
				((HtmlViewModel)BindingContext).OnDestroy += OnDestroy;
			}
		}

		private void OnDestroy()
		{
			if (BindingContext != null)
			{
				((HtmlViewModel)BindingContext).OnDestroy -= OnDestroy;
			}
			Destroy();
		}

		private void Destroy()
		{
			BindingContext = null;
			Content = null;
		}
	}
}
