/*
 * Keeps two views of the page stack built from the controllers, where each level equals a position
 * in the controller list. _OpenedPageInfos holds the pages open now. AllPageInfos holds, per
 * level, every page info seen in the action, with the latest entry last. Close, Remove, Clear and
 * Add keep both in step. Reset walks AllPageInfos to put levels back after an action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard.ActionProcessing
{
  public class PageInfosManager
  {
    #region Data members

    /// <summary>
    ///  index 0: HomePage
    ///  index 1..n: element are 1-1 list of the opened list/card pages: Most 1 element, except the very last list, i.e - list with add/modify card on listitem - which may have 2 elements
    /// </summary>
    public IList<IList<PageInfo>> AllPageInfos { get; private set; }

    /// <summary>
    /// Position equals PageInfo.Index; level 0 is the home page.
    /// </summary>
    IList<PageInfo> _OpenedPageInfos = null;

    #endregion

    #region Construction

    public PageInfosManager(IList<PageControllerBase> controllers)
    {
      AllPageInfos = CollectPageInfos(controllers, out _OpenedPageInfos);
    }

    public static List<IList<PageInfo>> CollectPageInfos(IList<PageControllerBase> controllers, out IList<PageInfo> openedPageInfos)
    {
      List<IList<PageInfo>> allPages = new List<IList<PageInfo>>();
      openedPageInfos = new List<PageInfo>();

      int level = 0;
      foreach (PageControllerBase controller in controllers)
      {
        PageInfo pageInfo = controller.GetPageInfo(level);

        if (pageInfo is ListAndCardPageInfo)
        {
          // A hierarchy item's parent chain is filled with the keys of the cards opened at the
          // levels above it.
          UpdateKeyInHierarchyItem(((ListAndCardPageInfo)pageInfo).HierarchyItem, level, openedPageInfos);
        }

        openedPageInfos.Add(pageInfo);
        allPages.Add(new List<PageInfo>(new PageInfo[] { pageInfo }));

        ++level;
      }

      return allPages;
    }

    private static void UpdateKeyInHierarchyItem(ChangeLogHierarchyItem hierarchyItem, int level, IList<PageInfo> openedPageInfos)
    {
      if (hierarchyItem == null)
        return;
      
      // Each step reads the page one level up and recurses with the parent hierarchy item until
      // that item is null. A non-card page at that level is skipped, but the walk still continues.
      if (openedPageInfos[level - 1 /*skip home page*/] is CardPageInfo)
      {
          CardPageInfo cardPageInfo = (CardPageInfo)openedPageInfos[level - 1 /*skip home page*/];
          // A page-name mismatch between the opened card and the hierarchy entry throws instead of
          // writing a wrong key.
          if (cardPageInfo.Page.Name != hierarchyItem.UnifiedCardId.PageName)
            throw new Exception(String.Format("PageName mismatch! {0} <> {1}", cardPageInfo.Page.Name, hierarchyItem.UnifiedCardId.PageName));

          hierarchyItem.UnifiedCardId.Key = cardPageInfo.Card.Key;
      }

      UpdateKeyInHierarchyItem(hierarchyItem.ParentHierarchy, level - 1, openedPageInfos);
    }


    #endregion

    #region Public functions

    public int GetOpenedCount()
    {
      return _OpenedPageInfos.Count;
    }

    public PageInfo GetOpened(int index)
    {
      return _OpenedPageInfos[index];
    }

    public PageInfo GetOpened(string tagName)
    {
      return _OpenedPageInfos.FirstOrDefault(pi => pi is ListAndCardPageInfo && ((ListAndCardPageInfo)pi).TagName == tagName);
    }

    public IEnumerable<ListPageInfo> GetOpenedLists()
    {
      return _OpenedPageInfos.Where(pi => pi is ListPageInfo).Cast<ListPageInfo>();
    }

    public CardPageInfo GetOpenedCard(int index)
    {
      return (CardPageInfo)GetOpened(index);
    }

    public IEnumerable<CardPageInfo> GetOpenedCards()
    {
      return _OpenedPageInfos.Where(pi => pi is CardPageInfo).Cast<CardPageInfo>();
    }

    public ListPageInfo GetOpenedList(int index)
    {
      return (ListPageInfo)GetOpened(index);
    }

    public bool IsOpened(PageInfo pageInfo)
    {
      // The page must be present in its own Index slot; a stale or replaced page info returns
      // false.
      return _OpenedPageInfos.Count > pageInfo.Index && _OpenedPageInfos[pageInfo.Index] == pageInfo;
    }

    public void Close(int fromIndex)  // fromIndex inclusive
    {
      // Removes from the end down to fromIndex, e.g. with 4 open pages Close(2) removes indexes 3
      // then 2. The entries stay in AllPageInfos, and only their latest one per level is marked
      // Closed.
      for (int index = GetOpenedCount() - 1; index >= fromIndex; --index)
      {
        _OpenedPageInfos.RemoveAt(index);
        AllPageInfos[index].Last().SetModificationTypeToClosed();
      }
    }

    /// <summary>
    /// Removes a single page. The later open pages shift down with their indexes decremented, and
    /// in AllPageInfos the latest entry of each later level moves down one level. For example,
    /// Remove(1) with levels 0–3 closes level 1's latest entry, moves level 2's latest to level 1
    /// and level 3's to level 2, then drops level 3 if it is empty.
    /// </summary>
    public void Remove(int index)
    {
      _OpenedPageInfos.RemoveAt(index);
      for (int i = index; i < _OpenedPageInfos.Count; ++i)
      {
        _OpenedPageInfos[i].DecrementIndex();
      }

      AllPageInfos[index].Last().SetModificationTypeToClosed();
      for (int i = index + 1; i < AllPageInfos.Count; ++i)
      {
        PageInfo pageInfo = AllPageInfos[i].Last();
        AllPageInfos[i - 1].Add(pageInfo);
        AllPageInfos[i].Remove(pageInfo);
      }

      if (AllPageInfos[AllPageInfos.Count - 1].Count == 0)
        AllPageInfos.RemoveAt(AllPageInfos.Count - 1);
    }

    /// <summary>
    /// Truncates both structures from index on without marking anything Closed.
    /// </summary>
    public void Clear(int index)
    {
      for (int i = _OpenedPageInfos.Count - 1; i >= index; --i)
      {
        _OpenedPageInfos.RemoveAt(i);
      }

      for (int i = AllPageInfos.Count - 1; i >= index; --i)
      {
        AllPageInfos.RemoveAt(i);
      }
    }

    public void Add(PageInfo pageInfo, int index)
    {
      _OpenedPageInfos.Insert(index, pageInfo);
      AddToAllPageInfos(pageInfo, index);
    }

    public void Add(PageInfo pageInfo)
    {
      _OpenedPageInfos.Add(pageInfo);
      AddToAllPageInfos(pageInfo, _OpenedPageInfos.Count - 1);
    }

    private void AddToAllPageInfos(PageInfo pageInfo, int index)
    {
      // Appends at most one new level, so index may be at most AllPageInfos.Count; an existing
      // level just gets the page appended as its latest entry.
      if (AllPageInfos.Count <= index)
        AllPageInfos.Add(new List<PageInfo>());

      AllPageInfos[index].Add(pageInfo);
    }

    public IList<IList<PageInfo>> GetAll()
    {
      return AllPageInfos;
    }

    public IList<PageInfo> GetAllOpened()
    {
      return _OpenedPageInfos;
    }

    public int GetOpenedIndex(string tagName)
    {
      // Starts at 1 to skip the home page and returns -1 when no open page has the tag.
      for (int index = 1; index < _OpenedPageInfos.Count; ++index)
      {
        if (((ListAndCardPageInfo)_OpenedPageInfos[index]).TagName == tagName)
          return index;
      }
      return -1;
    }

    #endregion

    #region Visit all nodes

    public void Reset()
    {
      // Walks from the last level down to 1, skipping home, so RemoveAt never shifts a level that
      // is still to be visited. Each level is judged by its first entry.
      for (int index = AllPageInfos.Count - 1; index > 0; --index)
      {
        IList<PageInfo> pageInfos = AllPageInfos[index];
        PageInfo firstPageInfo = pageInfos[0];

        if (firstPageInfo.ModificationType == PageModificationType.NotModified)
          continue;

        if (firstPageInfo.ModificationType == PageModificationType.Modified)
        {
          if (firstPageInfo is ListAndCardPageInfo)
            ((ListAndCardPageInfo)firstPageInfo).Reset();
        }
        else if (firstPageInfo.ModificationType == PageModificationType.Closed)
        {
          if (firstPageInfo is ListAndCardPageInfo)
            ((ListAndCardPageInfo)firstPageInfo).Reset();

          // A closed level is restored as Modified, and every later entry at that level is
          // discarded.
          firstPageInfo.SetModificationTypeToModified();

          pageInfos.Clear();

          pageInfos.Add(firstPageInfo);
        }
        else if (firstPageInfo.ModificationType == PageModificationType.Added)
        {
          // A level that started in this action is dropped entirely.
          AllPageInfos.RemoveAt(index);
        }
      }
    }
    #endregion
  }
}
