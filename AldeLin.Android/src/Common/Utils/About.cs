/*
 * Holds platform and client details and joins them into one space-separated line ordered platform,
 * platform version, device info, client version.
 */
using AldeLin.Utils;

namespace AldeLin.Common.Utils
{
  public class About
  {
    public string Platform { get; set; }
    public string PlatformVersion { get; set; }
    public string ClientVersion { get; set; }
    public string DeviceInfo { get; set; }

    public override string ToString()
    {
      return string.Format("{0} {1} {2} {3}", Platform, PlatformVersion, DeviceInfo, ClientVersion);
    }
  }
}
