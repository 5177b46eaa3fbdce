/*
 * Turns a compact comma-separated command string into a FieldsControl object, and strips chosen
 * command groups back out of such strings. Parse splits the text on commas and reads each token as
 * a command name before the first colon and an argument after it. One long if-else chain then sets
 * flags, adds field items, builds list styling, records stage actions or resolves page-open
 * targets through the configured pages. Message box parts are gathered across tokens and kept only
 * if all four are present. Commas and colons inside arguments travel as ### and $$$, and are
 * restored only where the parser calls the reset helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.ViewModelController;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.List;

namespace AldeLin.WebService.Parser
{
    public class FieldsControlParser
    {
        /// <summary>
        /// Maps each list cell color command to its row and column in the three-by-two
        /// GridTextColors grid. Each entry is a one-row array, so element [0,0] is the row and
        /// [0,1] the column; for example mrcc gives row 1, column 1. Parse looks up the lowercased
        /// command here after the flc and slc checks.
        /// </summary>
        static Dictionary<string, int[,]> _ListCellColor = new Dictionary<string, int[,]>()
        {
            {"tlcc", new int[1, 2] {{0, 0}}},
            {"trcc", new int[1, 2] {{0, 1}}},
            {"mlcc", new int[1, 2] {{1, 0}}},
            {"mrcc", new int[1, 2] {{1, 1}}},
            {"blcc", new int[1, 2] {{2, 0}}},
            {"brcc", new int[1, 2] {{2, 1}}},
        };

        #region Separators

        /// <summary>
        /// Separates a command name from its argument. Only the first occurrence in a token does
        /// this, so an argument may hold more colons that later steps split again.
        /// </summary>
        const string SEP_CMD_DETAIL = ":";
        /// <summary>
        /// Parse and RemoveCommands split on the literal ',' rather than on this constant. A comma
        /// meant to survive inside an argument is therefore sent as ### and restored where
        /// ResetEscapedComma is called.
        /// </summary>
        const string SEP_CMD = ",";

        #endregion

        #region Public commands with :

        /// <summary>
        /// Refresh command names, public so they can be referenced outside this class.
        /// </summary>
        public const string CMD_REFRESH_PARENT = "rp";
        public const string CMD_REFRESH_CHILD = "rc";
        public const string CMD_REFRESH_CURRENT = "rcu";
        public const string CMD_REFRESH_DRILL_DOWN = "rd";
        public const string CMD_REFRESH_GRAND_PARENT = "rgp";

        /// <summary>
        /// The name plus a colon is the prefix RemoveCommands matches. Including the colon keeps
        /// rc: from also catching rcu: tokens, since rcu:X does not start with rc:.
        /// </summary>
        const string CMD_WITH_SEP_REFRESH_PARENT = CMD_REFRESH_PARENT + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_REFRESH_CHILD = CMD_REFRESH_CHILD + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_REFRESH_CURRENT = CMD_REFRESH_CURRENT + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_REFRESH_DRILL_DOWN = CMD_REFRESH_DRILL_DOWN + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_REFRESH_GRAND_PARENT = CMD_REFRESH_GRAND_PARENT + SEP_CMD_DETAIL;

        /// <summary>
        /// Prefixes that RemoveRefreshCommands strips: rp:, rc:, rcu:, rd: and rgp:.
        /// </summary>
        readonly static string[] CMDS_WITH_SEP_REFRESH = { CMD_WITH_SEP_REFRESH_PARENT, CMD_WITH_SEP_REFRESH_CHILD, CMD_WITH_SEP_REFRESH_CURRENT,
             CMD_WITH_SEP_REFRESH_DRILL_DOWN, CMD_WITH_SEP_REFRESH_GRAND_PARENT};
        #endregion

        #region Action commands with :

        /// <summary>
        /// Parse lowercases command names before it compares them with these, so incoming text may
        /// use any case, as in the MI: and MB: keys built by GetMessageBoxResponse.
        /// </summary>
        const string CMD_EDIT = "e";
        const string CMD_NEXT = "n";
        const string CMD_CLOSE = "c";
        const string CMD_CREATION = "a";
        const string CMD_OPEN = "o";
        const string CMD_MSG_BOX_ID = "mi";
        const string CMD_MSG_BOX_CAPTION = "mc";
        const string CMD_MSG_BOX_TEXT = "mt";
        const string CMD_MSG_BOX_BUTTONS = "mb";

        /// <summary>
        /// Public, unlike its neighbours. Its prefixed form is listed under the other commands, not
        /// the action commands.
        /// </summary>
        public const string CMD_REMOVE_PARENT_FILTER = "pr";
        const string CMD_CLOSE_PARENT = "cp";
        const string CMD_CLOSE_ALL_AND_OPEN_CARD = "cao";
        const string CMD_SET_TOAST_MESSAGE = "t";

        const string CMD_OPEN_LIST = "ol";
        const string CMD_CLOSE_ALL_AND_OPEN_LIST = "caol";

        const string CMD_WITH_SEP_EDIT = CMD_EDIT + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_NEXT = CMD_NEXT + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_CLOSE = CMD_CLOSE + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_OPEN = CMD_OPEN + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_CREATION = CMD_CREATION + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_MSG_BOX_ID = CMD_MSG_BOX_ID + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_MSG_BOX_CAPTION = CMD_MSG_BOX_CAPTION + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_MSG_BOX_TEXT = CMD_MSG_BOX_TEXT + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_MSG_BOX_BUTTONS = CMD_MSG_BOX_BUTTONS + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_CMD_REMOVE_PARENT_FILTER = CMD_REMOVE_PARENT_FILTER + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_CLOSE_PARENT = CMD_CLOSE_PARENT + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_CLOSE_ALL_AND_OPEN_CARD = CMD_CLOSE_ALL_AND_OPEN_CARD + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_SET_TOAST_MESSAGE = CMD_SET_TOAST_MESSAGE + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_OPEN_LIST = CMD_OPEN_LIST + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_CLOSE_ALL_AND_OPEN_LIST = CMD_CLOSE_ALL_AND_OPEN_LIST + SEP_CMD_DETAIL;
        /// <summary>
        /// Refers to CMD_CLOSE_CHILD, which is declared further down; C# constants may be used
        /// before their declaration.
        /// </summary>
        const string CMD_WITH_SEP_CLOSE_CHILD = CMD_CLOSE_CHILD + SEP_CMD_DETAIL;

        /// <summary>
        /// Prefixes that RemoveActionCommands strips. pr: and t: are not here; they sit in
        /// CMDS_WITH_SEP_OTHER. f:, r:, h: and the list styling commands are in no removal list.
        /// </summary>
        readonly static string[] CMDS_WITH_SEP_ACTION = { CMD_WITH_SEP_EDIT, CMD_WITH_SEP_NEXT, CMD_WITH_SEP_CLOSE, CMD_WITH_SEP_OPEN, CMD_WITH_SEP_CREATION, 
            CMD_WITH_SEP_MSG_BOX_ID, CMD_WITH_SEP_MSG_BOX_CAPTION, CMD_WITH_SEP_MSG_BOX_TEXT, CMD_WITH_SEP_MSG_BOX_BUTTONS,
        CMD_WITH_SEP_CLOSE_ALL_AND_OPEN_CARD, CMD_WITH_SEP_CLOSE_PARENT, CMD_WITH_SEP_OPEN_LIST,
        CMD_WITH_SEP_CLOSE_ALL_AND_OPEN_LIST, CMD_WITH_SEP_CLOSE_CHILD };
        #endregion


        #region Field control with :

        /// <summary>
        /// Field appearance command. Its argument is
        /// topic:hidden:readonly:caption:captionColor:valueColor, read by position in Parse.
        /// </summary>
        public const string CMD_FIELD_LOOKS = "f";

        #endregion

        #region Field control without :

        /// <summary>
        /// Parse only reads tokens that contain a colon, so these are written like the others, as
        /// r:F1, h:F2 or cc:.
        /// </summary>
        public const string CMD_READONLY = "r";
        public const string CMD_HIDDEN = "h";
        public const string CMD_CLOSE_CHILD = "cc";
        #endregion


        #region UI control

        /// <summary>
        /// List row styling: flc and slc set the first and second line text colors, bc the
        /// background and ri the icon. All of them write to ListItemStyle, which is created on
        /// first use.
        /// </summary>
        const string LIST_UI_FIRSTLINE_COLOR = "flc";
        const string LIST_UI_SECOND_COLOR = "slc";
        const string LIST_UI_BACKGROUND_COLOR = "bc";
        const string LIST_UI_ROW_ICON = "ri";
        #endregion

        #region Other commands with :

        /// <summary>
        /// Prefixes that RemoveOtherCommands strips. It references constants declared below, which
        /// is allowed because they are const.
        /// </summary>
        readonly static string[] CMDS_WITH_SEP_OTHER =
		{   
			CMD_WITH_SEP_CMD_REMOVE_PARENT_FILTER,
            CMD_WITH_SEP_SET_TOAST_MESSAGE,
            CMD_WITH_SEP_BARCODE_FOCUS,
            CMD_WITH_SEP_SET_STAGE_VALIDATED, CMD_WITH_SEP_RESET_STAGE_VALIDATION,
            CMD_WITH_SEP_SET_FIELD_VALIDATED, CMD_WITH_SEP_RESET_FIELD_VALIDATION, CMD_WITH_SEP_FINISH_STAGING, CMD_WITH_SEP_RESET_STAGING
		};

        //getkeyboardfocus control
        const string CMD_SET_BARCODE_FOCUS = "sf";
        const string CMD_WITH_SEP_BARCODE_FOCUS = CMD_SET_BARCODE_FOCUS + SEP_CMD_DETAIL;

        //stagemanager control
        const string CMD_SET_STAGE_VALIDATED = "ssv";
        const string CMD_RESET_STAGE_VALIDATION = "rsv";
        const string CMD_SET_FIELD_VALIDATED = "sfv";
        const string CMD_RESET_FIELD_VALIDATION = "rfv";
        const string CMD_FINISH_STAGING = "fs";
        const string CMD_RESET_STAGING = "rs";

        /// <summary>
        /// fs and rs take no argument, ssv and rsv take colon-separated category codes, and sfv and
        /// rfv take a field name.
        /// </summary>
        const string CMD_WITH_SEP_SET_STAGE_VALIDATED = CMD_SET_STAGE_VALIDATED + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_RESET_STAGE_VALIDATION = CMD_RESET_STAGE_VALIDATION + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_SET_FIELD_VALIDATED = CMD_SET_FIELD_VALIDATED + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_RESET_FIELD_VALIDATION = CMD_RESET_FIELD_VALIDATION + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_FINISH_STAGING = CMD_FINISH_STAGING + SEP_CMD_DETAIL;
        const string CMD_WITH_SEP_RESET_STAGING = CMD_RESET_STAGING + SEP_CMD_DETAIL;
        #endregion

        #region Fields control
        /// <summary>
        /// Fields: F1:1,F2:1,F3:1
        /// </summary>
        public FieldsControl Parse(string text)
        {
            // Every command is enabled, and page-open commands that fail to parse are dropped.
            return Parse(text, null);
        }

        public FieldsControl Parse(string text, IList<string> enabledCommands)
        {
            // Page-open results are kept only when their parsing succeeded.
            return Parse(text, enabledCommands, false);
        }

        /// <summary>
        /// enabledCommands is a whitelist checked against the lowercased command name, so entries
        /// should be lowercase to match; null enables all. When returnPageOpenWithError is true, o,
        /// cao, ol and caol results are stored even if ParsingResult is not OK, so the caller can
        /// read ParsingErrorDescription.
        /// </summary>
        public FieldsControl Parse(string text, IList<string> enabledCommands, bool returnPageOpenWithError)
        {
            // The control receives the raw text before a null is replaced below, so it still sees
            // null if null was passed.
            FieldsControl control = new FieldsControl(text);

            FCMessageBox msgBox = null;
            // A null text becomes empty. Splitting that yields one empty token with no colon, so
            // an empty control is returned.
            if (text == null)
            {
                text = "";
            }

            // Tokens are processed left to right, and later tokens overwrite single-valued
            // properties set by earlier ones. For example, in o:A,o:B the second successful open
            // wins.
            foreach (String ctrlCmd in text.Split(','))
            {
                string cmdAll = ctrlCmd.Trim();

                // Tokens without a colon are skipped entirely.
                int index = cmdAll.IndexOf(':');

                if (index >= 0)
                {
                    //Find command value. The examples of commands are: r:F1, h:F2 ....
                    string cmd = cmdAll.Substring(0, index).Trim().ToLower();
                    // Everything after the first colon, trimmed. For f:Qty::1 the content is
                    // Qty::1, which is split further below.
                    string content = cmdAll.Substring(index + 1).Trim();

                    // Each branch also checks IsCommandEnabled. A matching but disabled command
                    // falls through the remaining branches; none of them compares against the same
                    // name, so the command is ignored.
                    if (cmd == CMD_READONLY && IsCommandEnabled(cmd, enabledCommands))
                    {
                        control.Add(content, FCItemType.ReadOnly);
                    }
                    else
                        if (cmd == CMD_HIDDEN && IsCommandEnabled(cmd, enabledCommands))
                        {
                            control.Add(content, FCItemType.Hidden);
                        }
                        else
                            if (cmd == CMD_EDIT && IsCommandEnabled(cmd, enabledCommands))
                            {
                                control.Add(content, FCItemType.Edit);
                            }
                            else
                                if (cmd == CMD_NEXT && IsCommandEnabled(cmd, enabledCommands))
                                {
                                    // n: and c: only set flags and ignore their argument, so n:
                                    // and n:anything behave the same.
                                    control.NavigationNext = true;
                                }
                                else
                                    if (cmd == CMD_CLOSE && IsCommandEnabled(cmd, enabledCommands))
                                    {
                                        control.CloseNeeded = true;
                                    }
                                    else if (cmd == CMD_MSG_BOX_ID && IsCommandEnabled(cmd, enabledCommands)) // Support for message box
                                    {
                                        // The message box is built from up to four tokens (mi, mc,
                                        // mt, mb) in any order. Whichever arrives first creates
                                        // it, and it is checked after the loop.
                                        if (msgBox == null)
                                        {
                                            msgBox = new FCMessageBox();
                                        }

                                        // A non-numeric id is logged and leaves Id as it was, so
                                        // the check after the loop may then discard the whole
                                        // message box.
                                        try
                                        {
                                            msgBox.Id = Convert.ToInt32(content);
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.Trace.LogError(ex);
                                        }
                                    }
                                    else
                                        if (cmd == CMD_MSG_BOX_CAPTION && IsCommandEnabled(cmd, enabledCommands))
                                        {
                                            if (msgBox == null)
                                            {
                                                msgBox = new FCMessageBox();
                                            }

                                            // Caption and text restore ### to commas but leave $$$
                                            // as it is, unlike field captions and open filters.
                                            msgBox.Caption = ResetEscapedComma(content);
                                        }
                                        else
                                            if (cmd == CMD_MSG_BOX_TEXT && IsCommandEnabled(cmd, enabledCommands))
                                            {
                                                if (msgBox == null)
                                                {
                                                    msgBox = new FCMessageBox();
                                                }

                                                msgBox.Text = ResetEscapedComma(content);
                                            }

                                            else
                                                if (cmd == CMD_MSG_BOX_BUTTONS && IsCommandEnabled(cmd, enabledCommands))
                                                {
                                                    if (msgBox == null)
                                                    {
                                                        msgBox = new FCMessageBox();
                                                    }

                                                    try
                                                    {
                                                        // The name is matched ignoring case. An unknown name
                                                        // is logged, and Type keeps its earlier value, which
                                                        // the check after the loop treats as missing if it
                                                        // is still null.
                                                        msgBox.Type = (FCMessageBoxType)Enum.Parse(typeof(FCMessageBoxType), content, true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Utils.Trace.LogError(ex);
                                                    }
                                                }

                                                else
                                                    if (cmd == CMD_FIELD_LOOKS && IsCommandEnabled(cmd, enabledCommands))
                                                    {
                                                        // Positions after the topic are 1 hidden, 2
                                                        // readonly, 3 caption, 4 caption color and 5 value
                                                        // color. For example, f:Qty::1:Net###Total splits
                                                        // into Qty, empty, 1 and Net###Total. That gives Qty
                                                        // a ReadOnly item and the caption Net,Total.
                                                        string[] conts = content.Split(new char[] { ':' });
                                                        if (conts.Length == 0)
                                                        {
                                                            Utils.Trace.LogError("Invalid field properties in fields control: " + content);
                                                            continue;
                                                        }

                                                        string topic = conts[0];
                                                        // Elements past position 5 match no case in the
                                                        // switch and are ignored.
                                                        for (int i = 1; i < conts.Length; i++)
                                                        {
                                                            string cont = conts[i];
                                                            // An empty slot adds nothing, which lets a sender
                                                            // skip positions with consecutive colons.
                                                            if (cont.Length == 0)
                                                                continue;

                                                            switch (i)
                                                            {
                                                                case 1:
                                                                    // Only the exact text 1 adds Hidden; 0 or any other
                                                                    // value adds nothing. Nothing in this method removes
                                                                    // a Hidden item added earlier.
                                                                    if (cont == "1")
                                                                    {
                                                                        control.Add(topic, FCItemType.Hidden);
                                                                    }

                                                                    break;
                                                                case 2:
                                                                    if (cont == "1")
                                                                    {
                                                                        control.Add(topic, FCItemType.ReadOnly);
                                                                    }

                                                                    break;

                                                                case 3:
                                                                    // Both escapes are restored, so ### becomes a comma
                                                                    // and $$$ a colon; the comma reset runs first.
                                                                    control.Add(topic, FCItemType.Caption, ResetEscapedDQ(ResetEscapedComma(cont)));
                                                                    break;

                                                                case 4:
                                                                    try
                                                                    {
                                                                        // MNColor.Parse is called only to validate. The
                                                                        // original text, not the parsed color, is stored,
                                                                        // and an unparseable color is logged and skipped.
                                                                        MNColor.Parse(cont);
                                                                        control.Add(topic, FCItemType.CaptionColor, cont);
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                        Utils.Trace.LogError("Invalid field color in fields control: " + cont);
                                                                    }

                                                                    break;

                                                                case 5:
                                                                    try
                                                                    {
                                                                        MNColor.Parse(cont);
                                                                        control.Add(topic, FCItemType.ValueColor, cont);
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                        Utils.Trace.LogError("Invalid field color in fields control: " + cont);
                                                                    }

                                                                    break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                        if (cmd == CMD_CREATION && IsCommandEnabled(cmd, enabledCommands))
                                                        {
                                                            control.Creation = true;
                                                        }
                                                        else
                                                            if (cmd == CMD_OPEN && IsCommandEnabled(cmd, enabledCommands))
                                                            {
                                                                // o: opens a card. The content is
                                                                // Page:Field1:Filter1:Field2:Filter2..., resolved by
                                                                // ParseOpenInfo into equality filters.
                                                                PageOpenInfo openInfo = ParseCardOpen(content);

                                                                // When returnPageOpenWithError is false, a failed
                                                                // parse leaves any CardOpenInformation set by an
                                                                // earlier token in place.
                                                                if (returnPageOpenWithError || openInfo.ParsingResult == PageOpenParsingResult.OK)
                                                                {
                                                                    control.CardOpenInformation = openInfo;
                                                                }
                                                            }
                                                            else
                                                                if (cmd == CMD_REFRESH_PARENT && IsCommandEnabled(cmd, enabledCommands))
                                                                {
                                                                    control.RefreshParent = true;
                                                                }
                                                                else
                                                                    if (cmd == CMD_REFRESH_CHILD && IsCommandEnabled(cmd, enabledCommands))
                                                                    {
                                                                        control.RefreshChild = true;
                                                                    }
                                                                    else
                                                                        if (cmd == CMD_REFRESH_CURRENT && IsCommandEnabled(cmd, enabledCommands))
                                                                        {
                                                                            control.RefreshCurrent = true;
                                                                        }
                                                                        else
                                                                            if (cmd == CMD_REFRESH_DRILL_DOWN && IsCommandEnabled(cmd, enabledCommands))
                                                                            {
                                                                                // rd carries a field name rather than a flag; an
                                                                                // empty argument still assigns an empty string.
                                                                                control.RefreshDrillDownFieldName = content;
                                                                            }
                                                                            else
                                                                                if (cmd == CMD_REFRESH_GRAND_PARENT && IsCommandEnabled(cmd, enabledCommands))
                                                                                {
                                                                                    control.RefreshGrandParent = true;
                                                                                }
                                                                                else
                                                                                    if (cmd == CMD_CLOSE_ALL_AND_OPEN_CARD && IsCommandEnabled(cmd, enabledCommands))
                                                                                    {
                                                                                        // Uses the same argument format as o:, but the
                                                                                        // result goes to CloseAllAndOpenCard.
                                                                                        PageOpenInfo openInfo = ParseCardOpen(content);

                                                                                        if (returnPageOpenWithError || openInfo.ParsingResult == PageOpenParsingResult.OK)
                                                                                        {
                                                                                            control.CloseAllAndOpenCard = openInfo;
                                                                                        }
                                                                                    }
                                                                                    // pr:cmd1:cmd2:cmd3 || pr: (no parameter -  clear filter command)
                                                                                    else if (cmd == CMD_REMOVE_PARENT_FILTER && IsCommandEnabled(cmd, enabledCommands))
                                                                                    {
                                                                                        // if no parameter specified set to empty list. This means clear filter command
                                                                                        if (content.Trim().Length == 0)
                                                                                        {
                                                                                            control.ParentFilterFieldsToRemove = new List<string>();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The parts are stored as split, without trimming
                                                                                            // each one, so pr:A: B yields A and " B".
                                                                                            control.ParentFilterFieldsToRemove = new List<string>(content.Split(':'));
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                        if (cmd == CMD_CLOSE_PARENT && IsCommandEnabled(cmd, enabledCommands))
                                                                                        {
                                                                                            control.CloseParentNeeded = true;
                                                                                        }
                                                                                        else
                                                                                            if (cmd == CMD_CLOSE_CHILD && IsCommandEnabled(cmd, enabledCommands))
                                                                                            {
                                                                                                control.CloseChildNeeded = true;
                                                                                            }
                                                                                            else
                                                                                                if (cmd == LIST_UI_FIRSTLINE_COLOR && IsCommandEnabled(cmd, enabledCommands))
                                                                                                {
                                                                                                    // flc and slc pass a line flag and no cell index;
                                                                                                    // the helper picks first or second line color by
                                                                                                    // that flag.
                                                                                                    StoreListItemTextColor(control, content, true, null, null);
                                                                                                }
                                                                                                else
                                                                                                    if (cmd == LIST_UI_SECOND_COLOR && IsCommandEnabled(cmd, enabledCommands))
                                                                                                    {
                                                                                                        StoreListItemTextColor(control, content, false, null, null);
                                                                                                    }
                                                                                                    else if (IsCommandEnabled(cmd, enabledCommands) && _ListCellColor.ContainsKey(cmd))
                                                                                                    {
                                                                                                        // Cell commands such as blcc arrive here; blcc maps
                                                                                                        // to row 2, column 0 of the grid.
                                                                                                        var rowColIndex = _ListCellColor[cmd];
                                                                                                        StoreListItemTextColor(control, content, null, rowColIndex[0, 0], rowColIndex[0, 1]);
                                                                                                    }
                                                                                                    else
                                                                                                        if (cmd == LIST_UI_BACKGROUND_COLOR && IsCommandEnabled(cmd, enabledCommands))
                                                                                                        {
                                                                                                            // The style is created before the color is parsed,
                                                                                                            // so an invalid bc value still leaves an empty
                                                                                                            // ListItemStyle. StoreListItemTextColor returns
                                                                                                            // before creating one.
                                                                                                            if (control.ListItemStyle == null)
                                                                                                            {
                                                                                                                control.ListItemStyle = new ListItemStyle();
                                                                                                            }

                                                                                                            // A color that fails to parse is dropped without
                                                                                                            // logging, and BackgroundColor keeps its earlier
                                                                                                            // value.
                                                                                                            try
                                                                                                            {
                                                                                                                control.ListItemStyle.BackgroundColor = MNColor.Parse(content);
                                                                                                            }
                                                                                                            catch
                                                                                                            {
                                                                                                            }
                                                                                                        }
                                                                                                        else
                    if (cmd == LIST_UI_ROW_ICON && IsCommandEnabled(cmd, enabledCommands))
                                                                                                        {
                                                                                                            if (control.ListItemStyle == null)
                                                                                                            {
                                                                                                                control.ListItemStyle = new ListItemStyle();
                                                                                                            }

                                                                                                            // The icon text is stored as given, with no escape
                                                                                                            // restoring or validation.
                                                                                                            control.ListItemStyle.Icon = content;
                                                                                                        }
                                                                                                        else
                                                                                                            if (cmd == CMD_SET_BARCODE_FOCUS && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                // The sf argument is stored as BarcodeFocusFieldName
                                                                                                                // without any lookup on a page.
                                                                                                                control.BarcodeFocusFieldName = content;
                                                                                                            }
                                                                                                            else if (cmd == CMD_FINISH_STAGING && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                // fs and rs pass no categories, so they only make
                                                                                                                // sure an entry with a list exists for their action
                                                                                                                // type.
                                                                                                                HandleStageManipulation(control, StageActionType.Finish, null);
                                                                                                            }
                                                                                                            else if (cmd == CMD_RESET_STAGING && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                HandleStageManipulation(control, StageActionType.Reset, null);
                                                                                                            }
                                                                                                            else if (cmd == CMD_SET_STAGE_VALIDATED && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                // ssv and rsv append their colon-separated category
                                                                                                                // codes to the list for their action type; for
                                                                                                                // example ssv:A:B adds A and B.
                                                                                                                HandleStageManipulation(control, StageActionType.FinishStage, content);
                                                                                                            }
                                                                                                            else if (cmd == CMD_RESET_STAGE_VALIDATION && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                HandleStageManipulation(control, StageActionType.ResetStage, content);
                                                                                                            }
                                                                                                            else if (cmd == CMD_SET_FIELD_VALIDATED && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                // Field validation commands become field items keyed
                                                                                                                // by the raw content.
                                                                                                                control.Add(content, FCItemType.WorkFlowSetFieldValidated);
                                                                                                            }
                                                                                                            else if (cmd == CMD_RESET_FIELD_VALIDATION && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                control.Add(content, FCItemType.WorkFlowResetFieldValidation);
                                                                                                            }
                                                                                                            else if (cmd == CMD_SET_TOAST_MESSAGE && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                // The toast text is stored without restoring ### or
                                                                                                                // $$$.
                                                                                                                control.ToastMessage = content;
                                                                                                            }
                                                                                                            else if (cmd == CMD_OPEN_LIST && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                // ol and caol use list rules: a filter value may
                                                                                                                // carry leading or trailing stars that choose the
                                                                                                                // search type.
                                                                                                                PageOpenInfo openInfo = ParseListOpen(content);

                                                                                                                if (returnPageOpenWithError || openInfo.ParsingResult == PageOpenParsingResult.OK)
                                                                                                                {
                                                                                                                    control.ListOpenInformation = openInfo;
                                                                                                                }
                                                                                                            }
                                                                                                            else if (cmd == CMD_CLOSE_ALL_AND_OPEN_LIST && IsCommandEnabled(cmd, enabledCommands))
                                                                                                            {
                                                                                                                PageOpenInfo openInfo = ParseListOpen(content);

                                                                                                                if (returnPageOpenWithError || openInfo.ParsingResult == PageOpenParsingResult.OK)
                                                                                                                {
                                                                                                                    control.CloseAllAndOpenList = openInfo;
                                                                                                                }
                                                                                                            }
                                }
            }

            // The message box is attached only when all four parts are present. Each missing part
            // is logged on its own, and a partly built box is discarded.
            if (msgBox != null)
            {
                bool somethingMissing = false;

                // An Id of -1 counts as not set.
                if (msgBox.Id == -1)
                {
                    somethingMissing = true;
                    Utils.Trace.LogError("Fields control: message box id not set");
                }
                if (string.IsNullOrEmpty(msgBox.Caption))
                {
                    somethingMissing = true;
                    Utils.Trace.LogError("Fields control: message box caption not set");
                }
                if (string.IsNullOrEmpty(msgBox.Text))
                {
                    somethingMissing = true;
                    Utils.Trace.LogError("Fields control: message box text not set");
                }
                // A null Type counts as not set.
                if (msgBox.Type == null)
                {
                    somethingMissing = true;
                    Utils.Trace.LogError("Fields control: message box type not set");
                }

                if (!somethingMissing)
                {
                    control.MessageBox = msgBox;
                }
            }

            return control;
        }


        /// <summary>
        /// Parses content as a color. When isFirstLine has a value, the color is stored as the
        /// first or second line color; otherwise it goes into GridTextColors at [rowIndex,
        /// colIndex]. The callers in Parse pass either the flag or both indices, never both forms.
        /// A parse failure is logged, and the method returns before ListItemStyle is created.
        /// </summary>
        private static void StoreListItemTextColor(FieldsControl fc, string content, bool? isFirstLine, int? rowIndex, int? colIndex)
        {
            MNColor color;
            try
            {
                color = MNColor.Parse(content);
            }
            catch (Exception ex)
            {
                Utils.Trace.LogError(ex);
                return;
            }

            if (fc.ListItemStyle == null)
            {
                fc.ListItemStyle = new ListItemStyle();
            }

            if (isFirstLine != null)
            {
                if (isFirstLine.Value)
                {
                    fc.ListItemStyle.FirstLineColor = color;
                }
                else
                {
                    fc.ListItemStyle.SecondLineColor = color;
                }
            }
            else
            {
                // The grid is three rows by two columns, matching the indices in _ListCellColor.
                // It is allocated once, and later cell commands fill other slots of the same
                // array.
                if (fc.ListItemStyle.GridTextColors == null)
                {
                    fc.ListItemStyle.GridTextColors = new MNColor[3, 2];
                }
                // On this path rowIndex and colIndex must both have values, since .Value throws on
                // null.
                fc.ListItemStyle.GridTextColors[rowIndex.Value, colIndex.Value] = color;
            }
        }

        /// <summary>
        /// A null list enables every command; otherwise the list's Contains is asked for the
        /// lowercased name.
        /// </summary>
        private static bool IsCommandEnabled(string command, IList<string> enabledCommands)
        {
            return enabledCommands == null || enabledCommands.Contains(command);
        }

        /// <summary>
        /// Makes sure fc.StageManipulation has a category list for stageType and appends any
        /// colon-separated codes to it. Repeated commands of one type therefore add up: ssv:A then
        /// ssv:B gives A and B. StageManipulation is used without a null check, so it must already
        /// exist.
        /// </summary>
        private static void HandleStageManipulation(FieldsControl fc, StageActionType stageType, string categoryCodes)
        {
            List<string> categories;
            if (!fc.StageManipulation.TryGetValue(stageType, out categories))
            {
                categories = new List<string>();
                fc.StageManipulation[stageType] = categories;
            }

            // Null or empty codes add nothing, but the entry created above stays; this is how fs
            // and rs are recorded.
            if (!string.IsNullOrEmpty(categoryCodes))
            {
                categories.AddRange(categoryCodes.Split(':'));
            }
        }

        /// <summary>
        /// Card opens build equality filters for every field.
        /// </summary>
        private PageOpenInfo ParseCardOpen(string content)
        {
            return ParseOpenInfo(content, PageOpenType.Card);
        }

        /// <summary>
        /// List opens take the search type of each filter from stars in its value.
        /// </summary>
        private PageOpenInfo ParseListOpen(string content)
        {
            return ParseOpenInfo(content, PageOpenType.List);
        }

        /// <summary>
        /// Reads Page:Field1:Filter1:Field2:Filter2... into a PageOpenInfo. The page is found by
        /// name in the session configuration, then each field and filter pair adds one
        /// FilterCriteria. At the first failure it sets ParsingResult and a description, logs it,
        /// and returns with the filters added so far. For example, Item:No:1000 opens page Item
        /// with No equal to 1000.
        /// </summary>
        private PageOpenInfo ParseOpenInfo(string content, PageOpenType openType)
        {
            PageOpenInfo openInfo = new PageOpenInfo(openType);

            // The content is split on every colon, so a colon inside a filter value must be sent
            // as $$$ and is restored only after this split.
            string[] contens = content.Split(new char[] { ':' });
            if (contens.Length == 0)
            {
                openInfo.ParsingResult = PageOpenParsingResult.InvalidCommand;
                openInfo.ParsingErrorDescription = "Invalid open params in fields control: " + content;
                Utils.Trace.LogError(openInfo.ParsingErrorDescription);
                return openInfo;
            }

            // The first part is always the page name; an unknown name stops parsing with
            // InvalidPage.
            openInfo.Page = SessionManager.Instance.Configuration.GetPageByName(contens[0]);
            if (openInfo.Page == null)
            {
                openInfo.ParsingResult = PageOpenParsingResult.InvalidPage;
                openInfo.ParsingErrorDescription = "Invalid page name in fields control: " + contens[0];
                Utils.Trace.LogError(openInfo.ParsingErrorDescription);
                return openInfo;
            }

            // i goes up by two, landing on field names at odd indices. For A:F1:x:F2 the loop sees
            // F1 with filter x, then F2.
            for (int i = 1; i < contens.Length; i++, i++)
            {
                String fieldName = contens[i];

                // A trailing field without a filter gets an empty filter, like F2 above.
                string filter = String.Empty;
                if (contens.Length > i + 1)
                {
                    filter = ResetEscapedDQ(ResetEscapedComma(contens[i + 1]));
                }

                // Field names are looked up on the resolved page. An unknown one stops parsing
                // with InvalidField, keeping the filters from earlier pairs.
                Field field = openInfo.Page.GetFieldByName(fieldName);
                if (field == null)
                {
                    openInfo.ParsingResult = PageOpenParsingResult.InvalidField;
                    openInfo.ParsingErrorDescription = "Invalid field name in fields control: " + fieldName;
                    Utils.Trace.LogError(openInfo.ParsingErrorDescription);
                    return openInfo;
                }

                // Any exception from creating the value or the criterion is logged and reported as
                // InvalidFilter with the exception's message.
                try
                {
                    FilterSearchType filterSearchType = FilterSearchType.Equal;
                    FilterCriteria filterCriteria;

                    // Lists build a criterion of type Filter whose search type comes from the
                    // value's stars; cards keep Equal.
                    if (openType == PageOpenType.List)
                    {
                        var value = Card.FieldValues.FieldValueFactory.CreateWithRealValue(field, filter, true);
                        // When the value holds an expression, each Value part is checked and
                        // stripped of its stars. The search type of the last Value part is the one
                        // used.
                        if (value.ExpressionOriginal != null) {
                            for (int j = 0; j < value.ExpressionOriginal.Count; j++) {
                                if (value.ExpressionOriginal[j].Type == Card.FieldValues.ExpressionPartType.Value) {
                                    filterSearchType = GetFilterSearchType(value.ExpressionOriginal[j].FieldValue);
                                }
                            }
                        } else {
                            // A plain value is checked directly, and GetFilterSearchType removes
                            // its stars in place.
                            filterSearchType = GetFilterSearchType(value);
                        }
                        filterCriteria = new FilterCriteria(field, value, filterSearchType, false, CriteriaFilterType.Filter);
                    }
                    else
                    {
                        var value = Card.FieldValues.FieldValueFactory.CreateWithRealValue(field, filter, true);
                        // Card criteria use the shorter constructor with the Equal search type set
                        // above.
                        filterCriteria = new FilterCriteria(field, value, filterSearchType);
                    }
                    openInfo.Filters.Add(filterCriteria);
                }
                catch (Exception ex)
                {
                    Utils.Trace.LogError(ex);
                    openInfo.ParsingResult = PageOpenParsingResult.InvalidFilter;
                    openInfo.ParsingErrorDescription = ex.Message;
                    return openInfo;
                }
            }

            return openInfo;
        }

        /// <summary>
        /// Reads the value's real text, picks a search type from leading and trailing stars, and
        /// writes the text back without them. *abc* gives AnyMatch with abc, abc* gives BeginMatch
        /// with abc, and *abc gives Equal with abc. abc stays Equal and unchanged. The value passed
        /// in is modified.
        /// </summary>
        private FilterSearchType GetFilterSearchType(Card.FieldValues.IFieldValue fieldValue)
        {
            string filterText = fieldValue.GetReal();
            string realFilterText = null;
            FilterSearchType filterSearchType = FilterSearchType.Equal;
            bool anyMatchStar = filterText.StartsWith("*");
            bool beginMatch = filterText.EndsWith("*");

            if (anyMatchStar && beginMatch)
            {
                realFilterText = filterText.Substring(1, filterText.Length - 2);
                filterSearchType = FilterSearchType.AnyMatch;
            }
            else if (beginMatch)
            {
                realFilterText = filterText.Remove(filterText.Length - 1, 1);
                filterSearchType = FilterSearchType.BeginMatch;
            }
            else if (anyMatchStar)
            {
                // A leading star on its own is stripped, but the search stays Equal.
                realFilterText = filterText.Remove(0, 1);
                filterSearchType = FilterSearchType.Equal;
            }

            // Text without stars is not written back.
            if (realFilterText != null)
            {
                fieldValue.SetReal(realFilterText, false);
            }

            return filterSearchType;
        }
        #endregion

        #region Message box

        /// <summary>
        /// The id is sent as its number text, the form Convert.ToInt32 reads back for mi:.
        /// </summary>
        public static string GetMessageBoxId(FCMessageBox msg)
        {
            return msg.Id.ToString();
        }

        public static string GetMessageBoxButtonId(FCMessageBoxButton button)
        {
            // The button is sent by its ToString text.
            return button.ToString();
        }

        /// <summary>
        /// Builds the comma-separated key:value shape that Parse splits. The keys are uppercase,
        /// but Parse lowercases command names before matching; ids 5 and 2 give MI:5,MB:2.
        /// </summary>
        public static string GetMessageBoxResponse(string msgBoxId, string buttonId)
        {
            return String.Format("MI:{0},MB:{1}", msgBoxId, buttonId);
        }

        public static string GetMessageBoxResponse(FCMessageBox msg, FCMessageBoxButton button)
        {
            return GetMessageBoxResponse(FieldsControlParser.GetMessageBoxId(msg), FieldsControlParser.GetMessageBoxButtonId(button));
        }

        #endregion

        #region Tools

        /// <summary>
        /// Restores colons sent as $$$. Callers apply it after splitting on colons, so the restored
        /// colons are not split again.
        /// </summary>
        static string ResetEscapedDQ(string value)
        {
            value = value.Replace("$$$", ":");
            return value;
        }

        /// <summary>
        /// Restores commas sent as ###. This is needed because the whole text is split on commas
        /// before any argument is read.
        /// </summary>
        static string ResetEscapedComma(string value)
        {
            value = value.Replace("###", ",");
            return value;
        }

        #endregion

        #region Parsing refresh commands

        /// <summary>
        /// Keeps every token except rp:, rc:, rcu:, rd: and rgp: commands.
        /// </summary>
        public string RemoveRefreshCommands(string text)
        {
            return RemoveCommands(text, CMDS_WITH_SEP_REFRESH);
        }
        #endregion

        #region Parsing action commands

        /// <summary>
        /// Keeps every token except those matching the prefixes in CMDS_WITH_SEP_ACTION.
        /// </summary>
        public string RemoveActionCommands(string text)
        {
            return RemoveCommands(text, CMDS_WITH_SEP_ACTION);
        }
        #endregion

        #region Other commands

        /// <summary>
        /// Keeps every token except those matching the prefixes in CMDS_WITH_SEP_OTHER.
        /// </summary>
        public string RemoveOtherCommands(string text)
        {
            return RemoveCommands(text, CMDS_WITH_SEP_OTHER);
        }
        #endregion

        /// <summary>
        /// Splits text on commas and drops each token whose lowercased text starts with any given
        /// prefix, then joins the rest with commas in their original order and case. Tokens are not
        /// trimmed, so a token with a leading space before rp: is kept. For example, r:F1,e:F2,n:
        /// with the action prefixes returns r:F1. A null text throws on Split.
        /// </summary>
        public string RemoveCommands(string text, string[] cmdsWithSeparator)
        {
            StringBuilder sb = new System.Text.StringBuilder();
            bool first = true;

            foreach (String ctrlCmd in text.Split(','))
            {
                bool isAction = false;
                foreach (string cwt in cmdsWithSeparator)
                {
                    if (ctrlCmd.ToLower().StartsWith(cwt))
                    {
                        isAction = true;
                        break;
                    }
                }

                // first keeps a comma from being written before the first kept token. Empty tokens
                // are kept too, so a,,b with no matches stays a,,b.
                if (!isAction)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(",");
                    }

                    sb.Append(ctrlCmd);
                }
            }

            // If every token matched, the result is an empty string.
            return sb.ToString();
        }

    }
}
