using System.Collections.Generic;
using AldeLin.Common;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.State;

namespace AldeLin.Pages
{
    /// <summary>
    /// Diagnostic only lists of pages in the Stack or the Vpage stack
    /// </summary>
    public class PageInfoLists
    {
        /// <summary>
        /// Both lists stay null until assigned. Readers must allow for null and for empty lists.
        /// </summary>
        public IList<PageInfo> A { get; set; }
        public IList<PageInfo> V { get; set; }
    }
}
