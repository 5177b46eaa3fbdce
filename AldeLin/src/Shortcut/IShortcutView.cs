/*
 * Shortcut editor: Init shows the global, list, card and card-global shortcut lists, and add or
 * remove clicks report the affected ShortcutItem through SetAddOrRemoveShortcutClicked.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Shortcut
{
    public interface IShortcutView : IViewBase
    {
        void Init(
            string localTitle,
            List<ShortcutItem> globalShortcuts,
            List<ShortcutItem> listShortcuts,
            List<ShortcutItem> cardShortcuts,
            List<ShortcutItem> cardGlobalShortcut,
            bool isCard,
            string addImagePath,
            string deleteImagePath);

        void SetAddOrRemoveShortcutClicked(Action<ShortcutItem> shortcutAction);
    }
}
