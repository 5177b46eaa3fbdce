/*
 * Listeners for two flows. Sync reports progress per item, then finish, failure or cancel. Upload
 * reports progress, finish or failure, each carrying a refreshPossible flag, plus a separate
 * status refresh result.
 */
using AldeLin.Pages;
using AldeLin.Infrastructure;
using AldeLin.Shortcut;
using AldeLin.Utils;

namespace AldeLin.Synchronization
{
	public interface ISynchResultListener
	{
		/// <summary>
		/// noItemsToSynch lets a finish with nothing to send be told apart from a finish after
		/// work.
		/// </summary>
		void OnSynchFinished(bool noItemsToSynch);
		void OnSynchFailed(VisibleChangeLogItem changeLogItem, System.Exception ex);
		void OnSynchFailedUnknown(System.Exception ex);
		/// <summary>
		/// index and count give the item's position in the run. The function call return value is
		/// passed through as a string.
		/// </summary>
		void OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count);
		void OnChangeLogItemsChanged(bool refresh, bool force);
		void OnSynchCancelled();
	}

	public interface IUploadResultListener
	{
		void OnUploadFinished(bool somethingUploaded, bool refreshPossible);
		void OnUploadFailed(VisibleChangeLogItem changeLogItem, System.Exception ex, bool refreshPossible);
		void OnUploadFailedUnknown(System.Exception ex);
		/// <summary>
		/// firstItemInChunk marks where the current upload chunk starts, alongside the item's index
		/// and the total count.
		/// </summary>
		void OnUploadProgress(VisibleChangeLogItem changeLogItem, int index, int count, int firstItemInChunk);
		void OnStatusRefreshFinished(System.Exception ex, bool refresh);
	}
}
