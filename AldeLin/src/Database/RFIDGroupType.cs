/*
 * Two RFID group modes. Read is first and implicitly zero, so it is the default value.
 */
namespace AldeLin.Database
{
    public enum RFIDGroupType
    {
        Read,
        Reset
    }
}
