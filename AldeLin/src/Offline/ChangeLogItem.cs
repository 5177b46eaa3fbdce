/*
 * Holds one recorded offline change to a card or page and classifies it by its Status and Type. It
 * is serialized through DataContract, with short member names. The status tests pair each local
 * state with a Server-suffixed state, and every Server-suffixed state counts as uploaded. The
 * static helpers apply the same tests to a bare CLStatus. Update copies only the sync-outcome
 * fields from another entry and leaves identity and payload as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.GPSTracking;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using AldeLin.Database;
using System.Xml.Serialization;
using AldeLin.Common;

namespace AldeLin.Offline
{
    [DataContract]
    public class ChangeLogItem : IChangeLogItem<ChangeLogModifiedValue>
    {
        /// <summary>
        /// The constructor starts this as an empty list. Because EmitDefaultValue is false, a null
        /// list is left out of the serialized form.
        /// </summary>
        [DataMember(Name = "Vs", EmitDefaultValue = false)]
        public IList<ChangeLogModifiedValue> ModifiedValues { get; set; }

        /// <summary>
        /// Filters on IsUploadNeeded and builds a new list on every read, so changes to the result
        /// do not reach ModifiedValues. It has no DataMember, so it is never serialized.
        /// </summary>
        public IList<ChangeLogModifiedValue> ModifiedValuesForUpload
        {
            get
            {
                return ModifiedValues.Where(mv => mv.IsUploadNeeded).ToList();
            }
        }

        [DataMember(Name = "RFs", EmitDefaultValue = false)]
        public IList<ChangeLogListRefreshFilter> PredefinedFilters { get; set; }

        [DataMember(Name = "ChgF", EmitDefaultValue = false)]
        public IList<ChangeLogListRefreshFilter> ConfiguredFilters { get; set; }

        /// <summary>
        /// Id has no DataMember, so the DataContract serializer neither writes nor reads it.
        /// </summary>
        public int Id { get; set; }

        [DataMember(Name = "Ct", EmitDefaultValue = false)]
        public DateTime CreationTime { get; set; }

        [DataMember(Name = "Pn", EmitDefaultValue = false)]
        public string PageName { get; set; }

        [DataMember(Name = "LOCId", EmitDefaultValue = false)]
        public OfflineCardId CardId { get; set; }

        [DataMember(Name = "LOCK", EmitDefaultValue = false)]
        public string CardKey { get; set; }

        [DataMember(Name = "PLOCK", EmitDefaultValue = false)]
        public string ParentCardKey { get; set; }

        [DataMember(Name = "PLOCId", EmitDefaultValue = false)]
        public OfflineCardId ParentCardId { get; set; }

        [DataMember(Name = "PPN", EmitDefaultValue = false)]
        public string ParentPageName { get; set; }

        /// <summary>
        /// Status and Type are also outside the contract, so a deserialized item keeps their
        /// default values until they are assigned.
        /// </summary>
        public CLStatus Status { get; set; }

        public CLType Type { get; set; }

        [DataMember(Name = "ErrT", EmitDefaultValue = false)]
        public string ErrorText { get; set; }

        /// <summary>
        /// The constructor sets NoError, so a new item starts error-free whatever the enum's
        /// default member is. When the value equals the default, it is left out of the output.
        /// </summary>
        [DataMember(Name = "Et", EmitDefaultValue = false)]
        public CLErrorType ErrorType { get; set; }

        [DataMember(Name = "Hid", EmitDefaultValue = false)]
        public int HierarchyId { get; set; }

        [DataMember(Name = "ChgHiI", EmitDefaultValue = false)]
        public int ChildHierarchyId { get; set; }

        /// <summary>
        /// A false value is the default, so it is not emitted. A missing member therefore reads
        /// back as false.
        /// </summary>
        [DataMember(Name = "Ug", EmitDefaultValue = false)]
        public bool IsUploadNeeded { get; set; }

        // This is used to get changes after the corresponding time.
        [DataMember(Name = "Mt", EmitDefaultValue = false)]
        public ulong ModifiedTime { get; set; }

        [DataMember(Name = "Fl", EmitDefaultValue = false)]
        public string FirstLine { get; set; }

        [DataMember(Name = "Sl", EmitDefaultValue = false)]
        public string SecondLine { get; set; }

        [DataMember(Name = "GrId", EmitDefaultValue = false)]
        public Guid? GroupId { get; set; }

        [DataMember(Name = "Gpp", EmitDefaultValue = false)]
        public GPSTrackingPosition GPSPosition { get; set; }

        [DataMember(Name = "RFI", EmitDefaultValue = false)]
        public RFIDGroupInfo RFIDGroupInfo { get; set; }

        /// <summary>
        /// This has no DataMember, so it is set only in memory and is not serialized.
        /// </summary>
        public bool IsInitiatedByOnClose { get; set; }

        public ChangeLogItem()
        {
            ModifiedValues = new List<ChangeLogModifiedValue>();
            // This runs before any property initializer a caller applies, so callers can overwrite
            // both values.
            ErrorType = CLErrorType.NoError;
        }

        [IgnoreDataMember]
        public bool IsForRevert
        {
            get
            {
                // This is true for NotSynchronized, SynchError and SynchWarning and their Server
                // variants. Synchronized and dismissed states return false.
                return IsForRevertStatus(Status);
            }
        }

        [IgnoreDataMember]
        public bool IsUploaded
        {
            get
            {
                // It covers all five Server-suffixed states, including SynchronizedServer and
                // SynchDismissedServer.
                return Status == CLStatus.NotSynchronizedServer || Status == CLStatus.SynchronizedServer || Status == CLStatus.SynchErrorServer || Status == CLStatus.SynchWarningServer || Status == CLStatus.SynchDismissedServer;
            }
        }

        [IgnoreDataMember]
        public bool IsForUpload
        {
            get
            {
                // These are the local counterparts of IsUploadedAndNotReady. For example,
                // SynchError is for upload, while SynchErrorServer is not because it is already
                // uploaded.
                return Status == CLStatus.NotSynchronized || Status == CLStatus.SynchError || Status == CLStatus.SynchWarning;
            }
        }

        [IgnoreDataMember]
        public bool IsUploadedAndNotReady
        {
            get
            {
                // This is IsUploaded without SynchronizedServer and SynchDismissedServer, meaning
                // uploaded entries whose outcome is still pending or failed.
                return Status == CLStatus.NotSynchronizedServer || Status == CLStatus.SynchErrorServer || Status == CLStatus.SynchWarningServer;
            }
        }

        [IgnoreDataMember]
        public bool IsStatusNotSynchronized
        {
            get
            {
                return IsNotSynchronizedStatus(Status);
            }
        }

        [IgnoreDataMember]
        public bool IsStatusSynchronized
        {
            get
            {
                return Status == CLStatus.Synchronized || Status == CLStatus.SynchronizedServer;
            }
        }

        [IgnoreDataMember]
        public bool IsStatusDismissed
        {
            get
            {
                return Status == CLStatus.SynchDismissed || Status == CLStatus.SynchDismissedServer;
            }
        }

        [IgnoreDataMember]
        public bool IsStatusError
        {
            get
            {
                return Status == CLStatus.SynchError || Status == CLStatus.SynchErrorServer;
            }
        }

        [IgnoreDataMember]
        public bool IsStatusWarning
        {
            get
            {
                return Status == CLStatus.SynchWarning || Status == CLStatus.SynchWarningServer;
            }
        }

        /// <summary>
        /// Whether an action of this type can be aggregated with others.
        /// </summary>
        [IgnoreDataMember]
        public bool IsAggregatable
        {
            get
            {
                // Update is aggregatable but may reopen. CardRefresh and ListRefresh cannot reopen
                // and are not aggregatable.
                return Type == CLType.Update || Type == CLType.FunctionCall || Type == CLType.BlobUpload || 
                    Type == CLType.BlobDeletion || Type == CLType.OnOpen || Type == CLType.OnClose;
            }
        }

        /// <summary>
        /// In some scenarios it does not make sense to reopen the session. For instance with OnClose or with refresh.
        /// </summary>
        [IgnoreDataMember]
        public bool CanNotReopen
        {
            get
            {
                return Type == CLType.FunctionCall || Type == CLType.BlobUpload ||
                    Type == CLType.BlobDeletion || Type == CLType.OnOpen || Type == CLType.OnClose || 
                    Type == CLType.CardRefresh || Type == CLType.ListRefresh;
            }
        }

        /// <summary>
        /// Copies only status, error details and ModifiedTime. Page, card, values and filters keep
        /// this item's values. The argument must not be null.
        /// </summary>
        public void Update(ChangeLogItem changeLogItem)
        {
            Status = changeLogItem.Status;
            ErrorText = changeLogItem.ErrorText;
            ErrorType = changeLogItem.ErrorType;
            ModifiedTime = changeLogItem.ModifiedTime;
        }

        public static bool IsErrorOrWarningStatus(CLStatus status)
        {
            // This is true for error and warning states on either side, whether uploaded or not.
            return status == CLStatus.SynchError || status == CLStatus.SynchErrorServer || 
                status == CLStatus.SynchWarning || status == CLStatus.SynchWarningServer;
        }

        public static bool IsForRevertStatus(CLStatus status)
        {
            // It combines the two helpers and gives the same set as the IsForRevert property. For
            // example, NotSynchronizedServer returns true through IsNotSynchronizedStatus, and
            // SynchWarning returns true through IsErrorOrWarningStatus.
            return IsNotSynchronizedStatus(status) || IsErrorOrWarningStatus(status);
        }

        public static bool IsNotSynchronizedStatus(CLStatus status)
        {
            return status == CLStatus.NotSynchronized || status == CLStatus.NotSynchronizedServer;
        }

        public override string ToString()
        {
            // GPS is reported only as a presence flag, not as coordinates. Reading CardId.Value
            // means a card id is expected here.
            return string.Format("Id = {0}, page = {1}, cardId = {2}, type = {3}, status = {4}, isUploadNeeded = {5}, groupId = {6}, hasGPS = {7}", Id, PageName, CardId.Value, Type, Status, IsUploadNeeded, GroupId, GPSPosition != null);
        }
    }
    
}
