namespace AldeLin.Utils
{
    /// <summary>
    /// Three logo sizes, taken by the file helper's logo path methods.
    /// </summary>
    public enum LogoSize
    {
        Small = 0,
        Medium = 1,
        Large = 2
    }
}
