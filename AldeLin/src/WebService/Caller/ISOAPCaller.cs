/*
 * Declares the server-call contract the client codes against. It covers configuration and schema
 * download, license and user checks, card create, read, update and delete, function and report
 * execution, change-log handling, and file or settings transfer. Most members take a
 * ServerCallType argument, and SetServerCallType also sets one on the caller as a whole. Single
 * and batch forms exist side by side, such as CreateCard and CreateCards.
 */
using System;
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Parser;
using AldeLin.GPSTracking;
using AldeLin.Card;
using AldeLin.Offline;

namespace AldeLin.WebService.Caller
{
    public interface ISOAPCaller
    {
        /// <summary>
        /// Held as a settable property, separate from the o365AuthToken argument that GetUserId
        /// takes on each call.
        /// </summary>
        string O365Token { get; set; }
        /// <summary>
        /// Returns a Config built from the last query id, device, schema version, offline flags,
        /// user and flow filters, whereas CheckConfiguration returns only a string.
        /// </summary>
        Model.Configuration.Config GetConfiguration(string lastQueryId, string deviceId, string schemaVersion,
            bool isOffline, bool autoOfflineOnline, string username, string flowFilters, string offlinePagesSyncDate, int functionVersion, ServerCallType callType);

        void UploadUserKeySelection(int pageNo, int keyNo, bool ascending, ServerCallType callType);

        void UploadFlowFilterItem(string pageName, string fieldName, string realValue,
            string visibleValue, ServerCallType callType);

        void UploadGPSPositions(IList<GPSTrackingPosition> positions, string deviceId, ServerCallType callType);

        string CheckConfiguration(string lastQueryId, string deviceId, string schemaVersion, string username, ServerCallType callType);

        string GetSchemaId(int timeout, ServerCallType callType);
        void Logout(ServerCallType callType, int timeout);
        void ValidateLicenseInfo(LicenseInfo licenseInfo, ServerCallType callType, bool isCheck);
        AldeLinLicenseInfo GetLicenseInfo(ServerCallType callType);
        /// <summary>
        /// Each of these seven schema getters takes the same queryId and returns a SchemaItems list
        /// of one schema element type.
        /// </summary>
        SchemaItems<AldeLinPage> GetPages(string queryId, ServerCallType callType);
        SchemaItems<AldeLinField> GetFields(string queryId, ServerCallType callType);
        SchemaItems<AldeLinRelation> GetRelations(string queryId, ServerCallType callType);
        SchemaItems<AldeLinCondition> GetConditions(string queryId, ServerCallType callType);
        SchemaItems<AldeLinOperation> GetOperations(string queryId, ServerCallType callType);
        SchemaItems<AldeLinFilter> GetFilters(string queryId, ServerCallType callType);
        SchemaItems<AldeLinAdditionalCodeField> GetAdditionalCodeFields(string queryId, ServerCallType callType);

        string GetUserId(int timeout, string o365AuthToken, bool tokenRefresh, ServerCallType callType);

        /// <summary>
        /// These getters return void and take a file path, except GetConfigBlobs, GetJSTemplates
        /// and GetAppImages, which take no path.
        /// </summary>
        void GetPagePicture(string pageName, string filePath, ServerCallType callType);
        void GetFieldPicture(string pageName, string fieldName, string filePath, ServerCallType callType);
        void GetConfigBlobs(string requestedBlobs, ServerCallType callType);
        void GetJSTemplate(string pageName, string filePath, ServerCallType callType);
        void GetJSTemplates(ServerCallType callType);
        void GetLogoPicture(string name, string filePath, ServerCallType callType);
        void GetLogoPicture(LogoSize size, string filePath, ServerCallType callType);
        void GetAppImages(string requestedImages, Func<string, string> getImageNameWithSize, ServerCallType callType);

        /// <summary>
        /// Takes a chunk size, filter criteria and a bookmark key, the same shape that GetData and
        /// GetChangeLogItems use with their download limit.
        /// </summary>
        IList<DeletedCard> GetDeletedCards(int chunkSize, IList<FilterCriteriaCommon> filterCrits, string bookmarkKey, ServerCallType callType);

