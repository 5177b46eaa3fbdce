/*
 * Holds the inputs of CardDownloader.Load(CardLoadParam), which reads one card by offline id from
 * a local database. The page is given either directly or by name, and both public constructors go
 * through the protected one, which sets the id and turns FillRelatedVisibleValues on.
 */
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using System.Collections.Generic;

namespace AldeLin.Card
{
	public class CardLoadParam
	{
		protected CardLoadParam(OfflineCardId cardId)
		{
			FillRelatedVisibleValues = true;
			CardId = cardId;
		}

		public CardLoadParam(Page page, OfflineCardId cardId) : this(cardId)
		{
			Page = page;
		}

		public CardLoadParam(string pageName, OfflineCardId cardId) : this(cardId)
		{
			PageName = pageName;
		}

		public IProgressView ProgressView { get; set; }

		public Page Page { get; private set; }

		public string PageName { get; private set; }

		public OfflineCardId CardId { get; private set; }

		public bool CallOnOpenFunction { get; set; }

		public bool FillRelatedVisibleValues { get; set; }

		public bool NotDeletedOnly { get; set; }

		public IList<Card> ParentCards { get; set; }

		public ChangeLogHierarchyItem ParentHierarchy { get; set; }

		/// <summary>
		/// When null, Load uses the session's DatabaseManager.
		/// </summary>
		public IDatabaseManager DbManager { get; set; }
	}
}
