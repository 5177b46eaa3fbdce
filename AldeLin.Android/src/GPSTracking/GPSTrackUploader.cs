/*
 * Sends a batch of GPS positions to the server through the session's shared caller, tagged with
 * this device's identifier.
 */
using System.Collections.Generic;
using AldeLin.Utils;
using AldeLin.WebService.Caller;

namespace AldeLin.GPSTracking
{
    public class GPSTrackUploader 
    {
        public void Upload(IList<GPSTrackingPosition> positions)
        {
            SessionManager.Instance.ServerCaller.SetCallType(ServerCallType.GPSUpload);
            SessionManager.Instance.ServerCaller.UploadGPSPositions(positions, DeviceHelper.GetDeviceId());
        }
    }
}
