/*
 * Holds one entry of the configuration list. Rows start out deletable, and NameColor shows the
 * selected row's name in the highlight colour instead of the page foreground.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Login
{
    public class LoginConfigurationRow
    {
        public string Name { get; set; }
        public bool IsDeletable { get; set; }
        public bool IsSelected { get; set; }
        public LoginConfigurationRow()
        {
            IsDeletable = true;
        }
        public MNColor NameColor
        {
            get
            {
                if (!IsSelected)
                {
                    return new MNColor(MNColorType.PageForeground);
                }
                return new MNColor(MNColorType.HighlightBackground);
            }
        }
    }
}
