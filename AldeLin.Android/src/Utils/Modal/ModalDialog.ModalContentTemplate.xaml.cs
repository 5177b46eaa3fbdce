/*
 * Builds, for the ModalDialog popup page, the data template that wraps a modal's content. A grid
 * sized from the bound MaxWidth and MaxHeight hosts a ContentControl. Its binding context is the
 * bound Content, and its template is the resource keyed ModalContentSelector. The lookup checks
 * the page's own resources before the application's.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AldeLin.Utils.Modal
{
    public partial class ModalDialog : PopupPage, ICloseableDialog
    {
        private DataTemplate CreateModalContentTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Both paths resolve against the binding context of each created item, so the
                // bound object supplies the size limits.
                grid.SetBinding(VisualElement.WidthRequestProperty, "MaxWidth");
                grid.SetBinding(VisualElement.HeightRequestProperty, "MaxHeight");

                var content = new ContentControl();
                content.SetBinding(BindableObject.BindingContextProperty, "Content");
                // The lookup runs each time the template creates content, and ContentTemplate
                // becomes null if neither dictionary has the key.
                content.ContentTemplate = FindTemplateResource("ModalContentSelector");
                content.VerticalOptions = LayoutOptions.FillAndExpand;
                content.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid.Children.Add(content);

                return grid;
            });
        }

        private DataTemplate FindTemplateResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                // A value under the key that is not a DataTemplate yields null here rather than
                // falling through to the application resources.
                return value as DataTemplate;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as DataTemplate;
            }
            return null;
        }
    }
}
