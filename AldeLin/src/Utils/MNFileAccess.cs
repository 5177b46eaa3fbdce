namespace AldeLin.Utils
{
    /// <summary>
    /// Access mode passed to ISystemFileHelper.OpenFile: read, write new, or append.
    /// </summary>
    public enum MNFileAccess
    {
        Read,
        WriteNew,
        WriteAppend
    }
}
