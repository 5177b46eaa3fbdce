namespace AldeLin.Utils
{
    /// <summary>
    /// Levels run from Critical at 1 to Debug at 5; no member has value zero.
    /// </summary>
    public enum MNLogLevel
    {
        Critical = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5
    }
}
