namespace AldeLin.Utils
{
    /// <summary>
    /// Optional device feature: either None or RFID.
    /// </summary>
    public enum MNFeature
    {
        None,
        RFID
    }
}
