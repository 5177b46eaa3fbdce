/*
 * Holds a filter's name and default flag; the default filter's name is shown in the first-line
 * color and all others in black.
 */
using AldeLin.ViewModelController;

namespace AldeLin.List.Filter
{    
    public class FilterListItem
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }

        public MNColor NameColor
        {
            get
            {
                if (!IsDefault)
                    return new MNColor(MNColorType.Black);
                else
                    return new MNColor(MNColorType.FirstLine);
            }
        }
    }
}
