/*
 * Names list item kinds with fixed numbers 0 to 8, combining labels, icons, caching and quick
 * actions, plus RFID.
 */
namespace AldeLin.List
{
    public enum ListItemType
    {
        JustLabels = 0,
        IconLabels = 1,
        Cacheable = 2,
        CacheableIcon = 3,
        CacheableQuickAction = 4,
        CacheableIconQuickAction = 5,
        QuickAction = 6,
        IconQuickAction = 7,
        RFID = 8
    }
}
