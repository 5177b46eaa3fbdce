/*
 * Levels are explicitly numbered 1 to 5, so zero names none.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils
{
    public enum MNLogLevel
    {
        Critical = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5
    }
}
