/*
 * Plain data carrier for one page action's outcome, bundling the action, any exception, the
 * page-info levels, the result and updated list focuses per view.
 */
using AldeLin.Pages;
using System.Collections.Generic;

namespace AldeLin.ListAndCard.ActionProcessing
{
  public class PageActionProcessingResult
  {
    public PageActionTypeInfo ActionTypeInfo { get; set; }

    public System.Exception Ex { get; set; }

    public IList<IList<PageInfo>> AllPageInfos { get; set; }

    public PageActionResult Result { get; set; }

    public IDictionary<int /*ViewIndex*/, ListFocusInfo> UpdatedListFocuses { get; set; }
  }
}
