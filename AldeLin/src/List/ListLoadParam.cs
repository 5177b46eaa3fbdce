/*
 * Carries what one list load needs: the page, fixed at construction, plus filters, a parent
 * hierarchy item, flags, an optional progress view and a fallback configuration.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Model;
using Page = AldeLin.Model.Configuration.Page;

namespace AldeLin.List
{
  public class ListLoadParam
  {
    public ListLoadParam(Page page)
    {
      this.Page = page;
    }

    public IProgressView ProgressView { get; set; } //can be nullable
    public Page Page { get; private set; }
    public IList<FilterCriteria> PredefinedFilters { get; set; }
    public IList<FilterCriteria> ConfiguredFilters { get; set; }
    public bool AllField { get; set; }
    public ChangeLogHierarchyItem ParentCardHierarchyItem { get; set; }
    public bool OnlineOnly { get; set; }
    public Configuration Configuration { get; set; }
  }
}
