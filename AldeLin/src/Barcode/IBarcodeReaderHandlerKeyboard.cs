namespace AldeLin.Barcode
{
    /// <summary>
    /// The handler of a scanner that types the barcode as keystrokes (character mode).
    /// </summary>
    public interface IBarcodeReaderHandlerKeyboard : IBarcodeReaderHandler
    {
    }
}
