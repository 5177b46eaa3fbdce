/*
 * Shortcut scopes and commands, plus the shortcut editor view. The page and shortcut scope enums
 * differ: ShortcutType adds CardField, and the list scope is spelled SynchronizationList in one
 * and SyncList in the other. The view shows the items it is given and reports add or remove
 * through a callback.
 */
using System;
using System.Collections.Generic;
using AldeLin.Utils;
using AldeLin.Pages;
using AldeLin.List;
using AldeLin.List.Sort;
using AldeLin.List.Filter;
using AldeLin.Printer;
using AldeLin.List.Layout;
using AldeLin.Android;
using AldeLin.List.Search;
using AldeLin.Infrastructure;
using AldeLin.ViewModelController;
using AldeLin.Model.Sort;
using AldeLin.Controls;

namespace AldeLin.Shortcut
{
	public enum ShortcutPageType { Global, List, Card, SynchronizationList }
	public enum ShortcutType { Global, List, Card, CardField, SyncList }
	public enum SynchronizationListShortcut { PendingOnly, Synchronize, DismissAll, StatusRefresh, UploadForAdmin }

	public interface IShortcutView : IViewBase
	{
		/// <summary>
		/// Four separate lists arrive, including card-global shortcuts apart from plain card ones.
		/// isCard tells the view whether it was opened from a card.
		/// </summary>
		void Init(
			string localTitle, 
			List<ShortcutItem> globalShortcuts, 
			List<ShortcutItem> listShortcuts, 
			List<ShortcutItem> cardShortcuts, 
			List<ShortcutItem> cardGlobalShortcut, 
			bool isCard);
		/// <summary>
		/// Both adding and removing go through this one callback, which is passed the affected
		/// ShortcutItem.
		/// </summary>
		void SetAddOrRemoveShortcutClicked(Action<ShortcutItem> shortcutAction);
	}
}
