/*
 * Declares the contract for every server request the app makes: configuration and schema download,
 * user, license and locale handling, card create, read, update and delete, function and report
 * execution, change-log synchronization, and settings, template and picture transfers. Almost
 * every operation takes a ServerCallType naming the purpose of that request. SetServerCallType
 * takes the same type without a request attached. Schema retrieval is split into one method per
 * item kind, each returning SchemaItems of that kind for a given queryId.
 */
using System.Collections.Generic;
using AldeLin.Card;
using static AldeLin.Card.FunctionExecuter;
using AldeLin.GPSTracking;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService.Parser;
using System;

namespace AldeLin.WebService.Caller
{
    /// <summary>
    /// Each member has an explicit integer value, so reordering the members leaves the number
    /// behind each one unchanged.
    /// </summary>
    public enum ServerCallType
    {
        BackgroundSync = 0,
        Logout = 1,
        ConnectionCheck = 2,
        GPSUpload = 3,
        LicenceCheck = 4,
        Normal = 5
    }
    public interface INAVProtocolCaller
    {
        /// <summary>
        /// Read-write, unlike ServerLocaleId, and separate from the o365AuthToken argument that
        /// GetUserId receives.
        /// </summary>
        string O365Token { get; set; }

        /// <summary>
        /// Returns the whole configuration in one call. The offline and auto offline/online flags,
        /// the flow filters and the offline pages sync date are passed as individual arguments
        /// rather than as an object.
        /// </summary>
        Model.Configuration.Config GetConfiguration(string lastQueryId, string deviceId, string schemaVersion, bool isOffline, bool autoOfflineOnline, string username, string flowFilters, string offlinePagesSyncDate, int functionVersion, ServerCallType callType);
        void UploadUserKeySelection(int pageNo, int keyNo, bool ascending, ServerCallType callType);
        void UploadFlowFilterItem(string pageName, string fieldName, string realValue, string visibleValue, ServerCallType callType);
        void UploadGPSPositions(IList<GPSTrackingPosition> positions, string deviceId, ServerCallType callType);
        string CheckConfiguration(string lastQueryId, string deviceId, string schemaVersion, string username, ServerCallType callType);
        string GetSchemaId(int timeout, ServerCallType callType);
        void Logout(ServerCallType callType, int timeout);
        void ValidateLicenseInfo(LicenseInfo licenseInfo, ServerCallType callType, bool isCheck);
        AldeLinLicenseInfo GetLicenseInfo(ServerCallType callType);

