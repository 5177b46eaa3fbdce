/*
 * Keeps an in-memory map of favorites keyed by id, read from and written back to an XML file whose
 * path comes from the file helper given to Load. Load must run before Save or SaveXml, because
 * only Load sets the path they write to. Add and Remove change only memory and notify registered
 * listeners, so callers call Save to persist. Name checks and listings keep only favorites whose
 * page, found in the session configuration, fits the requested offline type.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AldeLin.List.Filter;
using AldeLin.Utils;
using AldeLin.Model.Configuration;

namespace AldeLin.Favorite
{
    public class FavoritesManager
    {
        public const string FILE_NAME_PREFIX = "FavoritesConfiguredBy";
        public const string FILE_NAME = "_MN_Favorites.xml";

        private Dictionary<FavoriteId, FavoriteItem> _Favorites;
        /// <summary>
        /// Highest id value seen so far. Load does not reset it, so ids keep rising across reloads.
        /// </summary>
        private int _MaxId;
        private string _FilePath;
        
        private System.Action<FavoriteItem>  _OnFavoriteAdded;
        private System.Action<FavoriteItem>  _OnFavoriteRemoved;
        
        public Dictionary<FavoriteId, FavoriteItem> Favorites
        {
            get { return _Favorites; }
        }

        public FavoritesManager()
        {
            _Favorites = new Dictionary<FavoriteId, FavoriteItem>();
        }

        public void AddFavoriteAddedListener(System.Action<FavoriteItem> delFavoriteAdded)
        {
            _OnFavoriteAdded += delFavoriteAdded;
        }
        
        public void RemoveFavoriteAddedListener(System.Action<FavoriteItem> delFavoriteAdded)
        {
            _OnFavoriteAdded -= delFavoriteAdded;
        }
        
        public void AddFavoriteRemovedListener(System.Action<FavoriteItem> delFavoriteRemoved)
        {
            _OnFavoriteRemoved += delFavoriteRemoved;
        }
        
        public void RemoveFavoriteRemovedListener(System.Action<FavoriteItem> delFavoriteRemoved)
        {
            _OnFavoriteRemoved -= delFavoriteRemoved;
        }

        public void Load(IFileHelper fileHelper)
        {
            _Favorites.Clear();

            _FilePath = fileHelper.GetFavoritesFilePathInLoginConfigDir();
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                using (Stream s = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
                {
                    // An empty file leaves the map empty after the Clear above.
                    if (s.Length == 0)
                        return;

                    FavoritesXml xml = FavoritesXml.ReadFrom(s);

                    foreach (FavoriteItem f in xml.Favorites)
                    {
                        // If the file repeats an id, the later entry replaces the earlier one.
                        _Favorites[f.Id] = f;
                        _MaxId = System.Math.Max(_MaxId, f.Id.Value);
                    }
                }
            }
        }

        public void Save()
        {
            var xml = new FavoritesXml();
            xml.Favorites = _Favorites.Values.ToList();
            SaveXml(xml);
        }
        
        public void SaveXml(FavoritesXml xml)
        {
            using (Stream s = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                xml.WriteTo(s);
            }
        }

        public FavoriteId Add(string name, Page page, FavoriteItem.FavoriteType type, IList<ListFilterCriteria> filterCriterias, PageOfflineType pageOfflineType)
        {
            return Add(name, page.Name, type, filterCriterias, pageOfflineType);
        }

        public FavoriteId Add(string name, string pageName, FavoriteItem.FavoriteType type, 
                              IList<ListFilterCriteria> filterCriterias, PageOfflineType pageOfflineType, 
                              bool checkExisting = true)
        {
            // The name check ignores case and looks only at favorites matching pageOfflineType.
            // Passing false skips it, which allows duplicate names.
            if (checkExisting && Exists(name, pageOfflineType))
                throw new FavoriteExistsException();

            // With ids 3 and 7 loaded, the new id is 8. Ids freed by Remove are never reused.
            int idVal = _MaxId + 1;
            var id = new FavoriteId(idVal);

            // ToList stores a separate copy, so later changes to the caller's list do not reach
            // the favorite.
            var f = new FavoriteItem(id, name, pageName, type, filterCriterias.ToList());
            _Favorites[id] = f;
            
            _MaxId = idVal;
            
            // Listeners run after the item is in the map, so they can already find it through Get.
            if (_OnFavoriteAdded != null)
                _OnFavoriteAdded(f);
            
            return id;
        }
        
        public FavoriteItem Get(FavoriteId id)
        {
            if (!_Favorites.ContainsKey(id))
                return null;

            return _Favorites[id];
        }

        public IEnumerable<FavoriteItem> GetAll(PageOfflineType pageOfflineType)
        {
            // The query is deferred: it reads the map and the configuration each time it is
            // enumerated, not when GetAll is called.
            return from item in _Favorites.Values
                   where IsOnlineTypeMatched(item.PageName, pageOfflineType)
                   orderby item.Name
                   select item;
        }

        public void Remove(FavoriteId id)
        {
            // Removing an unknown id does nothing and notifies no one.
            if (!_Favorites.ContainsKey(id))
                return;

            FavoriteItem item = _Favorites[id];
            
            _Favorites.Remove(id);
    
            if (_OnFavoriteRemoved != null)
                _OnFavoriteRemoved(item);
        }

        public bool Exists(string name, PageOfflineType pageOfflineType)
        {
            return _Favorites.Values.Any(f => f.Name.ToLower() == name.ToLower() && IsOnlineTypeMatched(f.PageName, pageOfflineType));
        }

        private static bool IsOnlineTypeMatched(string pageName, PageOfflineType pageOfflineType)
        {
            var page = SessionManager.Instance.Configuration.GetPageByName(pageName);
            // A favorite whose page is missing from the configuration never matches, not even for
            // All.
            if (page == null)
                return false;
            if (pageOfflineType == PageOfflineType.All)
                return true;
            // Report pages count only as online. They match OnlineOnly whatever IsOffline says and
            // never match OfflineOnly.
            return (page.IsOffline && pageOfflineType == PageOfflineType.OfflineOnly && !page.IsReportPage) ||
                   (!page.IsOffline && pageOfflineType == PageOfflineType.OnlineOnly && !page.IsReportPage) ||
                   (pageOfflineType == PageOfflineType.OnlineOnly && page.IsReportPage);
        }
    }
}
