using System.Collections.Generic;
using AldeLin.Database;
using AldeLin.Model.Configuration;
using AldeLin.Offline;

namespace AldeLin.Card
{
    /// <summary>
    /// Options for Load. Either Page or PageName is set by the public constructors; Load uses Page
    /// when present and otherwise looks up PageName.
    /// </summary>
    public class CardLoadParam
    {
        /// <summary>
        /// FillRelatedVisibleValues defaults to true; CallOnOpenFunction and NotDeletedOnly default
        /// to false.
        /// </summary>
        protected CardLoadParam(OfflineCardId cardId)
        {
            FillRelatedVisibleValues = true;
            CardId = cardId;
        }

        public CardLoadParam(Page page, OfflineCardId cardId)
            : this(cardId)
        {
            Page = page;  
        }

        public CardLoadParam(string pageName, OfflineCardId cardId)
            : this(cardId)
        {
            PageName = pageName;
        }

        public IProgressView ProgressView { get; set; }
        public Page Page { get; private set; }
        public string PageName { get; private set; }
        public OfflineCardId CardId { get; private set; }
        public bool CallOnOpenFunction { get; set; }
        public bool FillRelatedVisibleValues { get; set; }

        /// <summary>
        /// Useful when a locally deleted card is viewed, is used in case of hampered cards
        /// </summary>
        public bool NotDeletedOnly { get; set; }
        public IList<Card> ParentCards { get; set; }
        public ChangeLogHierarchyItem ParentHierarchy { get; set; }
        /// <summary>
        /// If not null IDatabaseManager, the param specifies method Load from which 
        /// database must be used to load card
        /// </summary>
        public IDatabaseManager DbManager { get; set; }
    }
}
