/*
 * Exposes an RFID item's status and its RFIDRSSI integer as read-only properties.
 */
using AldeLin.Resources;
using AldeLin.Utils;

namespace AldeLin.RFID
{
    public interface IRFIDItemData
    {      
        RFIDItemStatus RFIDStatus { get; }
        int RFIDRSSI { get; }
    }
}
