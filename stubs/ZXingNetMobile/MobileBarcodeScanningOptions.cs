// Stand-in for ZXing.Net.Mobile's scanning options and camera resolution types.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class MobileBarcodeScanningOptions
    {
        /// <summary>Also tries the image turned by 90 degrees.</summary>
        public bool AutoRotate { get; set; }

        /// <summary>Reads codes as GS1 data (FNC1 as group separators).</summary>
        public bool AssumeGS1 { get; set; }

        /// <summary>Picks the camera's preview resolution; a camera that shows no preview has none to pick.</summary>
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }
}