        /// <summary>
        /// CreateCards takes one filter-criteria list per card, while UpdateCards pairs each card
        /// key with its own list.
        /// </summary>
        IList<DataItem> CreateCard(Page page, IList<FilterCriteriaCommon> filters, ServerCallType callType);
        IList<DataItem> CreateCards(Page page, IList<IList<FilterCriteriaCommon>> filtersList, ServerCallType callType);

        IList<DataItem> UpdateCard(Page page, string key, IList<FilterCriteriaCommon> filterCriteries, ServerCallType callType);
        IList<DataItem> UpdateCards(Page page, List<KeyValuePair<string, IList<FilterCriteriaCommon>>> keysAndFilters, ServerCallType callType);

        void DeleteCard(Page page, string key, ServerCallType callType);

        /// <summary>
        /// The blob form drops the filter criteria and adds a mode, content, file name and file
        /// path, and both forms carry the device id and a GPS position.
        /// </summary>
        FunctionResult ExecuteFunction(string pageName, string fieldName, string functionName, string key,
            IList<FilterCriteriaCommon> filterCriteries, bool hasRetrieveValue, string deviceID, GPSTrackingPosition gps, ServerCallType callType);
        FunctionResult ExecuteBlobFunction(string pageName, string fieldName, string functionName, string key, bool hasRetrieveValue,
            FunctionExecuter.BlobFunctionMode mode, string content, string fileName, string filePath, string deviceID, GPSTrackingPosition gps, ServerCallType callType);

        FunctionResult ExecuteReport(
            string reportServiceName, 
            string reportName, 
            string pageName, 
            string fieldName, 
            IList<FilterCriteriaCommon> filtcrit, 
            bool hasRetrieveValue, 
            string deviceID,
            GPSTrackingPosition gps,
            ServerCallType callType);

        IList<DataItem> GetData(Page page, IList<FilterCriteriaCommon> filters, int downloadLimit, string bookmarkKey, ServerCallType callType);
        void CheckPage(string pageName, ServerCallType callType);
        /// <summary>
        /// GetRecordIdFromKey returns a string that fits the recId parameter of ReadByRecordId.
        /// </summary>
        string GetRecordIdFromKey(Page page, string key, ServerCallType callType);
        IList<DataItem> ReadByRecordId(Page page, string recId, ServerCallType callType);

        /// <summary>
        /// Takes the same filters and limit as GetChangeLogItems but no bookmark key, and returns a
        /// single item.
        /// </summary>
        ChangeLogItemUploaded GetChangeLogItem(List<FilterCriteriaCommon> filters, int downloadLimit, ServerCallType callType);
        IList<ChangeLogItemUploaded> GetChangeLogItems(List<FilterCriteriaCommon> filters, int downloadLimit, string bookmarkKey, ServerCallType callType);
        /// <summary>
        /// A change-log entry is addressed here by device id, change-log id and creation time
        /// together.
        /// </summary>
        void RevertChangeLogItem(string deviceId, int changeLogId, DateTime creationTime, bool revertRelated, ServerCallType callType);
        void RevertAllChangeLogItems(string deviceId, ServerCallType callType);
        /// <summary>
        /// Check-out and check-in each take an optional id and creation time, so either side may be
        /// passed as null.
        /// </summary>
        void CheckoutChangeLogItem(string deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime,
            int? checkInChangeLogId, DateTime? checkInCreationTime, ServerCallType callType);
        void UpdateChangeLogItem(string key, string cardKey, CLStatus status, CLErrorType errorType,
            string errorMessage, string firstLine, string secondLine, IList<ChangeLogModifiedValue> parameters,
            bool stateUploadNeeded, bool isModifiedTagName, ServerCallType callType);

        void UploadChangeLogsToAdmin(IEnumerable<UploadChangeLogInfo> infos, 
            bool isModifiedTagName, ServerCallType callType);

        /// <summary>
        /// Takes only a Page and, with Destroy, is one of two methods that take no ServerCallType.
        /// </summary>
        string GetWebServiceURL(Page page);
        void SetServerCallType(ServerCallType type);
        /// <summary>
        /// UploadAppSettings takes the settings content as a string, while DownloadAppSettings and
        /// DownloadServerFilters take a file path.
        /// </summary>
        string UploadAppSettings(string appSettingsContent, ServerCallType callType);
        string DownloadAppSettings(string filePath, ServerCallType callType);
        void DownloadServerFilters(string filePath, ServerCallType callType);
        void Destroy();
    }
}
