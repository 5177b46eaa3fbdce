/*
 * Shows a modal popup menu and turns the user's pick into a callback. ShowReal creates a
 * ModalMenu, stores the owner, rect and callback in a dictionary keyed by that menu, and hooks its
 * close and key events. On close, a picked group with a number of items other than one is shown
 * again as a new menu at the same rect. Any other pick is reported by its Id, and the entry is
 * removed. Key ups map to global shortcuts when shortcuts are enabled.
 */
using System.Collections.Generic;
using AldeLin.ViewModelController;
using AldeLin.Shortcut;
using System.Windows.Forms;
using System;

namespace AldeLin.Utils.ModalMenu
{
    internal class ModalMenuHandler : ModalMenuHandlerBase
    {
        /// <summary>
        /// The menu shown most recently; key handling and CloseReal act only on it.
        /// </summary>
        private ModalMenu _View;
        /// <summary>
        /// One entry per open menu, so a submenu opened from OnClosed gets its own entry while the
        /// parent's entry is still being handled.
        /// </summary>
        private Dictionary<ModalMenu, MenuInfo> _MenuInfos = new Dictionary<ModalMenu, MenuInfo>();
        private bool _IsShortcutEnabled;

        class MenuInfo
        {
            public object Owner { get; set; }
            public MNMenuItem CurrentMenuItem { get; set; }
            public MNRect Rect { get; set; }
            public Action<string> MenuButtonPressed { get; set; }
        }

        protected override void ShowReal(IList<MNMenuItem> menuItems, Action<string> menuButtonPressed, object owner, MNRect rect, string title, Action canceled)
        {
            // Reset for each menu; it stays false when there is no session.
            _IsShortcutEnabled = false;
            if (SessionManager.Instance != null)
            {
                _IsShortcutEnabled = SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled;
            }
            _View = new ModalMenu();
            // The selection callback only records the item. It writes into the entry of whichever
            // menu is in _View when it fires, and that entry is added a few lines below.
            _View.Show(rect, menuItems, menuItem => _MenuInfos[_View].CurrentMenuItem = menuItem, _IsShortcutEnabled);

            _View.Closed += OnClosed;
            _MenuInfos[_View] = new MenuInfo { Owner = owner, Rect = rect, MenuButtonPressed = menuButtonPressed };
            // KeyPreview lets the form see keys before its child controls, so shortcuts work
            // whatever control has focus.
            _View.KeyPreview = true;
            _View.KeyUp += OnKeyUp;
            _View.KeyDown += OnKeyDown;

            _View.Show();
        }

        void OnClosed(object sender, object e)
        {
            Trace.LogError("OnPopUpClosed: called");
            ((ModalMenu)sender).Closed -= OnClosed;
            ((ModalMenu)sender).KeyUp -= OnKeyUp;
            ((ModalMenu)sender).KeyDown -= OnKeyDown;

            // The entry was added in ShowReal right after the menu was created; handlers are
            // detached above so this menu cannot raise them again.
            var info = _MenuInfos[(ModalMenu)sender];
            try
            {
                if (info.CurrentMenuItem != null)
                {
                    // A group with exactly one item goes to the else branch and reports the
                    // group's own Id, not the Id of its item.
                    if (info.CurrentMenuItem is MNMenuItemGroup && (info.CurrentMenuItem as MNMenuItemGroup).Items.Count != 1)
                    {
                        Trace.LogError("OnPopUp: group");
                        // Passes the group's items back to Show with the same callback, owner and
                        // rect; no title or cancel action is passed.
                        Show(((MNMenuItemGroup)info.CurrentMenuItem).Items, info.MenuButtonPressed, info.Owner, info.Rect);
                    }
                    else
                    {
                        info.MenuButtonPressed(info.CurrentMenuItem.Id);
                    }
                }
            }
            finally
            {
                // Runs even if the callback throws, so a closed menu's entry does not stay in the
                // dictionary.
                info.MenuButtonPressed = null;
                _MenuInfos.Remove((ModalMenu)sender);
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = OnKeyDown(e.KeyValue);
        }

        void OnKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = OnKeyUp(e.KeyValue);
        }

        public override bool OnKeyDown(int key)
        {
            // Every key down is marked handled, so the menu's controls do not get key presses.
            return true;
        }

        public override bool OnKeyUp(int key)
        {
            var settingsMngr = AldeLin.SessionManager.Instance;
            // With shortcuts off, key ups are not handled and pass on normally.
            if (!_IsShortcutEnabled)
            {
                return false;
            }
            GlobalShortcut? globalShortcut = null;
            if (settingsMngr != null)
            {
                globalShortcut = settingsMngr.ShortcutSettingsManager.GetGlobal(key);
            }
            // Keys with no global shortcut, or with a shortcut other than these four, return
            // false.
            if (globalShortcut.HasValue)
            {
                switch (globalShortcut)
                {
                    case GlobalShortcut.Down:
                        _View.MoveFocus(true);
                        return true;
                    case GlobalShortcut.Up:
                        _View.MoveFocus(false);
                        return true;
                    case GlobalShortcut.Ok:
                        _View.PressMenuItem();
                        return true;
                    case GlobalShortcut.Cancel:
                        // Cancel destroys the view. If that closes it, OnClosed finds no current
                        // item and reports nothing.
                        _View.Destroy();
                        return true;
                }
            }
            return false;
        }

        public override void CloseReal()
        {
            // Does nothing if no menu has been shown yet.
            if (_View != null)
            {
                _View.Destroy();
            }
        }
    }
}
