namespace AldeLin.Controls.RFIDVisibilityBar
{
    /// <summary>
    /// The RFID visibility bar's row of buttons: the common items control.
    /// </summary>
    public class ItemsControl : AldeLin.Controls.ItemsControl
    {
    }
}
