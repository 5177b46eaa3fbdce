/*
 * Turns one card, its chain of parent cards and a list of recorded change-log items into a
 * generated JavaScript DoWork function. It runs that function in a script engine and converts the
 * XML string the script returns into change-log items. InitEngine must run first: it creates the
 * engine, executes the template part that precedes DoWork, and reads the global and per-page
 * schema versions from marker lines in that template. Those versions decide which Init,
 * InitIdentifiers and InitParent variants the generated calls use. Execute builds the instance
 * declarations and field initialisation through CreateInstances and AddCardInstances, replays the
 * change-log items as Set, Insert, Delete and event calls through CreateRootModifyScript, and
 * splices both into the DoWork template at its marker comment. MergeScriptTemplates produces the
 * two template files that InitEngine and Execute read, and the debugging helpers wrap the
 * generated script into an HTML page with one button per execution round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AldeLin.Card;
using AldeLin.Login;
using AldeLin.Card.FieldValues;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using System.Web;
using System.Text;
using AldeLin.Resources.Strings;
using AldeLin.Utils.Modal;
using AldeLin.Settings;

namespace AldeLin.Offline
{
    /// <summary>
    /// One executor keeps the engine and the versions read from the template between calls, while
    /// each Execute overwrites the per-run builders and fields, so calls on one instance must not
    /// overlap.
    /// </summary>
    public class JavaScriptExecutor
    {
        #region Private constants

        /// <summary>
        /// Class version marker searched for in each template line. For a line "// Customer
        /// JavaScript Schema Version: 3", the text before the marker (after the first two
        /// characters) becomes the page name and the text after it the version, giving
        /// _ClassVersion["Customer"] = 3.
        /// </summary>
        const string CLASS_VERSION_LINE_ID = " JavaScript Schema Version: ";
        /// <summary>
        /// Global version marker; only the first line that contains it is read as the global
        /// version.
        /// </summary>
        const string GLOBAL_VERSION_LINE_ID = "Global JavaScript Schema Version: ";

        /// <summary>
        /// Every generated instance variable starts with this prefix, followed by the card's tag
        /// name.
        /// </summary>
        const string CARD_INST_PREFIX = "card";
        /// <summary>
        /// GetInitFunctionName combines this prefix with nothing, 2 or 3 depending on the page's
        /// schema version. For version 3 hierarchy fields, the Lookup or DrillDown postfix is added
        /// after the field name, giving for example Init3CustomerLookup.
        /// </summary>
        const string INIT_FUNCTION_PREFIX = "Init";
        const string INIT_LOOKUP_FUNCTION_POSTFIX = "Lookup";
        const string INIT_DRILLDOWN_FUNCTION_POSTFIX = "DrillDown";
        const string GET_FUNCTION_PREFIX = "Get";
        const string SET_FUNCTION_PREFIX = "Set";
        /// <summary>
        /// For schema versions below 3, this is appended to the field name when the field has a
        /// relation that is not skipped for JavaScript, so the call becomes, for example,
        /// SetCustomerValue instead of SetCustomer.
        /// </summary>
        const string SETVALUE_FUNCTION_POSTFIX = "Value";
        const string VALIDATE_FUNCTION_PREFIX = "OnValidate";
        const string ON_INSERT_FUNCTION_NAME = "OnInsert";
        const string INSERT_FUNCTION_NAME = "Insert";
        const string ON_DELETE_FUNCTION_NAME = "OnDelete";
        const string DELETE_FUNCTION_NAME = "Delete";
        const string ON_BUTTON_PRESSED_FUNCTION_NAME = "OnPressed";
        const string ON_OPEN_FUNCTION_NAME = "OnOpen";
        const string ON_CLOSE_FUNCTION_NAME = "OnClose";
        /// <summary>
        /// Script variable written instead of a date literal when a date, datetime or time value is
        /// empty or at its minimum; the template must define it.
        /// </summary>
        const string MIN_DATE = "minDate";
        const string INIT_IDENTIFIERS_FUNCTION_NAME = "InitIdentifiers";
        const string INIT_PARENT_FUNCTION_NAME = "InitParent";
        const string INIT_PARENT_CONTAINER_FUNCTION_NAME = "InitParentContainer";
        /// <summary>
        /// After generation, every occurrence of the root card's instance name in the DoWork text
        /// is replaced with this name. The modification calls are written directly against it.
        /// </summary>
        const string ROOT_INSTANCE_NAME = "rec";

        /// <summary>
        /// Global function called after the DoWork template has been executed; its return value is
        /// parsed as the result XML.
        /// </summary>
        const string WORK_FUNCTION = "DoWork";
        /// <summary>
        /// Line that MergeScriptTemplates looks for to split the global template into the part
        /// before DoWork and the DoWork part.
        /// </summary>
        const string WORK_LINE_PART = "function DoWork()";
        /// <summary>
        /// Script variable set to the change-log item's id before each replayed change, only when
        /// the global version is above 1.
        /// </summary>
        const string CHANGE_LOG_ID_VARIABLE_NAME = "nextChangeLogId";

        /// <summary>
        /// Marker comment in the DoWork template that Execute replaces with the variable setup, the
        /// instances and the modifications. StringBuilder.Replace leaves the text unchanged if the
        /// marker is absent.
        /// </summary>
        const string WORK_FUNCTION_REPLACE = "// DO NOT REMOVE: here comes the method to execute";
        const string WORK_INSTANCE_REPLACE = "// DO NOT REMOVE: here comes the instantiation";
        /// <summary>
        /// Script flag that CreateRootModifyScript sets to true before the first modification, so
        /// the field initialisation that runs earlier with it false is not recorded as changes.
        /// </summary>
        const string RECORD_CHANGE_LOG = "recordChangeLog";

        /// <summary>
        /// File in the temp directory that holds the template before DoWork followed by each
        /// round's renamed DoWork, so that the debug page can replay all rounds.
        /// </summary>
        const string GENERATED_TEMPLATE_NAME = "GeneratedTemplate.js";
        const string DEBUG_HTML_FILE_NAME = "JSDebug.html";
        /// <summary>
        /// Format string for the debug page: {0} receives the generated script and {1} the round
        /// buttons, and each button writes its round's return value into the textarea.
        /// </summary>
        const string DEBUG_HTML = @"
<!DOCTYPE html>
<html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml"">
	<head>
		<meta charset=""utf-8"" />
		<title>AldeLin JavaScript debugging</title>
		<script type=""text/javascript"">
{0}
		</script>
	</head>
	<body>
		{1}
		<hr/>
		<textarea id=""text"" style=""width:100%;height:100%"" rows=""100""></textarea>
	</body>
</html>";
        /// <summary>
        /// One button per round. {0} is the round number, so round 2 calls DoWork2, which matches
        /// the renaming Execute applies to the copy written to the generated file. Doubled braces
        /// produce literal braces under string.Format.
        /// </summary>
        const string DEBUG_HTML_BODY_PART = @"
		<button id=""button{0}"">Run round {0}</button>
		<script type=""text/javascript"">
			document.getElementById(""button{0}"").onclick = function () 
			{{
				document.getElementById(""text"").value = """";
				document.getElementById(""text"").value = DoWork{0}();
			}}
		</script>";
        /// <summary>
        /// Indentation prefix written before every generated statement.
        /// </summary>
        const string DOWORK_TABS = "\t\t";
        #endregion

        #region Private fields
        /// <summary>
        /// Null while no offline template is active, which is what IsEngineInitialized reports.
        /// </summary>
        IJSEngine _Engine;
        /// <summary>
        /// Set at each Execute and handed on to every CardHierarchyBuilder that CreateInstances
        /// creates.
        /// </summary>
        IProgressView _ProgressView;
        /// <summary>
        /// Script collected for one card instance. Script holds the identifier, parent and plain
        /// field init calls. HierarchyScript holds the hierarchy field calls and is emitted after
        /// every instance's Script block, so child instances are initialised before a parent's
        /// hierarchy call passes them as arguments.
        /// </summary>
        class GeneratedInstance
        {
            /// <summary>
            /// Depth in the card tree at which this instance was generated; a later request for the
            /// same card at a shallower depth replaces it.
            /// </summary>
            public int Level { get; private set; }
            public StringBuilder Script { get; private set; }
            public StringBuilder HierarchyScript { get; private set; }
            public GeneratedInstance(int level)
            {
                Level = level;
                Script = new StringBuilder();
                HierarchyScript = new StringBuilder();
            }
        }
        /// <summary>
        /// Keyed by instance name so each card yields one instance block; it is cleared at the
        /// start of every CreateInstances.
        /// </summary>
        Dictionary<string, GeneratedInstance> _InstancesByName = new Dictionary<string, GeneratedInstance>();

        /// <summary>
        /// Receives the var declarations during recursion and, at the end of CreateInstances, all
        /// instance blocks and parent container calls; Execute inserts it into DoWork.
        /// </summary>
        StringBuilder _InstancesScript;
        /// <summary>
        /// Collects InitParentContainer calls for flow-field children; these are appended after all
        /// instance and hierarchy blocks.
        /// </summary>
        StringBuilder _ParentContainerScript;
        /// <summary>
        /// Hierarchy item supplied to Execute; used when building the card's hierarchy and when
        /// locating each parent's linking item.
        /// </summary>
        ChangeLogHierarchyItem _ParentHierarchyItem;

        /// <summary>
        /// One link of the chain from the executed card upward: a card together with the parent it
        /// belongs to and the parent's item through which it is attached.
        /// </summary>
        class CardAndParent
        {
            public Card.Card Card { get; set; }
            public Card.Card ParentCard { get; set; }
            public CardItem ParentCardItem { get; set; }
        }

        #region Template

        /// <summary>
        /// File time of the loaded template. InitEngine skips rebuilding while the time is
        /// unchanged, and MinValue forces the next call to rebuild.
        /// </summary>
        DateTime _TemplateTime = DateTime.MinValue;

        #endregion
        #endregion
        #region ClassVersion

        /// <summary>
        /// Message prefixes that Execute maps to localized messages; the text after the prefix is
        /// inserted into that message as the relation name.
        /// </summary>
        private const string ERROR_PREFIX_MISSING_RELATION = "MISSING RELATION - ";
        private const string ERROR_PREFIX_NOT_ACCESSIBLE_RELATION = "NOT ACCESSIBLE RELATION - ";
        private const string ERROR_PREFIX_NOT_AVAILABLE = "NOT AVAILABLE - ";

        /// <summary>
        /// Page name to schema version, filled by ReadVersions; pages that are not listed count as
        /// version 1 in GetClassVersion.
        /// </summary>
        Dictionary<string, int> _ClassVersion = new Dictionary<string, int>();
        /// <summary>
        /// Global schema version, 1 when no marker is found. Above 1 enables change-log ids, above
        /// 3 adds deviceID and the GPS values, and above 4 adds USER_INFO.
        /// </summary>
        int _GlobalVersion = 1;

        #endregion

        #region Public methods
        public bool IsEngineInitialized
        {
            get { return _Engine != null; }
        }
        /// <summary>
        /// Gates AppendChangeLogId, so the nextChangeLogId assignments appear only from global
        /// version 2 on.
        /// </summary>
        public bool ChangeLogIdCapable
        {
            get { return _GlobalVersion > 1; }
        }

        /// <summary>
        /// Clears the engine when the connection is online or no page has a template, because
        /// pages.All is true for an empty list as well. Otherwise it rebuilds the engine only when
        /// the template file time differs from the stored one. Any failure is rethrown, and during
        /// login it is wrapped in a LoginException.
        /// </summary>
        public void InitEngine(IEnumerable<Page> pages,CurrentConnectionMode connMode, bool isLogin)
        {
            Trace.LogInfo("JavaScriptExecutor::InitEngine: called");
            
            var templatePath = SessionManager.Instance.FileHelper.GetGlobalScriptTemplateWithoutDoWorkFilePath();
            if (connMode == CurrentConnectionMode.Online  || pages.All(p => !p.HasTemplate))
            {
                Trace.LogInfo("JavaScriptExecutor::InitEngine: _Engine = null");
                _Engine = null;
                _TemplateTime = DateTime.MinValue;
                return;
            }

            // Compared before creating a new engine, so repeated calls with an unchanged template
            // keep the existing engine and versions.
            var templateTime = MNPlatform.Inst.SystemFileHelper.GetFileTime(templatePath);
            if (_TemplateTime == templateTime)
            {
                Trace.LogInfo("JavaScriptExecutor::InitEngine: template not changed");
                return;
            }
            try
            {
                // A fresh engine replaces any previous one, together with any state a former
                // template or DoWork run left in it.
                _Engine = MNPlatform.Inst.CreateJSEngine();
                _TemplateTime = templateTime;

                // When the template file is missing, the new engine is kept without any script
                // loaded.
                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(templatePath))
                {
                    // Versions are parsed first, and then the content is executed so that the
                    // class definitions and helpers exist before any DoWork runs.
                    ReadVersions(templatePath);
                    _Engine.Execute(MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(templatePath));
                    Trace.LogInfo("JavaScriptExecutor::InitEngine: engine created");
                }
                else
                {
                    Trace.LogInfo("JavaScriptExecutor::InitEngine: no template file");
                }
            }
            catch(Exception ex)
            {
                // Login callers get a LoginException carrying the login configuration; other
                // callers get the original exception object.
                if (isLogin)
                {
                    throw new LoginException(true, ex, SessionManager.Instance.LoginConfiguration);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Drops the engine and the per-page versions and does nothing when no engine exists.
        /// Resetting _TemplateTime makes the next InitEngine rebuild even if the file is unchanged.
        /// </summary>
        public void DestroyEngine()
        {
            Trace.LogInfo("JavaScriptExecutor::DestroyEngine: called");

            if (_Engine == null)
            {
                return;
            }
            _Engine = null;
            _TemplateTime = DateTime.MinValue;
            _ClassVersion.Clear();
        }

        /// <summary>
        /// Scans the template line by line, taking the first global marker line as _GlobalVersion
        /// and every class marker line as a page version. int.Parse throws on non-numeric text
        /// after a marker, and that exception reaches InitEngine's catch.
        /// </summary>
        private void ReadVersions(string templatePath)
        {
            _ClassVersion.Clear();
            _GlobalVersion = 1;

            var globalFound = false;
            using (var reader = new StreamReader(MNPlatform.Inst.SystemFileHelper.OpenFile(templatePath, MNFileAccess.Read), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int idpos;
                    // Once the global marker has been found, later lines are checked only for the
                    // class marker.
                    if (!globalFound)
                    {
                        idpos = line.IndexOf(GLOBAL_VERSION_LINE_ID);
                        if (idpos >= 0)
                        {
                            // For example, a line ending in "Global JavaScript Schema Version: 5"
                            // sets _GlobalVersion to 5.
                            _GlobalVersion = int.Parse(line.Substring(idpos + GLOBAL_VERSION_LINE_ID.Length).Trim());
                            globalFound = true;
                            // The global marker line also contains the class marker text, so
                            // skipping the rest of the loop keeps it from being stored as a page
                            // version.
                            continue;
                        }
                    }

                    idpos = line.IndexOf(CLASS_VERSION_LINE_ID);
                    if (idpos != -1)
                    {
                        // The first two characters are treated as the comment marker. For "//
                        // Customer JavaScript Schema Version: 3", idpos is 11 and Substring(2, 9)
                        // gives " Customer", which is trimmed to Customer.
                        var name = line.Substring(2, idpos - 2).Trim();
                        var classVersion = int.Parse(line.Substring(idpos + CLASS_VERSION_LINE_ID.Length).Trim());
                        // A later line for the same page overwrites an earlier one.
                        _ClassVersion[name] = classVersion;
                    }
                }
            }
        }

        /// <summary>
        /// Runs one round: it builds the instances and the modification script, splices them into
        /// the DoWork template, executes it, and parses the returned XML. Every failure leaves as a
        /// JavaScriptException that carries the round. The result combines the script's change logs
        /// and reported processed index with the highest index assigned during generation.
        /// </summary>
        public JSExecutionResult Execute(Card.Card card, IList<Card.Card> parentCards,
            ChangeLogHierarchyItem parentHierarchyItem, IList<JSChangeLogItem> changeLogItems, int executionRound,
            CardCache cardCache, int? skipIndex, GPSTracking.GPSTrackingPosition gps, IProgressView progressView)
        {
            Trace.LogDebug("JavaScript: execution started\n");
            // Stored in fields because CreateInstances and its helpers read them rather than
            // taking them as parameters.
            _ProgressView = progressView;
            _ParentHierarchyItem = parentHierarchyItem;

            Card.Card rootCardWithHierarchy;
            string rootInstanceName;
            // The presence of any Insert item marks the root as being created, and its
            // InitIdentifiers call then receives false in the position built from !isCreation.
            CreateInstances(parentCards, card, cardCache,
                changeLogItems.Any(cli => cli.Type == JSChangeLogItemTypeEnum.Insert),
                out rootCardWithHierarchy, out rootInstanceName);
            Trace.LogDebug("JavaScript: instances created\n");
            int newMaxProcessedIndex;
            // Also writes each item's ProcessedIndex, and reports through newMaxProcessedIndex the
            // index that the last replayed item reaches.
            var modifyScriptBody = CreateRootModifyScript(rootCardWithHierarchy, changeLogItems, skipIndex, out newMaxProcessedIndex);
            Trace.LogDebug("JavaScript: modifications:\n");
            Trace.LogInfo(modifyScriptBody);

            // Both template parts are read from the files written by MergeScriptTemplates on every
            // call; only the DoWork part is executed here, because the other part was executed by
            // InitEngine.
            var templateBuilder = new StringBuilder(MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(SessionManager.Instance.FileHelper.GetGlobalScriptTemplateWithoutDoWorkFilePath()));
            var templateDoWorkBuilder = new StringBuilder(MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(SessionManager.Instance.FileHelper.GetGlobalScriptTemplateDoWorkFilePath()));

            Trace.LogDebug("JavaScript: real execution started");
            string scriptResultStr;
            JavaScriptExecutionResultXml jsExecResultXmlObj;
            try
            {
                var instanceCreationBuilder = new StringBuilder();
                // Resets the script's per-run state so each round starts with no change logs, new
                // card ids counting down from -1, and recording off while the instances are
                // initialised.
                instanceCreationBuilder.AppendLine("changeLogs = [];");
                instanceCreationBuilder.AppendLine("\t\tnextCardId = -1;");
                instanceCreationBuilder.AppendLine("\t\trecordChangeLog = false;");
                // Each version threshold adds globals that the template of that version can read;
                // older templates never see these names.
                if (_GlobalVersion > 3)
                {
                    instanceCreationBuilder.AppendLine(string.Format("{0}deviceID = '{1}';", DOWORK_TABS, DeviceHelper.GetDeviceId()));
                    if (_GlobalVersion > 4)
                    {
                        instanceCreationBuilder.AppendLine(string.Format("{0}USER_INFO = {1};", DOWORK_TABS, GetUserInfos()));
                    }

                    if (gps != null)
                    {
                        instanceCreationBuilder.AppendLine(string.Format("{0}currentGPSSet = {1};", DOWORK_TABS, @"true"));
                        // ToString follows the current culture, so a comma decimal separator is
                        // turned into a dot for JavaScript; for example, 12,5 becomes 12.5.
                        instanceCreationBuilder.AppendLine(string.Format("{0}currentGPSLongitude = {1};", DOWORK_TABS, gps.Longitude.ToString().Replace(',', '.')));
                        instanceCreationBuilder.AppendLine(string.Format("{0}currentGPSLatitude = {1};", DOWORK_TABS, gps.Latitude.ToString().Replace(',', '.')));
                        instanceCreationBuilder.AppendLine(string.Format("{0}currentGPSPrecision = {1};", DOWORK_TABS, gps.Accuracy.ToString().Replace(',', '.'))); //Location Precision
                        // The GPS time goes through DateTimeFieldValue so the Date constructor
                        // receives the same string form that DateTime fields use.
                        instanceCreationBuilder.AppendLine(string.Format("{0}currentGPSDateTime = new Date(\"{1}\");", DOWORK_TABS, new DateTimeFieldValue(gps.Time).GetCalculatedReal()));
                    }
                }

                // Ordering matters: the globals come first, then the declarations and init calls,
                // then the modifications, which start by turning recording on.
                templateDoWorkBuilder.Replace(WORK_FUNCTION_REPLACE,
                    instanceCreationBuilder.ToString() + _InstancesScript.ToString() + "\n" + modifyScriptBody);

                // Replaces every occurrence of the root's instance name, so the declaration and
                // init calls written under that name now refer to rec, which the modification
                // calls use.
                templateDoWorkBuilder.Replace(rootInstanceName, ROOT_INSTANCE_NAME);
                // Only the copy written to the generated file gets the round suffix. The engine
                // executes templateDoWorkBuilder unchanged, so CallGlobalFunction still finds
                // DoWork.
                var generatedContent = templateDoWorkBuilder.ToString().Replace("function DoWork",
                    "function DoWork" + executionRound);
                // The first round removes every .js file in the temp directory, including the
                // previous generated file.
                if (executionRound == 0)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFiles(SessionManager.Instance.FileHelper.GetTempDirectory(), "*.js");
                }

                // The generated file is kept only on platforms that support JavaScript; round 0
                // writes the template before DoWork plus DoWork0, and later rounds append DoWork1,
                // DoWork2 and so on.
                if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                {
                    var generatedTemplatePath = GetGeneratedTemplatePath(SessionManager.Instance.FileHelper);
                    if (executionRound == 0)
                    {
                        var tmpBuilder = templateBuilder.AppendLine(generatedContent);
                        MNPlatform.Inst.SystemFileHelper.Write(generatedTemplatePath, Encoding.UTF8.GetBytes(tmpBuilder.ToString()));
                    }
                    else
                    {
                        using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(generatedTemplatePath, MNFileAccess.WriteAppend))
                        {
                            // Flush pushes the text into the stream before the using block closes
                            // it.
                            var appender = new StreamWriter(stream, Encoding.UTF8);
                            appender.WriteLine(generatedContent);
                            appender.Flush();
                        }
                    }
                }

                // Executing the DoWork text in each round redefines DoWork in the same engine
                // before it is called.
                _Engine.Execute(templateDoWorkBuilder.ToString());
                Trace.LogDebug("JavaScript: template execution finished");
                scriptResultStr = _Engine.CallGlobalFunction(WORK_FUNCTION);

                Trace.LogDebug("JavaScript: real execution finished");

                // The engine returns XML text; a non-null Error element becomes a
                // JavaScriptException, which the catch below rewraps with the same message unless
                // one of the prefixes matches.
                jsExecResultXmlObj = JavaScriptExecutionResultXml.ReadFrom(new MemoryStream(Encoding.UTF8.GetBytes(scriptResultStr)));
                if (jsExecResultXmlObj.Error != null)
                {
                    Trace.LogInfo("[::] JavaScript: execution finished with error: {0}\n", jsExecResultXmlObj.Error);
                    throw new JavaScriptException(jsExecResultXmlObj.Error, executionRound);
                }

                LogResult(jsExecResultXmlObj);

            }
            catch (Exception exc)
            {
                // Maps known script messages to localized text; for example, "MISSING RELATION -
                // Customer" becomes Strings.ERROR_JS_MISSING_RELATION formatted with Customer.
                string missingRelation = null;
                string messagePart = null;

                if (exc.Message.StartsWith(ERROR_PREFIX_MISSING_RELATION))
                {
                    missingRelation = exc.Message.Substring(ERROR_PREFIX_MISSING_RELATION.Length);
                    messagePart = Strings.ERROR_JS_MISSING_RELATION;
                }
                else if (exc.Message.StartsWith(ERROR_PREFIX_NOT_ACCESSIBLE_RELATION))
                {
                    missingRelation = exc.Message.Substring(ERROR_PREFIX_NOT_ACCESSIBLE_RELATION.Length);
                    messagePart = Strings.ERROR_JS_NOT_ACCESSIBLE_RELATION;
                }
                else if (exc.Message.StartsWith(ERROR_PREFIX_NOT_AVAILABLE))
                {
                    missingRelation = exc.Message.Substring(ERROR_PREFIX_NOT_AVAILABLE.Length);
                    messagePart = Strings.ERROR_JS_NOT_AVAILABLE;
                }

                if (missingRelation != null)
                {
                    throw new JavaScriptException(
                        string.Format(messagePart, missingRelation), executionRound);
                }

                // Any other exception keeps only its message, paired with the round number.
                throw new JavaScriptException(exc.Message, executionRound);
            }

            Trace.LogDebug("JavaScript: execution finished\n");
            // Empty date, time and datetime values in the returned items are turned into
            // minimum-value strings before the caller sees them.
            return new JSExecutionResult
            {
                ChangeLogItems = HandleEmptyValues(jsExecResultXmlObj.ChangeLogs.Items),
                ProcessedIndex = jsExecResultXmlObj.ChangeLogs.ProcessedIndex,
                MaxProcessedIndex = newMaxProcessedIndex
            };
        }

        /// <summary>
        /// Builds a JavaScript object literal from SessionManager.Instance.UserInfos with one
        /// quoted key per line. For two entries A=x and B=y the result is "{", "'A': 'x',", "'B':
        /// 'y'" and "}", and an empty collection gives just the two braces.
        /// </summary>
        private static string GetUserInfos()
        {
            var builder = new StringBuilder();
            builder.Append("{\r\n");

            for (int i=0; i<SessionManager.Instance.UserInfos.Count; i++)
            {
                var kv = SessionManager.Instance.UserInfos.ElementAt(i);
                var value =
                    kv.Value
                    .ReplaceBackslashWithDoubleEscaped()
                    .ReplaceNewLineWithEscaped()
                    .ReplaceDoubleQuoteWithDoubleEscaped()
                    .Replace("'", "\\'");
                var line = string.Format("{0}'{1}': '{2}',", DOWORK_TABS, kv.Key, value);

                // The trailing comma is trimmed from the last entry only. Keys are not escaped;
                // values have backslashes, newlines, double quotes and single quotes escaped.
                if (SessionManager.Instance.UserInfos.Count-1==i)
                {
                    builder.AppendLine(line.TrimEnd(new char[]{','}));
                }
                else
                {
                    builder.AppendLine(line);
                }

            }

            // Closing brace indented to match the DoWork statements, because the result is
            // inserted after "USER_INFO = ".
            builder.Append("\t\t}");
            return builder.ToString();
        }


        #endregion

        #region Script build methods ---------------------------------------------------------------------------------------
        /// <summary>
        /// Builds the executed card's hierarchy two levels deep, then walks parentCards as
        /// successive parents, each the parent of the previous one, until the first online parent.
        /// Instances are generated from the outermost parent inward, and then the blocks are
        /// assembled into _InstancesScript. It returns the hierarchy-built root card and the root's
        /// instance name.
        /// </summary>
        private void CreateInstances(IList<Card.Card> parentCards, Card.Card card, CardCache cardCache, bool isCreation,
            out Card.Card cardWithHierarchy, out string rootInstanceName)
        {
            _InstancesScript = new StringBuilder();
            _ParentContainerScript = new StringBuilder();
            _InstancesByName.Clear();

            // The root gets two hierarchy levels and each offline parent gets one.
            cardWithHierarchy = new CardHierarchyBuilder(_ProgressView, card, _ParentHierarchyItem, cardCache).Build(2);

            var toProcessCards = new List<CardAndParent>
            {
                new CardAndParent {Card = cardWithHierarchy}
            };
            if (parentCards != null)
            {
                Card.Card parentCardWithHierarchy;
                foreach (var parentCard in parentCards)
                {
                    // The linking item is looked up on the card added last, so each parent is
                    // attached through the item that leads from its child up to it.
                    var lastCardAndParent = toProcessCards.Last();
                    var parentCardItemHierarchy =
                        HierarchyItemHelper.FindParentCardHierarchyItem(lastCardAndParent.Card, _ParentHierarchyItem);
                    // An offline parent is rebuilt with its hierarchy, while an online parent is
                    // used as it is, because it gets no instance of its own.
                    if (parentCard.Page.IsOffline)
                    {
                        parentCardWithHierarchy = new CardHierarchyBuilder(_ProgressView, parentCard, parentCardItemHierarchy,
                            cardCache).Build(1);
                    }
                    else
                    {
                        parentCardWithHierarchy = parentCard;
                    }

                    CardItem parentParentCardItem = null;
                    if (parentCardItemHierarchy != null)
                    {
                        parentParentCardItem = parentCardWithHierarchy.GetCardItemByField(parentCardItemHierarchy.FieldName);
                    }
                    lastCardAndParent.ParentCard = parentCardWithHierarchy;
                    lastCardAndParent.ParentCardItem = parentParentCardItem;

                    // The online parent is still recorded as the ParentCard of the last link,
                    // which lets InitParent pass null and flag it, but the chain stops there.
                    if (!parentCardWithHierarchy.Page.IsOffline)
                    {
                        break;
                    }

                    toProcessCards.Add(new CardAndParent {Card = parentCardWithHierarchy});
                }
            }
                
            // Parents are added at level 1 from the outermost inward, and the root is added last
            // at level 0. If a parent's hierarchy already generated the root at level 2, the root
            // is regenerated at level 0 without a second var declaration.
            for (var i = toProcessCards.Count - 1; i >= 1; i--)
            {
                var cp = toProcessCards[i];
                AddCardInstances(cp.Card, cp.ParentCard, cp.ParentCardItem, false, 1);
            }
            var first = toProcessCards.First();
            rootInstanceName = AddCardInstances(first.Card, first.ParentCard, first.ParentCardItem, false, 0, true, isCreation);

            // Assembly order: all Script blocks, then all HierarchyScript blocks, then the parent
            // container calls, so every instance has its plain fields set before any hierarchy
            // call uses it.
            _InstancesScript.AppendLine();
            foreach (var instance in _InstancesByName.Values)
            {
                if (instance.Script.Length > 0)
                {
                    _InstancesScript.AppendLine(instance.Script.ToString());
                }
            }

            foreach (var instance in _InstancesByName.Values)
            {
                if (instance.HierarchyScript.Length > 0)
                {
                    _InstancesScript.AppendLine(instance.HierarchyScript.ToString());
                }
            }

            _InstancesScript.AppendLine(DOWORK_TABS + _ParentContainerScript.ToString());
        }

        private static StreamReader LoadGlobalTemplateWithoutDoWork()
        {
            var globalTemplateWithoutDoWorkPath = SessionManager.Instance.FileHelper.GetGlobalScriptTemplateWithoutDoWorkFilePath();
            return new StreamReader(MNPlatform.Inst.SystemFileHelper.OpenFile(globalTemplateWithoutDoWorkPath, MNFileAccess.Read), Encoding.UTF8);
        }

        private static StreamReader LoadGlobalTemplateDoWork()
        {
            var globalTemplateDoWorkPath = SessionManager.Instance.FileHelper.GetGlobalScriptTemplateDoWorkFilePath();
            return new StreamReader(MNPlatform.Inst.SystemFileHelper.OpenFile(globalTemplateDoWorkPath, MNFileAccess.Read), Encoding.UTF8);
        }

        /// <summary>
        /// Opens the page's own template; the caller disposes the reader. A failure is logged with
        /// the page name and rethrown unchanged.
        /// </summary>
        private static StreamReader LoadPageTemplate(Page page)
        {
            try
            {
                var globalPath = SessionManager.Instance.FileHelper.GetScriptTemplatePath(page);
                return new StreamReader(MNPlatform.Inst.SystemFileHelper.OpenFile(globalPath, MNFileAccess.Read), Encoding.UTF8);
            }
            catch (Exception)
            {
                Trace.LogError("Could not load page template:" + page.Name);
                throw;
            }
        }

        /// <summary>
        /// Non-root overload: isRoot and isCreation are both false.
        /// </summary>
        private string AddCardInstances(Card.Card card, Card.Card parentCard,
            CardItem parentCardItem, bool initParentContainer, int level)
        {
            return AddCardInstances(card, parentCard, parentCardItem, initParentContainer, level, false, false);
        }
        /// <summary>
        /// Generates one card's instance block and recurses into its hierarchy children one level
        /// deeper. The children come first so their declarations precede the parent's. When the
        /// name already exists at the same or a shallower level, it returns at once. At a deeper
        /// level the old block is dropped and rebuilt, and the existing var declaration is reused.
        /// Returns the instance name.
        /// </summary>
        private string AddCardInstances(Card.Card card, Card.Card parentCard,
            CardItem parentCardItem, bool initParentContainer, int level,
            bool isRoot, bool isCreation)
        {
            var instanceName = GetInstanceName(card);

            var existingInstance = false;

            if (_InstancesByName.ContainsKey(instanceName))
            {
                // For example, a card first reached at level 2 and then requested at level 0 is
                // rebuilt, while the reverse order keeps the level 0 block.
                if (_InstancesByName[instanceName].Level <= level)
                {
                    return instanceName;
                }

                existingInstance = true;
                _InstancesByName.Remove(instanceName);
            }

            var newInstance = new GeneratedInstance(level);
            _InstancesByName[instanceName] = newInstance;

            // Children from a card list are flagged for InitParentContainer, whereas single
            // Original and Modified cards are not.
            foreach (var itemAsHierarchyCardItem in 
                from item in card.Items where item is HierarchyCardItem select (HierarchyCardItem) item)
            {
                if (itemAsHierarchyCardItem.Cards != null)
                {
                    foreach (var childCard in itemAsHierarchyCardItem.Cards)
                    {
                        AddCardInstances(childCard, card, itemAsHierarchyCardItem, true, level + 1);
                    }
                }

                if (itemAsHierarchyCardItem.OriginalCard != null)
                {
                    AddCardInstances(itemAsHierarchyCardItem.OriginalCard,
                        card, itemAsHierarchyCardItem, false, level + 1);
                }

                if (itemAsHierarchyCardItem.ModifiedCard != null)
                {
                    AddCardInstances(itemAsHierarchyCardItem.ModifiedCard,
                        card, itemAsHierarchyCardItem, false, level + 1);
                }
            }

            // A replaced instance already has its declaration in _InstancesScript from the first
            // pass, so only new names get one.
            if (!existingInstance)
            {
                _InstancesScript.AppendFormat("{0}var {1} = new {2}();\n",
                    DOWORK_TABS, instanceName, card.Page.Name);
            }
            // InitIdentifiers receives the card id, the parent page name, the parent field name,
            // the parent id, !isCreation and isRoot. A missing id or parent gives 0 or an empty
            // string, so a card without a parent produces, for example, InitIdentifiers(12, "",
            // "", 0, true, false).
            if (GetClassVersion(card.Page) < 3)
            {
                newInstance.Script.AppendFormat("{0}{1}.{2}({3}, \"{4}\", \"{5}\", {6}, {7}, {8});\n",
                    DOWORK_TABS, instanceName, INIT_IDENTIFIERS_FUNCTION_NAME,
                    GetCardId(card.OfflineCardId),
                    parentCard == null ? "" : parentCard.Page.Name,
                    parentCardItem == null ? "" : parentCardItem.Field.Name,
                    parentCard == null ? 0 : GetCardId(parentCard.OfflineCardId), BoolToJSBool(!isCreation), BoolToJSBool(isRoot));
            }
            else
            {
                // Version 3 pages use InitIdentifiers3, which also receives the parent's key with
                // double quotes escaped, or an empty string when there is no parent or key.
                newInstance.Script.AppendFormat("{0}{1}.{2}({3}, \"{4}\", \"{5}\", {6}, {7}, {8}, \"{9}\");\n",
                    DOWORK_TABS, instanceName, "InitIdentifiers3",
                    GetCardId(card.OfflineCardId),
                    parentCard == null ? "" : parentCard.Page.Name,
                    parentCardItem == null ? "" : parentCardItem.Field.Name,
                    parentCard == null ? 0 : GetCardId(parentCard.OfflineCardId), BoolToJSBool(!isCreation), BoolToJSBool(isRoot),
                    parentCard == null || parentCard.Key == null ? string.Empty : parentCard.Key.ReplaceDoubleQuoteWithDoubleEscaped());
            }

            if (parentCard != null)
            {
                var parentInstanceName = GetInstanceName(parentCard);
                // Only the level 0 call, which is the root, links to its parent; an online parent
                // is passed as null, and version 3 also passes a flag that is true for an online
                // parent.
                if (level == 0)
                {
                    if (GetClassVersion(card.Page) < 3)
                    {
                        newInstance.Script.AppendFormat("{0}{1}.{2}({3});\n",
                            DOWORK_TABS, instanceName, INIT_PARENT_FUNCTION_NAME,
                            parentCard.Page.IsOffline ? parentInstanceName : "null");
                    }
                    else
                    {
                        newInstance.Script.AppendFormat("{0}{1}.{2}({3}, {4});\n",
                            DOWORK_TABS, instanceName, "InitParent3",
                            parentCard.Page.IsOffline ? parentInstanceName : "null",
                            BoolToJSBool(!parentCard.Page.IsOffline));
                    }
                }
                // Only list children of FlowFieldList or FlowFieldCard items get an
                // InitParentContainer call, which receives the result of the parent's Get accessor
                // for that field.
                if (initParentContainer && parentCardItem != null)
                {
                    var hierarchyType = CardHierarchyBuilder.GetHierarchyType(parentCardItem);
                    if (hierarchyType == HierarchyType.FlowFieldList
                        || hierarchyType == HierarchyType.FlowFieldCard)
                    {
                        _ParentContainerScript.AppendFormat("{0}{1}.{2}({3}.{4}{5}());\n",
                            DOWORK_TABS, instanceName, INIT_PARENT_CONTAINER_FUNCTION_NAME,
                            parentInstanceName, GET_FUNCTION_PREFIX,
                            parentCardItem.Field.Name);
                    }
                }
            }

            // Only scriptable fields are emitted. Hierarchy fields write to HierarchyScript, and a
            // false result, which list and drill-down fields return after writing their call, adds
            // a plain value init as well; only lookups skip it.
            var scriptableFields = GetScriptableFields(card.Page);
            var cardItems =
                card.Items.Where(it => scriptableFields.Contains(it.Field)).ToList();
            for(var i=0; i<cardItems.Count; i++)
            {
                var item = cardItems[i];
                if (!InitHierarchyCardItems(newInstance.HierarchyScript, card.Page, item, instanceName))
                {
                    InitCardItem(newInstance.Script, card.Page, item, instanceName);
                }
            }
            return instanceName;
        }

        /// <summary>
        /// The instance name is "card" followed by the card's tag name, so two cards with the same
        /// tag name share one instance.
        /// </summary>
        private static string GetInstanceName(Card.Card card)
        {
            return string.Format("{0}{1}", CARD_INST_PREFIX,
                ListAndCard.TagNameHelper.GetCardTagNameByCard(card));
        }

        private static string GetFieldPropertyName(CardItem item)
        {
            return item.Field.Name;
        }

        /// <summary>
        /// Renders the item's value as a JavaScript literal. From version 3 a null value becomes
        /// null. Text, code and option values are quoted with backslashes, newlines and double
        /// quotes escaped. An empty boolean becomes false, and an empty number becomes 0. Empty or
        /// minimum dates become minDate.
        /// </summary>
        private string GetCardItemParamValue(Page page, CardItem item, CardItemValueType valueType)
        {
            var cardValue = item.GetValue(valueType);
            var version = GetClassVersion(page);
            if (version >= 3 && cardValue.IsNull)
            {
                return "null";
            }
            if (item.Field.Type == FieldType.Text
                || item.Field.Type == FieldType.Code
                || item.Field.Type == FieldType.Option)
            {
                return string.Format("\"{0}\"", cardValue.GetReal()
                    .ReplaceBackslashWithDoubleEscaped()
                    .ReplaceNewLineWithEscaped()
                    .ReplaceDoubleQuoteWithDoubleEscaped());
            }
            if (item.Field.Type == FieldType.Boolean)
            {
                if (!cardValue.HasValue)
                {
                    return BoolToJSBool(false);
                }
                else
                {
                    return BoolToJSBool(((BooleanFieldValue)cardValue).RealObject.Value);
                }
            }
            if (item.Field.Type == FieldType.Integer || item.Field.Type == FieldType.Decimal)
            {
                if (!cardValue.HasValue)
                {
                    return "0";
                }
                else
                {
                    return cardValue.GetReal();
                }
            }
            if (item.Field.Type == FieldType.Date)
            {
                if (!cardValue.HasValue || cardValue.IsMinValue)
                {
                    return MIN_DATE;
                }

                var val = ((DateFieldValue)cardValue).CalculatedValue.Value;
                // JavaScript months are zero-based, so a value with month 3 and day 5 becomes new
                // Date(year, 2, 5).
                return string.Format("new Date({0}, {1}, {2})", val.Year, val.Month - 1, val.Day);
            }
            if (item.Field.Type == FieldType.DateTime)
            {
                if (!cardValue.HasValue || cardValue.IsMinValue)
                {
                    return MIN_DATE;
                }
                return string.Format("new Date(\"{0}\")", ((DateTimeFieldValue)cardValue).GetCalculatedReal());
            }
            if (item.Field.Type == FieldType.Time)
            {
                if (!cardValue.HasValue || cardValue.IsMinValue)
                {
                    return MIN_DATE;
                }

                var val = ((TimeFieldValue) cardValue).CalculatedDateTimeValue.Value;
                // Only the hour, minute and second carry the value; the date part passed to Date
                // is fixed.
                return string.Format("new Date(2000, 1, 1, {0}, {1}, {2})", val.Hour, val.Minute, val.Second);
            }


            // If unknown type then this will generate runtime error in JavaScript
            return null;
        }

        /// <summary>
        /// Writes an Init call with the original value, skipping menu-display fields. For versions
        /// below 3 it skips option fields whose original and modified values are both null; from
        /// version 3 it skips key fields with both values null; for any other field it skips when
        /// both values are at their minimum.
        /// </summary>
        private void InitCardItem(StringBuilder js, Page page, CardItem item, string instanceName)
        {
            if (item.Field.IsDisplayInMenu)
            {
                return;
            }
            var version = GetClassVersion(page);
            if (version < 3 && item.Field.IsOption)
            {
                if (item.GetValue(CardItemValueType.Original).IsNull
                    && item.GetValue(CardItemValueType.Modified).IsNull)
                {
                    return;
                }
            }
            else if (version >= 3 && item.Field.IsKeyField)
            {
                if (item.GetValue(CardItemValueType.Original).IsNull
                    && item.GetValue(CardItemValueType.Modified).IsNull)
                {
                    return;
                }
            }
            else if (item.GetValue(CardItemValueType.Original).IsMinValue
                && item.GetValue(CardItemValueType.Modified).IsMinValue)
            {
                return;
            }
            SetOrInitCardItem(js, page, item, CardItemValueType.Original, instanceName, true, false);
        }

        /// <summary>
        /// Writes a Set call with the chosen value and the validate flag.
        /// </summary>
        private void SetCardItem(StringBuilder js, Page page, CardItem item, CardItemValueType itemValueType, string instanceName, bool validate)
        {
            SetOrInitCardItem(js, page, item, itemValueType, instanceName, false, validate);
        }

        /// <summary>
        /// Renders both the requested value and the modified value, and applies the Value postfix
        /// for versions below 3. The modified value is used only by Init calls on versions above 1.
        /// </summary>
        private void SetOrInitCardItem(StringBuilder js, Page page, CardItem item, CardItemValueType itemValueType, string instanceName,
            bool init, bool validate)
        {
            var value = GetCardItemParamValue(page, item, itemValueType);
            var modifiedValue = GetCardItemParamValue(page, item, CardItemValueType.Modified);

            var fieldName = GetFieldPropertyName(item);
            var version = GetClassVersion(page);
            if (version < 3)
            {
                if (item.Field.Relations.Where(r => !(r.Value.SkipForJavaScript)).Count() > 0)
                {
                    fieldName = fieldName + SETVALUE_FUNCTION_POSTFIX;
                }
            }

            SetOrInitCardItem(js, page, fieldName, value, modifiedValue, instanceName, init, validate);
        }

        /// <summary>
        /// Set calls take the value and the validate flag, as in rec.SetAmount(5, true). Init calls
        /// use the versioned prefix and, above version 1, add the modified value, as in
        /// cardX.Init2Amount(4, 5).
        /// </summary>
        private void SetOrInitCardItem(StringBuilder js, Page page, string fieldName, 
            string value, string modifiedValue, string instanceName,
            bool init, bool validate)
        {
            if (!init)
            {
                value = value + ", " + BoolToJSBool(validate);
            }
            string funcPrefix;
            if (init)
            {
                var classVersion = GetClassVersion(page);
                funcPrefix = GetInitFunctionName(classVersion, false);
                if (classVersion > 1)
                {
                    value = value + ", " + modifiedValue;
                }
            }
            else
            {
                funcPrefix = SET_FUNCTION_PREFIX;
            }
            js.AppendFormat("{0}{1}.{2}{3}({4});\n", DOWORK_TABS, instanceName, funcPrefix,
                    fieldName, value);
        }

        /// <summary>
        /// Pages without a marker line in the template count as version 1.
        /// </summary>
        private int GetClassVersion(Page page)
        {
            int classVersion;
            if (!_ClassVersion.TryGetValue(page.Name, out classVersion))
            {
                return 1;
            }
            return classVersion;
        }

        /// <summary>
        /// Version 1 gives Init, version 2 gives Init2 except for drill-down fields, which stay
        /// Init, and any other version gives Init3.
        /// </summary>
        private static string GetInitFunctionName(int version, bool isDrillDown)
        {
            if (version == 1)
            {
                return INIT_FUNCTION_PREFIX;
            }
            if (version == 2)
            {
                if (isDrillDown)
                {
                    return INIT_FUNCTION_PREFIX;
                }
                return INIT_FUNCTION_PREFIX + 2;
            }
            return INIT_FUNCTION_PREFIX + 3;
        }

        /// <summary>
        /// Below version 3 no postfix is added; from version 3 lookups use Lookup and all other
        /// hierarchy fields use DrillDown.
        /// </summary>
        private static string GetHierarchyInitFunctionNamePostfix(int version, CardItem item)
        {
            if (version < 3)
            {
                return string.Empty;
            }
            if (item.IsLookup)
            {
                return INIT_LOOKUP_FUNCTION_POSTFIX;
            }
            return INIT_DRILLDOWN_FUNCTION_POSTFIX;
        }

        /// <summary>
        /// Writes a call to OnValidate followed by the field name, for example
        /// rec.OnValidateAmount().
        /// </summary>
        private static void ValidateCardItem(StringBuilder js, CardItem item, string instanceName)
        {
            js.AppendFormat("{0}{1}.{2}{3}();\n", DOWORK_TABS, instanceName, VALIDATE_FUNCTION_PREFIX, GetFieldPropertyName(item));
        }

        private bool InitHierarchyCardItems(StringBuilder js, Page page, CardItem item, string instanceName)
        {
            return SetOrInitHierarchyCardItems(js, page, item, CardItemValueType.Original, instanceName, true, false);
        }

        private bool SetHierarchyCardItems(StringBuilder js, Page page, CardItem item, CardItemValueType itemValueType, string instanceName, bool validate)
        {
            return SetOrInitHierarchyCardItems(js, page, item, itemValueType, instanceName, false, validate);
        }


        /// <summary>
        /// Returns false for non-hierarchy items without writing anything. A list item writes an
        /// init-named call with an array of all child instance names, whether or not init is set,
        /// and returns false. A single item passes its Original or Modified card as the instance
        /// name or null for a lookup, or as a one-element array or [] otherwise, and the method
        /// returns IsLookup.
        /// </summary>
        private bool SetOrInitHierarchyCardItems(StringBuilder js, Page page, CardItem item, CardItemValueType itemValueType,
            string instanceName, bool init, bool validate)
        {
            if (!(item is HierarchyCardItem))
            {
                return false;
            }
            var hierarchyItem = (HierarchyCardItem)item;
            var version = GetClassVersion(page);
            var funcPrefix = GetInitFunctionName(version, !item.IsLookup);
            var funcPostfix = GetHierarchyInitFunctionNamePostfix(version, item);
            if (hierarchyItem.Cards != null)
            {
                js.AppendFormat("{0}{1}.{2}{3}{4}([", DOWORK_TABS, instanceName, funcPrefix,
                    GetFieldPropertyName(item), funcPostfix);
                for (var i=0; i<hierarchyItem.Cards.Count; i++)
                {
                    var childCard = hierarchyItem.Cards[i];
                    js.Append(GetInstanceName(childCard));
                    if (i < hierarchyItem.Cards.Count-1)
                    {
                        js.Append(", ");
                    }
                }
                js.Append("]");
                // The not-accessible flag follows the array and is only written from version 3 on.
                AppendNotAccessibleParam(version, item, js);
                js.Append(");\n");
                return false;
            }
            Card.Card childHierCard = null;
            if (itemValueType == CardItemValueType.Original)
            {
                childHierCard = hierarchyItem.OriginalCard;
            }
            else if (itemValueType == CardItemValueType.Modified)
            {
                childHierCard = hierarchyItem.ModifiedCard;

            }

            var builder = new StringBuilder();

            if (item.IsLookup)
            {
                if (childHierCard == null)
                {
                    builder.Append("null");
                }
                else
                {
                    builder.Append(GetInstanceName(childHierCard));
                }
            }
            else
            {
                if (childHierCard == null)
                {
                    builder.Append("[]");
                }
                else
                {
                    builder.AppendFormat("[{0}]", GetInstanceName(childHierCard));
                }
            }

            // Init calls add the field value, the modified value for lookups above version 1, and
            // the not-accessible flag; Set calls drop the postfix and add the validate flag, as in
            // rec.SetCustomer(cardY, true).
            if (init)
            {
                builder.AppendFormat(", {0}", GetCardItemParamValue(page, item, itemValueType));
                if (item.IsLookup && version > 1)
                {
                    builder.AppendFormat(", {0}",
                        GetCardItemParamValue(page, item, CardItemValueType.Modified));
                }
                AppendNotAccessibleParam(version, item, builder);
            }
            else
            {
                funcPostfix = string.Empty;
                funcPrefix = SET_FUNCTION_PREFIX;
                builder.AppendFormat(", {0}", BoolToJSBool(validate));
            }
            js.AppendFormat("{0}{1}.{2}{3}{4}({5});\n", DOWORK_TABS, instanceName, funcPrefix,
                    GetFieldPropertyName(item), funcPostfix, builder);
            return item.IsLookup;
        }

        /// <summary>
        /// From version 3 it adds true when the related page is online, which the script reads as
        /// the relation not being accessible offline.
        /// </summary>
        private static void AppendNotAccessibleParam(int version, CardItem item, StringBuilder js)
        {
            if (version < 3)
            {
                return;
            }
            js.AppendFormat(", {0}", BoolToJSBool(!item.Relation.RelatedPage.IsOffline));
        }

        /// <summary>
        /// Keeps only plain-value field types. It drops menu-display flow fields that have no
        /// relations, flow filters that are not visible as filters, and fields named among the
        /// page's blob size fields.
        /// </summary>
        private static IList<Field> GetScriptableFields(Page page)
        {
            var listToReturn = new List<Field>();
            var blobFields = page.GetBlobSizeFields();
            foreach (var field in page.Fields)
            {
                if (field.Type != FieldType.Text
                    && field.Type != FieldType.Code
                    && field.Type != FieldType.Option
                    && field.Type != FieldType.Boolean
                    && field.Type != FieldType.Integer
                    && field.Type != FieldType.Decimal
                    && field.Type != FieldType.Date
                    && field.Type != FieldType.DateTime
                    && field.Type != FieldType.Time)
                {
                    continue;
                }

                if (field.IsDisplayInMenu && field.Class == FieldClass.FlowField && field.Relations.Count == 0)
                {
                    continue;
                }

                if (field.IsFlowFilter && !field.IsVisibleAsFilter)
                {
                    continue;
                }

                if (blobFields.Any(f => f.Name == field.Name))
                {
                    continue;
                }

                listToReturn.Add(field);
            }
            return listToReturn;
        }

        /// <summary>
        /// Replays the change-log items against rec and numbers them. Updates before the first
        /// Insert are set without validation, then Insert and OnInsert run, then the remaining
        /// items follow. For [Update A, Insert, Update B] the items get ProcessedIndex -1, 0 and 1,
        /// the script's processedIndex moves to 0, 1 and 2, and newMaxProcessedIndex is 2.
        /// </summary>
        private string CreateRootModifyScript(Card.Card card, IList<JSChangeLogItem> changeLogItems,
            int? skipIndex, out int newMaxProcessedIndex)
        {
            var jsChange = new StringBuilder();

            var processedIndex = -1;
            var insertItem = (changeLogItems == null) ?
                null :
                (from i in changeLogItems where i.Type == JSChangeLogItemTypeEnum.Insert select i).FirstOrDefault();
            // With no Insert the index is -1, so Skip(0) below replays every item.
            var insertItemIndex = (changeLogItems == null || insertItem == null) ? -1 : changeLogItems.IndexOf(insertItem);

            TurnOnRecordChangeLog(jsChange, true);
            if (insertItem != null)
            {
                /* Before the insert is possible modification on parent object*/
                var nextUpdateItems = (from i in changeLogItems.Take(insertItemIndex)
                                       where i.Type == JSChangeLogItemTypeEnum.Update
                                       select i);
                if (nextUpdateItems.Count() > 0)
                {
                    foreach (var updateItem in nextUpdateItems)
                    {
                        updateItem.ProcessedIndex = processedIndex;
                        AppendChangeLogId(jsChange,updateItem);
                        var cardItem = card.GetCardItemByField(updateItem.FieldName);
                        if (!SetHierarchyCardItems(jsChange, card.Page, cardItem, CardItemValueType.Modified, ROOT_INSTANCE_NAME, false))
                        {
                            SetCardItem(jsChange, card.Page, cardItem, CardItemValueType.Modified, ROOT_INSTANCE_NAME, false);
                        }
                        SetProcessedIndex(jsChange, ++processedIndex);
                    }
                }

                insertItem.ProcessedIndex = processedIndex;
                processedIndex++;

                AppendChangeLogId(jsChange, insertItem);
                CallInsert(jsChange, ROOT_INSTANCE_NAME);
                // Items at or below skipIndex are replayed as plain value sets only. For example,
                // with skipIndex 1 the insert at index 1 runs without OnInsert or validation.
                if (IsModificationRunNeeded(skipIndex, processedIndex))
                {
                    CallEvent(jsChange, ROOT_INSTANCE_NAME, ON_INSERT_FUNCTION_NAME);

                    foreach (var validateItem in nextUpdateItems.Where(i => i.Validate))
                    {
                        var cardItem = card.GetCardItemByField(validateItem.FieldName);
                        ValidateCardItem(jsChange, cardItem, ROOT_INSTANCE_NAME);
                    }
                }
                SetProcessedIndex(jsChange, processedIndex);
            }

            // Items after the first Insert; any further Insert items in this list are numbered but
            // write no calls.
            var afterInsertList = changeLogItems.Skip(insertItemIndex + 1);

            foreach (var item in afterInsertList)
            {
                item.ProcessedIndex = processedIndex;
                processedIndex++;
                // Validation and events run only for items that request validation, are of one of
                // the listed types, and lie past skipIndex.
                var validate = item.Validate
                               && (item.Type == JSChangeLogItemTypeEnum.Update
                                   || item.Type == JSChangeLogItemTypeEnum.Delete
                                   || item.Type == JSChangeLogItemTypeEnum.ButtonPressed
                                   || item.Type == JSChangeLogItemTypeEnum.OnOpen
                                   || item.Type == JSChangeLogItemTypeEnum.OnClose)
                               && IsModificationRunNeeded(skipIndex, processedIndex);

                // Updates are always written so the value is restored, while delete, button and
                // open or close items write calls only when validate is true.
                if (item.Type == JSChangeLogItemTypeEnum.Update)
                {
                    AppendChangeLogId(jsChange, item);
                    var cardItem = card.GetCardItemByField(item.FieldName);
                    if (!SetHierarchyCardItems(jsChange, card.Page, cardItem, CardItemValueType.Modified,
                        ROOT_INSTANCE_NAME, validate))
                    {
                        SetCardItem(jsChange, card.Page, cardItem, CardItemValueType.Modified, ROOT_INSTANCE_NAME, validate);
                    }
                }
                else if (validate)
                {
                    if (item.Type == JSChangeLogItemTypeEnum.Delete)
                    {
                        AppendChangeLogId(jsChange, item);
                        CallDelete(jsChange, ROOT_INSTANCE_NAME);
                        CallEvent(jsChange, ROOT_INSTANCE_NAME, ON_DELETE_FUNCTION_NAME);
                    }
                    else if (item.Type == JSChangeLogItemTypeEnum.ButtonPressed)
                    {
                        CallEvent(jsChange, ROOT_INSTANCE_NAME, ON_BUTTON_PRESSED_FUNCTION_NAME, item.FieldName);
                    }
                    else if (item.Type == JSChangeLogItemTypeEnum.OnOpen)
                    {
                        CallEvent(jsChange, ROOT_INSTANCE_NAME, ON_OPEN_FUNCTION_NAME);
                    }
                    else if (item.Type == JSChangeLogItemTypeEnum.OnClose)
                    {
                        CallEvent(jsChange, ROOT_INSTANCE_NAME, ON_CLOSE_FUNCTION_NAME);
                    }
                }
                SetProcessedIndex(jsChange, processedIndex);
            }
            newMaxProcessedIndex = processedIndex;
            return jsChange.ToString();
        }

        /// <summary>
        /// Writes nextChangeLogId before a change so the script can attach the item's id to what it
        /// records; it does nothing below global version 2.
        /// </summary>
        private void AppendChangeLogId(StringBuilder jsChange, JSChangeLogItem updateItem)
        {
            if (!ChangeLogIdCapable)
            {
                return;
            }
            jsChange.AppendFormat("{0}{1} = \"{2}\";", DOWORK_TABS, CHANGE_LOG_ID_VARIABLE_NAME, updateItem.Id);
            jsChange.AppendLine();
        }

        /// <summary>
        /// With skipIndex 3, index 3 and below return false and index 4 onward returns true; a null
        /// skipIndex runs everything.
        /// </summary>
        private static bool IsModificationRunNeeded(int? skipIndex, int currentIndex)
        {
            return skipIndex == null || currentIndex > skipIndex;
        }

        private static void CallEvent(StringBuilder js, string instanceName, string functionName)
        {
            CallEvent(js, instanceName, functionName, string.Empty);
        }

        /// <summary>
        /// The field name is appended to the function name, so a button item writes, for example,
        /// rec.OnPressedApprove(); a null field name writes just the function name.
        /// </summary>
        private static void CallEvent(StringBuilder js, string instanceName, string functionName, string fieldName)
        {
            js.AppendFormat("{0}{1}.{2}{3}();\n", DOWORK_TABS, instanceName, functionName, fieldName ?? string.Empty);
        }

        /// <summary>
        /// Insert and Delete are always called with true.
        /// </summary>
        private static void CallInsert(StringBuilder js, string instanceName)
        {
            js.AppendFormat("{0}{1}.{2}({3});\n", DOWORK_TABS, instanceName, INSERT_FUNCTION_NAME, BoolToJSBool(true));
        }

        private static void CallDelete(StringBuilder js, string instanceName)
        {
            js.AppendFormat("{0}{1}.{2}({3});\n", DOWORK_TABS, instanceName, DELETE_FUNCTION_NAME, BoolToJSBool(true));
        }

        private static string BoolToJSBool(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// A null id is passed to the script as 0.
        /// </summary>
        private static int GetCardId(OfflineCardId cardId)
        {
            return cardId == null ? 0 : cardId.Value;
        }

        private static void TurnOnRecordChangeLog(StringBuilder js, bool on)
        {
            js.AppendFormat("{0}{1} = {2};\n", DOWORK_TABS, RECORD_CHANGE_LOG, BoolToJSBool(on));
        }

        private static void SetProcessedIndex(StringBuilder js, int index)
        {
            // Written after each replayed item so the script's processedIndex tracks how far the
            // replay got.
            js.AppendFormat("{0}processedIndex = {1};\n", DOWORK_TABS, index);
        }

        /// <summary>
        /// Logs one line each for updates, deletes and inserts; other item types are only counted
        /// in the final processed index line.
        /// </summary>
        private static void LogResult(JavaScriptExecutionResultXml resultXml)
        {
            if (resultXml.ChangeLogs.Items == null || resultXml.ChangeLogs.Items.Count() == 0)
            {
                Trace.LogInfo("No changes");
                return;
            }
            foreach (var changeItem in resultXml.ChangeLogs.Items)
            {
                switch (changeItem.Type)
                {
                    case JSChangeLogItemTypeEnum.Update:
                        Trace.LogInfo("{0}.{1} ({2}): '{3}' -> '{4}'",
                            changeItem.PageName, changeItem.FieldName, changeItem.OfflineCardId.ToString(), changeItem.OriginalValue, changeItem.NewValue);
                        break;
                    case JSChangeLogItemTypeEnum.Delete:
                        Trace.LogInfo("{0} ({1}): Deleted",
                            changeItem.PageName, changeItem.OfflineCardId.ToString());
                        break;
                    case JSChangeLogItemTypeEnum.Insert:
                        Trace.LogInfo("{0} ({1}): Created",
                            changeItem.PageName, changeItem.OfflineCardId.ToString());
                        break;
                }
            }

            Trace.LogInfo("Processed index = {0}", resultXml.ChangeLogs.ProcessedIndex.ToString());
        }
        #endregion

        #region JavaScript debugging
        /// <summary>
        /// Builds one button for each round from 0 up to and including executionRoundCount, so a
        /// count of 2 gives three buttons. The template text is passed as a format argument, so
        /// braces in it are not treated as placeholders.
        /// </summary>
        private static string GetDebugHtml(string localTemplatePath, int executionRoundCount)
        {
            var roundsHtmlSB = new StringBuilder();

            for (var i = 0; i <= executionRoundCount; i++)
            {
                roundsHtmlSB.AppendFormat(DEBUG_HTML_BODY_PART, i.ToString());
            }
            return string.Format(DEBUG_HTML,
                MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(localTemplatePath),
                roundsHtmlSB.ToString());
        }

        #endregion

        #region Utils methods
        /// <summary>
        /// Shows the script error with OK only, or with OK and Debug on Win8 and UWP. Choosing
        /// Debug rewrites the debug page in the temp directory from the generated template file and
        /// opens it.
        /// </summary>
        public static void HandleJavaScriptError(JavaScriptException ex, bool playErrorSound)
        {
            if (playErrorSound)
            {
                Utilities.PlaySound(SoundType.Error);
            }
            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(
                Strings.ERROR_TITLE, ex.Message,
                MNPlatform.Inst.PlatformType == MNPlatformType.Win8 || MNPlatform.Inst.PlatformType == MNPlatformType.UWP
                    ? new ModalDialogButton[]
                    {
                        new ModalDialogButtonText(Strings.OK_BUTTON_TEXT, null),
                        new ModalDialogButtonText("Debug", null)
                    }
                    : new ModalDialogButton[]
                    {
                        new ModalDialogButtonText(Strings.OK_BUTTON_TEXT, null)
                    },
                (index, isChecked) =>
                {
                    if (index == 0)
                    {
                        return;
                    }
                    var debugPath = MNPlatform.Inst.SystemFileHelper.CombinePath(SessionManager.Instance.FileHelper.GetTempDirectory(), DEBUG_HTML_FILE_NAME);
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(debugPath);
                    var localTemplatePath = GetGeneratedTemplatePath(SessionManager.Instance.FileHelper);
                    var debugHtml = GetDebugHtml(localTemplatePath, ex.ExecutionRoundCount);                    
                    MNPlatform.Inst.SystemFileHelper.Write(debugPath, Encoding.UTF8.GetBytes(debugHtml));
                    MNPlatform.Inst.ExtraActionHelper.ShowHtml(debugPath, true, string.Empty, null);
                }, !playErrorSound);
        }

        /// <summary>
        /// Splits the global template at the first line containing "function DoWork()". The lines
        /// before it go to the without-DoWork file, followed by the templates of pages whose
        /// TemplateVersion is above 0. That line and every later line go to the DoWork file. If the
        /// line never appears, the DoWork file stays empty and no page templates are added.
        /// </summary>
        public static void MergeScriptTemplates(IList<Page> pages)
        {
            var globalPath = SessionManager.Instance.FileHelper.GetGlobalScriptTemplatePath();
            var globalWithoutDoWorkPath =SessionManager.Instance.FileHelper.GetGlobalScriptTemplateWithoutDoWorkFilePath();
            var globalDoWorkPath = SessionManager.Instance.FileHelper.GetGlobalScriptTemplateDoWorkFilePath();

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalWithoutDoWorkPath)) MNPlatform.Inst.SystemFileHelper.DeleteFile(globalWithoutDoWorkPath);
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalDoWorkPath)) MNPlatform.Inst.SystemFileHelper.DeleteFile(globalDoWorkPath);

            using (var globalContentWriterUW = new StreamWriter(MNPlatform.Inst.SystemFileHelper.OpenFile(globalWithoutDoWorkPath, MNFileAccess.WriteNew), Encoding.UTF8))
            using (var globalContentWriterDW = new StreamWriter(MNPlatform.Inst.SystemFileHelper.OpenFile(globalDoWorkPath, MNFileAccess.WriteNew), Encoding.UTF8))
            using (var globalContentReader = new StreamReader(MNPlatform.Inst.SystemFileHelper.OpenFile(globalPath, MNFileAccess.Read), Encoding.UTF8))
            {
                string line;
                var written = false;
                var dowork = false;
                while ((line = globalContentReader.ReadLine()) != null)
                {
                    if (!written)
                    {
                        if (line.Contains(WORK_LINE_PART))
                        {
                            written = true;
                            dowork = true;
                            foreach (var contentToAppend in pages.Where(p => p.TemplateVersion > 0))
                            {
                                using (var pageReader = LoadPageTemplate(contentToAppend))
                                {
                                    string pageLine;
                                    while ((pageLine = pageReader.ReadLine()) != null)
                                    {
                                        globalContentWriterUW.WriteLine(pageLine);
                                    }
                                }
                            }
                        }
                        else
                        {
                            globalContentWriterUW.WriteLine(line);
                        }
                    }

                    if (dowork)
                    {
                        globalContentWriterDW.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// A null array becomes an empty list. An empty NewValue on a date, time or datetime field
        /// is replaced with that field type's minimum value string, while other empty values stay
        /// empty.
        /// </summary>
        private static IList<JSChangeLogItem> HandleEmptyValues(JSChangeLogItem[] items)
        {
            IList<JSChangeLogItem> execItems = items == null? new JSChangeLogItem[0] : items;

            foreach (JSChangeLogItem item in execItems)
            {
                Field field = SessionManager.Instance.Configuration.GetPageByName(item.PageName).GetFieldByName(item.FieldName);
                if (item.NewValue == string.Empty)
                {
                    if (field.IsTime || field.IsDateTime || field.IsDate)
                    {
                        var fieldValue = FieldValueFactory.Create(field);
                        fieldValue.SetToMinValue();
                        item.NewValue = fieldValue.GetReal();
                    }
                }
            }
            return execItems;
        }

        /// <summary>
        /// Shared by Execute and the debug handler, so both read and write the same file in the
        /// temp directory.
        /// </summary>
        public static string GetGeneratedTemplatePath(IFileHelper fileHelper)
        {
            return MNPlatform.Inst.SystemFileHelper.CombinePath(fileHelper.GetTempDirectory(),GENERATED_TEMPLATE_NAME);
        }

        #endregion
    }
}
