/*
 * Change-log enums. The first three start at 1, so 0 is no named member and an unset value must be
 * checked for. Each CLStatus has a Server twin five higher, for example Synchronized 2 and
 * SynchronizedServer 7.
 */
namespace AldeLin.Offline
{
    public enum CLErrorType
    {
        NoError = 1,
        NotSpecified,
        OtherUserHasModified,
        Deleted
    }

    public enum CLStatus
    {
        NotSynchronized = 1,
        Synchronized,
        SynchDismissed,
        SynchError,
        SynchWarning,
        NotSynchronizedServer,
        SynchronizedServer,
        SynchDismissedServer,
        SynchErrorServer,
        SynchWarningServer
    }

    public enum CLType
    {
        Creation = 1,
        Update,
        Deletion,
        FunctionCall,
        BlobUpload,
        BlobDeletion,
        OnOpen,
        OnClose,
        CardRefresh,
        ListRefresh
    }

    public enum HierarchyType
    {
        None,
        Lookup,
        LookupWithCard,
        FlowFieldList,
        FlowFieldCard
    }
}
