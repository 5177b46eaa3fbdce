/*
 * Returns the platform device id with each of = ( ) | & < > ? * replaced by an underscore, built
 * on first call and then cached.
 */
using System.Text;

namespace AldeLin.Utils
{
	public static class DeviceHelper
	{
		static readonly char[] INVALID_CHARS = new char[] { '=', '(', ')', '|', '&', '<', '>', '?', '*' };
		
		private static string __DeviceId;

		public static string GetDeviceId()
		{
			if (__DeviceId == null)
			{
				StringBuilder deviceId = new StringBuilder(MNPlatform.Inst.GetDeviceId());

				foreach (var invalidChar in INVALID_CHARS)
				{
					deviceId.Replace(invalidChar, '_');
				}

				__DeviceId = deviceId.ToString();
			}

			return __DeviceId;
		}
	}
}
