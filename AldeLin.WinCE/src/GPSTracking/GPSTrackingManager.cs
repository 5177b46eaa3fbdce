/*
 * Overrides every start, stop and teardown hook of GPSTrackingManagerBase with an empty body, so
 * calling any of them here does nothing.
 */
using Microsoft.WindowsCE.Forms;
using AldeLin.Utils;

namespace AldeLin.GPSTracking
{
    class GPSTrackingManager : GPSTrackingManagerBase
    {
        public override void Start(bool isInMainThread)
        {
        }

        public override void Stop()
        {
        }

        protected override void StartLocationManager()
        {
        }

        protected override void StopLocationManager()
        {
        }

        protected override void Destroy()
        {
        }
    }
}
