/*
 * Creates a new card and opens it as a page: as a child of an opened list, or, with no list, at
 * index 1 using the page's own filter. Create first closes whatever sits at the target index and
 * above through PageActionClose. It then builds the parent cards, hierarchy and creation filters,
 * lets CardCreator make the card, optionally mirrors it to the calendar, and adds the card page.
 * Finally it passes the creation on to the list and runs field control and the default drill-down.
 */
using System;
using System.Collections.Generic;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;
using AldeLin.Calendar;
using AldeLin.Database;
using AldeLin.Model;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Thrown by Create when CardCreator reports cancellation; the new card page has already been
    /// added by then.
    /// </summary>
    public class CreationCanceledException : Exception
    {
    }

    class PageActionCreation : PageActionBase
    {
        public PageActionCreation(PageActionParams actionParams) : base(actionParams)
        {
        }
            
        public PageActionCreation(IList<PageControllerBase> controllers, IProgressView progressView) : base(controllers, progressView) 
        {
        }

        /// <summary>
        /// A null listPageIndex means there is no list; initial set to true runs field control and
        /// a page refresh at the end. Example: listPageIndex 3 places the card at index 4 after
        /// closing index 4 and above; null places it at index 1.
        /// </summary>
        public void Create(int? listPageIndex, Page page, bool initial)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            // The online-call check uses the passed page, even when a list is given and the card
            // is created for the list's related page.
            CheckOnlineCall(page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallCreateCard, page));
            
            var openedChildCardPageIndex = listPageIndex.HasValue ? listPageIndex.Value + 1 : 1;

            var pageActionClose = new PageActionClose(InitParams);
            // A false result means the user chose not to close past a failed on-close call, so no
            // card is created.
            if (!pageActionClose.Close(openedChildCardPageIndex, false))
                return;
            
            ModificationResult modres;
            Page mainPage = null, pageOfList = null;
            IList<Card.Card> parentCard = null;
            ChangeLogHierarchyItem parentHierarchy = null;
            
            ListPageInfo listPageInfo = null;
            IList<FilterCriteria> screationFilters;
            if (listPageIndex.HasValue)
            {
                listPageInfo = PageInfosManager.GetOpenedList(listPageIndex.Value);
            
            	if (listPageInfo.BeforeBarcodingInfo != null)
              		ResetBeforeBarcodingInfo(listPageInfo);
              
            	mainPage = listPageInfo.Page.RelatedPage;
            	pageOfList = listPageInfo.Page;
            	parentCard = GetParentCards(listPageInfo.Index, listPageInfo.HierarchyItem);
            	parentHierarchy = CreateCardHierarchyItem(listPageInfo.Page, listPageInfo.HierarchyItem);
            	screationFilters = listPageInfo.CreationFilters;
            }
            else
            {
                mainPage = page;
                screationFilters = new List<FilterCriteria>();
                Field fieldOwnFilter;
                IFieldValue valueOwnFilter;
                OwnFilterHelper.GetOwnFieldAndValue(page, out fieldOwnFilter, out valueOwnFilter);
                // A creation filter is added only when the page yields both an own-filter field
                // and a value.
                if (fieldOwnFilter != null && valueOwnFilter != null)
                {
                    screationFilters.Add(new FilterCriteria(fieldOwnFilter, valueOwnFilter));
                }
            }


            bool cancel;
            try
            {
                modres = new CardCreator().Create(mainPage, pageOfList, parentCard, screationFilters, parentHierarchy, ProgressView, out cancel);
            }
            catch (CardKeyConstraintException ex)
            {
                Trace.LogError(ex);
                throw new Exception(Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB);
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                throw new Exception(ex.Message);
            }

            if (mainPage.IsCalendarSupported && CalendarIntegration.IsEnabled (SessionManager.Instance.SettingsByLogin, null)) {
                // Calendar failures are shown to the user but do not stop the creation.
                try {
                    MNPlatform.Inst.CalendarManager.Create (modres.Current.Card, SessionManager.Instance.AppDataBaseManager);
                } catch (Exception ex) {
                    Trace.LogError (ex);
                    ProgressView.ShowError (ex, null);
                }
            }

            var newChildCardPage = AddCardPage(openedChildCardPageIndex,
                TagNameHelper.GetCardTagNameByCard(modres.Current.Card),
                CardControllerType.Normal,
                modres.Current.Card, parentHierarchy,
                addType: AddType.AddedNew, listOpened: listPageIndex.HasValue);
            // Cancellation is raised only after the card page has been added.
            if (cancel)
                throw new CreationCanceledException();

            if (listPageIndex.HasValue)
            {
                SpreadCardCreation(modres.Current.Card, listPageInfo);
                SpreadModificationResult(modres, listPageIndex.Value);

                // With a list and initial both set, field control runs here and again below.
                if (initial)
                    new PageActionFieldControl(InitParams).Execute();
            }


            new PageActionFlowFieldOpen(InitParams).OpenDefaultDrillDown(newChildCardPage, false, null);
                
            if (initial)
            {
                new PageActionFieldControl(InitParams).Execute();
                new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(newChildCardPage, RefreshedInfos);
            }
        }
    }
}
