/*
 * Abstract base for update-style page actions. It adds no members of its own and only forwards
 * both construction forms, from action parameters or from controllers with a progress view, to
 * PageActionBase.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.ViewModelController;
using AldeLin.Model.Configuration;

namespace AldeLin.ListAndCard.ActionProcessing
{
  internal abstract class PageActionUpdateBase : PageActionBase
  {
    public PageActionUpdateBase(PageActionParams actionParams) : base(actionParams)
    {
    }

    public PageActionUpdateBase(IList<PageControllerBase> controllers, IProgressView progressView)
        : base(controllers, progressView)
    {
    }
  }
}
