/*
 * Background sync state plus cancel and listener contracts. The listener gets progress text during
 * a run, then one finish call carrying the change-log items, a cancelled flag and any exception.
 */
using AldeLin.Android;
using AldeLin.Resources;
using System.Collections.Generic;
using AldeLin.Utils;
using System;
using AldeLin.ViewModelController;
using AldeLin.Offline;
using AldeLin.MainDB;

namespace AldeLin.Synchronization
{
	/// <summary>
	/// Running is 0, so an unset BSState reads as Running, not Stopped.
	/// </summary>
	public enum BSState { Running, RunningInProgress, Stopped };

	public interface ICancelable
	{
		void Cancel();
	}

	public interface IBackgroundSynchListener
	{
		void OnProgress(string progressText);
		void OnFinished(IList<VisibleChangeLogItem> changeLogItems, bool cancelled, Exception ex);
	}
}
