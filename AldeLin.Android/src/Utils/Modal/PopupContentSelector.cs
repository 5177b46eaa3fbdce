/*
 * Picks how a modal's content is displayed. Message boxes get MessageBoxTemplate, a camera barcode
 * scanner gets FullScreenTemplate, and any other content gets PopupTemplate.
 */
using Xamarin.Forms;
using AldeLin.Resources;

namespace AldeLin.Utils.Modal
{
    public class PopupContentSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item selects no template.
            if (item == null)
            {
                return null;
            }
            else
            {
                var modalViewModelItem = item as ModalViewModel;
                // IsMessageBox is tested before the content type, so a message box whose content
                // is a scanner still gets MessageBoxTemplate.
                if (modalViewModelItem.IsMessageBox)
                {
                    return this.MessageBoxTemplate;
                }
                else if (modalViewModelItem.Content is Barcode.CameraBarcodeScannerViewModel)
                {
                    return this.FullScreenTemplate;
                }
                else
                {
                    return this.PopupTemplate;
                }
            }
        }

        public DataTemplate FullScreenTemplate { get; set; }

        public DataTemplate MessageBoxTemplate { get; set; }
        
        public DataTemplate PopupTemplate { get; set; }
        
        public DataTemplate LockViewTemplate { get; set; }
    }
}
