namespace AldeLin.RFID
{
    /// <summary>
    /// One switch of an RFID list's visibility bar: the status it shows or hides, with the on/off
    /// icon of its current state.
    /// </summary>
    public class RFIDVisibilityMenuItem : MNMenuItem
    {
        public RFIDItemStatus VisibiltyType { get; private set; }
        public bool IsOn { get; private set; }

        public RFIDVisibilityMenuItem(RFIDItemStatus visibilityType, string title, bool isOn, string imageNameOrPath)
            : base(visibilityType.ToString(), title, imageNameOrPath)
        {
            VisibiltyType = visibilityType;
            IsOn = isOn;
        }

        public void SetOn(bool isOn, string imageNameOrPath)
        {
            IsOn = isOn;
            ImageNameOrPath = imageNameOrPath;
        }
    }
}
