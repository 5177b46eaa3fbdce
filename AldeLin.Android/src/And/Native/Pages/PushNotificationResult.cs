using System;

namespace AldeLin.And.Native.Pages
{
    /// <summary>
    /// Carries the fields of a push notification; nothing here validates or fills them, so any may
    /// be null or zero.
    /// </summary>
    public class PushNotificationResult
    {
		/// <summary>
		/// ValidConfigNameForPushNotification
		/// </summary>
		public string ValidConfigNameForPushNotification { get; set; }

		/// <summary>
		/// PushNotificationId
		/// </summary>
		public Int32 PushNotificationId { get; set; }

		/// <summary>
		/// FieldControl
		/// </summary>
		public string FieldControl { get; set; }

	}
}
