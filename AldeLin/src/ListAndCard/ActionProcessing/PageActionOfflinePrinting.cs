/*
 * Base for offline printing actions. Prepare runs the field's button-press logic offline, applies
 * any card update, builds printable markup from the card, and writes it as UTF-8 into a new temp
 * folder under the file name given by the subclass. It returns the file path, or null when no
 * markup was produced.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using System.Text;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionOfflinePrinting : PageActionBase
    {
        protected PageActionOfflinePrinting(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        protected PageActionOfflinePrinting(PageActionParams actionParams) : base(actionParams)
        {
        }

        protected string Prepare(int cardPageIndex, Field field, bool initial, string tempFileName, out CardPageInfo cardPageInfo)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            // A button press (isFunctionCall false) returns null on online pages, so printing then
            // uses the card as it is.
            var modificationResult = new PageActionFunctionExecution(InitParams).
                ExecuteOnPressedScriptOrOperation(cardPageInfo, field, false, false, new GPSTrackingPosition());

            HandleRefreshedCurrentCard(cardPageInfo, modificationResult);

            // The updated card is printed when the logic changed it; ZplTemplate fields ask the
            // helper for ZPL rather than HTML.
            var xml = new OfflinePrintingHelper(ProgressView).Prepare(modificationResult == null || !modificationResult.IsCurrentUpdated ? cardPageInfo.Card : modificationResult.Current.Card,
                field, cardPageInfo.HierarchyItem, field.MobileType == MobileType.ZplTemplate);

            // Field control runs before the empty check, so it happens even when no file is
            // produced.
            if (initial)
                new PageActionFieldControl(InitParams).Execute();

            if (string.IsNullOrEmpty(xml))
                return null;

            var tempFolder = SessionManager.Instance.FileHelper.CreateTempDir();
            tempFolder = MNPlatform.Inst.SystemFileHelper.CombinePath(tempFolder, tempFileName);
            // Any existing file at that path is deleted before writing; despite its name,
            // tempFolder holds the file path from here on.
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(tempFolder))
                MNPlatform.Inst.SystemFileHelper.DeleteFile(tempFolder);
            MNPlatform.Inst.SystemFileHelper.Write(tempFolder, Encoding.UTF8.GetBytes(xml));

            return tempFolder;
        }
    }
}
