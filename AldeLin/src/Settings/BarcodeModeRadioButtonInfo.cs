/*
 * Holds the display state of one reader-mode radio button: its title, visibility and configuration
 * flags.
 */
namespace AldeLin.Settings
{
    public class BarcodeModeRadioButtonInfo
    {
        public string Title { get; set; }
        public bool IsVisible { get; set; }
        public bool IsConfigurable { get; set; }
        public bool IsConfigurationEnabled { get; set; }
    }
}
