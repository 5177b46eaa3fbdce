/*
 * Declares the app's server calls: configuration and schema retrieval, downloads of pictures,
 * templates and images, card create, update, delete and reads, function and report execution, and
 * change-log handling. Every method but GetWebServiceURL and Destroy ends with a ServerCallType
 * parameter, and SetServerCallType also sets one on its own; the interface does not say how the
 * two interact. Most download methods return void and take a target filePath instead of returning
 * content. Reads that page through data pair a size limit with a bookmarkKey.
 */
#region Imports

using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.WebService;
using AldeLin.WebService.Parser;
using System;
using System.Collections.Generic;

#endregion Imports

namespace AldeLin.WebService.Caller
{
    public interface ISOAPCaller
    {
        String O365Token { get; set; }
        /// <summary>
        /// Returns a Config; CheckConfiguration takes the same lastQueryId, deviceId, schemaVersion
        /// and username but returns only a String.
        /// </summary>
        Config GetConfiguration(String lastQueryId, String deviceId, String schemaVersion, Boolean isOffline, Boolean autoOfflineOnline, String username, String flowFilters, String offlinePagesSyncDate, int functionVersion, ServerCallType callType);
        void UploadUserKeySelection(int pageNo, int keyNo, Boolean ascending, ServerCallType callType);
        void UploadFlowFilterItem(String pageName, String fieldName, String realValue, String visibleValue, ServerCallType callType);
        void UploadGPSPositions(IList<GPSTrackingPosition> positions, String deviceId, ServerCallType callType);
        String CheckConfiguration(String lastQueryId, String deviceId, String schemaVersion, String username, ServerCallType callType);
        /// <summary>
        /// One of two calls, with GetUserId, that takes an explicit integer timeout.
        /// </summary>
        string GetSchemaId(int timeout, ServerCallType callType);
        void Logout(ServerCallType callType);
        void ValidateLicenseInfo(LicenseInfo licenseInfo, ServerCallType callType);
        AldeLinLicenseInfo GetLicenseInfo(ServerCallType callType);
        /// <summary>
        /// The six schema getters share one shape: a queryId goes in and a SchemaItems of one item
        /// type comes out.
        /// </summary>
        SchemaItems<AldeLinPage> GetPages(String queryId, ServerCallType callType);
        SchemaItems<AldeLinField> GetFields(String queryId, ServerCallType callType);
        SchemaItems<AldeLinRelation> GetRelations(String queryId, ServerCallType callType);
        SchemaItems<AldeLinCondition> GetConditions(String queryId, ServerCallType callType);
        SchemaItems<AldeLinOperation> GetOperations(String queryId, ServerCallType callType);
        SchemaItems<AldeLinFilter> GetFilters(String queryId, ServerCallType callType);
        string GetUserId(int timeout, String o365AuthToken, Boolean tokenRefresh, ServerCallType callType);
        /// <summary>
        /// Like the other picture and template getters here, returns nothing and takes a filePath
        /// to write to.
        /// </summary>
        void GetPagePicture(String pageName, String filePath, ServerCallType callType);
        void GetFieldPicture(String pageName, String fieldName, String filePath, ServerCallType callType);
        void GetConfigBlobs(String requestedBlobs, ServerCallType callType);
        void GetJSTemplate(String pageName, String filePath, ServerCallType callType);
        void GetJSTemplates(ServerCallType callType);
        void GetLogoPicture(String name, String filePath, ServerCallType callType);
        /// <summary>
        /// Overload that picks the logo by LogoSize instead of by name.
        /// </summary>
        void GetLogoPicture(LogoSize size, String filePath, ServerCallType callType);
        /// <summary>
        /// getImageNameWithSize maps one String to another; how it is applied to requestedImages is
        /// left to the implementer.
        /// </summary>
        void GetAppImages(String requestedImages, Func<String, String> getImageNameWithSize, ServerCallType callType);
        /// <summary>
        /// chunkSize and bookmarkKey form the same paging pair that GetData and GetChangeLogItems
        /// take as downloadLimit and bookmarkKey.
        /// </summary>
        IList<DeletedCard> GetDeletedCards(int chunkSize, IList<FilterCriteriaCommon> filterCrits, String bookmarkKey, ServerCallType callType);
        /// <summary>
        /// Create and update return the resulting DataItem list, while DeleteCard returns nothing.
        /// </summary>
        IList<DataItem> CreateCard(Page page, IList<FilterCriteriaCommon> filters, ServerCallType callType);
        IList<DataItem> UpdateCard(Page page, String key, IList<FilterCriteriaCommon> filterCriteries, ServerCallType callType);
        void DeleteCard(Page page, String key, ServerCallType callType);
        FunctionResult ExecuteFunction(String pageName, String fieldName, String functionName, String key, IList<FilterCriteriaCommon> filterCriteries, Boolean hasRetrieveValue, ServerCallType callType);
        /// <summary>
        /// Blob form of ExecuteFunction: it takes no filter criteria and adds a BlobFunctionMode
        /// plus content, fileName and filePath.
        /// </summary>
        FunctionResult ExecuteBlobFunction(String pageName, String fieldName, String functionName, String key, Boolean hasRetrieveValue, AldeLin.Card.FunctionExecuter.BlobFunctionMode mode, string content, string fileName, string filePath, ServerCallType callType);
        FunctionResult ExecuteReport(string reportName, string pageName, string fieldName, IList<FilterCriteriaCommon> filtcrit, bool hasRetrieveValue, ServerCallType callType);
        IList<DataItem> GetData(Page page, IList<FilterCriteriaCommon> filters, int downloadLimit, String bookmarkKey, ServerCallType callType);
        void CheckPage(String pageName, ServerCallType callType);
        String GetRecordIdFromKey(Page page, String key, ServerCallType callType);
        IList<DataItem> ReadByRecordId(Page page, String recId, ServerCallType callType);
        /// <summary>
        /// Singular form with no bookmarkKey, returning one ChangeLogItemUploaded, unlike
        /// GetChangeLogItems.
        /// </summary>
        ChangeLogItemUploaded GetChangeLogItem(List<FilterCriteriaCommon> filters, int downloadLimit, ServerCallType callType);
        IList<ChangeLogItemUploaded> GetChangeLogItems(List<FilterCriteriaCommon> filters, int downloadLimit, String bookmarkKey, ServerCallType callType);
        void RevertChangeLogItem(String deviceId, int changeLogId, DateTime creationTime, Boolean revertRelated, ServerCallType callType);
        void RevertAllChangeLogItems(String deviceId, ServerCallType callType);
        /// <summary>
        /// Check-out and check-in ids and times are nullable, so each pair can be passed as null.
        /// </summary>
        void CheckoutChangeLogItem(String deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime, int? checkInChangeLogId, DateTime? checkInCreationTime, ServerCallType callType);
        void UpdateChangeLogItem(String key, String cardKey, CLStatus status, CLErrorType errorType, String errorMessage, string firstLine, string secondLine, IList<ChangeLogModifiedValue> parameters, string temporaryOfflineKeyNewValue, Boolean stateUploadNeeded, Boolean isModifiedTagName, ServerCallType callType);
        void UploadChangeLogsToAdmin(IEnumerable<UploadChangeLogInfo> infos, Boolean isModifiedTagName, ServerCallType callType);
        String GetWebServiceURL(Page page);
        void SetServerCallType(ServerCallType type);
        void Destroy();
    }
}
