/*
 * Base for page handlers that convert indices between the full page list (A) and the visible-only
 * list (V). A PageInfoLists instance works as a cache: A is fetched from the delegate once and V
 * is filtered from A when first needed, so a reused instance keeps its snapshot.
 */
using AldeLin.ListAndCard.ActionProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Pages
{
    internal class PageInfoHandlerBase
    {
        protected Func<IList<PageInfo>> _GetPageInfos;

        public PageInfoHandlerBase(Func<IList<PageInfo>> getPageInfos)
        {
            this._GetPageInfos = getPageInfos;
        }

        public static PageInfoLists CreateAndFillPageInfos(bool visible, Func<IList<PageInfo>> getPageInfos)
        {
            PageInfoLists pageInfos = new PageInfoLists();
            FillPageInfos(pageInfos, visible, getPageInfos);

            return pageInfos;
        }

        public static void FillPageInfos(PageInfoLists pageInfos, bool visible, Func<IList<PageInfo>> getPageInfos)
        {
            // Lists that are already set are never fetched again.
            if (pageInfos.A == null)
                pageInfos.A = getPageInfos();

            if (!visible)
                return;

            if (pageInfos.V == null)
                pageInfos.V = pageInfos.A.Where(p => p.IsVisible).ToList(); 
        }

        protected void FillPageInfos(PageInfoLists pageInfos, bool visible)
        {
            FillPageInfos(pageInfos, visible, this._GetPageInfos);
        }

        protected int? GetPageIndexVA(int? indexA, PageInfoLists pageInfos)
        {
            return GetPageIndexVA(indexA, pageInfos, this._GetPageInfos);
        }

        /// <summary>
        /// Maps to the first visible page at or after indexA, so a hidden page maps to the next
        /// visible one; First throws when no such page exists. Example: visible pages with A
        /// indices 0, 2, 3 map indexA 1 to page 2, which sits at V position 1.
        /// </summary>
        public static int? GetPageIndexVA(int? indexA, PageInfoLists pageInfos, Func<IList<PageInfo>> getPageInfos)
        {
            FillPageInfos(pageInfos, true, getPageInfos);

            if (indexA == null)
                return null;

            PageInfo pageInfo = pageInfos.V.First(p => p.Index >= indexA.Value);
            return pageInfos.V.IndexOf(pageInfo);
        }

        protected int GetPageIndexAV(int indexV, PageInfoLists pageInfos)
        {
            return GetPageIndexAV(indexV, pageInfos, this._GetPageInfos);
        }

        /// <summary>
        /// Reverse mapping: returns the A index stored on the visible page at position indexV.
        /// </summary>
        public static int GetPageIndexAV(int indexV, PageInfoLists pageInfos, Func<IList<PageInfo>> getPageInfos)
        {
            FillPageInfos(pageInfos, true, getPageInfos);

            return pageInfos.V[indexV].Index;
        }

        public virtual void Destroy()
        {
            this._GetPageInfos = null;
        }
    }
}