        /// <summary>
        /// The schema getters share one shape: a queryId and a call type in, SchemaItems of a
        /// single item type out.
        /// </summary>
        SchemaItems<AldeLinPage> GetPages(string queryId, ServerCallType callType);
        /// <summary>
        /// Unlike its sibling getters, GetFields also takes a Version.
        /// </summary>
        SchemaItems<AldeLinField> GetFields(string queryId, ServerCallType callType, Version version);
        SchemaItems<AldeLinRelation> GetRelations(string queryId, ServerCallType callType);
        SchemaItems<AldeLinCondition> GetConditions(string queryId, ServerCallType callType);
        SchemaItems<AldeLinOperation> GetOperations(string queryId, ServerCallType callType);
        SchemaItems<AldeLinFilter> GetFilters(string queryId, ServerCallType callType);
        SchemaItems<AldeLinAdditionalCodeField> GetAdditionalCodeFields(string queryId, ServerCallType callType);
        string GetUserId(int timeout, string o365AuthToken, bool tokenRefresh, ServerCallType callType);
        void GetPagePicture(string pageName, string filePath, ServerCallType callType);
        void GetFieldPicture(string pageName, string fieldName, string filePath, ServerCallType callType);
        void GetConfigBlobs(string requestedBlobs, ServerCallType callType);
        void GetJSTemplate(string pageName, string filePath, ServerCallType callType);
        void GetJSTemplates(ServerCallType callType);
        void GetLogoPicture(string name, string filePath, ServerCallType callType);
        void GetLogoPicture(LogoSize size, string filePath, ServerCallType callType);
        void GetAppImages(string requestedImages, Func<string,string> getImageNameWithSize, ServerCallType callType);
        /// <summary>
        /// Takes a chunk size and a bookmark key alongside the filters, the same pairing
        /// GetChangeLogItems uses with downloadLimit.
        /// </summary>
        IList<DeletedCard> GetDeletedCards(Page page, int chunkSize, Filters filters, string bookmarkKey, ServerCallType callType);
        Model.Data CreateCard(Page page, IList<FieldAndValue> creationValues, ServerCallType callType);
        /// <summary>
        /// Takes one inner list of field values per card to create, yet returns a single Model.Data
        /// for the whole batch.
        /// </summary>
        Model.Data CreateCards(Page page, IList<IList<FieldAndValue>> creationValuesList, ServerCallType callType);
        Model.Data UpdateCard(Page page, UpdateCardInfo updateInfo, ServerCallType callType);
        /// <summary>
        /// Takes a concrete List rather than the IList that the other batch methods take.
        /// </summary>
        Model.Data UpdateCards(Page page, List<UpdateCardInfo> updateInfos, ServerCallType callType);
        void DeleteCard(Page page, string key, IList<FilterCriteria> keyFilters, ServerCallType callType);
        FunctionResult ExecuteFunction(Page page, string fieldName, string functionName, string key, IList<FilterCriteria> keyFilters, IList<FieldAndValue> parameters, bool hasRetrieveValue, string deviceID, GPSTrackingPosition gps, ServerCallType callType);
        /// <summary>
        /// Same shape as ExecuteFunction, except that the parameters list is replaced by a
        /// BlobFunctionMode plus content, file name and file path.
        /// </summary>
        FunctionResult ExecuteBlobFunction(Page page, string fieldName, string functionName, string key, IList<FilterCriteria> keyFilters, bool hasRetrieveValue, BlobFunctionMode mode, string content, string fileName, string filePath, string deviceID, GPSTrackingPosition gps, ServerCallType callType);
        FunctionResult ExecuteReport(string reportServiceName, string reportName, Page page, string fieldName, Filters filters, bool hasRetrieveValue, string deviceID, GPSTrackingPosition gps, bool force, ServerCallType callType);
        /// <summary>
        /// Takes a download limit and a string of next-chunk information, so one request need not
        /// return every matching record.
        /// </summary>
        Data GetData(Page page, Filters filters, int downloadLimit, string nextChunkInfo, ServerCallType callType);
        void CheckPage(string pageName, ServerCallType callType);
        /// <summary>
        /// Alongside ReadByKey there is a two-step path: GetRecordIdFromKey returns a string of the
        /// type that ReadByRecordId accepts.
        /// </summary>
        bool CanReadByKeyDirectly { get; }
        string GetRecordIdFromKey(Page page, string key, ServerCallType callType);
        Data ReadByRecordId(Page page, string recId, ServerCallType callType);
        Data ReadByKey(Page page, string key, ServerCallType callType);

        ChangeLogItemUploaded GetChangeLogItem(Filters filters, int downloadLimit, ServerCallType callType);
        /// <summary>
        /// Only the list form takes a bookmark key; the single-item form takes just filters and a
        /// limit.
        /// </summary>
        IList<ChangeLogItemUploaded> GetChangeLogItems(Filters filters, int downloadLimit, string bookmarkKey, ServerCallType callType);
        void RevertChangeLogItem(string deviceId, int changeLogId, DateTime creationTime, bool revertRelated, ServerCallType callType);
        void RevertAllChangeLogItems(string deviceId, ServerCallType callType);
        /// <summary>
        /// All four check-out and check-in identifiers are nullable, so either pair can be passed
        /// as null.
        /// </summary>
        void CheckoutChangeLogItem(string deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime, int? checkInChangeLogId, DateTime? checkInCreationTime, ServerCallType callType);
        /// <summary>
        /// Receives both the local ChangeLogItem and its uploaded server counterpart, plus the
        /// modified values to send.
        /// </summary>
        void UpdateChangeLogItem(string key, string cardKey, ChangeLogItem changeLogItem, ChangeLogItemUploaded changeLogItemServer, IList<ChangeLogModifiedValueUploaded> parameters, bool stateUploadNeeded, bool isModifiedTagName, ServerCallType callType);
        void UploadChangeLogsToAdmin(IList<UploadChangeLogInfo> infos, IList<Page> pages, bool isModifiedTagName, string deviceId, ServerCallType callType);

        string GetWebServiceURL(Page page);
        void SetServerCallType(ServerCallType type);
        /// <summary>
        /// Paired with the getter-only ServerLocaleId below; this setter is its only way in through
        /// the interface.
        /// </summary>
        void SetServerLocaleId(string localeId);
        string ServerLocaleId { get; }

        string UploadAppSettings(string appSettingsContent, ServerCallType callType);
        string DownloadAppSettings(string filePath, ServerCallType callType);
        void DownloadServerFilters(string filePath, ServerCallType callType);

        /// <summary>
        /// Reading the metadata takes a call type, while SetMetadataInfo only stores a value and
        /// takes none.
        /// </summary>
        MetadataInfo GetMetadataInfo(ServerCallType callType);
        void SetMetadataInfo(MetadataInfo metadataInfo);

        IDictionary<string, string> GetCompanyIds(ServerCallType callType);

        void Destroy();
    }
}
