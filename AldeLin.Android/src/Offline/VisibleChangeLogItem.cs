/*
 * Change-log status and error codes with explicit values starting at 1. Because no member is 0, a
 * default-initialised variable of either enum matches no named member.
 */
using AldeLin.Utils;
using ExCSS;
using AldeLin.Card;
using AldeLin.MainDB;
using AldeLin.Model;
using AldeLin.Resources;
using AldeLin.Infrastructure;
using AldeLin.Settings;
using AldeLin.Model.Card;
using AldeLin.Synchronization;
using Android.Content;
using Android.Hardware;

namespace AldeLin.Offline
{
	public enum CLStatus
	{
		/// <summary>
		/// Each ...Server status is five above its local counterpart, for example Synchronized 2
		/// and SynchronizedServer 7, or SynchError 4 and SynchErrorServer 9.
		/// </summary>
		NotSynchronized = 1,
		Synchronized = 2,
		SynchDismissed = 3,
		SynchError = 4,
		SynchWarning = 5,
		NotSynchronizedServer = 6,
		SynchronizedServer = 7,
		SynchDismissedServer = 8,
		SynchErrorServer = 9,
		SynchWarningServer = 10
	}

	public enum CLErrorType
	{
		/// <summary>
		/// NoError is 1, not 0, so a zero value is not "no error".
		/// </summary>
		NoError = 1,
		NotSpecified = 2,
		OtherUserHasModified = 3,
		Deleted = 4
	}
}
