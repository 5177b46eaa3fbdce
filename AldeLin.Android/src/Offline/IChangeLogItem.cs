/*
 * Generic change-log entry contract. ModifiedValues holds items of type T, and page, card id and
 * type are settable. The two status checks are read-only.
 */
using AldeLin.Model;
using AldeLin.Net.EventArgs;
using AldeLin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.MainDB;

namespace AldeLin.Offline
{
	public interface IChangeLogItem<T>
	{
		IList<T> ModifiedValues { get; set; }
		string PageName { get; set; }
		OfflineCardId CardId { get; set; }
		CLType Type { get; set; }
		bool IsStatusSynchronized { get; }
		bool IsStatusDismissed { get; }
	}
}
