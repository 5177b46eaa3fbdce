/*
 * Runs report and function fields of an opened card and opens report pages. The public Create
 * picks either a whole-card report or the settings of one field. The private Create checks the
 * online call and runs ReportExecuter. It then posts outcomes into Result.Items, either as a
 * success toast for function calls or as a file to display for reports. OpenList and OpenCard
 * close pages through PageActionClose from index 1, then download the report list or card and add
 * it at index 1.
 */
using System.Collections.Generic;
using AldeLin.Model.Configuration;
using AldeLin.Card;
using AldeLin.Resources.Strings;
using AldeLin.List;
using AldeLin.Barcode;
using AldeLin.ViewModelController;
using AldeLin.GPSTracking;
using AldeLin.List.Filter;
using AldeLin.WebService.Caller;
using System.Linq;
using AldeLin.WebService.Exceptions;
using System;
using AldeLin.Utils;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionReport : PageActionBase
    {
        public PageActionReport(PageActionParams actionParams)
            : base(actionParams)
        {
        }

        public PageActionReport(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        { }

        public void Create(int cardPageIndex, CardItem cardItem, bool initial, GPSTrackingPosition gps, MNRect rect)
        {
            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            // With no card item, the whole card is reported. The field name is empty, the page
            // name is the report name, isPdf and hasRetrieveValue are true, and the card is not
            // closed.
            if (cardItem == null)
                Create(cardPageIndex, cardPageInfo.Card.Page, string.Empty, cardPageInfo.Card.Page.Name, true, cardPageInfo.Card, true, cardPageInfo.Card.Page.LocalizedName, false, initial, gps, rect);
            else
            {
                // Only PDF or Excel fields retrieve a value. The field's localized name is passed
                // in the functionName slot and used in the toast text. The card closes when the
                // field's mobile type is Close.
                Create(cardPageIndex, cardPageInfo.Card.Page, cardItem.Field.Name, cardItem.Field.FunctionName, cardItem.Field.IsPDF, cardPageInfo.Card, cardItem.Field.IsPDF || cardItem.Field.IsExcel, cardItem.Field.LocalizedName, cardItem.Field.MobileType == MobileType.Close, initial, gps, rect);
            }
        }

        private void Create(int cardPageIndex, Page listPage, string fieldName, string reportName, bool isPdf, Card.Card card, bool hasRetrieveValue, string functionName, bool closeNeeded, bool initial, GPSTrackingPosition gps, MNRect rect)
        {
            CheckOnlineCall(listPage, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallCreateReport, listPage));

            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            string reportPath;
            try
            {
                // The first attempt passes false as the last argument. Only the retry after the
                // user accepts the mismatch passes true.
                reportPath = ReportExecuter.ExecuteReport(listPage, fieldName, reportName, isPdf, card, hasRetrieveValue, gps, false);
            }
            catch (FunctionParametersMismatchedException ex)
            {
                // If the user declines the mismatch question, the method returns without running
                // anything or adding results.
                if (!InitParams.ProgressView.ShowYesNoQuestion(Strings.ERROR_TITLE, string.Format(Strings.ERROR_REPORT_PARAMETER_MISMATCH, listPage.Name, string.Join(", ", ex.FilterNames.ToArray()), reportName, string.Join(", ", ex.ParameterNames.ToArray()))))
                    return;

                reportPath = ReportExecuter.ExecuteReport(listPage, fieldName, reportName, isPdf, card, hasRetrieveValue, gps, true);
            }

            // Without a retrieved value the field acts as a function call. A toast is queued, the
            // close flag is stored, and field control runs only for initial calls that got a
            // non-empty path.
            if (!hasRetrieveValue)
            {
                Result.Items.Add(new SuccessToastResultItem(cardPageInfo, Strings.FUNCTION_EXECUTED + functionName, SuccessToastMessageType.FunctionCall));

                cardPageInfo.CloseNeeded = closeNeeded;
                if (initial && !string.IsNullOrEmpty(reportPath))
                    new PageActionFieldControl(InitParams).Execute(cardPageIndex, reportPath);
            }

            // The card is closed only if it is still among the opened pages.
            if (closeNeeded && PageInfosManager.IsOpened(cardPageInfo))
                PageInfosManager.Close(cardPageIndex);

            if (!hasRetrieveValue)
                return;

            // An empty path from a report that should return a value shows the no-data warning
            // instead of a file.
            if (string.IsNullOrEmpty(reportPath))
            {
                ShowMessageBox(cardPageInfo, Strings.ERROR_CREATEREPORT_FAILED, Strings.WARNING_NO_REPORT_DATA, true);
                return;
            }

            // The display type comes from ReportExecuter.IsPdfReport on the path. Any non-PDF
            // result is shown as Excel.
            Result.Items.Add(new FileToDisplayResultItem(cardPageInfo, ReportExecuter.IsPdfReport(reportPath) ? FileToDisplayType.PDF : FileToDisplayType.Excel, reportPath, null, false, false, rect, true));
        }

        public void OpenList(Page page)
        {
            CheckOnlineCall(page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenReportList, page));

            if (!new PageActionClose(InitParams).Close(1, false))
                return; //There is no visible context

            // The report list is downloaded with no filters.
            IList<ListItem> items = new ListDownloader().LoadOrDownload(new ListDownloadParam(page)
            {
                ProgressView = ProgressView,
                IsConnectedOffline = IsStartedInConnectedOfflineMode
            });

            List.Filter.ListFilter listFilter = new List.Filter.ListFilter();

            IList<IList<BarcodeFieldInfo>> barcodeFieldInfos;
            Field barcodingField;
            ListController.CollectBarcodeFields(page, listFilter, null, out barcodeFieldInfos, out barcodingField);

            PageInfosManager.Add(new ListPageInfo(new ListPageInfoConstructorParam(1, page, TagNameHelper.GetListTagNameByPage(page), items, listFilter, barcodeFieldInfos, barcodingField, ListController.CreateDefaultQuickFilterSettings(page)) { IsAdded = true, SelectionInfo = new ListSelectionInfo() { MultiSelectMode = false } }));
        }

        public void OpenCard(Page page)
        {
            CheckOnlineCall(page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenReportCard, page));

            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            if (!new PageActionClose(InitParams).Close(1, false))
                return; //There is no visible context

            Card.Card card;
            try
            {
                card = new CardDownloader().DownloadReport(ProgressView, page, page, null).Current.Card;
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
            }

            // Filter items whose modified value is still the minimum value get empty restored
            // values before the card is shown.
            foreach (CardItem filter in card.Items.Where(i => i.Field.IsFilter && i.ValueModified.IsMinValue))
                filter.SetRestoredValues(string.Empty, string.Empty, false);

            // The report card is added at index 1 with the Add favorite menu and no parent
            // hierarchy.
            AddCardPage(1, TagNameHelper.GetCardTagNameByCard(card), CardControllerType.Report, card, null, CardTitleHelper.GetTitle(card, true), AddType.AddedExisting, false, false, null, ListAndCardControllerBase.FavoriteMenu.Add, null, false, null);
        }
    }
}
