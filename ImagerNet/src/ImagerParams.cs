namespace ImagerNet
{
    /// <summary>
    /// EAN-8 settings of the imager, read with Imager.GetEAN8 and written back with Imager.SetEAN8.
    /// bXCD switches the transmission of the check digit.
    /// </summary>
    public struct EAN8_PARAMS
    {
        public bool bEnable;
        public bool bXCD;
    }

    /// <summary>
    /// EAN-13 settings of the imager, read with Imager.GetEAN13 and written back with Imager.SetEAN13.
    /// </summary>
    public struct EAN13_PARAMS
    {
        public bool bEnable;
        public bool bXCD;
    }
}
