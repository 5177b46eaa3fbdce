/*
 * Holds one filter value for a page field, in both stored and displayed form, and tracks when it
 * was last changed.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Model.Configuration
{
    public class FlowFilterItem
    {
        private long? _ModifiedTime;

        public String PageName { get; set; }
        public String FieldName { get; set; }
        public String RealValue { get; set; }
        public String VisibleValue { get; set; }
        public bool Modified { get; private set; }

        public long? ModifiedTime
        {
            get
            {
                return _ModifiedTime;
            }
            set
            {
                // Modified is derived here, so a null time clears it and any value sets it.
                Modified = value != null;
                _ModifiedTime = value;
            }
        }
    }
}
