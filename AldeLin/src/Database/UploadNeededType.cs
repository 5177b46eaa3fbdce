/*
 * Upload-state filters with explicit integers. All is zero and therefore the default.
 */
namespace AldeLin.Database
{
    public enum UploadNeededType
    {
        All = 0,
        UploadedNeeded = 1,
        UploadedNeededPendingOnly = 2,
        NotUploadNeeded = 3,
        UploadedNeededErrorOrWarning = 4
    }
}
