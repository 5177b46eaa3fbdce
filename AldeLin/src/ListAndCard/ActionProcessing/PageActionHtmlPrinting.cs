/*
 * Shows a card's offline print as an HTML file. Print uses the base Prepare to run the field's
 * button logic, build the markup and write it to OfflinePrinting.html in a temp folder, then adds
 * an Html FileToDisplayResultItem for that file. PrintOnListItem does the same for a list item
 * through ExecuteOnListItem, using a zero rect and applyIfCardNotVisible true.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionHtmlPrinting : PageActionOfflinePrinting
    {
        public PageActionHtmlPrinting(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        public PageActionHtmlPrinting(PageActionParams actionParams) : base(actionParams)
        {
        }

        public void Print(int cardPageIndex, Field field, MNRect rect, bool initial)
        {
            Print(cardPageIndex, field, rect, initial, false);
        }

        /// <summary>
        /// When Prepare returns null because no markup was produced, no result item is added.
        /// </summary>
        private void Print(int cardPageIndex, Field field, MNRect rect, bool initial, bool applyIfCardNotVisible)
        {
            CardPageInfo cardPageInfo;
            var xhtmlFile = Prepare(cardPageIndex, field, initial, "OfflinePrinting.html", out cardPageInfo);
            if (xhtmlFile != null)
                Result.Items.Add(new FileToDisplayResultItem(cardPageInfo, FileToDisplayType.Html, xhtmlFile, null, true, false, applyIfCardNotVisible, rect, true));
        }

        public void PrintOnListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam, bool initial)
        {
            ExecuteOnListItem<PageActionHtmlPrinting>(listItem, field, openParam, param => new PageActionHtmlPrinting(param), 
                (pageAction, cardPageInfo) => pageAction.Print(cardPageInfo.Index, field, new MNRect(0, 0, 0, 0), true, true));
        }
    }
}
