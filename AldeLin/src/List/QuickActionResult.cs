/*
 * Quick-action outcomes. NotExecuted is zero, so it is the default.
 */
namespace AldeLin.List
{
    public enum QuickActionResult
    {
        NotExecuted,
        Executed,
        Failed,
        None
    }
}
