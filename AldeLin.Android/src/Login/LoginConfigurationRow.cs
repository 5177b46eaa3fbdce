/*
 * Row model for a list of login configuration names. The selected row's name is drawn in the dark
 * color and the others in black, and rows are deletable unless set otherwise.
 */
using AldeLin.Utils.ListViewController;
using AldeLin.ViewModelController;

namespace AldeLin.Login
{
    public class LoginConfigurationRow
    {
        public LoginConfigurationRow()
        {
            IsDeletable = true;
        }

        public MNColor NameColor
        {
            get
            {
                if (!IsSelected)
                    return new MNColor(MNColorType.Black);
                else
                    return new MNColor(MNColorType.Dark);
            }
        }

        public string Name { get; set; }
        public bool IsDeletable { get; set; }
        public bool IsSelected { get; set; }
    }
}
