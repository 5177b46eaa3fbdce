using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AldeLin.PushNotification
{/// <summary>
    /// Stored data in message of notification from notification hubs.
    /// </summary>
    [XmlRoot("Notification", IsNullable = false)]
    public class NotificationInfo
    {
        #region properties
        /// <summary>
        /// Message of notification from notification hubs.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Notification hub name.
        /// </summary>
        public string HubName { get; set; }

        /// <summary>
        /// Hub connection string.
        /// </summary>
        public string HubAccessSignature { get; set; }

        /// <summary>
        /// Notification hub categories.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Returns null, not an empty list, when Category is empty. The split does not trim, so
        /// spaces after commas stay part of each name.
        /// </summary>
        public List<string> Categories
        {
            get
            {
                if (string.IsNullOrEmpty(Category))
                {
                    return null;
                }

                return new List<string>(Category.Split(','));
            }
        }

        /// <summary>
        /// Field specified in AldeLin which recieved this notification, If the fields are valid the notification will be displayed, otherwise not.
        /// e.g. Format of FieldControl: 78701=XC_Customer Information,2=RE_Customer No.,51530=VAC_Box No.
        /// </summary>
        public string FieldControl { get; set; }
        #endregion

        #region constructor
        public NotificationInfo(string message, string hubName, string hubAccess, string category, string fieldControl)
        {
            Message = message;
            HubName = hubName;
            HubAccessSignature = hubAccess;
            Category = category;
            FieldControl = fieldControl;
        }

        public NotificationInfo()
        {
        }
        #endregion

        #region Func
        /// <summary>
        /// True if the current notification specifies no categories or shares a category with the parameter categories.
        /// </summary>
        /// <param name="categories">Parameter categories</param>
        public bool IsContainsSameCategory(List<string> categories)
        {
            // Categories is only read when Category is non-empty, so its null never reaches
            // Intersect. The categories argument must not be null. Names are matched ignoring
            // case.
            return string.IsNullOrEmpty(Category) || categories.Intersect(Categories, StringComparer.OrdinalIgnoreCase).Count() != 0;
        }
        #endregion
    }
}
