using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using System.Collections.Generic;

namespace AldeLin.GPSTracking
{
    public class GPSTrackUploader
    {
        public void Upload(IList<GPSTrackingPosition> positions)
        {         
            foreach(GPSTrackingPosition position in positions)
            {
                position.FixAccuracy();
            }

            // The call type is marked for the duration of the server call and always removed, even
            // when the upload throws.
            ServerCallTypeContainer.Inst.Set(ServerCallType.GPSUpload);
            try
            {
                SessionManager.Instance.ServerCaller.UploadGPSPositions(positions,
                    DeviceHelper.GetDeviceId());
            }
            finally
            {
                ServerCallTypeContainer.Inst.Remove();
            }
        }
    }
}
