/*
 * Holds platform, platform version, device and client version strings; ToString joins all four
 * with spaces in that order.
 */
namespace AldeLin.Common.Utils
{
	public class About
	{
		public string Platform { get; set;}
		public string PlatformVersion {get;set;}
		public string DeviceInfo {get;set;}


		public override string ToString()
		{
			return (string.Format("{0} {1} {2} {3}", Platform, PlatformVersion, DeviceInfo, ClientVersion));
		}

		public string ClientVersion { get; set; }
	}
}
