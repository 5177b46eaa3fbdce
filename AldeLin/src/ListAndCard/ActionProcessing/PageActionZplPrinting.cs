/*
 * Queues ZPL printing for a card field. Prepare writes the output to a file named ZplPrinting.txt
 * and returns its path, and a ZplPrintingResultItem carrying that path is added to the action
 * result only when the path is not null. The list-item variant goes through ExecuteOnListItem,
 * which supplies a new action built from the given parameters and a card page to print. That
 * variant always passes initial as true and asks the result to apply even when the card is not
 * visible.
 */
using AldeLin.List;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using AldeLin.Model.Configuration;


namespace AldeLin.ListAndCard.ActionProcessing
{
  internal class PageActionZplPrinting : PageActionOfflinePrinting
  {
    #region Constructor, Destructor

    public PageActionZplPrinting(IList<PageControllerBase> controllers, IProgressView progressView)
      : base(controllers, progressView)
    {
    }

    public PageActionZplPrinting(PageActionParams actionParams) : base(actionParams)
    {
    }

    #endregion

    #region Public functions


    public void Print(int cardPageIndex, AldeLin.Model.Configuration.Field field, bool initial)
    {
      Print(cardPageIndex, field, initial, false);
    }

    private void Print(int cardPageIndex, AldeLin.Model.Configuration.Field field, bool initial, bool applyIfCardNotVisible)
    {
      // The card page info is filled by Prepare through its out parameter and is only used when a
      // file path came back.
      CardPageInfo cardPageInfo = null;  // avoid thread error (several call from FastTab_ControlAddIn.js)
      string filePath = null;
      filePath = Prepare(cardPageIndex, field, initial, "ZplPrinting.txt", out cardPageInfo);

      if (filePath != null)
      {
        Result.Items.Add(new ZplPrintingResultItem(cardPageInfo, filePath, field, applyIfCardNotVisible));
      }
    }

    public void PrintOnListItem(ListItem listItem, AldeLin.Model.Configuration.Field field, CardOpenByListItemParam openParam, bool initial)
    {
      ExecuteOnListItem(listItem, field, openParam, (param) => new PageActionZplPrinting(param), (pageAction, cardPageInfo) => pageAction.Print(cardPageInfo.Index, field, true, true));
    }

    #endregion
  }
}
