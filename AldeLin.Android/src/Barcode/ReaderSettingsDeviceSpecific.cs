namespace AldeLin.Barcode
{
    /// <summary>
    /// Holds the broadcast action, optional intent category and data ID of a hardware scanner.
    /// </summary>
    public class ReaderSettingsDeviceSpecific
    {
        public string DeviceSpecAction { get; set; }
        public string DeviceSpecCategory { get; set; }
        public string DeviceSpecDataID { get; set; }
    }
}
