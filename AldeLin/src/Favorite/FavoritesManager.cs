/*
 * Keeps the user's favorites in memory, keyed by id, and persists them to an XML file in the login
 * configuration directory. Load must run before Save, because it sets the path Save writes to; it
 * clears the in-memory set and refills it from the file. Add and Remove change only memory and
 * notify registered listeners, so changes reach disk only when Save is called. Lookups filter
 * favorites by whether their page is offline, online or a report page in the given configuration.
 */
using AldeLin.List.Filter;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AldeLin.Resources.Strings;

namespace AldeLin.Favorite
{
    public class FavoritesManager
    {
        public const string FILE_NAME_PREFIX = "FavoritesConfiguredBy";
        public const string FILE_NAME = "_MN_Favorites.xml";
        private Dictionary<FavoriteId, FavoriteItem> _Favorites;
        /// <summary>
        /// Highest id seen from loading or adding; new ids are one above it, so ids freed by Remove
        /// are not handed out again.
        /// </summary>
        private int _MaxId;
        private string _FilePath;
        private Action<FavoriteItem> _OnFavoriteAdded;
        private Action<FavoriteItem> _OnFavoriteRemoved;

        public Dictionary<FavoriteId, FavoriteItem> Favorites
        {
            get { return _Favorites; }
        }

        public FavoritesManager()
        {
            _Favorites = new Dictionary<FavoriteId, FavoriteItem>();
        }

        public void AddFavoriteAddedListener(Action<FavoriteItem> delFavoriteAdded)
        {
            this._OnFavoriteAdded += delFavoriteAdded;
        }

        public void RemoveFavoriteAddedListener(Action<FavoriteItem> delFavoriteAdded)
        {
            this._OnFavoriteAdded -= delFavoriteAdded;
        }

        public void AddFavoriteRemovedListener(Action<FavoriteItem> delFavoriteRemoved)
        {
            this._OnFavoriteRemoved += delFavoriteRemoved;
        }

        public void RemoveFavoriteRemovedListener(Action<FavoriteItem> delFavoriteRemoved)
        {
            this._OnFavoriteRemoved -= delFavoriteRemoved;
        }

        public void Load(IFileHelper fileHelper)
        {
            _Favorites.Clear();
            _FilePath = fileHelper.GetFavoritesFilePathInLoginConfigDir();
            // A missing or empty file leaves the set empty, but the path is already stored so Save
            // can still write there later.
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                return;
            }
            using (var fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath,MNFileAccess.Read))
            {
                if (fileStream.Length == 0)
                {
                    return;
                }
                var xml = FavoritesXml.ReadFrom(fileStream);
                foreach (var favoriteItem in xml.Favorites)
                {
                    _Favorites[favoriteItem.Id] = favoriteItem;
                    _MaxId = Math.Max(_MaxId, favoriteItem.Id.Value);
                }
            }
        }

        public void Save()
        {
            var fileXml = new FavoritesXml();
            fileXml.Favorites = _Favorites.Values.ToList();
            SaveXml(fileXml);
        }

        public void SaveXml(FavoritesXml xml)
        {
            using (var fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath,MNFileAccess.WriteNew))
            {
                xml.WriteTo(fileStream);
            }
        }

        public FavoriteId Add(string name, Page page, FavoriteItem.FavoriteType type, IList<ListFilterCriteria> filterCriterias, PageOfflineType pageOfflineType, bool isMapMode)
        {
            // Adding through a Page always checks for an existing favorite with the same name
            // first.
            return this.Add(name, page.Name, type, filterCriterias, pageOfflineType, true, isMapMode);
        }

        public FavoriteId Add(string name, string pageName, FavoriteItem.FavoriteType type, IList<ListFilterCriteria> filterCriterias, PageOfflineType pageOfflineType, bool checkExisting, bool isMapMode)
        {
            // The duplicate check ignores case and only looks at favorites whose page matches the
            // offline type in the session's current configuration.
            if (checkExisting && Exists(name, pageOfflineType, SessionManager.Instance.Configuration))
            {
                throw new FavoriteExistsException();
            }
            // If the loaded ids are 3 and 7, _MaxId is 7 and the new favorite gets id 8.
            var favoriteId = _MaxId + 1;
            var id = new FavoriteId(favoriteId);
            var item = new FavoriteItem(id, name, pageName, type, filterCriterias.ToList());
            if (isMapMode)
            {
                item.ListViewType = ListViewType.Map;
            }
            _Favorites[id] = item;
            _MaxId = favoriteId;
            // Listeners run after the item is stored, so it can already be found through Get.
            if (_OnFavoriteAdded != null)
            {
                _OnFavoriteAdded(item);
            }
            return id;
        }

        /// <summary>
        /// Gets Favorite or returns null
        /// </summary>
        /// <param name="id">FavoriteId</param>
        /// <returns>Favorite or null</returns>
        public FavoriteItem Get(FavoriteId id)
        {
            if (!_Favorites.ContainsKey(id))
            {
                return null;
            }
            return _Favorites[id];
        }

        public IEnumerable<FavoriteItem> GetAll(PageOfflineType pageOfflineType, Configuration configuration)
        {
            // Favorites whose page is not in the configuration are left out; the rest are ordered
            // by name.
            return _Favorites.Values.Where(item => IsOnlineTypeMatched(item.PageName, pageOfflineType, configuration)).OrderBy(item => item.Name);
        }

        public void Remove(FavoriteId id)
        {
            if (!_Favorites.ContainsKey(id))
            {
                return;
            }
            var item = _Favorites[id];
            _Favorites.Remove(id);
            // Listeners get the removed item, which is no longer in the dictionary.
            if (_OnFavoriteRemoved != null)
            {
                _OnFavoriteRemoved(item);
            }
        }

        public bool Exists(string name, PageOfflineType pageOfflineType, Configuration configuration)
        {
            return _Favorites.Values.Any(f => f.Name.ToLower() == name.ToLower() && IsOnlineTypeMatched(f.PageName, pageOfflineType, configuration));
        }

        /// <summary>
        /// A favorite whose page is unknown to the configuration never matches, and All matches
        /// every known page. For OfflineOnly, offline non-report pages match; for any other type,
        /// non-offline non-report pages match, and ReportOnly also matches report pages.
        /// </summary>
        private static bool IsOnlineTypeMatched(string pageName, PageOfflineType pageOfflineType, Configuration configuration)
        {
            var page = configuration.GetPageByName(pageName);
            if (page == null)
            {
                return false;
            }
            if (pageOfflineType == PageOfflineType.All)
            {
                return true;
            }
            var isOffline = page.IsOffline == (pageOfflineType == PageOfflineType.OfflineOnly) && !page.IsReportPage;
            var isReport = pageOfflineType == PageOfflineType.ReportOnly && page.IsReportPage;
            return isOffline || isReport;
        }
    }
}
