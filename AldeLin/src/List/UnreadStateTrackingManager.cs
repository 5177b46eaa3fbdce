using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using System.Xml.Linq;

namespace AldeLin.List
{
    /// <summary>
    /// Keeps which records of the pages with read-state tracking the user has read (per card
    /// page, by card key) and the unread count of their list pages. The read records are stored
    /// in the folder of the login configuration.
    /// </summary>
    public class UnreadStateTrackingManager
    {
        public class SetToReadResult
        {
            public bool IsReadChanged { get; set; }
            public bool IsUnreadCountOfCurrentListChanged { get; set; }
            public UnreadCountResult UnreadCountResultOfCurrentList { get; set; }
        }

        private readonly IFileHelper _FileHelper;
        private readonly object _Lock = new object();
        private Dictionary<string, HashSet<string>> _ReadKeysByPage = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, int> _UnreadCountByListPage = new Dictionary<string, int>();

        public UnreadStateTrackingManager(IFileHelper fileHelper)
        {
            _FileHelper = fileHelper;
        }

        #region Configuration

        public static bool IsUnreadStateTrackingEnabled(Page cardPage)
        {
            return cardPage != null && MNPlatform.Inst.PlatformBehavior.IsReadStateTrackingSupported && cardPage.IsReadStateTrackingEnabled;
        }

        public static bool IsUnreadStateTrackingEnabledForList(Page listPage, bool isLookup)
        {
            return !isLookup && listPage != null && IsUnreadStateTrackingEnabled(listPage.RelatedPage);
        }

        public static IList<Page> GetListPagesOfCardPage(Page cardPage)
        {
            if (!IsUnreadStateTrackingEnabled(cardPage) || SessionManager.Instance.Configuration == null)
                return null;
            return SessionManager.Instance.Configuration.Pages
                .Where(p => p.RelatedPage != null && p.RelatedPage.Name == cardPage.Name && p != cardPage).ToList();
        }

        /// <summary>
        /// The home page shows the count of a main list (one in the menu) that tracks read state.
        /// </summary>
        public bool IsUnreadStateTrackingEnabledForHomeItem(Page listPage, Favorite.FavoriteId favoriteId)
        {
            return favoriteId == null && listPage.DisplayInMenu && IsUnreadStateTrackingEnabledForList(listPage, false);
        }

        #endregion

        #region Read state

