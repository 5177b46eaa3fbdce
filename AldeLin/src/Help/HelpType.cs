/*
 * Help screen categories. None is last, so default(HelpType) is List, not None.
 */
namespace AldeLin.Help
{
    public enum HelpType
    {
        List,
        Card,
        Report,
        Sync,
        Settings,
        None
    }
}
