/*
 * Barcode focus, reader and scanner mode enums. Several members are aliases that share another
 * member's number.
 */
namespace AldeLin.Barcode
{
    public enum BarcodeFocusBehavior
    {
        Off,
        NextFieldAfterScan,
        SmartScanning,
        /// <summary>
        /// MoveToNextField is 1, equal to NextFieldAfterScan. KeepFocusOnCurrentField is 0, equal
        /// to Off.
        /// </summary>
        MoveToNextField = NextFieldAfterScan,
        KeepFocusOnCurrentField = Off
    }

    public enum BarcodeFocusMode
    {
        NoFocus,
        SingleFocus,
        PageFocus,
        SingleFocusWithCamera,
        PageFocusWithCamera
    }

    public enum BarcodeReaderType
    {
        DeviceSpecific,
        CharacterMode,
        Camera,
        SocketMobile,
        Serial,
        LineaPro,
        Nfc,
        File,
        RFID,
        Emulation
    }

    public enum BarcodeScannerMode
    {
        Off,
        DeviceSpecific,
        CharacterMode,
        Camera,
        SocketMobile,
        Serial,
        NotSet,
        LineaPro,
        File,
        Emulation,
        /// <summary>
        /// NoReading equals NotSet (6), not Off (0).
        /// </summary>
        NoReading = NotSet
    }
}
