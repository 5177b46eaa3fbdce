/*
 * Event data carrying one date-or-time value, settable by the raiser.
 */
using System;

namespace AldeLin.Card.ModifyControl
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTime DateOrTime { get; set; }
    }
}
