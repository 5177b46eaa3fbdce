/*
 * Base for page action result entries: holds the entry's card page and makes subclasses state
 * whether they count as actions.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public abstract class PageActionResultItem
    {
        public CardPageInfo CardPageInfo { get; protected set; }

        public abstract bool IsAction { get; }

        public PageActionResultItem(CardPageInfo cardPageInfo)
        {
            CardPageInfo = cardPageInfo;
        }
    }
}
