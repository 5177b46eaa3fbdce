/*
 * Declares a help view initialised with its type, images and card-specific toolbar items.
 */
using System.Collections.Generic;

namespace AldeLin.Help
{
    public interface IHelpView : IViewBase
    {
        void Init(HelpType type, HelpImagePathes imagePathes, string cardSpecificToolbarItemsTitle, IEnumerable<HelpToolbarItem> cardSpecificToolbarItems);
    }
}
