/*
 * Which RFID filtering panel shows, and inventory versus tag-locate reading.
 */
namespace AldeLin.RFID
{
    public enum RFIDFilteringPanelVisibility
    {
        None,
        RSSI,
        Statuses
    }

    public enum RFIDReadingMode
    {
        Inventory,
        TagLocate
    }
}
