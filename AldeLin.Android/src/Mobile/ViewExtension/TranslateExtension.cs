using Xamarin.Forms;
using AldeLin.Localization;
using System;
using System.Text;
using Xamarin.Forms.Xaml;

// Namespace for TranslateExtension on Xamarin View controls.
namespace Mobile.ViewExtension
{
    /// <summary>
    /// Class used to translate the following Text value into the current language used on the device.
    /// </summary>
    /// <example>
    /// Translate="1234"
    ///</example>

    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        static ResourceContainer _resourceContainer;

        public TranslateExtension()
        {
            // The container is static but every new extension instance replaces it, so all
            // instances share whichever was built last.
            _resourceContainer = new ResourceContainer();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }

            // A missing key falls back to the raw Text, so an untranslated key shows as the key
            // itself.
            string lkm = _resourceContainer.GetString(Text);
            if (lkm == null)
            {
                lkm = Text;
            }

            return lkm;
        }
    }
}
