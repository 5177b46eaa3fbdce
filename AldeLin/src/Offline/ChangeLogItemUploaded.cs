/*
 * Extends a change-log entry with key, user, device and last-modified fields. It hides the base
 * value list with a list of ChangeLogModifiedValueUploaded, which its constructor sets to empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AldeLin.Offline
{
    public class ChangeLogItemUploaded : ChangeLogItem
    {
        public ChangeLogItemUploaded()
        {
            ModifiedValues = new List<ChangeLogModifiedValueUploaded>();
        }

        public string Key { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public new IList<ChangeLogModifiedValueUploaded> ModifiedValues { get; set; }

        public string UserId { get; set; }

        public string DeviceId { get; set; }
    }
}
