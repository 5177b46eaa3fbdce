/*
 * Callbacks a sync page raises toward its host for refresh, close, reopen, settings, logout and
 * action-starter creation. Menu clicks are inherited.
 */
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Printer;

namespace AldeLin.Synchronization
{
	public interface ISynchActionListener : IMenuActionListener
	{
		void OnSyncRefreshFinished();
		void OnSyncClosed();
		void OnSyncCloseReopened();
		void OnSyncShowSetting();
		PageActionStarter CreatePageActionStarter();
		void OnSyncLogout();
	}
}
