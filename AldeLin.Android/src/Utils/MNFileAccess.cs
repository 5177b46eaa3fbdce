/*
 * Three file access modes; Read is zero and so the default.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils
{
    public enum MNFileAccess
    {
        Read,
        WriteNew,
        WriteAppend
    }
}
