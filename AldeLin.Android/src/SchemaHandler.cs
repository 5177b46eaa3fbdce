/*
 * Keeps the app's configuration schema as XML files on the device, one per part (pages, fields,
 * relations, conditions, operations, filters), and turns their rows into linked Page objects.
 * Fresh data comes from the server through DownloadAndParse. SaveAndAssemble then writes it to
 * disk and assembles it, and later starts read the same files back through Load. Assembly first
 * builds pages and fields into the shared _Pages and _Fields state. It then links relations,
 * conditions, operations and filters by page name, field name and relation number, and finally
 * prunes the page set for the current connection mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using AldeLin.Login;
using AldeLin.WebService.Parser;
using AldeLin.Model;
using AldeLin.Utils;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Model.Configuration;
using AldeLin.Card;
using AldeLin.DataLayer;

namespace AldeLin
{
    public class SchemaHandler
    {
        /// <summary>
        /// Pages keyed by name, rebuilt from scratch by every GeneratePages call, so it holds only
        /// the latest assembled schema; InitObjects later removes inactive non-report pages, and
        /// the remaining values are what Assemble returns.
        /// </summary>
        private Dictionary<string, Page> _Pages;
        /// <summary>
        /// One Field per field row, in input order and across all pages; Assemble and
        /// AddFieldsToPage index the raw field list with the same counter, so this list must not be
        /// reordered or filtered.
        /// </summary>
        private List<Field> _Fields;
        /// <summary>
        /// Resolves the on-disk path of each schema file type; every read, write, existence check
        /// and delete in this class goes through it.
        /// </summary>
        private IFileHelper _FileHelper;

        /// <summary>
        /// All paths this handler uses come from a helper created here from the given login
        /// configuration.
        /// </summary>
        public SchemaHandler(LoginConfiguration loginConfig)
        {
            _FileHelper = MNPlatform.Inst.CreateFileHelper(loginConfig);
        }
                                 
        /// <summary>
        /// Returns true only when the file of every type from GetAllFileTypes exists, stopping at
        /// the first missing one.
        /// </summary>
        public bool DoesExist()
        {
            foreach (var fileType in GetAllFileTypes())
            {
                if(!MNPlatform.Inst.SystemFileHelper.IsFileExists(_FileHelper.GetSchemaFilePath(fileType)))
                {
                    return false;
                }
            }
            return true;
        }                                   

        /// <summary>
        /// Fetches the schema parts for queryId one call after another on the session's server
        /// caller; nothing is written or assembled here, and the six results are exactly the input
        /// SaveAndAssemble takes.
        /// </summary>
        public void DownloadAndParse(string queryId, 
            out WebService.Parser.SchemaItems<AldeLinPage> pagesSaveInfo, 
            out WebService.Parser.SchemaItems<AldeLinField> fieldsSaveInfo, 
            out WebService.Parser.SchemaItems<AldeLinRelation> relationsSaveInfo, 
            out WebService.Parser.SchemaItems<AldeLinCondition> conditionsSaveInfo, 
            out WebService.Parser.SchemaItems<AldeLinOperation> operationsSaveInfo, 
            out WebService.Parser.SchemaItems<AldeLinFilter> filtersSaveInfo)
        {
            pagesSaveInfo = SessionManager.Instance.ServerCaller.GetPages(queryId);
            fieldsSaveInfo = SessionManager.Instance.ServerCaller.GetFields(queryId);
            relationsSaveInfo = SessionManager.Instance.ServerCaller.GetRelations(queryId);
            conditionsSaveInfo = SessionManager.Instance.ServerCaller.GetConditions(queryId);
            operationsSaveInfo = SessionManager.Instance.ServerCaller.GetOperations(queryId);
            filtersSaveInfo = SessionManager.Instance.ServerCaller.GetFilters(queryId);
        }

        /// <summary>
        /// Writes each part's SaveInfo to disk first and only then assembles from the parsed Items,
        /// so a failed write throws before any page model is built.
        /// </summary>
        public List<Page> SaveAndAssemble(WebService.Parser.SchemaItems<AldeLinPage> pagesSaveInfo, 
            WebService.Parser.SchemaItems<AldeLinField> fieldsSaveInfo,
            WebService.Parser.SchemaItems<AldeLinRelation> relationsSaveInfo,
            WebService.Parser.SchemaItems<AldeLinCondition> conditionsSaveInfo,
            WebService.Parser.SchemaItems<AldeLinOperation> operationsSaveInfo,
            WebService.Parser.SchemaItems<AldeLinFilter> filtersSaveInfo,
            CurrentConnectionMode mode)
        {
            Save(
                pagesSaveInfo.SaveInfo,
                fieldsSaveInfo.SaveInfo,
                relationsSaveInfo.SaveInfo,
                conditionsSaveInfo.SaveInfo,
                operationsSaveInfo.SaveInfo,
                filtersSaveInfo.SaveInfo
                );


            return Assemble(
                pagesSaveInfo.Items,
                fieldsSaveInfo.Items,
                relationsSaveInfo.Items,
                conditionsSaveInfo.Items,
                operationsSaveInfo.Items,
                filtersSaveInfo.Items,
                mode
                );
        }                   

        /// <summary>
        /// Removes the schema file of every type from GetAllFileTypes, one after another.
        /// </summary>
        public void Delete()
        {
            foreach (var fileType in GetAllFileTypes())
            {
                Delete(fileType);
            }
        }

        private void Delete(SchemaFileType fileType)
        {
            MNPlatform.Inst.SystemFileHelper.DeleteFile(_FileHelper.GetSchemaFilePath(fileType));
        }

        /// <summary>
        /// Rebuilds the page model from files written by an earlier Save, without contacting the
        /// server; parse time and assembly time are logged separately as TimeSpan values.
        /// </summary>
        public List<Page> Load(CurrentConnectionMode mode)
        {
            DateTime time1 = DateTime.Now;
            IList<AldeLinPage> aldeLinPages;
            IList<AldeLinField> aldeLinFields;
            IList<AldeLinRelation> aldeLinRelations;
            IList<AldeLinCondition> aldeLinConditions;
            IList<AldeLinOperation> aldeLinOperations;
            IList<AldeLinFilter> aldeLinFilters;
            // The six readers stay open together while parsing; the nested using blocks dispose
            // them in reverse order, also when opening a later file or a parser throws.
            using (StreamReader readerPages = Load(SchemaFileType.Pages))
            using (StreamReader readerFields = Load(SchemaFileType.Fields))
            using (StreamReader readerRelations = Load(SchemaFileType.Relations))
            using (StreamReader readerConditions = Load(SchemaFileType.Conditions))
            using (StreamReader readerOperations = Load(SchemaFileType.Operations))
            using (StreamReader readerFilters = Load(SchemaFileType.Filters))
            {
                aldeLinPages = PageParser.Parse(readerPages).Items;
                aldeLinFields = FieldParser.Parse(readerFields).Items;
                aldeLinRelations = RelationParser.Parse(readerRelations).Items;
                aldeLinConditions = ConditionParser.Parse(readerConditions).Items;
                aldeLinOperations = OperationParser.Parse(readerOperations).Items;
                aldeLinFilters = FilterParser.Parse(readerFilters).Items;
            }
            DateTime time2 = DateTime.Now;
            Trace.LogInfo("Config loading = " + (time2 - time1));

            List<Page> res =  Assemble(
                aldeLinPages,
                aldeLinFields,
                aldeLinRelations,
                aldeLinConditions,
                aldeLinOperations,
                aldeLinFilters,
                mode
                );                                          

            DateTime time3 = DateTime.Now;
            Trace.LogInfo("Config assembly = " + (time3 - time2));
            return res;
        }

        /// <summary>
        /// Opens the file of one schema type as a UTF-8 reader; the caller owns the returned reader
        /// and must dispose it, as Load and LoadOfflinePages do with using.
        /// </summary>
        private StreamReader Load(SchemaFileType schemaFileType)
        {
            string filePath = _FileHelper.GetSchemaFilePath(schemaFileType);
            return MNPlatform.Inst.SystemFileHelper.GetFileUTF8StreamReader(filePath);
        }

        /// <summary>
        /// Reads only the pages file and keeps pages whose IsOffline is true; the workflow, field,
        /// relation, operation and filter steps that Assemble applies are not run on these pages.
        /// </summary>
        public IEnumerable<Page> LoadOfflinePages()
        {
            IList<AldeLinPage> aldeLinPages = new List<AldeLinPage>();
            using (StreamReader readerPages = Load(SchemaFileType.Pages))
            {
                aldeLinPages = PageParser.Parse(readerPages).Items;
            }

            // The query is deferred but runs over the already parsed list, so disposing the reader
            // above does not affect it; each enumeration of the result constructs new Page
            // objects.
            return
                from p in aldeLinPages 
                select new Page(p) into page
                where page.IsOffline
                select page;
        }


        /// <summary>
        /// Writes the parts in a fixed order and logs the total time; if one write throws, the
        /// files written before it already hold the new content and the later ones are not touched.
        /// </summary>
        private void Save(
            object pagesSaveInfo, 
            object fieldsSaveInfo,
            object relationsSaveInfo,
            object conditionsSaveInfo,
            object operationsSaveInfo,
            object filtersSaveInfo)
        {
            DateTime time = DateTime.Now;
            SaveXDoc(pagesSaveInfo, SchemaFileType.Pages);
            SaveXDoc(fieldsSaveInfo, SchemaFileType.Fields);
            SaveXDoc(relationsSaveInfo, SchemaFileType.Relations);
            SaveXDoc(conditionsSaveInfo, SchemaFileType.Conditions);
            SaveXDoc(operationsSaveInfo, SchemaFileType.Operations);
            SaveXDoc(filtersSaveInfo, SchemaFileType.Filters);
            DateTime time2 = DateTime.Now;
            Trace.LogInfo("Config saving = " + (time2 - time));
        }

        /// <summary>
        /// The parameter is cast to XDocument, so a SaveInfo of any other type throws
        /// InvalidCastException. The file is opened with MNFileAccess.WriteNew, and disposing the
        /// writer flushes the XML into the stream.
        /// </summary>
        private void SaveXDoc(object pagesSaveInfo, SchemaFileType schemaFileType)
        {
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FileHelper.GetSchemaFilePath(schemaFileType), MNFileAccess.WriteNew))
            using (StreamWriter writer = new StreamWriter(stream))
            {                                                        
                ((XDocument)pagesSaveInfo).Save(writer);
            }
        }

        /// <summary>
        /// Builds the object graph in dependency order: pages must exist before fields are
        /// attached, and fields must be on their pages before operations, filters and relations
        /// resolve field names through Page.GetFieldByName.
        /// </summary>
        private List<Page> Assemble(
            IList<AldeLinPage> aldeLinPages,
            IList<AldeLinField> aldeLinFields,
            IList<AldeLinRelation> aldeLinRelations,
            IList<AldeLinCondition> aldeLinConditions,
            IList<AldeLinOperation> aldeLinOperations,
            IList<AldeLinFilter> aldeLinFilters,
            CurrentConnectionMode mode)
        {
            GeneratePages(aldeLinPages);
                                       
            GenerateFields(aldeLinFields);

            AddFieldsToPage(aldeLinPages, aldeLinFields);

            AddOperationsToPage(aldeLinOperations);

            AddFiltersToPage(aldeLinFilters);

            // Fields and aldeLinFields are walked in step by index, so _Fields must keep the
            // same order and count as aldeLinFields; GenerateFields guarantees this by adding
            // exactly one Field per input row.
            int i = 0;
            foreach (var field in _Fields)
            {
                var mf = aldeLinFields[i++];
                // Relations come from rows matching this field's page and name, and operations
                // from rows with relation number 0; both scan the full lists, so cost grows with
                // fields times rows.
                AddRelationsToField(
                    field,
                    mf,
                    aldeLinRelations,
                    aldeLinConditions,
                    aldeLinOperations,
                    aldeLinFilters);
                AddOperationsToFields(
                    field,
                    mf,
                    aldeLinOperations);
            }

            // Runs after every relation and operation is attached, since it disables relations,
            // hides fields and prunes pages based on them.
            InitObjects(mode);
            return _Pages.Values.ToList();
        }
                                
        /// <summary>
        /// Creates one Page per row keyed by its name, with workflow stage titles and category
        /// codes parsed from the row; AddFieldsToPage later needs these titles to parse each
        /// field's stage visibility.
        /// </summary>
        private void GeneratePages(IList<AldeLinPage> aldeLinPages)
        {
            _Pages = new Dictionary<string, Page>();
            foreach (var mp in aldeLinPages)
            {
                Page page = new Page(mp);
                page.WorkflowStageTitles = WorkflowWizardHelper.ParseTitles(mp);
                page.WorkflowStageCategoryCodes = WorkflowWizardHelper.ParseCategoryCodes(mp);
                _Pages[mp.Name] = page;
            }
        }                          

        /// <summary>
        /// Converts each field row into a Field in input order. It throws on malformed option lists
        /// and on type, class or filter type names that Enum.Parse rejects; only the mobile type
        /// falls back to Unknown.
        /// </summary>
        private void GenerateFields(IList<AldeLinField> aldeLinFields)
        {
            _Fields = new List<Field>();
            foreach (var mf in aldeLinFields)
            {
                List<Option> options = new List<Option>();
                // Captions and values are comma-separated lists paired by position; for example
                // captions "Red,Blue" with values "R,B" give options (0, Red, R) and (1, Blue, B).
                // A null or empty caption list yields no options.
                if (!string.IsNullOrEmpty(mf.OptionCaptions))
                {
                    string[] captions = mf.OptionCaptions.Split(',');
                    string[] values = mf.OptionValues.Split(',');
                    // A count mismatch, such as "A,B,C" against "1,2", aborts the whole assembly
                    // with the page and field named in the message.
                    if (captions.Length != values.Length)
                    {
                        throw new Exception("Invalid configuration: Page = " + mf.PageName + ", Field = " + mf.Name + "\nOption captions don't match to values");
                    }

                    for (int i = 0; i < captions.Length; i++)
                    {
                        options.Add(new Option { Index = i, Caption = captions[i], Value = values[i] });
                    }
                }

                // A null or empty behavior name means None; otherwise the name is parsed ignoring
                // case, and an unknown name throws ArgumentException.
                ValidationBehavior validationBehavior = string.IsNullOrEmpty(mf.WorkflowValidationBehavior) ?
                    ValidationBehavior.None :
                    (ValidationBehavior)Enum.Parse(typeof(ValidationBehavior), mf.WorkflowValidationBehavior, true);

                // DecimalPlaces is split on a colon into two numbers, for example "2:4" gives 2
                // and 4, while a null or empty value gives -1 for both; each part goes through
                // Convert.ToInt16, so it must be integer text within Int16 range.
                string[] decimalPlacesStr = string.IsNullOrEmpty(mf.DecimalPlaces) ? new[] { "-1", "-1" } : mf.DecimalPlaces.Split(':');
                int firstDecimalPlace = Convert.ToInt16(decimalPlacesStr[0]);
                int secondDecimalPlace = Convert.ToInt16(decimalPlacesStr[1]);
                // Type, Class and FilterType names lose their underscores before a
                // case-insensitive parse, so "Some_Name" matches a member spelled SomeName.
                // Optional values checked for null fall back to 0, false or an empty string.
                Field field = new Field
                {
                    Name = mf.Name,
                    Type = (FieldType)Enum.Parse(typeof(FieldType), mf.TypeName.Replace("_", ""), true),                            
                    LocalizedName = mf.LocalizedName,
                    Options = options,
                    Class = (FieldClass)Enum.Parse(typeof(FieldClass), mf.ClassName.Replace("_", ""), true),
                    FilterType = (FilterType)Enum.Parse(typeof(FilterType), mf.FilterTypeName.Replace("_", ""), true),
                    IsKeyField = (bool)mf.IsKeyField,
                    IsDisplayInMenu = (bool)mf.IsDisplayInMenu,
                    IsEditable = (bool)mf.IsEditable,
                    IsVisible = (bool)mf.IsVisible,
                    FunctionName = mf.FunctionName,
                    IsRequiredForInsert = (bool)mf.IsRequiredForInsert,
                    CategoryLocalizedName = mf.CategoryLocalizedName,
                    Category = mf.Category,
                    No = (int)mf.No,
                    AllRelations = new Dictionary<int, Relation>(),
                    MenuPictureVersion = (mf.MenuPictureVersion != null) ? (int)mf.MenuPictureVersion : 0,
                    DataLength = (mf.DataLength!=null) ? (int) mf.DataLength : 0,
                    RegEx = mf.RegEx,
                    RegExResultIndexes = (mf.RegExResultIndexes !=null) ? mf.RegExResultIndexes : "",
                    UploadOperationResult = (mf.UploadOperationResult != null) ? (bool) mf.UploadOperationResult : false,
                    JSOnValidateDefined = (mf.JSOnValidateDefined !=null) ? (bool)mf.JSOnValidateDefined : false,
                    JSOnPressedDefined = (mf.JSOnPressedDefined != null) ? (bool)mf.JSOnPressedDefined : false,
                    WorkflowValidationBehavior = validationBehavior,
                    WorkflowVisibleInStagesText = mf.WorkflowVisibleInStages,
                    QuantityIncrement = (mf.QuantityIncrement!=null)? (double?)(double)mf.QuantityIncrement : 0d,
                    FirstDecimalPlace = firstDecimalPlace,
                    SecondDecimalPlace = secondDecimalPlace,
                    MobileTypeText = mf.MobileTypeName
                };

                // An unknown mobile type name is logged and mapped to Unknown instead of failing
                // the load; only ArgumentException is caught, so any other exception still
                // propagates. When the platform has cacheable images turned off, CacheableImage is
                // downgraded to Image.
                try
                {
                    field.MobileType = (MobileType)Enum.Parse(typeof(MobileType), mf.MobileTypeName.Replace("_", ""), true);
                    if (!MNPlatform.Inst.PlatformBehavior.CacheableImagesEnabled && field.MobileType == MobileType.CacheableImage)
                    {
                        field.MobileType = MobileType.Image;
                    }  
                }
                catch (ArgumentException ex)
                {
                    Trace.LogError(ex);
                    field.MobileType = MobileType.Unknown;
                }

                _Fields.Add(field);                
            }
        }

        /// <summary>
        /// Links each page to its related page, attaches its fields, sets its last modified field
        /// and applies workflow info; every page scans all fields, so the cost is pages times
        /// fields.
        /// </summary>
        private void AddFieldsToPage(IList<AldeLinPage> aldeLinPages, IList<AldeLinField> aldeLinFields)
        {
            int j = 0;
            // Pages are paired with aldeLinPages by position, so this relies on _Pages.Values
            // coming back in the order the pages were inserted. A duplicate page name overwrites
            // an earlier entry in GeneratePages and shifts this pairing.
            foreach (Page page in _Pages.Values)
            {
                var aldeLinPage = aldeLinPages[j++];
                try
                {
                    // An empty related page name leaves RelatedPage null; a name missing from
                    // _Pages becomes an exception that names both pages.
                    page.RelatedPage = string.IsNullOrEmpty(aldeLinPage.RelatedPageName) ?
                        null : _Pages[aldeLinPage.RelatedPageName];
                }
                catch (KeyNotFoundException)
                {
                    throw new Exception(string.Format("Related page {0} of page {1} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinPage.RelatedPageName, aldeLinPage.Name));
                }


                int i = 0;
                foreach (var field in _Fields)
                {
                    var mf = aldeLinFields[i++];
                    if (mf.PageName == page.Name)
                    {
                        // Index is the count before adding, so it is the field's zero-based
                        // position on its page in input order: the first three matching rows get
                        // 0, 1 and 2.
                        field.Index = page.Fields.Count;
                        page.AddField(field);

                        // Parsed against the stage titles this page received in GeneratePages.
                        field.WorkflowVisibilityOFStages = WorkflowWizardHelper.ParseWorkflowVisibleInStages(mf, page.WorkflowStageTitles);
                    }
                    
                }
                // Looked up only after all of this page's fields are attached, so the name can be
                // found among them.
                page.LastModifiedField = page.GetFieldByName(aldeLinPage.LastModifiedFieldName);

                WorkflowWizardHelper.SetWorkflowInfoToPage(page);
            }
        }
        
        /// <summary>
        /// Page-level operations are rows with an empty field name; source and destination are both
        /// the named page. A page name not in _Pages throws KeyNotFoundException from the
        /// dictionary.
        /// </summary>
        private void AddOperationsToPage(IList<AldeLinOperation> aldeLinOperations)
        {
            foreach (var aldeLinOperation in aldeLinOperations)
            {
                if (string.IsNullOrEmpty(aldeLinOperation.FieldName))
                {
                    Page pageDest = _Pages[aldeLinOperation.PageName];
                    Page pageSource = _Pages[aldeLinOperation.PageName];
                    Operation operation = CreateOperationFromAldeLinOperation(aldeLinOperation, pageDest, pageSource);
                    pageDest.Operations.Add(operation);
                }
            }
        }

        /// <summary>
        /// Relation number 0 marks a page-level filter; filters with other numbers are attached to
        /// relations by AddFiltersToRelation.
        /// </summary>
        private void AddFiltersToPage(IList<AldeLinFilter> aldeLinFilters)
        {
            foreach (var aldeLinFilter in aldeLinFilters)
            {
                if (aldeLinFilter.RelationNo == 0)
                {
                    Page page = _Pages[aldeLinFilter.PageName];
                    Filter filter = CreateFilterFromAldeLinFilter(page, aldeLinFilter);
                    page.Filters.Add(filter);
                }
            }
        }                            

        /// <summary>
        /// Builds a Relation for every relation row whose page and field names match this field,
        /// resolving the related page and its code and description fields by name. Each relation
        /// then collects the filters, conditions and operations whose page, field and relation
        /// number all match the row.
        /// </summary>
        private void AddRelationsToField(Field field, AldeLinField aldeLinField, IList<AldeLinRelation> aldeLinRelations, IList<AldeLinCondition> aldeLinConditions, IList<AldeLinOperation> aldeLinOperations, IList<AldeLinFilter> aldeLinFilters)
        {
            foreach (var aldeLinRelation in aldeLinRelations)
            {
                if (aldeLinRelation.PageName == aldeLinField.PageName &&
                    aldeLinRelation.FieldName == aldeLinField.Name)
                {
                    Page relatedPage;
                    try
                    {
                        // The dictionary lookup throws for an unknown name; the catch turns it
                        // into a message naming the related page, the field and the page.
                        relatedPage = _Pages[aldeLinRelation.RelatedPageName];
                    }
                    catch(KeyNotFoundException )
                    {
                        throw new Exception(string.Format("Related page {0} on field {1} of page {2} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                            aldeLinRelation.RelatedPageName, aldeLinRelation.FieldName, aldeLinRelation.PageName));
                    }
                    
                    Field relatedPgCodeField = null;
                    Field relatedPgDescField = null;
                    if (relatedPage != null)
                    {
                        try
                        {
                            relatedPgCodeField = relatedPage.GetFieldByName(aldeLinRelation.RelatedPageCodeField);
                        }
                        catch (KeyNotFoundException)
                        {
                            throw new KeyNotFoundException(string.Format("Related page code field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                                aldeLinRelation.RelatedPageCodeField, aldeLinRelation.RelatedPageName, aldeLinRelation.FieldName, aldeLinRelation.PageName));
                        }

                        try
                        {
                            relatedPgDescField = relatedPage.GetFieldByName(aldeLinRelation.RelatedPageDescField);
                        }
                        catch (KeyNotFoundException)
                        {
                            throw new KeyNotFoundException(string.Format("Related page desc field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!",
                                aldeLinRelation.RelatedPageDescField, aldeLinRelation.RelatedPageName, aldeLinRelation.FieldName, aldeLinRelation.PageName));
                        }
                    }

                    Relation relation = new Relation()
                    {
                        No = (int)aldeLinRelation.RelationNo,
                        RelatedPage = relatedPage,
                        RelatedPgCodeField = relatedPgCodeField,
                        RelatedPgDescField = relatedPgDescField,
                        SkipForJavaScript = (aldeLinRelation.SkipForJavaScript!=null)? (bool)aldeLinRelation.SkipForJavaScript : false,
                        Conditions = new List<Condition>(),
                        Operations = new List<Operation>(),
                        Filters = new List<Filter>()

                    };
                    foreach (var aldeLinFilter in aldeLinFilters)
                    {
                        AddFiltersToRelation(aldeLinRelation, relation, aldeLinFilter, relatedPage);
                    }
                    foreach (var aldeLinCondition in aldeLinConditions)
                    {
                        AddConditionsToRelation(aldeLinRelation, relation, aldeLinCondition);
                    }
                    foreach (var aldeLinOperation in aldeLinOperations)
                    {
                        AddOperationsToRelation(aldeLinRelation, relation, aldeLinOperation);
                    }

                    // Keyed by relation number, so a second row with the same number for this
                    // field replaces the first.
                    field.AllRelations[relation.No] = relation;
                }
            }
        }

        /// <summary>
        /// Searches the fields of all pages in input order and returns the first with this exact
        /// name, or null; since names can repeat on different pages, it does not tell them apart.
        /// </summary>
        private Field GetFieldByName(string name)
        {
            foreach (var field in _Fields)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// The related page is passed into the pageDest parameter and the field's own page into
        /// pageSource, so SourceFieldName is resolved on the field's own page and DestFieldName on
        /// the related page.
        /// </summary>
        private void AddOperationsToRelation(AldeLinRelation aldeLinRelation, Relation actualRelation, AldeLinOperation aldeLinOperation)
        {
            if (aldeLinOperation.PageName == aldeLinRelation.PageName &&
                    aldeLinOperation.FieldName == aldeLinRelation.FieldName &&
                    aldeLinOperation.RelationNo == aldeLinRelation.RelationNo)
            {
                Page pageSource = _Pages[aldeLinRelation.RelatedPageName];
                Page pageDest = _Pages[aldeLinRelation.PageName];
                actualRelation.Operations.Add(CreateOperationFromAldeLinOperation(aldeLinOperation, pageSource, pageDest));
            }
        }

        /// <summary>
        /// Resolves the source field on pageSource and the destination field on pageDest; a missing
        /// name is rethrown as KeyNotFoundException naming the field, its page and the page
        /// searched. The row's operation and filter types are turned to text, stripped of
        /// underscores and parsed ignoring case; FilterValue becomes Value.
        /// </summary>
        private static Operation CreateOperationFromAldeLinOperation(AldeLinOperation aldeLinOperation, Page pageDest, Page pageSource)
        {
            Field sourceField;
            try
            {
                sourceField = pageSource.GetFieldByName(aldeLinOperation.SourceFieldName);
            }
            catch(KeyNotFoundException)
            {
                throw new KeyNotFoundException(string.Format("Operation source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                    aldeLinOperation.SourceFieldName, pageSource.Name, aldeLinOperation.FieldName, aldeLinOperation.PageName));
            }
            Field destField;
            try
            {
                destField = pageDest.GetFieldByName(aldeLinOperation.DestFieldName);
            }
            catch(KeyNotFoundException)
            {
                throw new KeyNotFoundException(string.Format("Opearation dest field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                    aldeLinOperation.DestFieldName, pageDest.Name, aldeLinOperation.FieldName, aldeLinOperation.PageName));
            }
            Operation operation = new Operation
            {
                Type = (OperationType)Enum.Parse(typeof(OperationType), aldeLinOperation.OperationType.ToString().Replace("_", ""), true),
                SourceField = sourceField,
                DestField = destField,
                Value = aldeLinOperation.FilterValue,
                FilterType = (FilterType)Enum.Parse(typeof(FilterType), aldeLinOperation.FilterType.ToString().Replace("_", ""), true),
            };
            return operation;
        }

        /// <summary>
        /// Builds a page-level filter with only a source field; FilterValue is copied unchanged,
        /// and a null comparison type means Equal while any other text is parsed ignoring case.
        /// </summary>
        private static Filter CreateFilterFromAldeLinFilter(Page page, AldeLinFilter aldeLinFilter)
        {
            Field sourceField;
            try
            {
                sourceField = page.GetFieldByName(aldeLinFilter.SourceFieldName);
            }
            catch (KeyNotFoundException)
            {
                throw new KeyNotFoundException(string.Format("Filter source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                    aldeLinFilter.SourceFieldName, page.Name, aldeLinFilter.FieldName, aldeLinFilter.PageName));
            }
            Filter filter = new Filter()
            {
                SourceField = sourceField,
                Value = aldeLinFilter.FilterValue,
                Type = (FilterType)Enum.Parse(typeof(FilterType), aldeLinFilter.FilterType.ToString().Replace("_", ""), true),
                ComparisonType = aldeLinFilter.ComparisonType == null? ComparisonType.Equal: (ComparisonType)Enum.Parse(typeof(ComparisonType), aldeLinFilter.ComparisonType, true)
            };
            return filter;
        }

        /// <summary>
        /// A matching condition's source field is looked up on the relation's own page, and a null
        /// filter value becomes an empty string. Unknown field names are rethrown with context,
        /// while an unknown filter type name throws ArgumentException, which is not caught here.
        /// </summary>
        private void AddConditionsToRelation(AldeLinRelation aldeLinRelation, Relation actualRelation, AldeLinCondition aldeLinCondition)
        {
            if (aldeLinCondition.PageName == aldeLinRelation.PageName &&
                aldeLinCondition.FieldName == aldeLinRelation.FieldName &&
                aldeLinCondition.RelationNo == aldeLinRelation.RelationNo)
            {
                Page page = _Pages[aldeLinRelation.PageName];
                try
                {
                    actualRelation.Conditions.Add(new Condition
                    {
                        SourceField = page.GetFieldByName(aldeLinCondition.SourceFieldName),
                        FilterValue = aldeLinCondition.FilterValue ?? "",
                        FilterType = (FilterType)Enum.Parse(typeof(FilterType), aldeLinCondition.FilterType.ToString().Replace("_", ""), true)
                    });
                }
                catch (KeyNotFoundException)
                {
                    throw new KeyNotFoundException(string.Format("Condition source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!",
                        aldeLinCondition.SourceFieldName, aldeLinRelation.RelatedPageName, aldeLinRelation.FieldName, aldeLinRelation.PageName)); 
                }
            }
        }

        /// <summary>
        /// For a matching row, the source field comes from the relation's own page and the
        /// destination field from the related page; null filter values become empty strings, and a
        /// null comparison type means Equal.
        /// </summary>
        private void AddFiltersToRelation(AldeLinRelation aldeLinRelation, Relation actualRelation, AldeLinFilter aldeLinFilter, Page relatedPage)
        {
            if (aldeLinFilter.PageName == aldeLinRelation.PageName &&
                aldeLinFilter.FieldName == aldeLinRelation.FieldName &&
                aldeLinFilter.RelationNo == aldeLinRelation.RelationNo)
            {
                Page page = _Pages[aldeLinRelation.PageName];
                Field destField = null;
                Field sourceField = null;


                try
                {
                    sourceField = page.GetFieldByName(aldeLinFilter.SourceFieldName);
                }
                catch (KeyNotFoundException)
                {
                    throw new KeyNotFoundException(string.Format("Filter source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                        aldeLinFilter.SourceFieldName, relatedPage.Name, aldeLinFilter.FieldName, aldeLinFilter.PageName));
                }

                try
                {
                    destField = relatedPage.GetFieldByName(aldeLinFilter.DestFieldName);
                }
                catch (KeyNotFoundException)
                {
                    throw new KeyNotFoundException(string.Format("Filter dest field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
                        aldeLinFilter.DestFieldName, relatedPage.Name, aldeLinFilter.FieldName, aldeLinFilter.PageName));
                }

                actualRelation.Filters.Add(new Filter
                {
                    SourceField = sourceField,
                    DestField = destField,
                    Value = aldeLinFilter.FilterValue ?? "",
                    Type = (FilterType)Enum.Parse(typeof(FilterType), aldeLinFilter.FilterType.ToString().Replace("_", ""), true),
                    ComparisonType = aldeLinFilter.ComparisonType == null ? ComparisonType.Equal : (ComparisonType)Enum.Parse(typeof(ComparisonType), aldeLinFilter.ComparisonType, true)
                });
            }
        }

        /// <summary>
        /// Adjusts pages, fields and relations for the connection mode and marks pages reachable
        /// from menu pages as active. It then removes pages that are neither active nor of Report
        /// type.
        /// </summary>
        private void InitObjects(CurrentConnectionMode mode)
        {
            foreach (var page in _Pages.Values)
            {
                // Key pages are flagged and skipped entirely, including the menu activation below,
                // so one survives the final removal only if an active page reaches it or its type
                // is Report.
                if (page.IsAldeLinKeyPage)
                {
                    page.OfflineUsedInOnline = true;
                    continue;
                }

                // Offline report pages get no adjustment, and skipping them also bypasses
                // activation.
                if (page.IsReportPage && mode == CurrentConnectionMode.Offline)
                {
                    continue;
                }

                // Applies to offline pages in every mode except Online: a function field with
                // relations and a JavaScript press handler loses its function name.
                if (page.IsOffline && mode != CurrentConnectionMode.Online)
                {
                    foreach (Field field in page.Fields)
                    {
                        if (field.Relations.Count > 0 && field.IsFunction && field.JSOnPressedDefined)
                        {
                            field.FunctionName = null;
                        }
                    }
                }

                if (page.IsOffline && mode == CurrentConnectionMode.Offline)
                {
                    foreach (Field field in page.Fields)
                    {
                        bool hasFlowField = false;
                        foreach (KeyValuePair<int, Relation> pair in field.AllRelations)
                        {
                            // A relation is disabled when its target page is not offline or is a
                            // report page, or when the field is a function without a JavaScript
                            // press handler; flow field relations are also noted for the
                            // visibility test below.
                            if (!pair.Value.RelatedPage.IsOffline || pair.Value.RelatedPage.IsReportPage ||
                                (field.IsFunction && !field.JSOnPressedDefined))
                            {
                                pair.Value.Disabled = true;
                            }
                            if (Field.IsFlowField(pair.Value))
                            {
                                hasFlowField = true;
                            }
                        }
                        // Because && binds tighter than ||, a menu field is hidden either when it
                        // has disabled relations and an empty Relations, or when it is a PDF or
                        // Excel function with no flow field relation.
                        if (field.AllRelations.Values.Where(r => r.Disabled).Count() > 0 && field.Relations.Count == 0 ||
                            field.IsFunction && !hasFlowField && (field.IsPDF || field.IsExcel))
                        {
                            if (field.IsDisplayInMenu)
                            {
                                field.IsVisible = false;
                            }
                        }

                    }
                }

                // For pages that are not offline in Online mode, flow field relations to offline
                // pages are disabled. Menu fields are hidden when they have disabled relations and
                // an empty Relations, or when they are HTML templates.
                if (!page.IsOffline)
                {
                    foreach (Field field in page.Fields)
                    {
                        if (mode == CurrentConnectionMode.Online)
                        {
                            foreach (KeyValuePair<int, Relation> pair in field.AllRelations)
                            {
                                if (pair.Value.RelatedPage.IsOffline && pair.Value.IsFlowField)
                                {
                                    pair.Value.Disabled = true;
                                }
                            }
                            if (field.DisabledRelations.Count() > 0 && field.Relations.Count == 0 ||
                                field.MobileType == MobileType.HTMLTemplate)
                            {
                                if (field.IsDisplayInMenu)
                                {
                                    field.IsVisible = false;
                                }
                            }
                        }
                        // In every mode, an offline page that a relation of an online page points
                        // to is flagged OfflineUsedInOnline.
                        foreach (var relation in field.Relations.Values)
                        {
                            if (relation.RelatedPage.IsOffline)
                            {
                                relation.RelatedPage.OfflineUsedInOnline = true;
                            }
                        }
                    }
                }

                   
                // Only pages shown in the menu start activation; other pages become active only
                // when reached from one.
                if (!page.DisplayInMenu) continue;

                MarkPageAsActivePage(page);
            }

            // Names are collected first because removing from a Dictionary while enumerating its
            // values throws InvalidOperationException.
            List<string> keysToRemove = new List<string>();
            foreach (var page in _Pages.Values)
            {
                if (!page.IsActive && page.Type != PageType.Report)
                {
                    keysToRemove.Add(page.Name);
                }
            }
            foreach (var key in keysToRemove)
            {
                _Pages.Remove(key);
            }    
        }

        /// <summary>
        /// Marks the page active and recurses into its related page and into the related pages of
        /// its fields' relations. IsActive is set before recursing, so each page is visited once
        /// and cycles of related pages end.
        /// </summary>
        private void MarkPageAsActivePage(Page page)
        {
            if (page.IsActive) return;
            page.IsActive = true;

            if (page.RelatedPage != null)
            {
                MarkPageAsActivePage(page.RelatedPage);
            }

            foreach (var field in page.Fields)
            {
                foreach (var relation in field.Relations.Values)
                {
                    if (relation.RelatedPage.Name != page.Name)
                    {
                        MarkPageAsActivePage(relation.RelatedPage);
                    }
                }
            }
        }

        /// <summary>
        /// Field-level operations are rows for this field with relation number 0; both source and
        /// destination fields are resolved on the field's own page.
        /// </summary>
        private void AddOperationsToFields(Field field, AldeLinField aldeLinField, IList<AldeLinOperation> aldeLinOperations)
        {
            foreach (var aldeLinOperation in aldeLinOperations)
            {
                if (aldeLinOperation.PageName == aldeLinField.PageName &&
                    aldeLinOperation.FieldName == aldeLinField.Name &&
                    aldeLinOperation.RelationNo == 0)
                {
                    Page pageDest = _Pages[aldeLinOperation.PageName];
                    Page pageSource = _Pages[aldeLinOperation.PageName];
                    field.Operations.Add(CreateOperationFromAldeLinOperation(aldeLinOperation, pageSource, pageDest));
                }
            }
        }

        /// <summary>
        /// Parses each string from StringHelper.GetEnumValues back into SchemaFileType, ignoring
        /// case; DoesExist and Delete both use this list, so the set of files they cover follows
        /// from it.
        /// </summary>
        private static IList<SchemaFileType> GetAllFileTypes()
        {
            List<SchemaFileType> res = new List<SchemaFileType>();
            foreach(var val in StringHelper.GetEnumValues(SchemaFileType.Conditions))
            {
                res.Add((SchemaFileType)Enum.Parse(typeof(SchemaFileType), val, true));
            }
            return res;
        }                 
    }
}
