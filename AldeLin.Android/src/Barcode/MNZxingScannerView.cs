using ZXing.Net.Mobile.Forms;

namespace AldeLin.Barcode
{
    /// <summary>
    /// The camera scanner view of the barcode scanner page.
    /// </summary>
    public class MNZxingScannerView : ZXingScannerView
    {
    }
}
