/*
 * Turns the field-control command text stored on open card pages into page work. Execute walks the
 * opened pages from index 1 and parses each card's command text with FieldsControlParser. It picks
 * the first page whose commands yield an action, in GetAction's priority. Parent filter removal
 * and refreshes run for every page, toasts, stage manipulations and barcode focus go into the
 * shared Result, and then only the chosen action runs through ExecuteAction. Consumed commands are
 * stripped from the stored text in three groups and written back to the card item, and for offline
 * pages to the local database. Push notification commands are checked by
 * ExecutePushNotificationCommandInit before ExecutePushNotificationCommand opens their page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Must be called when it's full transaction (back and forth traffic done) when an Action is done on the ListAndCard Page
    /// </summary>
    public class PageActionFieldControl : PageActionBase
    {
        /// <summary>
        /// Only forwards the controllers and progress view to the base constructor.
        /// </summary>
        public PageActionFieldControl(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        /// <summary>
        /// Only forwards the parameter object to the base constructor.
        /// </summary>
        public PageActionFieldControl(PageActionParams actionParams)
            : base(actionParams)
        {
        }

        /// <summary>
        /// It calculates the FieldControl for all the pages and it gives back the Action result (information what to do, for example ask the Configuration, show message box and so on...)
        /// After it refresh the pages if it's needed.
        /// </summary>
        /// <returns>the Action result</returns>
        public FieldControlResult Execute()
        {
            // No page gets an explicit command value, so every card's text is read from its own
            // field-control item, and refreshes are saved to the change log.
            return Execute(null, null);
        }

        public FieldControlResult Execute(bool isRefreshSavingToChangeLogNeeded)
        {
            // Reads every card's command text from its own field-control item; only the change-log
            // choice for refreshes is given by the caller.
            return Execute(null, null, isRefreshSavingToChangeLogNeeded);
        }

        public FieldControlResult Execute(int? fieldControlValuePageIndex, string fieldControlValue)
        {
            // Refreshes are saved to the change log by default; the given value replaces the
            // stored text of the page at fieldControlValuePageIndex only.
            return Execute(fieldControlValuePageIndex, fieldControlValue, true);
        }

       
        /// <summary>
        /// Runs in fixed phases: parse every card page, classify actions, remove parent filters,
        /// refresh, store toasts, rescan refreshed cards, store stage items and barcode focus, run
        /// the first action, record refreshes, strip the remaining commands. Toasts, stage items
        /// and barcode focus are read after the refreshes because RefreshCard replaces a page's
        /// FieldsControl with one parsed from the reloaded text. Returns FieldControlResult.Nothing
        /// when no page yields an action.
        /// </summary>
        public FieldControlResult Execute(int? fieldControlValuePageIndex, string fieldControlValue, bool isRefreshSavingToChangeLogNeeded)
        {
            // Holds the card pages whose FieldsControl every later phase reads, in ascending page
            // index.
            List<CardPageInfo> cardPageInfos = new List<CardPageInfo>();

            // Index 0 is the page left open when closing from index 1, so only pages from 1 upward
            // are examined.
            for (int i = 1; i < PageInfosManager.GetOpenedCount(); i++)
            {
                string fieldControlValueLocal;
                CardPageInfo cardPageInfo;

                // fieldControl empty string will be parsed to an empty FieldsControl object
                if (fieldControlValuePageIndex.HasValue && i == fieldControlValuePageIndex.Value)
                {
                    // The caller's value replaces whatever the card item holds for this one page,
                    // even when it is null or empty.
                    fieldControlValueLocal = fieldControlValue;
                    // GetOpenedCard is used without a type check, so the overridden index is
                    // expected to hold a card page.
                    cardPageInfo = PageInfosManager.GetOpenedCard(i);
                }
                else
                {
                    // List pages give null from the cast and are skipped, so they never get a
                    // FieldsControl here.
                    cardPageInfo = PageInfosManager.GetOpened(i) as CardPageInfo;
                    if (cardPageInfo == null)
                    {
                        continue;
                    }

                    Field fieldControlField = cardPageInfo.Card.Page.GetFieldByMobileType(MobileType.FieldControl);
                    if (fieldControlField == null)
                    {
                        // An empty FieldsControl keeps the later loops from needing null checks on
                        // pages that have no field-control field.
                        cardPageInfo.FieldControl = new FieldsControl();

                        // we need to collect those pageInfo what has far been already refreshed.
                        if (cardPageInfo.IsRefreshNeeded || cardPageInfo.CloseNeeded)
                        {
                            // These pages are kept only so RefreshPages can act on IsRefreshNeeded
                            // and GetAction can act on CloseNeeded; their FieldsControl holds no
                            // commands.
                            cardPageInfos.Add(cardPageInfo);
                        }
                        continue;
                    }

                    // The command text is the modified value of the card's field-control item.
                    fieldControlValueLocal = cardPageInfo.Card.GetCardItemByField(fieldControlField.Name).ValueModified.GetReal();
                }

                FieldsControlParser fieldsControlParser = new FieldsControlParser();
                // GetEnabledFieldControlCommands gives null for pages without a restriction, and
                // the parser receives that null.
                cardPageInfo.FieldControl = fieldsControlParser.Parse(fieldControlValueLocal, GetEnabledFieldControlCommands(cardPageInfo.Index));
                cardPageInfos.Add(cardPageInfo);
            }

            // Pairs each page with the FieldsControl it had when its stage commands were found.
            // The page's own FieldControl is replaced later by RefreshCard and RemoveCommands, and
            // StoreStageManipulation must use the captured object.
            List<KeyValuePair<CardPageInfo, FieldsControl>> stageManipulationInfos = new List<KeyValuePair<CardPageInfo, FieldsControl>>();

            // First iteration : to collect the modification needed from the FieldControl command (for example, close), 
            // we need to know (for the Refresh commands), what is the final value of the FieldControl (because, refresh needs it)
            CardPageInfo firstActionCardPageInfo = null;
            FieldsControl firstActionFieldControl = null;
            // Stops at the first page, by ascending index, whose commands give an action. Stage
            // commands of pages after it are not collected in this loop; refreshed cards are
            // scanned again further down.
            foreach (CardPageInfo cardPageInfo in cardPageInfos)
            {
                if (HasStageManipulationFC(cardPageInfo))
                {
                    stageManipulationInfos.Add(new KeyValuePair<CardPageInfo, FieldsControl>(cardPageInfo, cardPageInfo.FieldControl));
                }

                // GetAction only classifies the commands. Nothing is executed until ExecuteAction
                // near the end, so all refreshes and stored results are in place before any page
                // is closed or opened.
                FieldControlResult action = GetAction(cardPageInfo);
                if (action != FieldControlResult.Nothing)
                {
                    firstActionCardPageInfo = cardPageInfo;
                    firstActionFieldControl = cardPageInfo.FieldControl;
                    break;
                }
            }

            // Second iteration : we need to collect the pageInfo as well what aren't in the screen, so when it was refreshed via the FieldControl command
            List<RefreshedInfo> initialRefreshedInfos = new List<RefreshedInfo>();

            // Filter removal runs for every page before any refresh. A parent list reloaded here
            // is recorded in initialRefreshedInfos, and RefreshList skips it in the next loop.
            foreach (CardPageInfo cardPageInfo in cardPageInfos)
            {
                ExecuteParentFilterRemoving(cardPageInfo, cardPageInfo.FieldControl, initialRefreshedInfos);
            }

            foreach (CardPageInfo cardPageInfo in cardPageInfos)
            {
                // A refresh can re-parse a card's FieldsControl and recurse into RefreshPages for
                // that card; the shared initialRefreshedInfos keeps any page from being reloaded
                // twice in this pass.
                RefreshPages(cardPageInfo, initialRefreshedInfos, isRefreshSavingToChangeLogNeeded);
            }

            foreach (CardPageInfo cardPageInfo in cardPageInfos)
            {
                if (cardPageInfo.FieldControl != null)
                {
                    // Read after the refreshes, so a refreshed card's new command text decides its
                    // toast.
                    StoreToastMessageInResult(cardPageInfo, cardPageInfo.FieldControl);
                }
            }

            // Scans the cards refreshed above in ascending page index. Their reloaded command text
            // may carry new stage commands or an action. List pages and entries without a PageInfo
            // are filtered out.
            foreach (CardPageInfo refreshedCardPageInfo in initialRefreshedInfos.Where(ri => ri.PageInfo != null && ri.PageInfo is CardPageInfo).Select(ri => ri.PageInfo).Cast<CardPageInfo>().OrderBy(cpi => cpi.Index))
            {
                if (HasStageManipulationFC(refreshedCardPageInfo))
                {
                    stageManipulationInfos.Add(new KeyValuePair<CardPageInfo, FieldsControl>(refreshedCardPageInfo, refreshedCardPageInfo.FieldControl));
                }

                // An action from a refreshed card is used only when no page yielded one before the
                // refreshes.
                if (firstActionCardPageInfo == null)
                {
                    FieldControlResult action = GetAction(refreshedCardPageInfo);
                    if (action != FieldControlResult.Nothing)
                    {
                        firstActionCardPageInfo = refreshedCardPageInfo;
                        firstActionFieldControl = refreshedCardPageInfo.FieldControl;
                        break;
                    }
                }
            }

            // Stage items go to Result after every refresh, but each one is built from the
            // FieldsControl captured when its pair was added.
            StoreStageManipulation(stageManipulationInfos);

            foreach (CardPageInfo cardPageInfo in cardPageInfos)
            {
                if (cardPageInfo.FieldControl != null)
                {
                    // Barcode focus is stored after the refreshes, from each page's current
                    // FieldsControl.
                    StoreBarcodeFocusSettingInResult(cardPageInfo, cardPageInfo.FieldControl);
                }
            }

            // Stays Nothing when no page, refreshed or not, yielded an action.
            FieldControlResult firstActionResult = FieldControlResult.Nothing;
            if (firstActionCardPageInfo != null)
            {
                // Command text is present, so the chosen commands are parsed again into a fresh
                // FieldsControl for the action. Action commands are then stripped from every
                // page's stored text, refreshed cards included, before the action runs, so a later
                // Execute pass, for example the one started by ExecuteClose, does not find and
                // repeat them.
                if (firstActionFieldControl.CommandText != null)
                {
                    // need to recalculate first actions Fieldcontrol
                    firstActionFieldControl = new FieldsControlParser().Parse(firstActionFieldControl.CommandText, GetEnabledFieldControlCommands(firstActionCardPageInfo.Index));

                    // need to remove action and props commands
                    foreach (CardPageInfo cardPageInfo in cardPageInfos)
                    {
                        // Rewrites the stored text and FieldControl of each page without its
                        // action commands.
                        RemoveCommands(cardPageInfo, CommandRemoveType.Action);
                    }

                    foreach (CardPageInfo refreshedCardPageInfo in initialRefreshedInfos.Where(ri => ri.PageInfo != null && ri.PageInfo is CardPageInfo).Select(ri => ri.PageInfo).Cast<CardPageInfo>())
                    {
                        // Refreshed cards may have received new action commands from their
                        // reloaded text, so they are stripped as well.
                        RemoveCommands(refreshedCardPageInfo, CommandRemoveType.Action);
                    }
                }

                // Runs the chosen action for its page. The result tells the caller which kind of
                // navigation or dialog happened.
                firstActionResult = ExecuteAction(firstActionCardPageInfo, firstActionFieldControl);
            }

            // Storing the current refreshes to StoredRefreshes (correct indices must be there!)!
            foreach (RefreshedInfo refreshedInfo in initialRefreshedInfos)
            {
                // Entries without a PageInfo, such as drill-down download records, are always
                // added. Page entries are added only when the shared RefreshedInfos does not
                // already hold that page instance.
                if (refreshedInfo.PageInfo == null || !ContainsRefreshedPage(refreshedInfo.PageInfo, RefreshedInfos))
                {
                    RefreshedInfos.Add(refreshedInfo);
                }
            }
         

            // The remaining group of commands is stripped last, after every reader above has used
            // the parsed values.
            foreach (CardPageInfo cardPageInfo in cardPageInfos)
            {
                RemoveCommands(cardPageInfo, CommandRemoveType.Other);
            }

            // The return value is the result of the executed action only; refreshes and stored
            // result items are reported through Result and RefreshedInfos.
            return firstActionResult;
        }

        /// <summary>
        /// Parses a push-notification command, with the parser's third argument set and no command
        /// restriction, and reports whether it holds a usable close-all-and-open command. A parse
        /// exception is logged and returned as ParsingProblemOther with its message. The page must
        /// be configured in the session and valid for the given connection mode. fc is handed back
        /// for ExecutePushNotificationCommand.
        /// </summary>
        public KeyValuePair<PushNotificationCommandResult, string> ExecutePushNotificationCommandInit(string fieldControlValue, CurrentConnectionMode currentConnectionMode, out FieldsControl fc)
        {
            FieldsControlParser fieldsControlParser = new FieldsControlParser();
            fc = null;
            try
            {
                fc = fieldsControlParser.Parse(fieldControlValue, null, true);
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.ParsingProblemOther, e.Message);
            }

            // A card command takes priority; when both are present the list command is ignored.
            if (fc.CloseAllAndOpenCard != null)
            {
                if (!CheckPushNotificationPageIsValidForConnectionMode(fc.CloseAllAndOpenCard.Page, currentConnectionMode))
                {
                    return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.ParsingProblemInvalidPage, "No valid command");
                }

                return CalculatePushNotificationCommandResult(fc.CloseAllAndOpenCard);
            }

            // Reached only when no close-all card command is present.
            if (fc.CloseAllAndOpenList != null)
            {
                if (!CheckPushNotificationPageIsValidForConnectionMode(fc.CloseAllAndOpenList.Page, currentConnectionMode))
                {
                    return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.ParsingProblemInvalidPage, "No valid command");
                }

                return CalculatePushNotificationCommandResult(fc.CloseAllAndOpenList);
            }

            // Text that parses but has neither close-all command is reported as NoValidCommand.
            return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.NoValidCommand, "No valid command");
        }

        /// <summary>
        /// Both must hold: a configured page with the same name exists, and
        /// Configuration.IsPagePageIsValidForConnectionMode accepts the page for the current mode.
        /// </summary>
        private bool CheckPushNotificationPageIsValidForConnectionMode(Page page, CurrentConnectionMode currentConnectionMode)
        {
            return SessionManager.Instance.Configuration.Pages.Any(p => p.Name == page.Name) && Configuration.IsPagePageIsValidForConnectionMode(page, currentConnectionMode);
        }

        /// <summary>
        /// Maps the parser's page-open result. Ok carries no message; InvalidPage and every other
        /// value carry ParsingErrorDescription, the other values as ParsingProblemOther.
        /// </summary>
        private static KeyValuePair<PushNotificationCommandResult, string> CalculatePushNotificationCommandResult(PageOpenInfo pageOpenInfo)
        {
            switch (pageOpenInfo.ParsingResult)
            {
                case PageOpenParsingResult.Ok:
                    return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.Ok, null);

                case PageOpenParsingResult.InvalidPage:
                    return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.ParsingProblemInvalidPage, pageOpenInfo.ParsingErrorDescription);

                default:
                    return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.ParsingProblemOther, pageOpenInfo.ParsingErrorDescription);
            }
            
        }

        /// <summary>
        /// Expects fc from ExecutePushNotificationCommandInit. No current page is passed, which
        /// works because closeAllPage is true: both open methods close from index 1 and never read
        /// the page. The card command is handled before the list command, and nothing happens if
        /// neither is set.
        /// </summary>
        public void ExecutePushNotificationCommand(FieldsControl fc)
        {
            if (fc.CloseAllAndOpenCard != null)
            {
                ExecuteOpenCard(null, fc, true, true);
                return;
            }

            if (fc.CloseAllAndOpenList != null)
            {
                ExecuteOpenList(null, fc, true, true);
                return;
            }
        }

        /// <summary>
        /// Converts each captured FieldsControl into StageManipulationResultItems in the order
        /// given by GetStageManipulatonsFromFieldControl. Field validation items resolve their
        /// field by name on the page, stage items carry the stage name, and whole-workflow items
        /// carry no name.
        /// </summary>
        private void StoreStageManipulation(List<KeyValuePair<CardPageInfo, FieldsControl>> stageManipulationInfos)
        {
            foreach (KeyValuePair<CardPageInfo, FieldsControl> stageManipulationInfo in stageManipulationInfos)
            {
                FieldsControl fc = stageManipulationInfo.Value;
                CardPageInfo cardPageInfo = stageManipulationInfo.Key;

                foreach (KeyValuePair<StageManipulationType, string> kvp in GetStageManipulatonsFromFieldControl(fc))
                {
                    // For these two types the value is a field name, which is resolved to a Field
                    // of the page.
                    if (kvp.Key == StageManipulationType.Validate || kvp.Key == StageManipulationType.ResetField)
                    {
                        Field field = cardPageInfo.Page.GetFieldByName(kvp.Value);
                        Result.Items.Add(new StageManipulationResultItem(cardPageInfo, field, kvp.Key));
                    }
                    if (kvp.Key == StageManipulationType.FinishStage || kvp.Key == StageManipulationType.ResetStage)
                    {
                        Result.Items.Add(new StageManipulationResultItem(cardPageInfo, kvp.Value, kvp.Key));
                    }
                    // Finish and Reset come with a null value, so an empty string is passed
                    // instead.
                    if (kvp.Key == StageManipulationType.Finish || kvp.Key == StageManipulationType.Reset)
                    {
                        Result.Items.Add(new StageManipulationResultItem(cardPageInfo, string.Empty, kvp.Key));
                    }
                }
            }
        }

        /// <summary>
        /// Flattens a FieldsControl into pairs in a fixed order: validated fields, reset fields,
        /// Finish, Reset, each ResetStage name, each FinishStage name. Example: validated fields A
        /// and B plus FinishStage S give (Validate, A), (Validate, B), (FinishStage, S). Finish and
        /// Reset carry null.
        /// </summary>
        public static List<KeyValuePair<StageManipulationType, string>> GetStageManipulatonsFromFieldControl(FieldsControl fc)
        {
            List<KeyValuePair<StageManipulationType, string>> keyValuePairs = new List<KeyValuePair<StageManipulationType, string>>();

            // Only the keys are used; they are the field names, and the values are ignored.
            foreach (KeyValuePair<string, string> kvp in fc.GetValues(FCItemType.WorkFlowSetFieldValidated))
            {
                keyValuePairs.Add(new KeyValuePair<StageManipulationType, string>(StageManipulationType.Validate, kvp.Key));
            }

            foreach (KeyValuePair<string, string> kvp in fc.GetValues(FCItemType.WorkFlowResetFieldValidation))
            {
                keyValuePairs.Add(new KeyValuePair<StageManipulationType, string>(StageManipulationType.ResetField, kvp.Key));
            }

            if (fc.StageManipulation.ContainsKey(StageActionType.Finish))
            {
                keyValuePairs.Add(new KeyValuePair<StageManipulationType, string>(StageManipulationType.Finish, null));
            }

            if (fc.StageManipulation.ContainsKey(StageActionType.Reset))
            {
                keyValuePairs.Add(new KeyValuePair<StageManipulationType, string>(StageManipulationType.Reset, null));
            }

            // Each named stage becomes its own pair, so two ResetStage names give two entries.
            if (fc.StageManipulation.ContainsKey(StageActionType.ResetStage))
            {
                foreach (string stageName in fc.StageManipulation[StageActionType.ResetStage])
                {
                    keyValuePairs.Add(new KeyValuePair<StageManipulationType, string>(StageManipulationType.ResetStage, stageName));
                }
            }

            if (fc.StageManipulation.ContainsKey(StageActionType.FinishStage))
            {
                foreach (string stageName in fc.StageManipulation[StageActionType.FinishStage])
                {
                    keyValuePairs.Add(new KeyValuePair<StageManipulationType, string>(StageManipulationType.FinishStage, stageName));
                }
            }

            return keyValuePairs;
        }

        /// <summary>
        /// Checks the same three sources that GetStageManipulatonsFromFieldControl reads. A
        /// non-empty StageManipulation map of any kind counts. The page's FieldControl must not be
        /// null.
        /// </summary>
        private static bool HasStageManipulationFC(CardPageInfo cardPageInfo)
        {
            if (cardPageInfo.FieldControl.GetValues(FCItemType.WorkFlowSetFieldValidated).Count > 0)
            {
                return true;
            }

            if (cardPageInfo.FieldControl.GetValues(FCItemType.WorkFlowResetFieldValidation).Count > 0)
            {
                return true;
            }

            if (cardPageInfo.FieldControl.StageManipulation.Count > 0)
            {
                return true;
            }

            return false;

        }
    
        /// <summary>
        /// Classifies a page's commands by fixed priority, and the first match wins:
        /// close-all-and-open, close parent, create, next, close (also the page's own CloseNeeded
        /// flag), close child, open card or list, message box, edit. Example: text holding both a
        /// message box and a close gives Close. ExecuteAction tries the actions in the same order.
        /// </summary>
        private FieldControlResult GetAction(CardPageInfo cardPageInfo)
        {
            // CloseAndOpen
            if (cardPageInfo.FieldControl.CloseAllAndOpenCard != null || cardPageInfo.FieldControl.CloseAllAndOpenList != null)
            {
                return FieldControlResult.CloseAndOpen;
            }
            
            // CloseParent
            if (cardPageInfo.FieldControl.CloseParentNeeded)
            {
                return FieldControlResult.CloseParent;
            }

            // Create
            if (cardPageInfo.FieldControl.Creation)
            {
                return FieldControlResult.New;
            }

            // Next
            if (cardPageInfo.FieldControl.NavigationNext)
            {
                return FieldControlResult.Next;
            }

            // Close
            if (cardPageInfo.FieldControl.CloseNeeded || cardPageInfo.CloseNeeded)
            {
                return FieldControlResult.Close;
            }

            // CloseChild
            if (cardPageInfo.FieldControl.CloseChildNeeded)
            {
                return FieldControlResult.CloseChild;
            }

            // OpenNext
            if (cardPageInfo.FieldControl.CardOpenInformation != null || cardPageInfo.FieldControl.ListOpenInformation != null)
            {
                return FieldControlResult.OpenNext;
            }

            if (cardPageInfo.FieldControl.MessageBox != null)
            {
                return FieldControlResult.MessageBox;
            }

            // Edit
            if (cardPageInfo.FieldControl.GetValues(FCItemType.Edit).Count() > 0)
            {
                return FieldControlResult.EditField;
            }

            return FieldControlResult.Nothing;
        }

        /// <summary>
        /// Tries each action in the same priority as GetAction and returns after the first one that
        /// runs. Some checks are stricter than GetAction's: parent close needs a HierarchyItem, and
        /// child close needs an opened child. A page classified as CloseParent can therefore fall
        /// through to later actions. Returns Nothing when none of them runs.
        /// </summary>
        private FieldControlResult ExecuteAction(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            FieldControlResult fcResult;

            // CloseAndOpeCard
            if (fieldControl.CloseAllAndOpenCard != null)
            {
                // A failed download or a refused close returns OpenNext, not Nothing, so the
                // method also returns here in those cases. Nothing comes back only when the card
                // is already opened.
                fcResult = ExecuteOpenCard(cardPageInfo, fieldControl, true, true).Key;
                if (fcResult != FieldControlResult.Nothing)
                {
                    return fcResult;
                }
            }

            // CloseAndOpenList
            if (fieldControl.CloseAllAndOpenList != null)
            {
                // Reached only when no close-all card command ran.
                fcResult = ExecuteOpenList(cardPageInfo, fieldControl, true, true).Key;
                if (fcResult != FieldControlResult.Nothing)
                {
                    return fcResult;
                }
            }

            // CloseParent
            if (ExecuteParentClose(cardPageInfo, fieldControl))
            {
                return FieldControlResult.CloseParent;
            }

            // Create
            if (ExecuteCreation(cardPageInfo, fieldControl))
            {
                return FieldControlResult.New;
            }

            // Next
            if (ExecuteNext(cardPageInfo, fieldControl))
            {
                return FieldControlResult.Next;
            }

            // Close
            if (ExecuteClose(cardPageInfo, fieldControl))
            {
                return FieldControlResult.Close;
            }

            // CloseChild
            if (ExecuteChildClose(cardPageInfo, fieldControl))
            {
                return FieldControlResult.CloseChild;
            }

            // OpenNext (if not executed, fieldControl.CardOpenInformation == null and ExecuteOpenList is not executed either)
            fcResult = ExecuteOpenCard(cardPageInfo, fieldControl, true, false).Key;
            if (fcResult != FieldControlResult.Nothing)
            {
                return fcResult;
            }

            // Runs only when ExecuteOpenCard returned Nothing; it then checks ListOpenInformation.
            fcResult = ExecuteOpenList(cardPageInfo, fieldControl, true, false).Key;
            if (fcResult != FieldControlResult.Nothing)
            {
                return fcResult;
            }

            // A message box is only stored in Result; showing it and handling its buttons are left
            // to the receiver of Result.
            if (StoreMessageBoxInResult(cardPageInfo, fieldControl))
            {
                return FieldControlResult.MessageBox;
            }

            // EditField
            if (ExecuteToolbarPressedOrStoreEdit( cardPageInfo, fieldControl))
            {
                return FieldControlResult.EditField;
            }

            return FieldControlResult.Nothing;
        }

        /// <summary>
        /// Null or empty toast text adds no item.
        /// </summary>
        private void StoreToastMessageInResult(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (String.IsNullOrEmpty(fieldControl.ToastMessage))
            {
                return;
            }
            
            Result.Items.Add(new ToastResultItem(cardPageInfo, fieldControl.ToastMessage, true, false));
        }

        /// <summary>
        /// Builds the button set from the box type: Ok gives OK; OkCancel gives OK, Cancel; YesNo
        /// gives Yes, No; YesNoCancel gives Yes, No, Cancel. A null Type leaves the list empty, and
        /// the item is still added. Returns false only when there is no message box.
        /// </summary>
        private bool StoreMessageBoxInResult(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (fieldControl.MessageBox == null)
            {
                return false;
            }
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();
            if (fieldControl.MessageBox.Type != null)
            {
                switch (fieldControl.MessageBox.Type.Value)
                {
                    case FCMessageBoxType.Ok:
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.OK));
                        break;

                    case FCMessageBoxType.OkCancel:
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.OK));
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.Cancel));
                        break;

                    case FCMessageBoxType.YesNo:
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.Yes));
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.No));
                        break;

                    case FCMessageBoxType.YesNoCancel:
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.Yes));
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.No));
                        buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.Cancel));
                        break;
                }
            }

           
            // The item carries the parsed message box as well as the buttons.
            FCMessageBoxResultItem fcmbi = new FCMessageBoxResultItem(cardPageInfo) { FCMsgBox = fieldControl.MessageBox, Buttons = buttons };

            Result.Items.Add(fcmbi);
            return true;
        }

        /// <summary>
        /// Maps a dialog button back to a message-box button: OK, Yes and No map directly, and
        /// every other type, Cancel included, becomes Cancel.
        /// </summary>
        public static FCMessageBoxButton GetButtonType(ModalDialogButton button)
        {
            if (button.Type == ModalDialogButtonType.OK)
            {
                return FCMessageBoxButton.Ok;
            }
            if (button.Type == ModalDialogButtonType.Yes)
            {
                return FCMessageBoxButton.Yes;
            }
            if (button.Type == ModalDialogButtonType.No)
            {
                return FCMessageBoxButton.No;
            }

            return FCMessageBoxButton.Cancel;
        }

        /// <summary>
        /// First looks for a card item that is visible and either editable or a text field, and
        /// that is marked Edit; the first one found becomes an FCEditFieldResultItem. Otherwise the
        /// Edit command is treated as a toolbar press: the card's field toolbar items are collected
        /// and flattened, and the first page field marked Edit decides the outcome. Returns true
        /// only when something was stored or started.
        /// </summary>
        private bool ExecuteToolbarPressedOrStoreEdit(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            // Visibility and editability are judged with this FieldsControl passed in, together
            // with the page type, failed change-log item and predefined filters.
            foreach (CardItem cardItem in cardPageInfo.Card.Items.Where(it => CardItemVisibilityHelper.IsCardItemRowVisibleByConfig(cardPageInfo.Card, it, fieldControl, null, cardPageInfo.Type, true, true) &&
                                                                               (CardItemVisibilityHelper.IsCardItemEditable(cardPageInfo.Type, cardPageInfo.FailedChangeLogItem, cardPageInfo.PredefinedFilters, cardPageInfo.Card, it, fieldControl, null, false) || it.Field.IsText)))
            {
                    if (fieldControl.Is(cardItem.Field.Name, FCItemType.Edit))
                    {
                        Result.Items.Add(new FCEditFieldResultItem(cardPageInfo, cardItem.Field));
                        return true;
                    }
            }
            
            // CardToolbarItemCollector fills menuItems; the empty string list is passed as its
            // second argument.
            List<MNMenuItem> menuItems = new List<MNMenuItem>();
            new CardToolbarItemCollector(cardPageInfo.Card, fieldControl, null).CollectFieldToolbarItems(menuItems, new List<string>());

            // Flattened items are cast to MNFieldMenuItem so their Field can be matched by name.
            IEnumerable<MNFieldMenuItem> allSimpleMenuItems = GetAllSimpleMenuItems(menuItems).Cast<MNFieldMenuItem>();
            string fieldControlValue = null;

            // Only the first field in page order that is marked Edit is handled; every path inside
            // the branch returns.
            foreach (Field field in cardPageInfo.Page.Fields)
            {
                if (fieldControl.Is(field.Name, FCItemType.Edit))
                {
                    IEnumerable<MNMenuItem> simpleMenuItems = allSimpleMenuItems.Where(mi => mi.Field.Name == field.Name).Cast<MNMenuItem>();
                    // A field with no toolbar item cannot be pressed, so nothing happens.
                    if (simpleMenuItems.Count() == 0)
                    {
                        return false;
                    }

                    // With exactly one item, its Id prefix selects the action. Unknown ids return
                    // false unless they are signature or blob uploads, which fall through to the
                    // upload checks below.
                    if (simpleMenuItems.Count() == 1)
                    {
                        MNFieldMenuItem item = (MNFieldMenuItem)simpleMenuItems.First();
                        CardItem cardItem = cardPageInfo.Card.GetCardItemByField(item.Field);

                        // Flow-field reports, cards and lists open through PageActionFlowFieldOpen
                        // with scrolling. Any other field runs its on-pressed script or operation.
                        if (item.Id.StartsWith("MENU_ID_PREFIX_DISPLAY_IN_MENU_"))
                        {
                            if (cardItem.IsFlowFieldReport)
                            {
                                new PageActionFlowFieldOpen(InitParams).OpenFlowFieldReport(cardPageInfo.Index, cardItem, FlowFieldListOpenType.WithScroll, false);
                            }
                            else if (cardItem.IsFlowField)
                            {
                                if (cardItem.IsFlowFieldCard)
                                {
                                    new PageActionFlowFieldOpen(InitParams).OpenFlowFieldCard(cardPageInfo.Index, cardItem, FlowFieldListOpenType.WithScroll, false);
                                }
                                else
                                {
                                    new PageActionFlowFieldOpen(InitParams).OpenFlowFieldList(cardPageInfo.Index, cardItem, FlowFieldListOpenType.WithScroll, true,false);
                                }
                            }
                            else
                            {
                                // The action receives a GPS position;
                                // GPSPositionHandler.HandleGPSRecordIfNeeded gets it together with
                                // the field's RecordGPS setting.
                                Action<GPSTrackingPosition> action = (gps) =>
                                {
                                    new PageActionFunctionExecution(InitParams).ExecuteOnPressedScriptOrOperation(cardPageInfo, cardItem.Field, false, true, gps);
                                };
                                GPSPositionHandler.HandleGPSRecordIfNeeded(cardItem.Field.RecordGPS, action);
                            }
                            return true;
                        }

                        // On report card pages a function item creates a report instead; otherwise
                        // PageActionFunctionExecution.Execute runs the function for this card
                        // item.
                        if (item.Id.StartsWith("MENU_ID_FUNCTION_"))
                        {
                            Action<GPSTrackingPosition> action = (gps) =>
                            {
                                if (cardPageInfo.Type == CardControllerType.Report)
                                {
                                    new PageActionReport(InitParams).Create(cardPageInfo.Index, cardItem, true, gps, new MNRect(0d, 0d, 0d, 0d));
                                }
                                else
                                {
                                    fieldControlValue = new PageActionFunctionExecution(InitParams).Execute(cardPageInfo.Index, cardItem, true, gps, true);
                                }
                            };

                            GPSPositionHandler.HandleGPSRecordIfNeeded(cardItem.Field.RecordGPS, action);
                            return true;
                        }

                        // Printing uses an empty rectangle for its position.
                        if (item.Id.StartsWith("MENU_ID_PREFIX_HTML_PRINTING"))
                        {
                            new PageActionHtmlPrinting(InitParams).Print(cardPageInfo.Index, cardItem.Field, new MNRect(0d, 0d, 0d, 0d), true);
                            return true;
                        }

                        if (item.Id.StartsWith("MENU_ID_PREFIX_ZPL_PRINTING"))
                        {
                            new PageActionZplPrinting(InitParams).Print(cardPageInfo.Index, cardItem.Field, true);
                            return true;
                        }
                        // Matched by the exact id, not by a prefix.
                        if (item.Id == "MENU_ID_CREATE_REPORT")
                        {
                            Action<GPSTrackingPosition> action = (gps) =>
                            {
                                new PageActionReport(InitParams).Create(cardPageInfo.Index, cardItem, true, gps, new MNRect(0d, 0d, 0d, 0d));
                            };

                            GPSPositionHandler.HandleGPSRecordIfNeeded(cardItem.Field.RecordGPS, action);
                            return true;
                        }

                        // Upload ids are not handled in this single-item branch; they continue to
                        // the upload checks.
                        if (!item.Id.StartsWith("MENU_ID_PREFIX_SIGNATURE_UPLOAD") && !item.Id.StartsWith("MENU_ID_PREFIX_BLOB_UPLOAD_"))
                        {
                            return false;
                        }
                    }

                    // With several items, or one upload item, uploads are checked in order:
                    // signature, camera, gallery. Only camera passes true to
                    // FileToUploadResultItem.
                    var signatureItem = simpleMenuItems.FirstOrDefault(mi => mi.Id.Contains("MENU_ID_PREFIX_SIGNATURE_UPLOAD"));
                    if (signatureItem != null)
                    {
                        Result.Items.Add(new FileToUploadResultItem(cardPageInfo, ((MNFieldMenuItem)signatureItem).Field, false));
                        return true;
                    }

                    signatureItem = simpleMenuItems.FirstOrDefault(mi => mi.Id.Contains("MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA"));
                    if (signatureItem != null)
                    {
                        Result.Items.Add(new FileToUploadResultItem(cardPageInfo, ((MNFieldMenuItem)signatureItem).Field, true));
                        return true;
                    }

                    signatureItem = simpleMenuItems.FirstOrDefault(mi => mi.Id.Contains("MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY"));
                    if (signatureItem != null)
                    {
                        Result.Items.Add(new FileToUploadResultItem(cardPageInfo, ((MNFieldMenuItem)signatureItem).Field, false));
                        return true;
                    }
                    // Several items, none of them an upload, give no action.
                    return false;
                }
            }
            return false;
           
        }

        /// <summary>
        /// Flattens depth first: a group is replaced by its descendants in order, and the groups
        /// themselves are dropped. Example: [A, G[B, H[C]], D] gives [A, B, C, D].
        /// </summary>
        private IList<MNMenuItem> GetAllSimpleMenuItems(IList<MNMenuItem> menuItems)
        {
            List<MNMenuItem> ret = new List<MNMenuItem>();
            foreach (MNMenuItem menuItem in menuItems)
            {
                if (menuItem is MNMenuItemGroup)
                {
                    ret.AddRange(GetAllSimpleMenuItems(((MNMenuItemGroup)menuItem).Items));
                }
                else
                {
                    ret.Add(menuItem);
                }
            }
            return ret;
        }

        /// <summary>
        /// Works out which pages around the card need reloading from its commands and flags, then
        /// refreshes parent, current card, drill-down target, child and grandparent in that order,
        /// and finally strips the refresh commands. Every refresh is recorded in refreshedInfos, so
        /// RefreshCard and RefreshList skip pages already done. RefreshCard re-parses the reloaded
        /// card's text and calls back into this method, so refreshes can cascade.
        /// </summary>
        private void RefreshPages(CardPageInfo cardPageInfo, List<RefreshedInfo> refreshedInfos, bool isRefreshSavingToChangeLogNeeded)
        {
            bool currentRefreshParent = cardPageInfo.FieldControl.RefreshParent;
            // Either the page's IsRefreshNeeded flag or the RefreshCurrent command reloads the
            // card itself.
            bool currentRefreshCurrent = cardPageInfo.IsRefreshNeeded || cardPageInfo.FieldControl.RefreshCurrent;
            bool currentRefreshChild = cardPageInfo.FieldControl.RefreshChild;
            bool currentRefreshGrandParent = cardPageInfo.FieldControl.RefreshGrandParent;

            bool parentCouldBeDeleted = false;
            
            Field currentRefreshDrillDownField = null;
            CardItem currentRefreshDrillDownCardItem = null;
            Relation currentRefreshDrillDownRelation = null;
            
            bool refreshDrillDown = false;

            // The drill-down refresh is used only when the named field exists and is a flow-field
            // card or list with a relation.
            if (!string.IsNullOrEmpty(cardPageInfo.FieldControl.RefreshDrillDownFieldName))
            {
                refreshDrillDown = GetRefreshDrillDownInfo(cardPageInfo, out currentRefreshDrillDownField, out currentRefreshDrillDownCardItem, out currentRefreshDrillDownRelation);
            }

            // A list directly before this card that is itself flagged for refresh forces a parent
            // refresh and passes on its ParentCouldBeDeleted value.
            if (!currentRefreshParent)
            {
                ListPageInfo parentListPageinfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1) as ListPageInfo;
                if (parentListPageinfo != null && parentListPageinfo.IsRefreshNeeded)
                {
                    currentRefreshParent = true;
                    parentCouldBeDeleted = parentListPageinfo.ParentCouldBeDeleted;
                }
            }

            if (currentRefreshParent == false && currentRefreshCurrent == false && currentRefreshChild == false && refreshDrillDown == false && currentRefreshGrandParent == false)
            {
                //no refreshing needed
                return;
            }

            if (currentRefreshParent)
            {
                // collecting the refreshed PageInfos for the parent refreshment : those should not be refreshed again when
                // refreshing the CurrentPageInfo doing that they have in their value now.
                // (imagine the refresh of the same card : the second refresh would revert back what was stored as a result in the refreshAction)
                    if (cardPageInfo.HierarchyItem == null &&  cardPageInfo.Card.ListPage == null)
                    {
                      
                        // With neither a hierarchy item nor a list page, the nearest card above,
                        // stepping over one list, is reloaded as the parent, with this card as the
                        // initiator.
                        var parent = GetParentCardPageInfo(cardPageInfo); 
                        
                        if (parent != null)
                        {
                            RefreshCard(parent, refreshedInfos, isRefreshSavingToChangeLogNeeded, cardPageInfo);
                            // Clearing the flag keeps the parent's own IsRefreshNeeded from asking
                            // for the same reload again when that page is processed.
                            parent.IsRefreshNeeded = false;
                        }                      
                    }
                    else
                    {
                        // Cards with a hierarchy item or a list page are handled by RefreshParent,
                        // which picks the parent from the hierarchy.
                        RefreshParent(cardPageInfo, refreshedInfos, parentCouldBeDeleted, isRefreshSavingToChangeLogNeeded);
                    }
                
            }
 
            if (currentRefreshCurrent)
            {
                // The card's own reload is never saved to the change log here; only related pages
                // are.
                RefreshCard(cardPageInfo, refreshedInfos, false, cardPageInfo);
                // Cleared so the flag does not ask for the same reload again.
                cardPageInfo.IsRefreshNeeded = false;
            }

            if (refreshDrillDown)
            {
                bool refreshed = false;
                // Checks that a page exists right after this one. Example: 3 opened pages and this
                // card at index 1 give 2 >= 2, so page 2 is examined.
                if (PageInfosManager.GetOpenedCount() - 1 >= cardPageInfo.Index + 1)
                {
                    // The cast expects the next page to be a list or a card.
                    ListAndCardPageInfo drillDownListAndCardPageInfo = (ListAndCardPageInfo)PageInfosManager.GetOpened(cardPageInfo.Index + 1);

                    // The next page counts as this field's drill-down only when its HierarchyItem
                    // names this card's page and the refresh field.
                    if (drillDownListAndCardPageInfo.HierarchyItem != null 
                        && cardPageInfo.Page.Name == drillDownListAndCardPageInfo.HierarchyItem.PageName 
                        && cardPageInfo.FieldControl.RefreshDrillDownFieldName == drillDownListAndCardPageInfo.HierarchyItem.FieldName
                        )
                    {
                        refreshed = true;
                        if (drillDownListAndCardPageInfo is ListPageInfo)
                        {
                            ListPageInfo drillDownListPageInfo = (ListPageInfo)drillDownListAndCardPageInfo;
                            RefreshDrillDownList(cardPageInfo, drillDownListPageInfo, refreshedInfos, cardPageInfo, isRefreshSavingToChangeLogNeeded);
                        }
                        else
                        {
                            RefreshCard((CardPageInfo)drillDownListAndCardPageInfo, refreshedInfos, isRefreshSavingToChangeLogNeeded, cardPageInfo);
                        }
                    }
                }

                // When the drill-down target is not the next opened page, nothing is downloaded
                // here (executeDownload is false). The refresh is written to the change log only
                // when isDownloadFinished holds, and a RefreshedInfo is recorded either way.
                if (!refreshed)
                {
                    // The relation is not null here, because refreshDrillDown is true only when
                    // GetRefreshDrillDownInfo found one. The flag needs an offline related page
                    // and either offline mode, or auto online/offline mode when the session did
                    // not start connected offline.
                    bool isDownloadFinished = currentRefreshDrillDownRelation.RelatedPage.IsOffline && (ConnectionStateManager.Inst.CurrentConnectionMode == CurrentConnectionMode.Offline ||  (ConnectionStateManager.Inst.IsAutoOnlineOfflineMode && !IsStartedInConnectedOfflineMode));
                    ChangeLogHierarchyItem drillDownCardHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(cardPageInfo.Card, currentRefreshDrillDownRelation, currentRefreshDrillDownField, cardPageInfo.HierarchyItem);
                    if (currentRefreshDrillDownCardItem.IsFlowFieldList)
                    {
                        DownloadDrillDownList(cardPageInfo.Card, currentRefreshDrillDownField, currentRefreshDrillDownRelation, drillDownCardHierarchyItem, false, isDownloadFinished, refreshedInfos, ProgressView);
                    }
                    else
                    {
                        DownloadDrillDownCard(cardPageInfo.Card, currentRefreshDrillDownRelation, drillDownCardHierarchyItem, false, isDownloadFinished, refreshedInfos, ProgressView);
                    }
                }
            }

            // The page after the card is reloaded only when it is a list. The page two after must
            // be a card and is reloaded unless it will close, was just added, or has a pending
            // open, next, create or close-all command.
            if (currentRefreshChild)
            {
                if (PageInfosManager.GetOpenedCount() - 1 >= cardPageInfo.Index + 1)
                {
                    if (PageInfosManager.GetOpened(cardPageInfo.Index + 1) is ListPageInfo)
                    {
                        RefreshList(PageInfosManager.GetOpenedList(cardPageInfo.Index + 1), refreshedInfos, isRefreshSavingToChangeLogNeeded, cardPageInfo);
                    }
                    if (PageInfosManager.GetOpenedCount() - 1 >= cardPageInfo.Index + 2)
                    {
                        //avoiding card of refresh card which will be closed
                        var childCard = PageInfosManager.GetOpenedCard(cardPageInfo.Index + 2);
                        if (!childCard.CloseNeeded && childCard.ModificationType != PageModificationType.Added)
                        {
                            if (childCard.FieldControl == null || (!childCard.FieldControl.CloseNeeded && childCard.FieldControl.CardOpenInformation == null && !childCard.FieldControl.NavigationNext && !childCard.FieldControl.Creation && childCard.FieldControl.CloseAllAndOpenCard == null))
                            {
                                RefreshCard(childCard, refreshedInfos, isRefreshSavingToChangeLogNeeded, cardPageInfo);
                            }
                        }
                    }
                }
            }

            // RefreshParent is called with the parent card, so what lies above that card is
            // reloaded. parentCouldBeDeleted is true only when the list check above set it.
            if (currentRefreshGrandParent)
            {
                var parent = GetParentCardPageInfo(cardPageInfo);
                if (parent != null)
                {
                    RefreshParent(parent, refreshedInfos, parentCouldBeDeleted, isRefreshSavingToChangeLogNeeded);
                }
            }
            // Refresh commands are removed from the stored text, so the same refresh is not
            // requested again when the card's text is parsed next.
            RemoveCommands(cardPageInfo, CommandRemoveType.Refresh);
        }

        /// <summary>
        /// After a card update, walks the pages from index 1 to just before the updated card,
        /// bounded by the opened count. The list directly above reloads when its page sets
        /// AutoRefreshListOnUpdate, lists further up when they set AutoRefreshListOnChildUpdate,
        /// and cards above when they set AutoRefreshCardOnChildUpdate. Example: updated card at 4
        /// checks pages 1 to 3, and page 3 uses the OnUpdate setting. Every reload saves to the
        /// change log.
        /// </summary>
        public void RefreshPagesOnUpdate(CardPageInfo updatedCardPageInfo, List<RefreshedInfo> refreshedInfos)
        {
            var opened = PageInfosManager.GetAllOpened();

            for (int i = 1; i < Math.Min(updatedCardPageInfo.Index, opened.Count); ++i)
            {
                ListPageInfo lpi = opened[i] as ListPageInfo;
                if (lpi != null)
                {
                    bool refreshOnUpdate = false;

                    if (i == updatedCardPageInfo.Index - 1)
                    {
                        refreshOnUpdate = lpi.Page.AutoRefreshListOnUpdate;
                    }
                    else 
                    {
                        refreshOnUpdate = lpi.Page.AutoRefreshListOnChildUpdate;
                    }

                    if (refreshOnUpdate)
                    {
                        RefreshList(lpi, refreshedInfos, true, updatedCardPageInfo);
                    }
                }
                else
                {
                    var cpi = opened[i] as CardPageInfo;
                    if (cpi != null && cpi.Page.AutoRefreshCardOnChildUpdate)
                    {
                        RefreshCard(cpi, refreshedInfos, true, updatedCardPageInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the refresh field name from the page's parsed commands.
        /// </summary>
        private static bool GetRefreshDrillDownInfo(CardPageInfo cardPageInfo, out Field drillDownField, out CardItem drillDownCardItem, out Relation drillDownRelation)
        {
            return GetRefreshDrillDownInfo(cardPageInfo.Card, cardPageInfo.FieldControl.RefreshDrillDownFieldName, out drillDownField, out drillDownCardItem, out drillDownRelation);
        }

        /// <summary>
        /// Resolves the drill-down field, its card item and its relation. Returns true only for a
        /// flow-field card or list item with a relation. An unknown name, caught as
        /// KeyNotFoundException, or a null field gives false with every output null. A found item
        /// that fails the test gives false while drillDownCardItem is still set.
        /// </summary>
        public static bool GetRefreshDrillDownInfo(Card.Card card, string refreshDrillDownFieldName, out Field drillDownField, out CardItem drillDownCardItem, out Relation drillDownRelation)
        {
            drillDownField = null;
            drillDownRelation = null;
            drillDownCardItem = null;

            try
            {
                drillDownField = card.Page.GetFieldByName(refreshDrillDownFieldName);
            }
            catch (KeyNotFoundException)
            {
            }

            if (drillDownField == null)
            {
                return false;
            }

            drillDownCardItem = card.GetCardItemByField(drillDownField);
            if (drillDownCardItem.IsFlowFieldCard || drillDownCardItem.IsFlowFieldList)
            {
                drillDownRelation = drillDownCardItem.Relation;
                if (drillDownRelation != null)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Chooses what to reload above the card from its hierarchy item. A PageName means the
        /// parent at index - 1 is a card. Otherwise index - 1 is a list, and when the hierarchy has
        /// a ParentHierarchy the card at index - 2 is reloaded too. A card without a hierarchy item
        /// reloads the list above only when it belongs to a list page.
        /// </summary>
        private void RefreshParent(CardPageInfo currentCardPageInfo, List<RefreshedInfo> refreshedInfos, bool parentCouldBeDeleted, bool refreshSavingToChangeLogNeeded)
        {
            if (currentCardPageInfo.HierarchyItem != null)
            {
                if (!string.IsNullOrEmpty(currentCardPageInfo.HierarchyItem.PageName))
                {
                    // parent is a card
                    RefreshCard(PageInfosManager.GetOpenedCard(currentCardPageInfo.Index - 1), refreshedInfos, refreshSavingToChangeLogNeeded, currentCardPageInfo);
                }
                else
                {
                    // parent is a list
                    RefreshList(PageInfosManager.GetOpenedList(currentCardPageInfo.Index - 1), refreshedInfos, refreshSavingToChangeLogNeeded, currentCardPageInfo);
                    if (currentCardPageInfo.HierarchyItem.ParentHierarchy == null)
                    {
                        // then the grandparent is a list : it means that drilling down meant a temporary card as a child
                        return;
                    }

                    // grandparent is a card
                    CardPageInfo grandParentCardPageInfo = PageInfosManager.GetOpenedCard(currentCardPageInfo.Index - 2);
                    // If the grandparent card no longer exists and the parent list reported that
                    // it could be deleted, the card is marked closed instead; otherwise the
                    // exception is rethrown.
                    try 
                    {
                        RefreshCard(grandParentCardPageInfo, refreshedInfos, refreshSavingToChangeLogNeeded, currentCardPageInfo);
                    }
                    catch (CardNotFoundException)
                    {
                        if (parentCouldBeDeleted)
                        {
                            grandParentCardPageInfo.SetModificationTypeToClosed();
                            return;
                        }
                        throw;
                    }
                }
            }
            else 
            {
                // parenet is a non-drilldown temporary card
                if (currentCardPageInfo.Card.ListPage != null)
                {
                    // parenet is a non-drilldown temporary card created from list card and connected to the list card
                    RefreshList(PageInfosManager.GetOpenedList(currentCardPageInfo.Index - 1), refreshedInfos, refreshSavingToChangeLogNeeded, currentCardPageInfo);
                }
            }
        }

        /// <summary>
        /// Returns the nearest card above, stepping over one list: index - 1 if that is a card,
        /// index - 2 if index - 1 is a list (null when that is not a card), and null when index - 1
        /// is neither a list nor a card.
        /// </summary>
        private CardPageInfo GetParentCardPageInfo(CardPageInfo currentCardPageInfo)
        {
            PageInfo parent = PageInfosManager.GetOpened(currentCardPageInfo.Index - 1);
            if (!(parent is ListAndCardPageInfo))
            {
                return null;
            }

            if (parent is ListPageInfo)
            {
                return PageInfosManager.GetOpened(currentCardPageInfo.Index - 2) as CardPageInfo;
            }

            return PageInfosManager.GetOpenedCard(currentCardPageInfo.Index - 1);
        }

        /// <summary>
        /// Selects which parser removal method RemoveCommands applies to the stored command text.
        /// </summary>
        private enum CommandRemoveType
        {
            Action,
            Refresh,
            Other
        }

        /// <summary>
        /// Strips one group of commands from the page's text, parses the rest into a new
        /// FieldControl with the one-argument Parse, and writes the new text back to the card's
        /// field-control item. For offline pages the new text is also saved through
        /// DatabaseManager.UpdateCard under the card's offline id. Does nothing without a
        /// FieldsControl or with empty CommandText.
        /// </summary>
        private static void RemoveCommands(CardPageInfo cardPageInfo, CommandRemoveType type)
        {
            if (cardPageInfo.FieldControl == null || string.IsNullOrEmpty(cardPageInfo.FieldControl.CommandText))
            {
                return;
            }

            string commandText;
            if (type == CommandRemoveType.Refresh)
            {
                commandText = new FieldsControlParser().RemoveRefreshCommands(cardPageInfo.FieldControl.CommandText);
            }
            else if (type == CommandRemoveType.Action)
            {
                commandText = new FieldsControlParser().RemoveActionCommands(cardPageInfo.FieldControl.CommandText);
            }
            else
            {
                commandText = new FieldsControlParser().RemoveOtherCommands(cardPageInfo.FieldControl.CommandText);
            }

            cardPageInfo.FieldControl = new FieldsControlParser().Parse(commandText);

            Field fcField = cardPageInfo.Card.Page.GetFieldByMobileType(MobileType.FieldControl);
            if (fcField == null)
            {
                return; // should never come to this
            }
            // The new text is passed for both values, so the card item matches the re-parsed
            // FieldControl.
            cardPageInfo.Card.GetCardItemByField(fcField).SetRestoredValues(commandText, commandText, false);

            if (cardPageInfo.Page.IsOffline)
            {
                List<ChangeLogModifiedValue> changeLogModifiedValues = new List<ChangeLogModifiedValue>();
                changeLogModifiedValues.Add(new ChangeLogModifiedValue() { FieldName = fcField.Name, NewValue = commandText });
                SessionManager.Instance.DatabaseManager.UpdateCard(cardPageInfo.Page, cardPageInfo.Card.OfflineCardId, changeLogModifiedValues);
            }
        }

        /// <summary>
        /// Skips a page that is already in refreshedInfos. The reload itself is skipped for offline
        /// pages when the session started connected offline, but the change-log entry and the
        /// record still happen. After a reload the list directly above updates its item for the
        /// card, matched by the tag name from before the reload. The card's text is then parsed
        /// again and RefreshPages runs for it, so refreshes requested by the reloaded text cascade.
        /// </summary>
        private void RefreshCard(CardPageInfo cardPageInfo, List<RefreshedInfo> refreshedInfos, bool isSavingToChangeLogNeeded, CardPageInfo initiatorCardPageInfo)
        {
            if (refreshedInfos != null && ContainsRefreshedPage(cardPageInfo, refreshedInfos))
            {
                return;
            }

            if (!IsStartedInConnectedOfflineMode || !cardPageInfo.Page.IsOffline)
            {
                string previousTagName = cardPageInfo.TagName;
                new PageActionRefresh(InitParams).RefreshCardSimple(cardPageInfo);

                ListPageInfo parentListPageInfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1) as ListPageInfo;
                if (parentListPageInfo != null)
                {
                    ListItemsManager listItemsManager = new ListItemsManager(parentListPageInfo, false);
                    // ModifyItem returns true when the list item changed; only then is the list
                    // marked modified.
                    if (listItemsManager.ModifyItem(cardPageInfo.Card, previousTagName))
                    {
                        parentListPageInfo.SetModificationTypeToModified();
                    }
                }
            }

            if (isSavingToChangeLogNeeded)
            {
                AddRefreshCardToChangeLog(cardPageInfo, initiatorCardPageInfo);
            }

            if (refreshedInfos != null)
            {
                // Recorded before RefreshPages recurses, which stops the recursion from coming
                // back to this card.
                refreshedInfos.Add(new RefreshedInfo(cardPageInfo));
            }

            Field fieldControlField = cardPageInfo.Card.Page.GetFieldByMobileType(MobileType.FieldControl);
            if (fieldControlField == null)
            {
                // Without a field-control field the card gets an empty FieldsControl and no
                // further refreshes cascade from it.
                cardPageInfo.FieldControl = new FieldsControl();
                return;
            }

            FieldsControlParser parser = new FieldsControlParser();
            FieldsControl fc = parser.Parse(cardPageInfo.Card.GetCardItemByField(fieldControlField.Name).ValueModified.GetReal(), GetEnabledFieldControlCommands(cardPageInfo.Index));
            cardPageInfo.FieldControl = fc;

            RefreshPages(cardPageInfo, refreshedInfos, isSavingToChangeLogNeeded);
        }

        // returns false when already processed
        private bool RefreshList(ListPageInfo listPageInfo, List<RefreshedInfo> refreshedInfos, bool isSavingToChangeLogNeeded, CardPageInfo initiatorCardPageInfo)
        {
            // The change-log entry is written before the already-processed check, so it is written
            // even when the list was reloaded earlier in this pass.
            if (isSavingToChangeLogNeeded)
            {
                AddRefreshListToChangeLog(listPageInfo, initiatorCardPageInfo);
            }
            if (ContainsRefreshedPage(listPageInfo, refreshedInfos))
            {
                return false;
            }

            // The reload is skipped for offline lists when the session started connected offline;
            // the list is still recorded.
            if (!IsStartedInConnectedOfflineMode || !listPageInfo.Page.IsOffline)
            {
                new PageActionRefresh(InitParams).RefreshListSimple(listPageInfo); 
            }

            refreshedInfos.Add(new RefreshedInfo(listPageInfo));

            return true;
        }

        /// <summary>
        /// Reloads the drill-down list with no already-refreshed check, passing the page's
        /// IsOffline value to RefreshListSimple. The list is recorded only once, and the change-log
        /// entry is added whenever requested.
        /// </summary>
        private void RefreshDrillDownList(CardPageInfo cardPageInfo, ListPageInfo drillDownListPageInfo, List<RefreshedInfo> refreshedInfos, CardPageInfo initiatorCardPageInfo, bool isSavingToChangeLogNeeded)
        {
            if (!IsStartedInConnectedOfflineMode || !drillDownListPageInfo.Page.IsOffline)
            {
                new PageActionRefresh(InitParams).RefreshListSimple(drillDownListPageInfo, drillDownListPageInfo.Page.IsOffline); 
            }

            if (isSavingToChangeLogNeeded)
            {
                AddRefreshListToChangeLog(drillDownListPageInfo, initiatorCardPageInfo);
            }

            if (refreshedInfos != null && !ContainsRefreshedPage(drillDownListPageInfo, refreshedInfos))
            {
                refreshedInfos.Add(new RefreshedInfo(drillDownListPageInfo));
            }
        }

        /// <summary>
        /// Compares references, so only the same PageInfo instance counts; another object for the
        /// same page does not.
        /// </summary>
        public static bool ContainsRefreshedPage(PageInfo pageInfo, List<RefreshedInfo> refreshedInfos)
        {
            foreach (RefreshedInfo refreshedInfo in refreshedInfos)
            {
                if (pageInfo == refreshedInfo.PageInfo)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the drill-down list's filters the same way as opening a flow-field list,
        /// preferring the used filter over the default one. It then downloads with those filters,
        /// logs the refresh to the change log, or both. A RefreshedInfo keyed by card, field and
        /// relation is recorded whether or not anything else ran.
        /// </summary>
        public static void DownloadDrillDownList(Card.Card card, Field field, Relation relation, ChangeLogHierarchyItem hierarchyItem, bool executeDownload, bool addToChangeLogs, List<RefreshedInfo> refreshedInfos, IProgressView progressView)
        {
            if (executeDownload || addToChangeLogs)
            {
                CardItem cardItem = card.GetCardItemByField(field);
                ListFilter filter;
                ListFilter filterUsed;
                bool noConfigurationFilters;
                SavedFilter savedFilter;
                PageActionFlowFieldOpen.CollectFlowFieldListFilters(card, cardItem, relation.RelatedPage, out filter, out filterUsed, out noConfigurationFilters, out savedFilter);
                ListFilter listFilter = filterUsed ?? filter;

                // The same filter copies go to the download and to the change-log entry.
                List<FilterCriteria> predefinedFilters = listFilter.RealPredefinedCopies;
                List<FilterCriteria> configuredFilters = listFilter.RealConfiguredCopies;

                if (executeDownload)
                {
                    new ListDownloader().LoadOrDownload(new ListDownloadParam(relation.RelatedPage) { ProgressView = progressView, PredefinedFilters = predefinedFilters, ConfiguredFilters = configuredFilters, ParentCardHierarchyItem = hierarchyItem, IsConnectedOffline = true });
                }

                if (addToChangeLogs)
                {
                    AddRefreshListToChangeLog(relation.RelatedPage, hierarchyItem, predefinedFilters, configuredFilters, card);
                }
            }

            if (refreshedInfos != null)
            {
                refreshedInfos.Add(new RefreshedInfo(card, false, field, relation));
            }

        }

        /// <summary>
        /// Parses the explicit value when one is given, else the card's field-control item. An
        /// empty string counts as absent, so the card item is used. Returns null, not an empty
        /// FieldsControl, when the page has no field-control field.
        /// </summary>
        public static FieldsControl CalculateFieldControl(CardPageInfo cardPageInfo, string fieldControlValue, IList<string> enabledCommands)
        {
            // fieldControl empty string will be parsed to an empty FieldsControl object
            string fieldControlValueLocal;
            if (String.IsNullOrEmpty(fieldControlValue))
            {
                
                Field fieldControlField = cardPageInfo.Card.Page.GetFieldByMobileType(MobileType.FieldControl);
                if (fieldControlField == null)
                {
                     return null;
                }

                fieldControlValueLocal = cardPageInfo.Card.GetCardItemByField(fieldControlField.Name).ValueModified.GetReal();
            }
            else
            {
                fieldControlValueLocal = fieldControlValue;
            }

            FieldsControlParser fieldsControlParser = new FieldsControlParser();
            return fieldsControlParser.Parse(fieldControlValueLocal, enabledCommands);
        }

        /// <summary>
        /// Records the RefreshedInfo before downloading. With executeDownload the related card is
        /// loaded in connected-offline mode with cacheable images. For the change log it is loaded
        /// again with IsConnectedOffline false, and that result's card is logged.
        /// CardNotFoundException is logged and not rethrown.
        /// </summary>
        public static void DownloadDrillDownCard(Card.Card card, Relation relation, ChangeLogHierarchyItem hierarchyItem, bool executeDownload, bool addToChangeLogsNeeded, List<RefreshedInfo> refreshedInfos, IProgressView progressView)
        {
            try
            {
                IList<FilterCriteria> predefinedFilters = FilterHelper.GetCardPredefinedFilters(card, relation);

                if (refreshedInfos != null)
                {
                    refreshedInfos.Add(new RefreshedInfo(card, true, null, relation));
                }

                if (executeDownload)
                {
                    //if download will be executed the cache will by downloaded both _isConnectedOfflineMode true and false
                    //it is required for the case: online drill down of online card for combination of offline and online cards
                    new CardDownloader().LoadOrDownload(new CardDownloadParam(relation.RelatedPage) { ProgressView = progressView, Filters = predefinedFilters, DownloadCacheableImages = true, IsConnectedOffline = true });
                }

                if (addToChangeLogsNeeded)
                {
                    AddRefreshCardToChangeLog(new CardDownloader().LoadOrDownload(new CardDownloadParam(relation.RelatedPage) { ProgressView = progressView, Filters = predefinedFilters, IsConnectedOffline = false}).Current.Card, hierarchyItem, card);
                }
            }
            catch (CardNotFoundException c)
            {
                // the drilled card (parent) can be deleted 
                Trace.LogError(c);
            }
        }

        /// <summary>
        /// Creates a new record from this page's index; the command alone decides, with no
        /// permission check here.
        /// </summary>
        private bool ExecuteCreation(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (!fieldControl.Creation)
            {
                return false;
            }

            new PageActionNavigation(InitParams).Create(cardPageInfo.Index, true, true);
            return true;
        }

        /// <summary>
        /// A stricter test than the Creation command alone: insert and insert-with-list must be
        /// allowed and the card must not be in its delayed creation phase.
        /// </summary>
        private bool IsCreation(CardPageInfo cardPageInfo)
        {
            return cardPageInfo.FieldControl.Creation && cardPageInfo.Card.InsertAllowed && cardPageInfo.Card.InsertWithListAllowed && !cardPageInfo.Card.IsInDelayedCreationPhase();
        }

         
        /// <summary>
        /// Returns false without the Next command. Otherwise it moves to the next record from this
        /// card's index and returns true.
        /// </summary>
        private bool ExecuteNext(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (!fieldControl.NavigationNext)
            {
                return false;
            }

            ListPageInfo listPageInfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1) as ListPageInfo;
            if (listPageInfo != null && listPageInfo.ListItems.Count == 0)
            {
                // list had been closed, so a refresh is needed, because the list is not refreshed after close, but is refreshed after navigation
                new PageActionRefresh(InitParams).RefreshListSimple(cardPageInfo.Index - 1);
            }

            // The move is made from the card's own index.
            new PageActionNavigation(InitParams).Move(cardPageInfo.Index, NavigationType.Next, true);
            return true;
        }

        /// <summary>
        /// Opens the list from ListOpenInformation, or from CloseAllAndOpenList when that is
        /// present, after closing the pages from the target index. Returns Nothing and false with
        /// no open info, or for an RFID page while the RFID setting is off. Returns OpenNext and
        /// false when the close is refused or loading fails. Otherwise returns CloseAndOpen or
        /// OpenNext with true.
        /// </summary>
        public KeyValuePair<FieldControlResult,bool> ExecuteOpenList(CardPageInfo cardPageInfo, FieldsControl fieldControl, bool initial, bool closeAllPage)
        {
            PageOpenInfo pageOpenInfo = fieldControl.ListOpenInformation;
            if (fieldControl.CloseAllAndOpenList != null)
            {
                pageOpenInfo = fieldControl.CloseAllAndOpenList;
            }

            if (pageOpenInfo == null)
            {
                return new KeyValuePair<FieldControlResult,bool>(FieldControlResult.Nothing, false);
            }

            if (pageOpenInfo.Page.IsRFIDPage && !SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"))
            {
                return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.Nothing, false);  //this message has to be skipped, because otherwise doesnt work list close dialog
            }

            int pageToClosedIndex;
            if (closeAllPage)
            {
                pageToClosedIndex = 1; //means only the main menu remains opened
            }
            else
            {
                // The new list takes the place after the current page, and everything from there
                // on is closed.
                pageToClosedIndex = cardPageInfo.Index + 1;

            }

            ModificationResult closingModificationResult;
            if (!new PageActionClose(InitParams).Close(pageToClosedIndex, false, out closingModificationResult))
            {
                return new KeyValuePair<FieldControlResult,bool>(FieldControlResult.OpenNext, false);
            }
            // The close result is spread to the page just before the freed index.
            SpreadModificationResult(closingModificationResult, pageToClosedIndex - 1);

            // Set only after a successful load, so unread-state tracking runs only for downloaded
            // lists.
            bool isOnline = false;
            if (pageOpenInfo.Page.IsRFIDPage)
            {
                try
                {
                    new PageActionRFID(InitParams).OpenList(pageOpenInfo.Page, pageToClosedIndex);
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                    return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.OpenNext, false);
                }
            }
            else
            {
                System.Collections.Generic.IList<ListItem> list;
                try
                {
                    list = new ListDownloader().LoadOrDownload(new ListDownloadParam(pageOpenInfo.Page) { ProgressView = ProgressView, ConfiguredFilters = pageOpenInfo.Filters, IsConnectedOffline = IsStartedInConnectedOfflineMode });
                    isOnline = true;
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                    return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.OpenNext, false);
                }

                
                // The opening filters become predefined criteria of type PredefinedFromConfigured.
                // The barcode fields and quick filter settings are computed from this filter.
                ListFilter listFilter = new ListFilter();
                List<ListFilterCriteria> filters = new List<ListFilterCriteria>();
                foreach (FilterCriteria fc in pageOpenInfo.Filters)
                {
                    filters.Add(new ListFilterCriteria(fc, ListFilterType.PredefinedFromConfigured, false, true));
                }

                listFilter.AddPredefined(filters);

                IList<IList<BarcodeFieldInfo>> barcodeFieldInfosList;
                Field barcodeField;
                ListController.CollectBarcodeFields(pageOpenInfo.Page, listFilter, null, out barcodeFieldInfosList, out barcodeField);

                ListQuickFilterSettings listQuickFilterSettings = CreateListQuickFilterSettings(pageOpenInfo.Page, null, null);
                if (isOnline)
                {
                    HandleListUnreadStateTrackingForListItems(pageOpenInfo.Page, false, null, pageToClosedIndex, listFilter, list);
                }
                ListPageInfo newListPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(pageToClosedIndex, pageOpenInfo.Page, TagNameHelper.GetListTagNameByPage(pageOpenInfo.Page), list, listFilter, barcodeFieldInfosList, barcodeField, listQuickFilterSettings)
                {
                    IsAdded = true,
                    OpenType = FlowFieldListOpenType.WithScroll,
                    SelectionInfo = new ListSelectionInfo(){MultiSelectMode = false}
                });

                // The new list sits at the freed index, added as a page with scrolling and single
                // selection.
                PageInfosManager.Add(newListPageInfo);

                if (initial)
                {
                    // On the initial open, the new page's own field control runs through
                    // ExecuteFieldControlWithOnOpenResultHandling.
                    ExecuteFieldControlWithOnOpenResultHandling(pageToClosedIndex, null);
                }
            }

            return closeAllPage ? new KeyValuePair<FieldControlResult, bool>(FieldControlResult.CloseAndOpen, true) : new KeyValuePair<FieldControlResult, bool>(FieldControlResult.OpenNext, true);
        }

        /// <summary>
        /// Loads the target card first, asking for its open function. If the card is already opened
        /// relative to this page, nothing happens. A card of the same page that is an item of the
        /// list directly above is a drill-down: it replaces the current card instead of opening
        /// after it, and the method returns CloseAndOpenLast.
        /// </summary>
        private KeyValuePair<FieldControlResult, bool> ExecuteOpenCard(CardPageInfo cardPageInfo, FieldsControl fieldControl, bool initial, bool closeAllPage)
        {
            PageOpenInfo pageOpenInfo = fieldControl.CardOpenInformation;
            if (fieldControl.CloseAllAndOpenCard != null)
            {
                pageOpenInfo = fieldControl.CloseAllAndOpenCard;
            }

            if (pageOpenInfo == null)
            {
                return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.Nothing, false);
            }

            ModificationResult cardToOpenModificationResult;
            string filter;
            try
            {
                cardToOpenModificationResult = new CardDownloader().LoadOrDownload(new CardDownloadParam(pageOpenInfo.Page) { ProgressView = ProgressView, Filters = pageOpenInfo.Filters, DownloadCacheableImages = true, CallOnOpenFunction = true, IsConnectedOffline = IsStartedInConnectedOfflineMode }, out filter);
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.OpenNext, false);
            }

            // IsCardOpened is checked before any page is closed, so an already opened card leaves
            // the stack unchanged.
            if (cardPageInfo != null && IsCardOpened(cardToOpenModificationResult.Current.Card, cardPageInfo.Index))
            {
                return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.Nothing, false);
            }

            bool isDrilldown = false;
            ListPageInfo dispatchListPageInfo = null;

            if (cardPageInfo != null && pageOpenInfo.Page.Name == cardPageInfo.Page.Name)
            {
                dispatchListPageInfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1) as ListPageInfo;
                if (dispatchListPageInfo != null && 
                    dispatchListPageInfo.Page.RelatedPage.Name == cardPageInfo.Page.Name &&
                    new ListItemsManager(dispatchListPageInfo, false).Contains(cardToOpenModificationResult.Current.Card))
                {
                    isDrilldown = true;
                }
            }

            int pageToClosedIndex;
            if (closeAllPage)
            {
                pageToClosedIndex = 1; //means only the main menu remains opened
            }
            else
            {
                // Example: current card at 3; a drill-down closes from 3 and adds the card at 3,
                // otherwise pages close from 4 and the card is added at 4.
                pageToClosedIndex = isDrilldown ? cardPageInfo.Index : cardPageInfo.Index + 1;
            }

            ModificationResult closingModificationResult;
            if (!new PageActionClose(InitParams).Close(pageToClosedIndex, false, out closingModificationResult))
            {
                return new KeyValuePair<FieldControlResult, bool>(FieldControlResult.OpenNext, false);
            }

            SpreadModificationResult(closingModificationResult, pageToClosedIndex - 1);

            AddCardPage(pageToClosedIndex, TagNameHelper.GetCardTagNameByCard(cardToOpenModificationResult.Current.Card), CardControllerType.Normal, cardToOpenModificationResult.Current.Card, null, null, AddType.AddedExisting, false, isDrilldown, null, ListAndCardControllerBase.FavoriteMenu.Add, null, isDrilldown, true, filter);

            // The close result goes to the page before the new index, and the load result goes to
            // the new card's index.
            SpreadModificationResult(cardToOpenModificationResult, pageToClosedIndex);

            if (initial)
            {
                ExecuteFieldControlWithOnOpenResultHandling(pageToClosedIndex, filter);
            }

            return closeAllPage ? new KeyValuePair<FieldControlResult, bool>(FieldControlResult.CloseAndOpen, true) : new KeyValuePair<FieldControlResult, bool>(isDrilldown ? FieldControlResult.CloseAndOpenLast : FieldControlResult.OpenNext, true);
        }

        /// <summary>
        /// Returns false unless the command or the page's CloseNeeded flag asks for a close. Closes
        /// from this page's index, clears the flag, spreads the result to the page before it and
        /// runs Execute again.
        /// </summary>
        private bool ExecuteClose(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (!fieldControl.CloseNeeded && !cardPageInfo.CloseNeeded)
            {
                return false;
            }

            ModificationResult closingModificationResult;
            new PageActionClose(InitParams).Close(cardPageInfo.Index, false, out closingModificationResult);
            cardPageInfo.CloseNeeded = false;

            SpreadModificationResult(closingModificationResult, cardPageInfo.Index - 1);

            // The nested pass parses every remaining page again and may run another action; its
            // result is dropped and Close is returned.
            Execute();

            return true;
        }

        /// <summary>
        /// Removes configured, non-own field filters from the list directly above. An empty
        /// ParentFilterFieldsToRemove removes all of them; otherwise only the listed fields go,
        /// plus any filter not present in the BeforeBarcodingInfo filter. Returns false only
        /// without a removal command, and true even when no list is above.
        /// </summary>
        private bool ExecuteParentFilterRemoving(CardPageInfo cardPageInfo, FieldsControl fieldControl, List<RefreshedInfo> refreshedInfos)
        {
            if (fieldControl.ParentFilterFieldsToRemove == null)
            {
                return false;
            }

            ListPageInfo listPageInfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1) as ListPageInfo;
            if (listPageInfo == null)
            {
                return true;
            }

            List<string> removableFieldNames = new List<string>();

            foreach (ListFilterCriteria filterCriteria in listPageInfo.Filter.Configured.Where(fc => fc.IsFieldFilter && !fc.IsOwn))
            {
                // Example: filters A, B and C with removal list [B] remove B; when the
                // BeforeBarcodingInfo filter holds only A, C is removed as well.
                if (fieldControl.ParentFilterFieldsToRemove.Count() == 0 || fieldControl.ParentFilterFieldsToRemove.Any(fieldName => fieldName == filterCriteria.Field.Name))
                {
                    removableFieldNames.Add(filterCriteria.Field.Name);
                }
                else
                {
                    // this line must be handled separately because there can be a BarcodingInfo field 
                    // what have a set filter and if it's this filter the set filter fields must be removed anyway (even when not in the fcRemove parameters list)
                    if (listPageInfo.BeforeBarcodingInfo != null && listPageInfo.BeforeBarcodingInfo.Filter != null && !listPageInfo.BeforeBarcodingInfo.Filter.Configured.Any(fcBb => fcBb.Field.Name == filterCriteria.Field.Name))
                    {
                        removableFieldNames.Add(filterCriteria.Field.Name);
                    }
                }
            }

            foreach (var fieldName in removableFieldNames)
            {
                listPageInfo.Filter.RemoveConfigured(fieldName, false);
            }

            // When anything was removed, the saved barcoding state is reset, the filter is marked
            // changed, and the list is reloaded unless the session started connected offline. It
            // is recorded as refreshed either way, so the refresh loop skips it.
            if (removableFieldNames.Count > 0)
            {
                if (listPageInfo.BeforeBarcodingInfo != null && listPageInfo.BeforeBarcodingInfo.Filter != null)
                {
                    listPageInfo.ResetBeforeBarcodingInfo();
                }

                listPageInfo.IsFilterChanged = true;

                if (!IsStartedInConnectedOfflineMode)
                {
                    new PageActionRefresh(InitParams).RefreshListSimple(listPageInfo);
                }
                refreshedInfos.Add(new RefreshedInfo(listPageInfo));
            }

            return true;
        }

        /// <summary>
        /// Needs the command and a hierarchy item. Picks the close index: the card directly above;
        /// or, when a list sits there, the list for a top-level item without ParentHierarchy, and
        /// the card two above for a drill-down. Closing from that index also closes this page. The
        /// parent's CloseNeeded flag is cleared, the result is spread to the page before it, and
        /// Execute runs again.
        /// </summary>
        private bool ExecuteParentClose(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (!fieldControl.CloseParentNeeded || cardPageInfo.HierarchyItem == null)
            {
                return false;
            }

            CardPageInfo parentCardPageInfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1) as CardPageInfo;       // parent can be a list (in case of 2 refreshes initiated by fieldcontrol command) so parentCardPageInfo can be null!

            int closeIndex;
            if (parentCardPageInfo == null)
            {
                if (cardPageInfo.HierarchyItem.ParentHierarchy == null)
                {
                    closeIndex = cardPageInfo.Index - 1; //non drilldown card created from list, so it is considered to be the grandparent of the currentpage (parent is the list)
                }
                else
                {
                    closeIndex = cardPageInfo.Index - 2; //card will be closed (drilldown card) but the parent is the same card as the current page (current page is its child)
                    parentCardPageInfo = PageInfosManager.GetOpenedCard(closeIndex); //card will be closed (drilldown card) so we have to store it (to RefreshNeeded) for next time
                }
            }
            else
            {
                closeIndex = cardPageInfo.Index - 1; //parent is a card
            }

            ModificationResult modificationResult;
            new PageActionClose(InitParams).Close(closeIndex, false, out modificationResult);

            if (parentCardPageInfo != null)
            {
                parentCardPageInfo.CloseNeeded = false;
            }

            SpreadModificationResult(modificationResult, closeIndex - 1);

            Execute();

            return true;
        }

        /// <summary>
        /// Does nothing without a focus field name; otherwise the field is looked up by name on the
        /// page and stored in Result.
        /// </summary>
        private void StoreBarcodeFocusSettingInResult(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            if (string.IsNullOrEmpty(fieldControl.BarcodeFocusFieldName))
            {
                return ;
            }

            Result.Items.Add(new BarcodeFocusToSetResultItem( cardPageInfo, cardPageInfo.Page.GetFieldByName(fieldControl.BarcodeFocusFieldName)));
        }

        /// <summary>
        /// Returns null when no commands are enabled. When
        /// InitParams.EnabledFieldControlCommandsPageIndex has a value, only a page equal to
        /// EnabledFieldControlCommandsPageIndex gets the list and other pages get null; otherwise
        /// every page gets it.
        /// </summary>
        private IList<string> GetEnabledFieldControlCommands(int pageIndex)
        {
            if (EnabledFieldControlCommands == null)
            {
                return null;
            }

            if (InitParams.EnabledFieldControlCommandsPageIndex.HasValue)
            {
                if (pageIndex != EnabledFieldControlCommandsPageIndex.Value)
                {
                    return null;
                }

                return EnabledFieldControlCommands;
            }

            return EnabledFieldControlCommands;
        }

        /// <summary>
        /// Acts only when a page exists after this one. Example: a card at index 2 needs at least 4
        /// opened pages. It closes from index + 1, clears the child card's CloseNeeded flag,
        /// spreads the result to this page and runs Execute again.
        /// </summary>
        private bool ExecuteChildClose(CardPageInfo cardPageInfo, FieldsControl fieldControl)
        {
            int childCardPageInfoIndex = cardPageInfo.Index + 1;
            if (!fieldControl.CloseChildNeeded || PageInfosManager.GetOpenedCount() <= childCardPageInfoIndex)
            {
                return false;
            }

            // Read before the close, which removes the page from the opened list.
            PageInfo childpageInfo = PageInfosManager.GetOpened(childCardPageInfoIndex);

            ModificationResult modificationResult;

            new PageActionClose(InitParams).Close(childCardPageInfoIndex, false, out modificationResult);
            if (childpageInfo is CardPageInfo)
            {
                ((CardPageInfo)childpageInfo).CloseNeeded = false;
            }

            SpreadModificationResult(modificationResult, cardPageInfo.Index);

            // The nested pass handles the pages that remain; its result is dropped and CloseChild
            // is returned.
            Execute();

            return true;
        }
    }
}
