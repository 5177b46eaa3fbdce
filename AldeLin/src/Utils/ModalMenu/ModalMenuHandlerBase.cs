/*
 * Shows and closes a context menu and keeps IsDisplayed in step for the platform subclass. The
 * Show overloads fill in a null title and cancel callback, log the whole item tree, mark the menu
 * displayed and hand off to ShowReal. A selection goes through CallMenuButtonPressed, which clears
 * the flag before running the callback. Close calls CloseReal and then clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.ModalMenu
{
    public abstract class ModalMenuHandlerBase
    {
        /// <summary>
        /// Stored for subclasses; SetGroupSignImagePath is virtual so they can react when it
        /// changes.
        /// </summary>
        protected String _GroupSignImagePath;
        public bool IsDisplayed { get; protected set; }

        public void Show(IList<MNMenuItem> menuItems, Action<String> menuButtonPressed, object owner, MNRect rect)
        {
            Show(menuItems, menuButtonPressed, owner, rect, null, null);
        }

        public void Show(IList<MNMenuItem> menuItems, Action<String> menuButtonPressed, object owner, MNRect rect, Action canceled)
        {
            Show(menuItems, menuButtonPressed, owner, rect, null, canceled);
        }

        public void Show(IList<MNMenuItem> menuItems, Action<String> menuButtonPressed, object owner, MNRect rect,
            string title)
        {
            Show(menuItems, menuButtonPressed, owner, rect, title, null);
        }

        public void Show(IList<MNMenuItem> menuItems, Action<String> menuButtonPressed, object owner, MNRect rect,
            string title, Action canceled)
        {
            StringBuilder sb = new StringBuilder();
            CollectMenuItemsLog(menuItems, 0, sb);
            // IsDisplayed is logged before it is set, which shows whether a menu was already open.
            Trace.LogInfo("[::] Show context menu, title = {0}\n{1}IsDisplayed = {2}",
                new[] {title == null ? "" : title, sb.ToString(), this.IsDisplayed.ToString()});

            this.IsDisplayed = true;
            ShowReal(menuItems, menuButtonPressed, owner, rect, title, canceled);
        }

        protected abstract void ShowReal(IList<MNMenuItem> menuItems, Action<String> menuButtonPressed, object owner,
            MNRect rect, string title, Action canceled);

        public virtual void SetGroupSignImagePath(string path)
        {
            _GroupSignImagePath = path;
        }

        /// <summary>
        /// Indents two spaces per level plus one and recurses into group items; a top item "Edit"
        /// with id "e" logs as "  Edit - e", and its children get four spaces.
        /// </summary>
        private void CollectMenuItemsLog(IList<MNMenuItem> menuItems, int level, StringBuilder log)
        {
            foreach (MNMenuItem item in menuItems)
            {
                for (int i = 0; i < level + 1; i++)
                {
                    log.Append("  ");
                }
                log.Append(item.Title);
                if (!string.IsNullOrEmpty(item.Id))
                {
                    log.AppendFormat(" - {0}", item.Id);
                }
                log.AppendLine();
                if (item is MNMenuItemGroup)
                {
                    CollectMenuItemsLog(((MNMenuItemGroup)item).Items, level+1, log);
                }
            }
        }

        /// <summary>
        /// Clears IsDisplayed before the callback, so a callback that opens another menu sees the
        /// first one closed and its Show sets the flag again.
        /// </summary>
        protected void CallMenuButtonPressed(Action<String> menuButtonPressed, String menuId)
        {
            Trace.LogInfo("[::] Context menu selected: " + menuId);
            IsDisplayed = false;
            menuButtonPressed(menuId);
        }

        public abstract bool OnKeyDown(int key);

        public abstract bool OnKeyUp(int key);

        public abstract void CloseReal();

        /// <summary>
        /// The flag is cleared only after CloseReal returns.
        /// </summary>
        public void Close()
        {
            CloseReal();
            this.IsDisplayed = false;
        }
    }
}
