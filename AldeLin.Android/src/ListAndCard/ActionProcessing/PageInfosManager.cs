/*
 * Tracks the info objects of pages on the navigation stack in two views. One is the pages opened
 * now, in order. The other keeps, for each stack position, a history of every info that has stood
 * there. Open, insert, remove and close keep both in step and mark the replaced infos as closed.
 * Reset uses the first info of each position's history to roll the state back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Ez a classe housolja a card es list oldalak infojat
    /// </summary>
    public class PageInfosManager
    {
        /// <summary>
        /// Opened infos by stack position. Each info's Index must equal its position, which
        /// IsOpened relies on and Remove maintains.
        /// </summary>
        private IList<PageInfo> _OpenedPageInfos;

        /// <summary>
        /// One history list per position. The last entry is the current or most recently closed
        /// info, and the first is what Reset works from.
        /// </summary>
        public IList<IList<PageInfo>> AllPageInfos { get; private set; }

        public PageInfosManager(IList<ViewModelController.PageControllerBase> controllers)
        {
            _OpenedPageInfos = new List<PageInfo>();
            AllPageInfos = new List<IList<PageInfo>>();

            for (int i = 0; i < controllers.Count; i++)
            {
                PageInfo info;

                // Position 0 always gets a plain PageInfo and synchronization pages get a
                // SyncPageInfo. Any other controller is cast to ListAndCardControllerBase.
                if (i == 0)
                {
                    info = new PageInfo(i, PageModificationType.NotModified);
                }
                else if (controllers[i] is Synchronization.SynchronizationController)
                {
                    info = new SyncPageInfo(i, PageModificationType.NotModified);
                }
                else
                {
                    var controller = (controllers[i] as ListAndCardControllerBase);
                    info = controller.GetPageInfo(i);


                    if (info is ListAndCardPageInfo)
                    {
                        // Runs after the lower positions were added, so the walk can read the
                        // cards already opened beneath it.
                        UpdateKeyInHierarchyItem(((ListAndCardPageInfo)info).HierarchyItem, i);
                    }
                }

                _OpenedPageInfos.Add(info);
                AllPageInfos.Add(new List<PageInfo>(new PageInfo[] { info }));
            }
        }

        /// <summary>
        /// Walks up the parent chain one stack level per step. When the page just below is a card,
        /// it checks that the page names agree, throwing on a mismatch, then copies the card's key
        /// into the item. Example: at level 3 it checks position 2, then the parent against
        /// position 1.
        /// </summary>
        private void UpdateKeyInHierarchyItem(ChangeLogHierarchyItem hierarchyItem, int level)
        {
            if (hierarchyItem == null)
                return;

            if (_OpenedPageInfos[level - 1] is CardPageInfo)
            {
                var cpi = (CardPageInfo)_OpenedPageInfos[level - 1];
                if (cpi.Page.Name != hierarchyItem.UnifiedCardId.PageName)
                    throw new Exception(string.Format("PageName mismatch! {0} <> {1}", cpi.Page.Name, hierarchyItem.UnifiedCardId.PageName));

                hierarchyItem.UnifiedCardId.Key = cpi.Card.Key;
            }

            UpdateKeyInHierarchyItem(hierarchyItem.ParentHierarchy, level - 1);
        }

        // A megnyitott lapok szama
        public int GetOpenedCount()
        {
            return _OpenedPageInfos.Count;
        }

        // A megnyitott lap info-ja
        public PageInfo GetOpened(int index)
        {
            return _OpenedPageInfos[index];
        }

        // Egy tagnevvel rendelkezo megnyitott lap info-ja, null, ha nincs megnyitva ilyen
        public PageInfo GetOpened(string tagName)
        {
            return _OpenedPageInfos
                .FirstOrDefault(pi => pi is ListAndCardPageInfo && ((ListAndCardPageInfo)pi).TagName == tagName);
        }

        // Az osszes megnyitott list tipusu page info
        public IEnumerable<ListPageInfo> GetOpenedLists()
        {
            return _OpenedPageInfos.Where(pi => pi is ListPageInfo).Cast<ListPageInfo>();
        }

        // A megnyitott card info-ja
        public CardPageInfo GetOpenedCard(int index)
        {
            return (CardPageInfo)GetOpened(index);
        }

        // Az osszes megnyitott card tipusu page info
        public IEnumerable<CardPageInfo> GetOpenedCards()
        {
            return _OpenedPageInfos.Where(pi => pi is CardPageInfo).Cast<CardPageInfo>();
        }

        // A megnyitott list info-ja
        public ListPageInfo GetOpenedList(int index)
        {
            return (ListPageInfo)GetOpened(index);
        }

        public bool IsOpened(PageInfo pageInfo)
        {
            // Compares references at the info's own Index. An info that was replaced at its
            // position, or one past the end, counts as not opened.
            return _OpenedPageInfos.Count > pageInfo.Index && _OpenedPageInfos[pageInfo.Index] == pageInfo;
        }

        // Bezaras
        public void Close(int fromIndex)
        {
            // Works from the top down to fromIndex and marks the latest history entry at each
            // position as closed. The history lists themselves stay.
            for (int i = this.GetOpenedCount() - 1; i >= fromIndex; i--)
            {
                this._OpenedPageInfos.RemoveAt(i);
                AllPageInfos[i].Last().SetModificationTypeToClosed();
            }
        }

        // Egy lap eltavolitasa
        public void Remove(int index)
        {
            _OpenedPageInfos.RemoveAt(index);

            for (int i = index; i < _OpenedPageInfos.Count; i++)
            {
                // Later pages move down one place, and their Index is lowered to match.
                _OpenedPageInfos[i].DecrementIndex();
            }

            AllPageInfos[index].Last().SetModificationTypeToClosed();
            // Moves each later position's latest info down into the history list below, mirroring
            // the shift. Example: removing 1 of 3 moves the current info of position 2 into the
            // history at 1.
            for (int i = index + 1; i < AllPageInfos.Count; i++)
            {
                var pi = AllPageInfos[i].Last();
                AllPageInfos[i - 1].Add(pi);
                AllPageInfos[i].Remove(pi);
            }
        }

        // Egy lap hozzaadasa
        public void Add(PageInfo pageInfo, int index)
        {
            _OpenedPageInfos.Insert(index, pageInfo);
            AddToAllPageInfos(pageInfo, index);
        }

        // Egy lap hozzaadasa a megnyitott lapok vegere
        public void Add(PageInfo pageInfo)
        {
            _OpenedPageInfos.Add(pageInfo);
            AddToAllPageInfos(pageInfo, _OpenedPageInfos.Count - 1);
        }

        private void AddToAllPageInfos(PageInfo pageInfo, int index)
        {
            // Appends one new history list when the index is at or past the end of the history.
            if (AllPageInfos.Count <= index)
            {
                AllPageInfos.Add(new List<PageInfo>());
            }

            AllPageInfos[index].Add(pageInfo);
        }

        // Az osszes page info visszaadasa
        public IList<IList<PageInfo>> GetAll()
        {
            return this.AllPageInfos;
        }

        // A megnyitot cardok page info-inkat adja vissza csak
        public IList<PageInfo> GetAllOpened()
        {
            return this._OpenedPageInfos;
        }

        // Egy megnyitott card indexet adja vissza. 1-tol kezdodik. Nem talalhato eseten -1.
        public int GetOpenedIndex(string tagName)
        {
            // Skips position 0, whose plain PageInfo would not pass the cast to
            // ListAndCardPageInfo.
            for (int i = 1; i < _OpenedPageInfos.Count; i++)
            {
                var pi = (ListAndCardPageInfo)_OpenedPageInfos[i];
                if (pi.TagName == tagName)
                {
                    return i;
                }
            }

            return -1;
        }

        // A torteneteket es a helyzetet a kezdeti allapotra all
        public void Reset()
        {
            // Runs from the top down, so deleting an added position does not shift positions still
            // to be visited. Position 0 is never touched.
            for (int i = AllPageInfos.Count - 1; i > 0; i--)
            {
                var pis = AllPageInfos[i];
                // The first history entry decides the action. Unmodified is skipped and modified
                // is reset. Closed is reset, marked modified and left as the only entry. Added
                // removes the whole position.
                var pi = pis[0];

                if (pi.ModificationType == PageModificationType.NotModified)
                    continue;

                if (pi.ModificationType == PageModificationType.Modified)
                {
                    if (pi is ListAndCardPageInfo)
                    {
                        ListAndCardPageInfo lcpi = (ListAndCardPageInfo)pi;
                        lcpi.Reset();
                    }
                }
                else if (pi.ModificationType == PageModificationType.Closed)
                {
                    if (pi is ListAndCardPageInfo)
                    {
                        ListAndCardPageInfo lcpi = (ListAndCardPageInfo)pi;
                        lcpi.Reset();
                    }

                    pi.SetModificationTypeToModified();
                    pis.Clear();
                    pis.Add(pi);
                }
                else if (pi.ModificationType == PageModificationType.Added)
                {
                    this.AllPageInfos.RemoveAt(i);
                }
            }
        }
    }
}
