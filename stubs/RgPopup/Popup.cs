// Stand-in for Rg.Plugins.Popup's Android entry points: Popup.SendBackPressed hands the back key to the
// top popup, and pops it unless the page keeps it.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static partial class Popup
    {
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePageAsync(popup);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
