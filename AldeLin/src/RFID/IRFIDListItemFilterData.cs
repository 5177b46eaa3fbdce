/*
 * RFIDItemStatus values are distinct powers of two, so Expected|Found is 3; no member is 0.
 */
using AldeLin.List;

namespace AldeLin.RFID
{
    public interface IRFIDListItemFilterData : IListItemFilterData
    {
        RFIDItemStatus RFIDStatus{ get; }
        int RFIDRSSI { get; }
    }

    public enum RFIDItemStatus
    {
        Expected = 1,
        Found = 2,
        New = 4,
        Failed = 8
    }

}
