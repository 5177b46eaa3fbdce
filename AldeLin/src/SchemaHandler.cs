/*
 * Builds the linked Page and Field model from configuration schema records: pages, fields,
 * relations, conditions, operations, filters and, when the add-on version supports them,
 * additional code fields. DownloadAndParse fetches the records from the server, and
 * SaveAndAssemble writes each set to its schema file before assembling them; Load reads those
 * files back and assembles them the same way. Assemble fills the shared _Pages and _Fields state
 * in a fixed order: pages, fields, fields attached to pages with grouping, then page-level
 * operations and filters, then per-field relations, a cacheable image check, and finally pruning
 * in InitObjects. The OData flag picks the schema file extension, and outside OData mode the
 * metadata info and hash methods do nothing or return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Parser;
using AldeLin.Model.AldeLinConfiguration;

namespace AldeLin
{
	public class SchemaHandler
	{
		/// <summary>
		/// Page lookup by page name. Each Assemble call rebuilds it in GeneratePages and
		/// InitObjects later removes inactive pages from it. Its values are the list that Assemble
		/// returns.
		/// </summary>
		private Dictionary<string, Page> _Pages;
		/// <summary>
		/// Holds one Field per source field record, in source order. Assemble and AddFieldsToPage
		/// read it by position against the aldeLinFields list, so the two lists must stay
		/// index-aligned.
		/// </summary>
		private List<Field> _Fields;

		/// <summary>
		/// Created from the login configuration in the constructor. It supplies the schema file
		/// paths and the metadata info file path.
		/// </summary>
		private IFileHelper _FileHelper;

	    static SchemaHandler()
	    {
	        
	    }

		/// <summary>
		/// When non-null, AddFieldsToPage matches page names against its keys by substring. The
		/// matching list of field names is then read as alternating group start and group end
		/// names.
		/// </summary>
		private static Dictionary<string, IList<string>> __TestGroupStartEndFieldNamesByPageName;

		/// <summary>
		/// Intermediate item used by CalculateGroups. Either SingleField is set, or GroupStartField
		/// and GroupFields are set. IsGroupedByCacheableImage marks a group that was built by
		/// gathering single cacheable image fields.
		/// </summary>
		private class GroupOfFieldsOrField
		{
			public Field SingleField { get; set; }
			public List<Field> GroupFields { get; set; }
			public Field GroupStartField { get; set; }
			public bool IsGroupedByCacheableImage { get; set; }

			/// <summary>
			/// Debug text. For example, a cacheable image group starting at A with fields A and B
			/// prints "Group (CI), start field: A || A | B".
			/// </summary>
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();

				if (SingleField != null)
				{
					sb.AppendFormat("Single field: {0}", SingleField.Name);
				}
				else
				{
					sb.AppendFormat("Group{0}, start field: {1} || ", 
						IsGroupedByCacheableImage ? " (CI)" : "", GroupStartField.Name);
					for (int i = 0; i < GroupFields.Count; i++)
					{
						Field field = GroupFields[i];
						if (i > 0) sb.Append(" | ");
						sb.Append(field.Name);
					}
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Taken from the login configuration. It picks the config file extension through
		/// PageParser and turns the metadata info and hash methods into no-ops when false.
		/// </summary>
		private bool _IsOData;

		public SchemaHandler(LoginConfiguration loginConfig)
		{
			_FileHelper = MNPlatform.Inst.CreateFileHelper(loginConfig);
		    _IsOData = loginConfig.IsOData;
		}

		/// <summary>
		/// Returns false at the first missing schema file. The additional code fields file is only
		/// required when the add-on version supports that feature, because GetAllFileTypes leaves
		/// it out otherwise.
		/// </summary>
		public bool DoesExist(Version addonVersion)
		{
			IList<SchemaFileType> types = GetAllFileTypes(addonVersion);

			foreach (var schemaFileType in types)
			{
				if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(GetSchemaFilePath(schemaFileType))) return false;
			}
			return true;
		}

		/// <summary>
		/// Makes one server call per item kind for the same query id. The additional code fields
		/// result is null when the version lacks support, and SaveAndAssemble and Assemble treat
		/// that null as "skip".
		/// </summary>
		public void DownloadAndParse(string queryId, Version addonVersion, out SchemaItems<AldeLinPage> pagesSaveInfo, out SchemaItems<AldeLinField> fieldsSaveInfo,
			out SchemaItems<AldeLinRelation> relationsSaveInfo, out SchemaItems<AldeLinCondition> conditionsSaveInfo, out SchemaItems<AldeLinOperation> operationsSaveInfo, 
			out SchemaItems<AldeLinFilter> filtersSaveInfo, out SchemaItems<AldeLinAdditionalCodeField> additionalCodeFieldsSaveInfo)
		{
		    pagesSaveInfo = SessionManager.Instance.ServerCaller.GetPages(queryId);
		    fieldsSaveInfo = SessionManager.Instance.ServerCaller.GetFields(queryId, addonVersion);
		    relationsSaveInfo = SessionManager.Instance.ServerCaller.GetRelations(queryId);
			conditionsSaveInfo = SessionManager.Instance.ServerCaller.GetConditions(queryId);
			operationsSaveInfo = SessionManager.Instance.ServerCaller.GetOperations(queryId);
			filtersSaveInfo = SessionManager.Instance.ServerCaller.GetFilters(queryId);
			if (AddonVersionHelper.IsAdditionalCodeFieldsSupported(addonVersion))
				additionalCodeFieldsSaveInfo = SessionManager.Instance.ServerCaller.GetAdditionalCodeFields(queryId);
			else additionalCodeFieldsSaveInfo = null;
		}

		/// <summary>
		/// Files are written before assembly, so the files on disk match the model returned here. A
		/// later Load of the same files rebuilds an equivalent model. An exception while saving
		/// stops the method before Assemble runs.
		/// </summary>
		public List<Page> SaveAndAssemble(SchemaItems<AldeLinPage> pagesSaveInfo, SchemaItems<AldeLinField> fieldsSaveInfo, 
			SchemaItems<AldeLinRelation> relationsSaveInfo, SchemaItems<AldeLinCondition> conditionsSaveInfo, 
			SchemaItems<AldeLinOperation> operationsSaveInfo, SchemaItems<AldeLinFilter> filtersSaveInfo, 
			SchemaItems<AldeLinAdditionalCodeField> additionalCodeFieldsSaveInfo, CurrentConnectionMode mode, Version addonVersion)
		{
			Save(pagesSaveInfo.SaveInfo, fieldsSaveInfo.SaveInfo, relationsSaveInfo.SaveInfo,
				 conditionsSaveInfo.SaveInfo, operationsSaveInfo.SaveInfo, filtersSaveInfo.SaveInfo, 
				 additionalCodeFieldsSaveInfo == null ? null : additionalCodeFieldsSaveInfo.SaveInfo);

			return Assemble(pagesSaveInfo.Items, fieldsSaveInfo.Items, relationsSaveInfo.Items, conditionsSaveInfo.Items, operationsSaveInfo.Items, filtersSaveInfo.Items,
							additionalCodeFieldsSaveInfo == null ? null : additionalCodeFieldsSaveInfo.Items, mode, addonVersion);
		}

		#region Metadata info

	    /// <summary>
	    /// Only acts in OData mode. It opens the metadata info file with MNFileAccess.WriteNew and
	    /// lets MetadataInfo serialise itself into the stream.
	    /// </summary>
	    public void SaveMetadataInfo(MetadataInfo metadataInfo)
	    {
	        if (!_IsOData) return;

            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FileHelper.GetMetadataInfoFilePath(), MNFileAccess.WriteNew))
	        {
	            metadataInfo.WriteTo(stream); 
	        }
        }

	    #endregion

        /// <summary>
        /// Deletes one schema file per type that GetAllFileTypes returns for this version.
        /// </summary>
        public void Delete(Version addonVersion)
		{
			foreach (SchemaFileType schemaFileType in GetAllFileTypes(addonVersion)) Delete(schemaFileType);
		}

		private void Delete(SchemaFileType fileType)
		{
		    // Builds the same path that GetSchemaFilePath builds: the file type plus the extension
		    // PageParser gives for the current OData flag.
		    MNPlatform.Inst.SystemFileHelper.DeleteFile(_FileHelper.GetSchemaFilePath(fileType, PageParser.GetConfigFileExtension(_IsOData)));
		}

		/// <summary>
		/// All schema streams are opened first and parsed inside the same using block. They are
		/// disposed before Assemble runs, which only needs the parsed lists. File reading and
		/// assembly times are logged separately.
		/// </summary>
		public List<Page> Load(CurrentConnectionMode mode, Version addonVersion)
		{
			DateTime start = DateTime.Now;

		    IList<AldeLinPage> mnPages;
		    IList<AldeLinField> mnFields;
		    IList<AldeLinRelation> mnRelations;
		    IList<AldeLinCondition> mnConditions;
		    IList<AldeLinOperation> mnOperations;
		    IList<AldeLinFilter> mnFilters;
		    IList<AldeLinAdditionalCodeField> mnAdditionalCodeFields;

		    using (var pagesStream = Load(SchemaFileType.Pages))
		    using (var fieldsStream = Load(SchemaFileType.Fields))
		    using (var relationsStream = Load(SchemaFileType.Relations))
		    using (var conditionsStream = Load(SchemaFileType.Conditions))
		    using (var operationStream = Load(SchemaFileType.Operations))
		    using (var filtersStream = Load(SchemaFileType.Filters))
		    using (var additionalCodeFieldsStream = AddonVersionHelper.IsAdditionalCodeFieldsSupported(addonVersion) ? Load(SchemaFileType.AdditionalCodeFields) : null)
		    {
		        mnPages = PageParser.Parse(pagesStream, _IsOData).Items;
		        mnFields = FieldParser.Parse(fieldsStream, _IsOData).Items;
		        mnRelations = RelationParser.Parse(relationsStream, _IsOData).Items;
		        mnConditions = ConditionParser.Parse(conditionsStream, _IsOData).Items;
		        mnOperations = OperationParser.Parse(operationStream, _IsOData).Items;
		        mnFilters = FilterParser.Parse(filtersStream, _IsOData).Items;
		        mnAdditionalCodeFields = additionalCodeFieldsStream != null ? AdditionalCodeFieldParser.Parse(additionalCodeFieldsStream, _IsOData).Items : null;
		    }
	        DateTime endLoad = DateTime.Now;
			Trace.LogInfo("Config loading = " + (endLoad - start));

			// Assembly runs on the freshly parsed lists and replaces any _Pages and _Fields left
			// by an earlier call.
			var result = Assemble(mnPages, mnFields, mnRelations, mnConditions, mnOperations, mnFilters, mnAdditionalCodeFields, mode, addonVersion);

			DateTime endAssembly = DateTime.Now;
			Trace.LogInfo("Config assembly = " + (endAssembly - endLoad));
			return result;
		}

		/// <summary>
		/// Returns an open UTF-8 reader on the schema file. The caller owns it and must dispose it,
		/// as Load and LoadOfflinePages do with using.
		/// </summary>
		private StreamReader Load(SchemaFileType schemaFileType)
		{
			string filePath = GetSchemaFilePath(schemaFileType);
		    return MNPlatform.Inst.SystemFileHelper.GetFileUTF8StreamReader(filePath);
		}

		/// <summary>
		/// The file name depends on both the schema file type and the OData flag, so OData and
		/// non-OData schema files are addressed through the same extension lookup.
		/// </summary>
		private string GetSchemaFilePath(SchemaFileType schemaFileType)
		{
			return _FileHelper.GetSchemaFilePath(schemaFileType, PageParser.GetConfigFileExtension(_IsOData));
		}

        #region Metadata info

        /// <summary>
        /// Returns null outside OData mode. Otherwise it reads the metadata info written by
        /// SaveMetadataInfo.
        /// </summary>
        public MetadataInfo LoadMetadataInfo()
	    {
	        if (!_IsOData) return null;

	        using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FileHelper.GetMetadataInfoFilePath(), MNFileAccess.Read))
	        {
	            return MetadataInfo.ReadFrom(stream);
	        }
	    }

	    /// <summary>
	    /// The hash is kept as a database setting under the fixed key "MetadataHashOData". Outside
	    /// OData mode the method returns null without touching the database.
	    /// </summary>
	    public string LoadMetadataHash(IDatabaseManager db)
	    {
	        if (!_IsOData) return null;
	        return db.LoadSetting("MetadataHashOData");
        }

	    /// <summary>
	    /// Counterpart of LoadMetadataHash. It writes under the same setting key and does nothing
	    /// outside OData mode.
	    /// </summary>
	    public void SaveMetadataHash(string hash, IDatabaseManager db)
	    {
	        if (!_IsOData) return;
            db.SaveSetting("MetadataHashOData", hash);
	    }

	    #endregion

        /// <summary>
        /// Reads only the pages file and does no assembly, so the returned pages have no attached
        /// fields, relations or groups. The list is fully parsed before the stream closes, so the
        /// deferred Select and Where still work after the method returns. The initial empty list is
        /// replaced by the parse result.
        /// </summary>
        public IEnumerable<Page> LoadOfflinePages()
		{
			IList<AldeLinPage> pages = new List<AldeLinPage>();

			using (var stream = Load(SchemaFileType.Pages))
			{
				pages = PageParser.Parse(stream, _IsOData).Items;
			}

			return pages.Select(p => new Page(p)).Where(p => p.IsOffline);
		}

		/// <summary>
		/// Writes each item kind to its own schema file in a fixed order. The additional code
		/// fields file is skipped when its save info is null, and the total time is logged.
		/// </summary>
		private void Save(ISchemaItemSave pagesSaveInfo, ISchemaItemSave fieldsSaveInfo, ISchemaItemSave relationsSaveInfo,
			ISchemaItemSave conditionsSaveInfo, ISchemaItemSave operationsSaveInfo, ISchemaItemSave filtersSaveInfo, ISchemaItemSave additionalCodeFieldsSaveInfo)
		{
			DateTime start = DateTime.Now;
			SaveSchemaItem(pagesSaveInfo, SchemaFileType.Pages);
			SaveSchemaItem(fieldsSaveInfo, SchemaFileType.Fields);
			SaveSchemaItem(relationsSaveInfo, SchemaFileType.Relations);
			SaveSchemaItem(conditionsSaveInfo, SchemaFileType.Conditions);
			SaveSchemaItem(operationsSaveInfo, SchemaFileType.Operations);
			SaveSchemaItem(filtersSaveInfo, SchemaFileType.Filters);
			if (additionalCodeFieldsSaveInfo != null) SaveSchemaItem(additionalCodeFieldsSaveInfo, SchemaFileType.AdditionalCodeFields);
			DateTime end = DateTime.Now;
			Trace.LogInfo("Config saving = " + (end - start));
		}

		/// <summary>
		/// Used for every schema item kind, not only pages. The save info writes itself to the path
		/// resolved for the given file type.
		/// </summary>
		private void SaveSchemaItem(ISchemaItemSave pagesSaveInfo, SchemaFileType schemaFileType)
		{
			pagesSaveInfo.Save(GetSchemaFilePath(schemaFileType));
		}

		/// <summary>
		/// Order matters. Fields must be attached to pages before operations, filters and relations
		/// are resolved, because those look up fields through page.GetFieldByName. Relations must
		/// exist before CheckCacheableImageConfig and InitObjects run. InitObjects comes last
		/// because it removes pages from _Pages.
		/// </summary>
		private List<Page> Assemble(IList<AldeLinPage> aldeLinPages, IList<AldeLinField> aldeLinFields, 
			IList<AldeLinRelation> aldeLinRelations, IList<AldeLinCondition> aldeLinConditions, IList<AldeLinOperation> aldeLinOperations,
			IList<AldeLinFilter> aldeLinFilters, IList<AldeLinAdditionalCodeField> aldeLinAdditionalCodeFields,
			CurrentConnectionMode mode, Version addonVersion)
		{
			GeneratePages(aldeLinPages);
			GenerateFields(aldeLinFields);

			AddFieldsToPage(aldeLinPages, aldeLinFields, addonVersion);
			AddOperationsToPage(aldeLinOperations);
			AddFiltersToPage(aldeLinFilters);

			// Pairs _Fields with aldeLinFields by position. This works because GenerateFields
			// adds exactly one Field per source item, in the same order.
			int index = 0;
			foreach (Field field in _Fields)
			{
				AldeLinField aldeLinField = aldeLinFields[index++];
				
				AddRelationsToField(field, aldeLinField, aldeLinRelations, aldeLinConditions, aldeLinOperations, aldeLinFilters, aldeLinAdditionalCodeFields);
				AddOperationsToFields(field, aldeLinField, aldeLinOperations);
			}

			// Runs after all pages are complete, so every cacheable image field can be checked for
			// its blob size field.
			CheckCacheableImageConfig();

			// Applies connection-mode rules and drops inactive pages before the result is taken
			// from _Pages.
			InitObjects(mode);

			// The order follows the dictionary values after InitObjects has removed the inactive
			// pages.
			return _Pages.Values.ToList();
		}

		/// <summary>
		/// Throws a plain Exception for the first cacheable image field on any page that has no
		/// blob size field, which stops the assembly.
		/// </summary>
		private void CheckCacheableImageConfig()
		{
			foreach (Page p in _Pages.Values)
			{
				foreach (var field in p.GetCacheableImageFields())
				{
					if (p.GetBlobSizeField(field) == null) 
						throw new Exception("Cacheable image field doesn't have size field. Field: " + field.Name);
				}
			}
		}

		/// <summary>
		/// Creates a fresh dictionary, so a second Assemble call does not keep pages from an
		/// earlier one.
		/// </summary>
		private void GeneratePages(IList<AldeLinPage> aldeLinPages)
		{
			_Pages = new Dictionary<string, Page>();

			foreach (AldeLinPage aldeLinPage in aldeLinPages)
			{
				var page = new Page(aldeLinPage);

				// Workflow stage titles are parsed here because AddFieldsToPage later needs them
				// to parse each field's visible stages.
				page.WorkflowStageTitles = WorkflowWizardHelper.ParseTitles(aldeLinPage);
				page.WorkflowStageCategoryCodes = WorkflowWizardHelper.ParseCategoryCodes(aldeLinPage);

				// Keyed by page name. A later record with the same name replaces the earlier
				// entry.
				_Pages[aldeLinPage.Name] = page;
			}
		}

		/// <summary>
		/// Builds exactly one Field per source record, in order, which is what the positional
		/// pairing in Assemble and AddFieldsToPage relies on. Invalid option lists throw, and enum
		/// names that cannot be parsed throw from Enum.Parse, except the mobile type.
		/// </summary>
		private void GenerateFields(IList<AldeLinField> aldeLinFields)
		{
			_Fields = new List<Field>();

			foreach (AldeLinField aldeLinField in aldeLinFields)
			{
				List<Option> options = new List<Option>();
				// Options come from parallel comma-separated lists. For example, captions
				// "Open,Closed" with values "0,1" give Option 0 (Open, "0") and Option 1 (Closed,
				// "1"). A caption count that differs from the value count throws.
				if (!string.IsNullOrEmpty(aldeLinField.OptionCaptions))
				{
					string[] optionCaptionArray = aldeLinField.OptionCaptions.Split(',');
					string[] optionValueArray = aldeLinField.OptionValues.Split(',');
					if (optionCaptionArray.Length != optionValueArray.Length)
					{
						throw new Exception("Invalid configuration: Page = " + aldeLinField.PageName + ", Field = " +
											aldeLinField.Name + "\nOption captions don't match to values");
					}

					string[] optionStringArray = null;
					// Option strings are optional. When present, they must have the same count as
					// the captions and fill Option.String at the same index.
					if (!string.IsNullOrEmpty(aldeLinField.OptionStrings))
					{
						optionStringArray = aldeLinField.OptionStrings.Split(',');
						if (optionCaptionArray.Length != optionStringArray.Length)
						{
							throw new Exception("Invalid configuration: Page = " + aldeLinField.PageName + ", Field = " +
								aldeLinField.Name + "\nOption captions don't match to strings");
						}
					}

					for (int i = 0; i < optionCaptionArray.Length; i++)
					{
						Option option = new Option
						{
							Index = i,
							Caption = optionCaptionArray[i],
							Value = optionValueArray[i],
						};
						if (optionStringArray != null) option.String = optionStringArray[i];
						options.Add(option);
					}
				}

				// An empty value means ValidationBehavior.None. Otherwise the name is parsed
				// case-insensitively and must match a ValidationBehavior member.
				var validationBehaviour = string.IsNullOrEmpty(aldeLinField.WorkflowValidationBehavior) ? ValidationBehavior.None :
					(ValidationBehavior)Enum.Parse(typeof (ValidationBehavior), aldeLinField.WorkflowValidationBehavior, true);

                // DecimalPlaces is read as "first:second". For example, "2:5" gives 2 and 5, and
                // an empty value gives -1 and -1.
                var decimalPlacesArray = string.IsNullOrEmpty(aldeLinField.DecimalPlaces) ? new string[] { "-1", "-1" } :
                    aldeLinField.DecimalPlaces.Split(':');
                short firstDecimalPlace = Convert.ToInt16(decimalPlacesArray[0]);
                short secondDecimalPlace = Convert.ToInt16(decimalPlacesArray[1]);

				// Enum names have underscores removed and are parsed case-insensitively, so "A_B"
				// matches a member named AB. The flags read with .Value must be present, because
				// .Value on a null nullable throws. IsVisibleAsFilter defaults to true when
				// missing, and the other optional values default to false or zero.
				Field field = new Field
					{
						Name = aldeLinField.Name,
						Type = (FieldType)Enum.Parse(typeof (FieldType), aldeLinField.TypeName.Replace("_", ""), true),
						LocalizedName = aldeLinField.LocalizedName,
						Options = options,
						Class = (FieldClass)Enum.Parse(typeof(FieldClass), aldeLinField.ClassName.Replace("_", ""), true),
						FilterType = (FilterType)Enum.Parse(typeof(FilterType), aldeLinField.FilterTypeName.Replace("_", ""), true),

						IsKeyField = aldeLinField.IsKeyField.Value,
						IsDisplayInMenu = aldeLinField.IsDisplayInMenu.Value,
						IsEditable = aldeLinField.IsEditable.Value,
						IsVisible = aldeLinField.IsVisible.Value,
						FunctionName = aldeLinField.FunctionName,
						IsRequiredForInsert = aldeLinField.IsRequiredForInsert.Value,
						CategoryLocalizedName = aldeLinField.CategoryLocalizedName,
						Category = aldeLinField.Category,
						No = aldeLinField.No.Value,
						
                        AllRelations = new Dictionary<int, Relation>(),
						MenuPictureVersion = aldeLinField.MenuPictureVersion.GetValueOrDefault(),
						DataLength = aldeLinField.DataLength.GetValueOrDefault(),
						RegEx = aldeLinField.RegEx,
						RegExResultIndexes = aldeLinField.RegExResultIndexes ?? "",
						RegExResultPatterns = aldeLinField.RegExResultPatterns,

						UploadOperationResult = aldeLinField.UploadOperationResult.GetValueOrDefault(),

						JSOnValidateDefined = aldeLinField.JSOnValidateDefined.GetValueOrDefault(),
						JSOnPressedDefined = aldeLinField.JSOnPressedDefined.GetValueOrDefault(),

						WorkflowValidationBehavior = validationBehaviour,
						WorkflowVisibleInStagesText = aldeLinField.WorkflowVisibleInStages,

						QuantityIncrement = aldeLinField.QuantityIncrement.GetValueOrDefault(),

                        FirstDecimalPlace = firstDecimalPlace,
                        SecondDecimalPlace = secondDecimalPlace,

						IsQuickAction = aldeLinField.IsQuickAction.GetValueOrDefault(),

						FieldToIncrease = aldeLinField.FieldToIncrease,

						IsVisibleAsFilter = aldeLinField.IsVisibleAsFilter ?? true,

						WorkflowSkippable = aldeLinField.WorkflowSkippable.GetValueOrDefault(),

						RecordGPS = aldeLinField.RecordGPS.GetValueOrDefault(),
						IsPromoted = aldeLinField.IsPromoted.GetValueOrDefault(),
					};

				// The raw mobile type name is kept even when parsing fails below.
				field.MobileTypeText = aldeLinField.MobileTypeName;

				// An unknown mobile type name makes Enum.Parse throw ArgumentException. It is
				// logged and the field gets MobileType.Unknown instead of aborting the assembly.
				try
				{
					field.MobileType = (MobileType)Enum.Parse(typeof(MobileType), aldeLinField.MobileTypeName.Replace("_", ""), true);
					// When the platform has cacheable images turned off, such fields are treated
					// as plain images. They then also skip the cacheable image grouping in
					// CalculateGroups.
					if (!MNPlatform.Inst.PlatformBehavior.CacheableImagesEnabled && field.MobileType == MobileType.CacheableImage)
						field.MobileType = MobileType.Image;
				}
				catch (ArgumentException ex)
				{
					Trace.LogError(ex);
					field.MobileType = MobileType.Unknown;
				}

				// On the Portal platform, scanning-only fields get the mandatory counterpart of
				// their scan behaviour. ScanToValidate becomes MandatoryToValidate,
				// ScanWithChangeConfirm becomes MandatoryWithChangeConfirm, and Scan or any other
				// value becomes Mandatory.
				if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal && field.IsWorkflowScanningOnly)
				{
					switch (field.WorkflowValidationBehavior)
					{
						case ValidationBehavior.ScanToValidate:
							field.WorkflowValidationBehavior = ValidationBehavior.MandatoryToValidate;
							break;
						case ValidationBehavior.ScanWithChangeConfirm:
							field.WorkflowValidationBehavior = ValidationBehavior.MandatoryWithChangeConfirm;
							break;
						case ValidationBehavior.Scan:
						default:
							field.WorkflowValidationBehavior = ValidationBehavior.Mandatory;
							break;
					}
				}

				// A numeric min or max is stored as a number. A name is stored for later
				// resolution by CheckQuantityMinMaxFields.
				SetQuantityMinMaxProperties(aldeLinField, field);

				_Fields.Add(field);
			}
		}

		/// <summary>
		/// Minimal and maximal Quantity, defined in the Quantity Min. and Quantity Max. settings.
		/// If the value is a number, it is parsed and imposed as Quantity limit
		/// on the given Field. Otherwise it is taken as the name of the Field holding the limit.
		/// </summary>
		/// <param name="f">AldeLin Field</param>
		/// <param name="field">Field</param>
		private static void SetQuantityMinMaxProperties(AldeLinField f, Field field)
		{
			// Any exception from RealValueToDouble makes the text count as a field name. An empty
			// or null setting leaves both the number and the name unset.
			if (!string.IsNullOrEmpty(f.QuantityMin))
			{
				try
				{
					field.QuantityMin = DecimalFieldValue.RealValueToDouble(f.QuantityMin);
				}
				catch
				{
					field.QuantityMinFieldName = f.QuantityMin;
				}
			}

			// Same rule as the minimum, applied to the maximum.
			if (!string.IsNullOrEmpty(f.QuantityMax))
			{
				try
				{
					field.QuantityMax = DecimalFieldValue.RealValueToDouble(f.QuantityMax);
				}
				catch
				{
					field.QuantityMaxFieldName = f.QuantityMax;
				}
			}
		}

		/// <summary>
		/// Pairs _Pages.Values with aldeLinPages by position. This depends on the dictionary
		/// enumerating in insertion order with one entry per source page.
		/// </summary>
		private void AddFieldsToPage(IList<AldeLinPage> aldeLinPages, IList<AldeLinField> aldeLinFields, Version addonVersion)
		{
			// Page order here must match the order of aldeLinPages.
			int pageIndex = 0;
			foreach (Page page in _Pages.Values)
			{
				AldeLinPage aldeLinPage = aldeLinPages[pageIndex++];

				try
				{
					// An empty related page name gives null. An unknown name becomes a
					// ConfigurationException that names both pages. This needs GeneratePages to
					// have filled _Pages first.
					page.RelatedPage = string.IsNullOrEmpty(aldeLinPage.RelatedPageName) ? null : _Pages[aldeLinPage.RelatedPageName];
				}
				catch (KeyNotFoundException)
				{
					throw new ConfigurationException(
						String.Format("Related page {0} of page {1} was not found in the configuration.",
						              aldeLinPage.RelatedPageName, aldeLinPage.Name));
				}

				// Every field is scanned for every page, and only fields whose source record names
				// this page are attached. Fields keep their source order within the page.
				int fieldIndex = 0;
				foreach (Field field in _Fields)
				{
					AldeLinField aldeLinField = aldeLinFields[fieldIndex++];

					if (aldeLinField.PageName != page.Name) continue;

					// A field with no name cannot be looked up by name later, so it stops the
					// assembly with a ConfigurationException.
					if (string.IsNullOrEmpty(field.Name))
					{
						throw new ConfigurationException(String.Format("Field does not have field name property on page: {0}.", page.Name));
					}

					// The index is the field's position on the page before grouping. For example,
					// the third field attached gets 2. CalculateGroups renumbers fields later and
					// rewrites text format placeholders wherever this index changes.
					field.Index = page.Fields.Count;

					page.AddField(field);

					// Uses the stage titles that GeneratePages parsed for this page.
					field.WorkflowVisibilityOFStages = WorkflowWizardHelper.ParseWorkflowVisibleInStages(aldeLinField, page.WorkflowStageTitles);
				}

				#region TEST code for grouping, separators
				// Only active when the test map is set. It inserts GroupStart and GroupEnd marker
				// fields and passes version 9.0 to CalculateGroups, so marker-based grouping is
				// used for the page.
				if (__TestGroupStartEndFieldNamesByPageName != null)
				{
					foreach (var pagePairsKv in __TestGroupStartEndFieldNamesByPageName)
					{
						if (page.Name.Contains(pagePairsKv.Key))
						{
							addonVersion = new Version(9, 00); //force grouping on card
							AddTestGroupSeparators(page, pagePairsKv.Value);
							break;
						}
					}
				}
				#endregion

				// Runs after all fields and any markers are on the page, because grouping and
				// renumbering work on the complete field list.
				CalculateGroups(page, addonVersion);

				// Resolved after CalculateGroups, so it is looked up in the page's final field
				// list.
				page.LastModifiedField = page.GetFieldByName(aldeLinPage.LastModifiedFieldName);

				// Called after grouping and renumbering, so it sees the final field order and
				// indexes.
				WorkflowWizardHelper.SetWorkflowInfoToPage(page);

				page.CalculateRFIDInfo();

				// Checked per page once all of its fields are attached, because quantity limit
				// fields are looked up on the same page.
				CheckQuantityMinMaxFields(page);
			}
		}

		#region TEST only
		/// <summary>
		/// Walks the fields once and matches the names in order, alternating start and end. For
		/// example, with names ["A","C"] and fields A, B, C, D the result is AGroupStart, A, B, C,
		/// CGroupEnd, D. A name that never matches holds back all later pairs.
		/// </summary>
		private static void AddTestGroupSeparators(Page page, IList<string> groupStartEndFieldNames)
		{
			var listWithSeparators = new List<Field>();

			int separatorIdx = 0;
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field current = page.Fields[i];

				if (separatorIdx <= groupStartEndFieldNames.Count - 1)
				{
					if (separatorIdx % 2 == 0) //...GroupStart
					{
						if (current.Name == groupStartEndFieldNames[separatorIdx])
						{
							listWithSeparators.Add(new Field
							{
								Name = current.Name + "GroupStart",
								LocalizedName = current.LocalizedName,
								Class = FieldClass.GroupStart,
							});

							listWithSeparators.Add(current);

							separatorIdx++;
							continue;
						}
					}
					else //...GroupEnd
					{
						if (current.Name == groupStartEndFieldNames[separatorIdx])
						{
							listWithSeparators.Add(current);

							listWithSeparators.Add(new Field
							{
								Name = current.Name + "GroupEnd",
								LocalizedName = current.LocalizedName,
								Class = FieldClass.GroupEnd,
							});

							separatorIdx++;
							continue;
						}
					}
				}

				listWithSeparators.Add(current);
			}

			page.Fields.Clear();
			page.Fields.AddRange(listWithSeparators);
		}
		#endregion

		/// <summary>
		/// Works in three phases: collect groups or single fields, gather single cacheable image
		/// fields into one group, then build page.FieldGroups. After that it renumbers the
		/// non-marker fields and resets the page's field list. Marker-based grouping is used only
		/// when the add-on version supports grouping on card; a null version falls back to category
		/// grouping.
		/// </summary>
		public static void CalculateGroups(Page page, Version addonVersion)
		{
			bool groupingOnCardSupported = addonVersion != null && AddonVersionHelper.IsGroupingOnCardSupported(addonVersion);
			bool groupingEnabledOnPlatform = MNPlatform.Inst.PlatformBehavior.IsGroupingOnCardSupported;

			var groupsOfFieldsOrField = new List<GroupOfFieldsOrField>();

			#region Collect groups or fields
			// Fields between a GroupStart and a GroupEnd marker form one group, and the markers
			// themselves are not put into any group. Empty groups are dropped. A group still open
			// at the end of the page is kept if it has fields.
			if (groupingOnCardSupported)
			{
				GroupOfFieldsOrField currentGroup = null;
				foreach (var field in page.Fields)
				{
					if (field.Class == FieldClass.GroupStart)
					{
						currentGroup = new GroupOfFieldsOrField
							{
								GroupStartField = field,
								GroupFields = new List<Field>()
							};
					}
					else if (field.Class == FieldClass.GroupEnd)
					{
						// When the platform cannot group on card, fields that are not shown in the
						// menu are taken out of the group and emitted as singles ahead of it,
						// keeping their order. For example, a group X(menu), Y, Z(menu) becomes
						// single Y followed by group [X, Z].
						if (!groupingEnabledOnPlatform)
						{
							//Patch on card triggers because of description fields move from beginning to the end of group
							List<Field> patchList = new List<Field>();
							// Walks backwards so that RemoveAt does not shift the items still to
							// be visited. Insert(0) restores the original order of the removed
							// fields.
							for (int i = currentGroup.GroupFields.Count - 1; i >= 0; i--)
							{
								Field disableGroupingField = currentGroup.GroupFields[i];
								if (!disableGroupingField.IsDisplayInMenu)
								{
									patchList.Insert(0, disableGroupingField);
									currentGroup.GroupFields.RemoveAt(i);
								}
							}
							groupsOfFieldsOrField.AddRange(patchList.Select(f => new GroupOfFieldsOrField { SingleField = f }));
						}

						if (currentGroup.GroupFields.Count > 0) groupsOfFieldsOrField.Add(currentGroup);
						currentGroup = null;
					}
					else if (currentGroup != null)
					{
						currentGroup.GroupFields.Add(field);
					}
					else
					{
						groupsOfFieldsOrField.Add(new GroupOfFieldsOrField { SingleField = field });
					}
				}

				if (currentGroup != null && currentGroup.GroupFields.Count > 0) groupsOfFieldsOrField.Add(currentGroup);
			}
			else //Current grouping mechanism
			{
				// Menu fields that have a category name are grouped by that name. Each group sits
				// at the position of its first member, and later members are appended wherever
				// they occur. For example, A(cat1), B, C(cat1) becomes group [A, C] followed by
				// single B.
				var groupsByName = new Dictionary<string, GroupOfFieldsOrField>();

				foreach (var field in page.Fields)
				{
					if (field.IsDisplayInMenu && !string.IsNullOrEmpty(field.CategoryLocalizedName)) //Grouped
					{
						GroupOfFieldsOrField existingGroup;
						if (groupsByName.TryGetValue(field.CategoryLocalizedName, out existingGroup))
						{
							existingGroup.GroupFields.Add(field);
						}
						else
						{
							var newGroup = new GroupOfFieldsOrField
							{
								GroupStartField = field,
								GroupFields = new List<Field> { field }
							};
							groupsOfFieldsOrField.Add(newGroup);
							groupsByName[field.CategoryLocalizedName] = newGroup;
						}
					}
					else
					{
						groupsOfFieldsOrField.Add(new GroupOfFieldsOrField { SingleField = field }); //not grouped
					}
				}
			}
			#endregion

			#region Move CIs at the beginning of grouped fields

			//this block MUST stay after step 1, because description move must happen on card as well
			GroupOfFieldsOrField lastGroupOfCIs = null;
			int? firstCIIndex = null;
			// Walks backwards, removes every single cacheable image field and gathers them in
			// their original order into one group. The group is inserted at the lowest removed
			// index. For example, [S0, CI1, S2, CI3] becomes [S0, group(CI1, CI3), S2]. Every
			// removal is at or after that index, so the index stays valid. Cacheable image fields
			// already inside groups are left alone.
			for (int i = groupsOfFieldsOrField.Count - 1; i >= 0; i--)
			{
				GroupOfFieldsOrField currentGroup = groupsOfFieldsOrField[i];
				if (currentGroup.SingleField != null && currentGroup.SingleField.IsCacheableImage)
				{
					if (lastGroupOfCIs == null)
						lastGroupOfCIs = new GroupOfFieldsOrField
						{
							GroupStartField = currentGroup.SingleField,
							IsGroupedByCacheableImage = true,
							GroupFields = new List<Field>(),
						};

					firstCIIndex = i;
					lastGroupOfCIs.GroupFields.Insert(0, currentGroup.SingleField);
					// Repeated for each field found, so the group start ends up as the earliest
					// cacheable image field.
					lastGroupOfCIs.GroupStartField = currentGroup.SingleField;
					groupsOfFieldsOrField.RemoveAt(i);
				}
			}

			if (lastGroupOfCIs != null) groupsOfFieldsOrField.Insert(firstCIIndex.Value, lastGroupOfCIs);

			#endregion

			// Two running groups. One collects consecutive single fields shown in the menu, the
			// other collects single fields not shown in the menu. A new run starts when there is
			// none yet or when the current one has IsVisible set.
			GroupOfFields lastSingleVisibleGroup = null;
			GroupOfFields lastGroupVisibleGroup = null;

			foreach (var groupOrField in groupsOfFieldsOrField)
			{
				if (groupOrField.SingleField != null)
				{
					if (groupOrField.SingleField.IsDisplayInMenu)
					{
						if (lastGroupVisibleGroup == null || lastGroupVisibleGroup.IsVisible == true)
						{
							lastGroupVisibleGroup = new GroupOfFields(groupOrField.SingleField, false, true);
							page.FieldGroups.Add(lastGroupVisibleGroup);
						}
						lastGroupVisibleGroup.Fields.Add(groupOrField.SingleField);
					}
					else
					{
						if (lastSingleVisibleGroup == null || lastSingleVisibleGroup.IsVisible == true)
						{
							lastSingleVisibleGroup = new GroupOfFields(groupOrField.SingleField, false, false);
							page.FieldGroups.Add(lastSingleVisibleGroup);
						}
						lastSingleVisibleGroup.Fields.Add(groupOrField.SingleField);
					}
				}
				else
				{
					// A group that holds cacheable images first gets its own group of just those
					// images. The group's full field list then either joins the current non-menu
					// run (for a gathered image group when that run's IsVisible is false) or
					// becomes a new group.
					var CIList = groupOrField.GroupFields.Where(f => f.IsCacheableImage).ToList();

					if (CIList.Count > 0)
					{
						lastGroupVisibleGroup = new GroupOfFields(CIList, CIList.First(), null, true, true);
						page.FieldGroups.Add(lastGroupVisibleGroup);

						if (groupOrField.IsGroupedByCacheableImage && lastSingleVisibleGroup != null && !lastSingleVisibleGroup.IsVisible)
						{
							//CIs are converted to widget visible group - we have to add fields to last single visible group
							lastSingleVisibleGroup.Fields.AddRange(groupOrField.GroupFields);
						}
						else
						{
							lastSingleVisibleGroup = new GroupOfFields(groupOrField.GroupFields,
								groupOrField.IsGroupedByCacheableImage ? groupOrField.GroupFields.First() : groupOrField.GroupStartField, null, 
								!groupOrField.IsGroupedByCacheableImage, false);
							page.FieldGroups.Add(lastSingleVisibleGroup);
						}
					}
					else if (groupOrField.GroupFields.First().IsDisplayInMenu) //legacy card grouping
					{
						lastGroupVisibleGroup = new GroupOfFields(groupOrField.GroupFields, groupOrField.GroupStartField, null, true, true);
						page.FieldGroups.Add(lastGroupVisibleGroup);
					}
					else
					{
						lastSingleVisibleGroup = new GroupOfFields(groupOrField.GroupFields,
							groupOrField.GroupStartField, null, true, false);
						page.FieldGroups.Add(lastSingleVisibleGroup);
					}
				}
			}

			#region Correct indexes if they differ
			// Markers are left out, so indexes count real fields only. Placeholders are rewritten
			// before Index is updated, because ReplacePlaceHoldersInTextFormats reads the old
			// index. For example, a field that moves from index 4 to index 2 has its index-4
			// tokens rewritten to index-2 tokens.
			var originalFieldsList = page.Fields.Where(f => f.Class != FieldClass.GroupStart && f.Class != FieldClass.GroupEnd).ToList();
			for (int i = 0; i < originalFieldsList.Count; i++)
			{
				if (originalFieldsList[i].Index != i)
				{
					//Replace placeholders in TextFormats to always relevant field indexes
					//{&&1} - FirstLine, first index, //{&&2} -SecondLine  //&&&1 - Value FirstLine, first index, //&&&2 - Value SecondLine
					ReplacePlaceHoldersInTextFormats(page, originalFieldsList, i);
				}

				originalFieldsList[i].Index = i;
			}
			#endregion

			// Replaces the page's field list with the renumbered one, without GroupStart and
			// GroupEnd markers.
			page.ResetFields(originalFieldsList);
		}

		/// <summary>
		/// Swaps the name and value tokens for the field's old index with those for its new index
		/// i. This is done in FirstLine, SecondLine and every non-null cell of ListItemGridTexts.
		/// Precondition: fieldsWithoutStartEnd[i].Index still holds the old index.
		/// </summary>
		static void ReplacePlaceHoldersInTextFormats(Page page, List<Field> fieldsWithoutStartEnd, int i)
		{
			string lineFormatNameReplaceTextOriginal = Page.GetLineFormatNameReplaceText(fieldsWithoutStartEnd[i].Index);
			string lineFormatNameReplaceText = Page.GetLineFormatNameReplaceText(i);

			string lineFormatValueReplaceTextOriginal = Page.GetLineFormatValueReplaceText(fieldsWithoutStartEnd[i].Index);
			string lineFormatValueReplaceText = Page.GetLineFormatValueReplaceText(i);

			page.TextFormats.FirstLine = page.TextFormats.FirstLine.Replace(lineFormatNameReplaceTextOriginal, lineFormatNameReplaceText);
			page.TextFormats.FirstLine = page.TextFormats.FirstLine.Replace(lineFormatValueReplaceTextOriginal, lineFormatValueReplaceText);

			page.TextFormats.SecondLine = page.TextFormats.SecondLine.Replace(lineFormatNameReplaceTextOriginal, lineFormatNameReplaceText);
			page.TextFormats.SecondLine = page.TextFormats.SecondLine.Replace(lineFormatValueReplaceTextOriginal, lineFormatValueReplaceText);

			//---Replace them also for ListItemGridTexts
			if (page.TextFormats.ListItemGridTexts != null)
			{
				// GetLength(0) and GetLength(1) give the row and column counts of the
				// two-dimensional grid.
				for (int r = 0; r < page.TextFormats.ListItemGridTexts.GetLength(0); r++)
				{
					for (int c = 0; c < page.TextFormats.ListItemGridTexts.GetLength(1); c++)
					{
						if (page.TextFormats.ListItemGridTexts[r, c] != null)
						{
							page.TextFormats.ListItemGridTexts[r, c] = page.TextFormats.ListItemGridTexts[r, c].Replace(lineFormatNameReplaceTextOriginal, lineFormatNameReplaceText);
							page.TextFormats.ListItemGridTexts[r, c] = page.TextFormats.ListItemGridTexts[r, c].Replace(lineFormatValueReplaceTextOriginal, lineFormatValueReplaceText);
						}
					}
				}
			}
			//---
		}

		/// <summary>
		/// Verifies that every quantity limit field name refers to a field on the same page. The
		/// lookup is expected to throw KeyNotFoundException for a missing name, which is turned
		/// into a ConfigurationException naming the field and the page.
		/// </summary>
		private static void CheckQuantityMinMaxFields(Page page)
		{
			foreach (var field in page.Fields)
			{
				if (!string.IsNullOrEmpty(field.QuantityMinFieldName))
				{
					try
					{
						page.GetFieldByName(field.QuantityMinFieldName);
					}
					catch (KeyNotFoundException)
					{
						throw new ConfigurationException(
						String.Format("Quantity min field {0} of field {1} on page {2} was not found in the configuration.",
									  field.QuantityMinFieldName, field.Name, page.Name));
					}
				}

				if (!string.IsNullOrEmpty(field.QuantityMaxFieldName))
				{
					try
					{
						page.GetFieldByName(field.QuantityMaxFieldName);
					}
					catch (KeyNotFoundException)
					{
						throw new ConfigurationException(
						String.Format("Quantity max field {0} of field {1} on page {2} was not found in the configuration.",
									  field.QuantityMaxFieldName, field.Name, page.Name));
					}
				}
			}
		}

		/// <summary>
		/// Operations without a field name belong to the page itself, so the same page is both
		/// source and destination. An unknown page name makes the dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private void AddOperationsToPage(IList<AldeLinOperation> aldeLinOperations)
		{
			foreach (AldeLinOperation aldeLinOperation in aldeLinOperations)
			{
				if (string.IsNullOrEmpty(aldeLinOperation.FieldName))
				{
					Page page = _Pages[aldeLinOperation.PageName];
					page.Operations.Add(CreateOperationFromAldeLinOperation(aldeLinOperation, page, page));
				}
			}
		}

		/// <summary>
		/// A filter with relation number 0 belongs to the page itself rather than to a field
		/// relation.
		/// </summary>
		private void AddFiltersToPage(IList<AldeLinFilter> aldeLinFilters)
		{
			foreach (AldeLinFilter aldeLinFilter in aldeLinFilters)
			{
				if (aldeLinFilter.RelationNo == 0)
				{
					Page page = _Pages[aldeLinFilter.PageName];
					page.Filters.Add(CreateFilterFromAldeLinFilter(page, aldeLinFilter));
				}
			}
		}

		/// <summary>
		/// Builds one Relation for each relation record of this page and field. The related page
		/// must exist in _Pages, and its code and description fields must exist on it. Matching
		/// filters, conditions, operations and additional code fields from the full lists are
		/// attached to each relation.
		/// </summary>
		private void AddRelationsToField(Field field, AldeLinField aldeLinField, IList<AldeLinRelation> aldeLinRelations, IList<AldeLinCondition> aldeLinConditions, 
			IList<AldeLinOperation> aldeLinOperations, IList<AldeLinFilter> aldeLinFilters, IList<AldeLinAdditionalCodeField> aldeLinAdditionalCodeFields)
		{
			foreach (AldeLinRelation aldeLinRelation in aldeLinRelations)
			{
				if (!(aldeLinRelation.PageName == aldeLinField.PageName && aldeLinRelation.FieldName == aldeLinField.Name)) continue;

				Page relatedPage;
				try
				{
					relatedPage = _Pages[aldeLinRelation.RelatedPageName];
				}
				catch (KeyNotFoundException)
				{
					// Missing related pages are reported as configuration errors, while missing
					// fields are re-thrown below as KeyNotFoundException with a full description.
					throw new ConfigurationException(String.Format("Related page {0} on field {1} of page {2} was not found in the configuration.", aldeLinRelation.RelatedPageName, 
						aldeLinRelation.FieldName, aldeLinRelation.PageName));
				}

				Field relatedField = null;
				Field relatedDescField = null;
				if (relatedPage != null)
				{
					try
					{
						relatedField = relatedPage.GetFieldByName(aldeLinRelation.RelatedPageCodeField);
					}
					catch (KeyNotFoundException)
					{
						throw new KeyNotFoundException(String.Format("Related page code field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", 
							aldeLinRelation.RelatedPageCodeField, aldeLinRelation.RelatedPageName, aldeLinRelation.FieldName, aldeLinRelation.PageName));
					}
					try
					{
						relatedDescField = relatedPage.GetFieldByName(aldeLinRelation.RelatedPageDescField);
					}
					catch (KeyNotFoundException)
					{
						throw new KeyNotFoundException(String.Format("Related page desc field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!",
							aldeLinRelation.RelatedPageDescField, aldeLinRelation.RelatedPageName, aldeLinRelation.FieldName, aldeLinRelation.PageName));
					}
				}

				List<Field> parentActionFields = null;
				Page page = _Pages[aldeLinRelation.PageName];
				string[] parentActionFieldNames = null;
				// Parent action field names are a comma-separated list that StringHelper.Split
				// splits. Each name must be a field on the relation's own page.
				if (!string.IsNullOrEmpty(aldeLinRelation.ParentActionFieldNames))
				{
					parentActionFieldNames = StringHelper.Split(aldeLinRelation.ParentActionFieldNames, ",", true);
				}

				if (parentActionFieldNames != null && parentActionFieldNames.Length > 0)
				{
					parentActionFields = new List<Field>();

					foreach (var parentActionFieldName in parentActionFieldNames)
					{
						try
						{
							parentActionFields.Add(page.GetFieldByName(parentActionFieldName));
						}
						catch (KeyNotFoundException)
						{
							throw new KeyNotFoundException(String.Format("Parent action field name {0} of page {1} on field {2} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", parentActionFieldName, aldeLinRelation.PageName,
								aldeLinRelation.FieldName));
						}
					}
				}

				// RelationNo must be present because .Value is read. SkipForJavaScript defaults to
				// false.
				Relation actualRelation = new Relation
					{
						No = aldeLinRelation.RelationNo.Value,
						RelatedPage = relatedPage,
						RelatedPgCodeField = relatedField,
						RelatedPgDescField = relatedDescField,
						SkipForJavaScript =  aldeLinRelation.SkipForJavaScript.GetValueOrDefault(),
						Conditions = new List<Condition>(),
						Operations = new List<Operation>(),
						Filters = new List<Filter>(),
						ParentActionFields = parentActionFields
					};
				
				// The primary code field starts the code field list, and AddCodeFieldsToRelation
				// appends additional code fields after it.
				if (relatedField != null)
					actualRelation.RelatedPgCodeFields = new List<Field> { relatedField };

				// Every filter, condition, operation and additional code field record is checked
				// against this relation. The helpers keep only those with the same page, field and
				// relation number.
				foreach (AldeLinFilter aldeLinFilter in aldeLinFilters)
				{
					AddFiltersToRelation(aldeLinRelation, actualRelation, aldeLinFilter, relatedPage);
				}

				foreach (AldeLinCondition aldeLinCondition in aldeLinConditions)
				{
					AddConditionsToRelation(aldeLinRelation, actualRelation, aldeLinCondition);
				}

				foreach (AldeLinOperation aldeLinOperation in aldeLinOperations)
				{
					AddOperationsToRelation(aldeLinRelation, actualRelation, aldeLinOperation);
				}

				// Null when the add-on version does not support additional code fields, so none
				// are attached.
				if (aldeLinAdditionalCodeFields != null)
				{
					foreach (AldeLinAdditionalCodeField aldeLinAdditionalCodeField in aldeLinAdditionalCodeFields)
					{
						AddCodeFieldsToRelation(aldeLinRelation, actualRelation, aldeLinAdditionalCodeField);
					}
				}

				// Keyed by relation number, so a later record with the same number replaces an
				// earlier one on this field.
				field.AllRelations[actualRelation.No] = actualRelation;
			}
		}

		private Field GetFieldByName(string name)
		{
			foreach (Field field in _Fields)
			{
				if (field.Name == name) return field;
			}
			return null;
		}

		/// <summary>
		/// Adds the operation only when page, field and relation number all match. The source field
		/// comes from the relation's own page and the destination field from its related page.
		/// </summary>
		private void AddOperationsToRelation(AldeLinRelation aldeLinRelation, Relation relation, AldeLinOperation aldeLinOperation)
		{
			if (aldeLinOperation.PageName == aldeLinRelation.PageName &&
				aldeLinOperation.FieldName == aldeLinRelation.FieldName &&
				aldeLinOperation.RelationNo == aldeLinRelation.RelationNo)
			{
				Page relatedPage = _Pages[aldeLinRelation.RelatedPageName];
				Page page = _Pages[aldeLinRelation.PageName];
				relation.Operations.Add(CreateOperationFromAldeLinOperation(aldeLinOperation, relatedPage, page));
			}
		}

		/// <summary>
		/// Looks up the source field on pageSource and the destination field on pageDest, and
		/// re-throws a failed lookup with the page and field names. The operation and filter type
		/// enums are converted through their text with underscores removed and parsed
		/// case-insensitively.
		/// </summary>
		private static Operation CreateOperationFromAldeLinOperation(AldeLinOperation aldeLinOperation, Page pageDest, Page pageSource)
		{
			Field sourceField;
			try
			{
				sourceField = pageSource.GetFieldByName(aldeLinOperation.SourceFieldName);
			}
			catch (KeyNotFoundException)
			{
				throw new KeyNotFoundException(String.Format("Operation source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinOperation.SourceFieldName, pageSource.Name,
					aldeLinOperation.FieldName, aldeLinOperation.PageName));
			}
			Field destField;
			try
			{
				destField = pageDest.GetFieldByName(aldeLinOperation.DestFieldName);
			}
			catch (KeyNotFoundException)
			{
				throw new KeyNotFoundException(String.Format("Operation dest field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinOperation.DestFieldName, pageDest.Name,
					aldeLinOperation.FieldName, aldeLinOperation.PageName));
			}

			return new Operation
				{
					Type = (OperationType)Enum.Parse(typeof(OperationType), aldeLinOperation.OperationType.ToString().Replace("_", ""), true),
					SourceField = sourceField,
					DestField = destField,
					Value = aldeLinOperation.FilterValue,
					FilterType = (FilterType)Enum.Parse(typeof(FilterType), aldeLinOperation.FilterType.ToString().Replace("_", ""), true)
				};
		}


		/// <summary>
		/// A null comparison type means ComparisonType.Equal. A missing source field is re-thrown
		/// with the page and field names.
		/// </summary>
		private static Filter CreateFilterFromAldeLinFilter(Page page, AldeLinFilter aldeLinFilter)
		{
			try
			{
				return new Filter
				{
					SourceField = page.GetFieldByName(aldeLinFilter.SourceFieldName),
					Value = aldeLinFilter.FilterValue,
					Type = (FilterType)Enum.Parse(typeof(FilterType), aldeLinFilter.FilterType.ToString().Replace("_", ""), true),
					ComparisonType = aldeLinFilter.ComparisonType == null ? ComparisonType.Equal :
						(ComparisonType)Enum.Parse(typeof(ComparisonType), aldeLinFilter.ComparisonType, true),
				};
			}
			catch (KeyNotFoundException)
			{
				throw new KeyNotFoundException(String.Format("Filter source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinFilter.SourceFieldName, page.Name,
					aldeLinFilter.FieldName, aldeLinFilter.PageName));
			}
		}

		/// <summary>
		/// A condition's source field is looked up on the relation's own page. A null filter value
		/// becomes an empty string.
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
					throw new KeyNotFoundException(String.Format("Condition source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinCondition.SourceFieldName, aldeLinRelation.RelatedPageName,
					aldeLinRelation.FieldName, aldeLinRelation.PageName));
				}
			}
		}

		/// <summary>
		/// The source field is looked up on the relation's own page and the destination field on
		/// the related page. A null filter value becomes an empty string, and a null comparison
		/// type becomes Equal.
		/// </summary>
		private void AddFiltersToRelation(AldeLinRelation aldeLinRelation, Relation actualRelation, AldeLinFilter aldeLinFilter, Page relatedPage)
		{
			if (aldeLinFilter.PageName == aldeLinRelation.PageName &&
				aldeLinFilter.FieldName == aldeLinRelation.FieldName &&
				aldeLinFilter.RelationNo == aldeLinRelation.RelationNo)
			{
				Page page = _Pages[aldeLinRelation.PageName];

				Field fieldByName = null;
				Field relatedFieldByName = null;
				try
				{
					fieldByName = page.GetFieldByName(aldeLinFilter.SourceFieldName);
				}
				catch (KeyNotFoundException)
				{
					throw new KeyNotFoundException(String.Format("Filter source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinFilter.SourceFieldName, relatedPage.Name,
					aldeLinFilter.FieldName, aldeLinFilter.PageName));

				}
				try
				{
					relatedFieldByName = relatedPage.GetFieldByName(aldeLinFilter.DestFieldName);
				}
				catch (KeyNotFoundException)
				{
					throw new KeyNotFoundException(String.Format("Filter dest field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!", aldeLinFilter.DestFieldName, relatedPage.Name,
					aldeLinFilter.FieldName, aldeLinFilter.PageName));
				}

				actualRelation.Filters.Add(new Filter
					{
						SourceField = fieldByName,
						DestField = relatedFieldByName,
						Value = aldeLinFilter.FilterValue ?? "",
						Type = (FilterType)Enum.Parse(typeof(FilterType), aldeLinFilter.FilterType.ToString().Replace("_", ""), true),
						ComparisonType = aldeLinFilter.ComparisonType == null ? ComparisonType.Equal :
							(ComparisonType)Enum.Parse(typeof(ComparisonType), aldeLinFilter.ComparisonType, true)
					});
			}
		}

		/// <summary>
		/// Applies the connection-mode rules to each page, then marks pages reachable from menu
		/// pages as active. Pages that end up inactive are removed unless they are report pages.
		/// Key pages only get OfflineUsedInOnline set and skip all other steps, including
		/// activation from themselves.
		/// </summary>
		private void InitObjects(CurrentConnectionMode mode)
		{
			var pagesToRemove = new List<string>();

			foreach (Page p in _Pages.Values)
			{
				if (p.IsAldeLinKeyPage)
				{
					p.OfflineUsedInOnline = true;
					continue;
				}

				// In offline mode, report pages skip every later step for this page, including
				// activation and the back-link to their related page.
				if (p.IsReportPage && mode == CurrentConnectionMode.Offline) continue;

				// Outside online mode, offline function fields that have relations and a
				// JavaScript OnPressed handler lose their function name.
				if (p.IsOffline && mode != CurrentConnectionMode.Online)
				{
					//Don't allow "ActionOnPressed" fields on offline
					foreach (var field in p.Fields)
					{
						if (field.Relations.Count > 0 && field.IsFunction && field.JSOnPressedDefined)
						{
							field.FunctionName = null;
						}
					}
				}

				// In offline mode, relations to non-offline or report pages are disabled.
				// Relations on function fields without a JavaScript OnPressed handler are disabled
				// too. The && binds tighter than the ||, so the function check is one alternative.
				if (p.IsOffline && mode == CurrentConnectionMode.Offline)
				{
					foreach (Field f in p.Fields)
					{
						bool hasField = false;
						foreach (var r in f.AllRelations)
						{
							if (!r.Value.RelatedPage.IsOffline || r.Value.RelatedPage.IsReportPage || f.IsFunction && !f.JSOnPressedDefined)
							{
								r.Value.Disabled = true;
							}

							//page designer bug: 2007 calculation is flagged as function as well...
							if (Field.IsFlowField(r.Value)) hasField = true;
						}

						// A menu field is hidden when it has disabled relations and no entries in
						// Relations. A function flow field showing PDF or Excel is also hidden
						// when none of its relations is a flow field.
						if (f.AllRelations.Values.Count(r => r.Disabled) > 0 && f.Relations.Count == 0 ||
							f.IsFunction && !hasField && f.Class == FieldClass.FlowField && (f.IsPDF || f.IsExcel))
						{
							//Ha egy mezőből menet van csak offline relációnk, és van function, akkor ne is jelennjen meg,
							//mert nem csinál semmit a user szempontjából.
							if (f.IsDisplayInMenu)
								f.IsVisible = false;
						}
					}
				}

				// For online pages in online mode, flow field relations to offline pages are
				// disabled. Menu fields left with only disabled relations, or with an HTML
				// template mobile type, are hidden. In any mode, offline pages reached through
				// Relations are flagged as used online.
				if (!p.IsOffline)
				{
					foreach (var field in p.Fields)
					{
						if (mode == CurrentConnectionMode.Online)
						{							
							foreach (var r in field.AllRelations)
							{
								if (r.Value.RelatedPage.IsOffline && r.Value.IsFlowField)
								{
									r.Value.Disabled = true;
								}
							}
							#region Hide offline only flowfields and chart
							if (field.DisabledRelations.Count() > 0 && field.Relations.Count == 0 || field.MobileType == MobileType.HTMLTemplate)
							{
								//Ha egy mezőből menet van csak offline relációnk
								//vagy chart, és itt már nem lehet module-t váltani
								//akkor ne is jelennjen meg, mert nem csinál semmit a user szempontjából
								if (field.IsDisplayInMenu)
									field.IsVisible = false;
							}
							#endregion
						}
						foreach (var r in field.Relations.Values)
						{
							if (r.RelatedPage.IsOffline)
							{
								r.RelatedPage.OfflineUsedInOnline = true;
							}
						}
					}
				}
				
				// Activation starts from pages shown in the menu and spreads through related pages
				// and field relations.
				if (p.DisplayInMenu) MarkPageAsActivePage(p);
				if (p.RelatedPage != null)
				{
					// Each page registers itself on its related page, so a related page can list
					// the pages that point to it.
					if (p.RelatedPage.RelatedSourcePages == null) p.RelatedPage.RelatedSourcePages = new List<Page>();
					p.RelatedPage.RelatedSourcePages.Add(p);
				}
			}

			// Names are collected first and removed afterwards, because a dictionary cannot be
			// changed while it is being enumerated.
			foreach (Page p in _Pages.Values)
			{
				if (!p.IsActive && p.Type != PageType.Report) pagesToRemove.Add(p.Name);
			}

			foreach (string removablePageName in pagesToRemove)
			{
				_Pages.Remove(removablePageName);
			}
		}

		/// <summary>
		/// Recursion stops at pages that are already active, which also ends cycles between pages.
		/// Relations that point back to the same page are skipped.
		/// </summary>
		private void MarkPageAsActivePage(Page page)
		{
			if (page.IsActive) return;

			page.IsActive = true;
			if (page.RelatedPage != null)
				MarkPageAsActivePage(page.RelatedPage);
			foreach (var field in page.Fields)
			{
				foreach (var relation in field.Relations.Values)
				{
					if (relation.RelatedPage.Name != page.Name)
						MarkPageAsActivePage(relation.RelatedPage);
				}
			}
		}

		/// <summary>
		/// Operations with relation number 0 that name this field belong to the field itself. The
		/// field's own page is both source and destination.
		/// </summary>
		private void AddOperationsToFields(Field field, AldeLinField aldeLinField, IList<AldeLinOperation> aldeLinOperations)
		{
			foreach (AldeLinOperation aldeLinOperation in aldeLinOperations)
			{
				if (aldeLinOperation.PageName == aldeLinField.PageName &&
					aldeLinOperation.FieldName == aldeLinField.Name &&
					aldeLinOperation.RelationNo == 0)
				{
					Page page = _Pages[aldeLinOperation.PageName];
					field.Operations.Add(CreateOperationFromAldeLinOperation(aldeLinOperation, page, page));
				}
			}
		}

		/// <summary>
		/// Appends the additional code field and also adds its destination field to
		/// RelatedPgCodeFields. For example, primary code field C with additional destination
		/// fields D1 and D2 gives code fields [C, D1, D2].
		/// </summary>
		private void AddCodeFieldsToRelation(AldeLinRelation aldeLinRelation, Relation relation, AldeLinAdditionalCodeField aldeLinAdditionalCodeField)
		{
			if (aldeLinAdditionalCodeField.PageName == aldeLinRelation.PageName &&
			    aldeLinAdditionalCodeField.FieldName == aldeLinRelation.FieldName &&
			    aldeLinAdditionalCodeField.RelationNo == aldeLinRelation.RelationNo)
			{
				Page relatedPage = _Pages[aldeLinRelation.RelatedPageName];
				Page page = _Pages[aldeLinRelation.PageName];

			    if (relation.RelatedPgAdditionalCodeFields == null)
			        relation.RelatedPgAdditionalCodeFields = new List<AdditonalCodeField>();
                relation.RelatedPgAdditionalCodeFields.Add(CreateCodeFieldFromAldeLinAdditionalCodeField(aldeLinAdditionalCodeField, relatedPage, page));

                if (relation.RelatedPgCodeFields == null)
                    relation.RelatedPgCodeFields = new List<Field>();
                relation.RelatedPgCodeFields.Add(relation.RelatedPgAdditionalCodeFields.Last().DestionationField);
			}
		}

		/// <summary>
		/// Besides building the pair, it sets IsAdditionalCodeField on both the source and the
		/// destination Field objects, which are the shared instances on their pages.
		/// </summary>
		private static AdditonalCodeField CreateCodeFieldFromAldeLinAdditionalCodeField(AldeLinAdditionalCodeField aldeLinAdditionalCodeField, Page pageDest, Page pageSource)
		{
			Field sourceField;
			try
			{
				sourceField = pageSource.GetFieldByName(aldeLinAdditionalCodeField.SourceFieldName);
			}
			catch (KeyNotFoundException)
			{
				throw new KeyNotFoundException(String.Format("Additional code field source field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!",
					aldeLinAdditionalCodeField.SourceFieldName, pageSource.Name, aldeLinAdditionalCodeField.FieldName, aldeLinAdditionalCodeField.PageName));
			}
			Field destField;
			try
			{
				destField = pageDest.GetFieldByName(aldeLinAdditionalCodeField.DestinationFieldName);
			}
			catch (KeyNotFoundException)
			{
				throw new KeyNotFoundException(String.Format("Additional code field dest field name {0} of related page {1} on field {2} of page {3} was not found in the configuration. Please run 'Validate Configuration' report for configuration errors!",
					aldeLinAdditionalCodeField.DestinationFieldName, pageDest.Name, aldeLinAdditionalCodeField.FieldName, aldeLinAdditionalCodeField.PageName));
			}

            sourceField.IsAdditionalCodeField = true;
            destField.IsAdditionalCodeField = true;
			return new AdditonalCodeField
			{
				SourceField = sourceField,
				DestionationField = destField,
			};
		}

		/// <summary>
		/// Lists every SchemaFileType name through StringHelper.GetEnumValues and parses each back.
		/// When additional code fields are unsupported, it drops AdditionalCodeFields and every
		/// type declared after it in enum order. The result drives DoesExist and Delete.
		/// </summary>
		private static IList<SchemaFileType> GetAllFileTypes(Version addonVersion)
		{
			bool isAdditionalCodesSupported = AddonVersionHelper.IsAdditionalCodeFieldsSupported(addonVersion);

			var types = new List<SchemaFileType>();
			foreach (var i in StringHelper.GetEnumValues(SchemaFileType.Conditions))
			{
				SchemaFileType fileType = (SchemaFileType) Enum.Parse(typeof(SchemaFileType), i, true);
				if (!isAdditionalCodesSupported && fileType >= SchemaFileType.AdditionalCodeFields) continue;

				types.Add(fileType);
			}
			return types;
		}
	}
}