        public void Load()
        {
            lock (_Lock)
            {
                string path = GetFilePath();
                _ReadKeysByPage = new Dictionary<string, HashSet<string>>();
                if (path == null || !MNPlatform.Inst.SystemFileHelper.IsFileExists(path))
                    return;
                try
                {
                    XDocument stored;
                    using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.Read))
                        stored = XDocument.Load(stream);
                    foreach (XElement page in stored.Root.Elements("Page"))
                        _ReadKeysByPage[(string)page.Attribute("Name")] = new HashSet<string>(page.Elements("Card").Select(c => c.Value));
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }
            }
        }

        private void Save()
        {
            string path = GetFilePath();
            if (path == null)
                return;
            var stored = new XDocument(new XElement("ReadCards", _ReadKeysByPage.Select(kvp =>
                new XElement("Page", new XAttribute("Name", kvp.Key), kvp.Value.Select(key => new XElement("Card", key))))));
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
                stored.Save(stream);
        }

        /// <summary>
        /// The read records are kept in the login configuration's folder (_MN_UnreadTracking.xml).
        /// </summary>
        private string GetFilePath()
        {
            return _FileHelper == null ? null : _FileHelper.GetReadCardIdentifiersFilePathInLoginConfigDir();
        }

        private static string GetCardId(Card.Card card)
        {
            return string.Join("\u0001", card.GetKeys());
        }

        public bool IsRead(Card.Card card)
        {
            lock (_Lock)
            {
                HashSet<string> keys;
                return _ReadKeysByPage.TryGetValue(card.Page.Name, out keys) && keys.Contains(GetCardId(card));
            }
        }

        /// <summary>
        /// Returns null when the card's page does not track read state; otherwise whether the state
        /// changed and the new unread count of the list the card belongs to.
        /// </summary>
        public SetToReadResult SetToReadByCard(bool isRead, Card.Card card, ChangeLogHierarchyItem hierarchyItem,
            SetToReadExistingChangeType existingChangeType)
        {
            if (!IsUnreadStateTrackingEnabled(card.Page) || !card.KeyFilled)
                return null;

            bool changed;
            lock (_Lock)
            {
                HashSet<string> keys;
                if (!_ReadKeysByPage.TryGetValue(card.Page.Name, out keys))
                    _ReadKeysByPage[card.Page.Name] = keys = new HashSet<string>();
                changed = isRead ? keys.Add(GetCardId(card)) : keys.Remove(GetCardId(card));

                // A card created here is new for the others but read by its creator.
                if (existingChangeType == SetToReadExistingChangeType.Created && !isRead)
                    changed = keys.Add(GetCardId(card)) || changed;
                if (changed)
                    Save();
            }

            var result = new SetToReadResult { IsReadChanged = changed };
            // the list of the card: the one its hierarchy names, else the card page's list whose count is kept
            Page listPage = hierarchyItem != null && hierarchyItem.ListPageName != null
                ? SessionManager.Instance.Configuration.Pages.FirstOrDefault(p => p.Name == hierarchyItem.ListPageName)
                : GetListPagesOfCardPage(card.Page)?.FirstOrDefault(p => _UnreadCountByListPage.ContainsKey(p.Name));
            if (listPage != null && changed)
            {
                int count;
                lock (_Lock)
                {
                    if (_UnreadCountByListPage.TryGetValue(listPage.Name, out count))
                    {
                        count = Math.Max(0, count + (isRead ? -1 : 1));
                        _UnreadCountByListPage[listPage.Name] = count;
                        result.IsUnreadCountOfCurrentListChanged = true;
                        result.UnreadCountResultOfCurrentList = new UnreadCountResult { UnreadCount = count };
                    }
                }
            }
            return result;
        }

        public void RemoveReadByDeletion(Card.Card card, ChangeLogHierarchyItem hierarchyItem)
        {
            lock (_Lock)
            {
                HashSet<string> keys;
                if (_ReadKeysByPage.TryGetValue(card.Page.Name, out keys) && keys.Remove(GetCardId(card)))
                    Save();
            }
        }

        #endregion

        #region Unread counts

        public int GetUnreadCount(Page listPage)
        {
            lock (_Lock)
            {
                int count;
                return _UnreadCountByListPage.TryGetValue(listPage.Name, out count) ? count : 0;
            }
        }

        public void StoreUnreadCount(Page listPage, int count)
        {
            lock (_Lock)
                _UnreadCountByListPage[listPage.Name] = count;
        }

        public int CalculateUnreadCount(Page listPage, IList<ListItem> listItems)
        {
            int count = listItems.Count(li => li.IsRead == false);
            StoreUnreadCount(listPage, count);
            return count;
        }

        public Dictionary<Page, UnreadCountResult> CalculateAndStoreUnreadCountForOnlineMainLists(Configuration configuration,
            CurrentConnectionMode currentConnectionMode)
        {
            return CalculateAndStoreUnreadCount(configuration.Pages.Where(p => !p.IsOffline), false);
        }

        public Dictionary<Page, UnreadCountResult> CalculateAndStoreUnreadCountForOfflineMainLists(IEnumerable<Page> offlinePages,
            Configuration configuration, CurrentConnectionMode currentConnectionMode)
        {
            return CalculateAndStoreUnreadCount(offlinePages, true);
        }

        /// <summary>
        /// Loads the records of every main list shown with a count on home and counts the ones
        /// not read yet. A list that fails to load keeps its old count.
        /// </summary>
        private Dictionary<Page, UnreadCountResult> CalculateAndStoreUnreadCount(IEnumerable<Page> pages, bool isOffline)
        {
            var result = new Dictionary<Page, UnreadCountResult>();
            foreach (Page listPage in pages.Where(p => IsUnreadStateTrackingEnabledForHomeItem(p, null)))
            {
                try
                {
                    IList<ListItem> items = new ListDownloader().LoadOrDownload(new ListDownloadParam(listPage) { IsConnectedOffline = isOffline });
                    int count = items.Count(li => !IsRead(CardCreator.CreateCard(listPage.RelatedPage, li)));
                    StoreUnreadCount(listPage, count);
                    result[listPage] = new UnreadCountResult { UnreadCount = count };
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }
            }
            return result;
        }

        #endregion
    }
}
