// Stand-in for Rg.Plugins.Popup's PopupNavigation: keeps the stack of shown popups (the last one is on top)
// and runs each page's appearing/disappearing calls and animation hooks as it is pushed or removed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Rg.Popup.Interfaces;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> _Instance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => _Instance.Value;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> _PopupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _PopupStack;

        /// <summary>
        /// This only records the page and runs its hooks. The library also adds the page to the
        /// platform's window, which this stub never does.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_PopupStack)
            {
                if (_PopupStack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _PopupStack.Add(page);
            }
            page.PreparingAnimation(animate);
            page.SendAppearing();
            await page.AppearingAnimation(animate);
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_PopupStack)
            {
                top = _PopupStack.LastOrDefault();
            }
            if (top == null)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(top, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_PopupStack)
            {
                if (!_PopupStack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            await page.DisappearingAnimation(animate);
            page.SendDisappearing();
            page.DisposingAnimation(animate);
            lock (_PopupStack)
            {
                _PopupStack.Remove(page);
            }
        }
    }
}
