namespace AldeLin.RFID
{
    /// <summary>
    /// Positions of the RFID fields among a list item's values; -1 means the page has no such
    /// field.
    /// </summary>
    public class RFIDFieldIndices
    {
        public int Status { get; set; }
        public int RSSI { get; set; }
        public int Text { get; set; }
        public int Hexa { get; set; }
        public int FailedReason { get; set; }

        public RFIDFieldIndices()
        {
            Status = -1;
            RSSI = -1;
            Text = -1;
            Hexa = -1;
            FailedReason = -1;
        }
    }
}
