/*
 * Names kinds of per-device settings, from shortcuts and filters to barcode and printer.
 */
namespace AldeLin.Utils
{
    public enum DeviceSetting
    {
        Shortcut,
        SavedFilters,
        FilterPreferences,
        Favorites,
        NavigationBarVisibiliy,
        ShowHideFilter,
        ShowHideField,
        Barcode,
        Printer
    }
}
