using AldeLin.ViewModelController;

namespace AldeLin.Help
{
    public class HelpToolbarItem
    {
        /// <summary>
        /// Builds a new color on each read, following the current IsEnabled value.
        /// </summary>
        public MNColor FontColor => new MNColor(IsEnabled ? MNColorType.FunctionbarFont : MNColorType.FunctionbarFontDisabled);

        public string Title { get; set; }
        public string SubMenus { get; set; }
        public string ImageNameOrPath { get; set; }
        /// <summary>
        /// Only this assembly can enable or disable the item.
        /// </summary>
        public bool IsEnabled { get; internal set; }
    }
}
