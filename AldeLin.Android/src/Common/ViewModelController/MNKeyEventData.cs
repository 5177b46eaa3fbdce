using System;
using AldeLin.Common.Interfaces.UI;

namespace AldeLin.Common.ViewModelController
{
    public class MNKeyEventData
    {
        /// <summary>
        /// Get event type
        /// </summary>
        public MNKeyEventType EventType { get; private set; }

        /// <summary>
        /// Get or set key code
        /// </summary>
        public int KeyCode { get; set; }
        
        /// <summary>
        /// Get time when event was ocurred
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Optional Unicode key code
        /// </summary>
        public int? UniKeyCode { get; set; }
        
        /// <summary>
        /// Constructor of MNKeyEventData object
        /// </summary>
        /// <param name="eventType">Event type</param>
        /// <param name="keyCode">Key code</param>
        /// <param name="time">Time of event</param>
        public MNKeyEventData(MNKeyEventType eventType, int keyCode, DateTime time)
        {
            EventType = eventType;
            KeyCode = keyCode;
            Time = time;
        }

        #region Object overrides

        /// <summary>
        /// Two events are equal when their types match and their key codes match exactly or after
        /// upper-casing as chars, so 'a' (97) equals 'A' (65). Time and UniKeyCode are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            MNKeyEventData other = obj as MNKeyEventData;

            if (other == null)
            {
                return false;
            }

            return EventType == other.EventType &&
                (KeyCode == other.KeyCode || Char.ToUpper((char)KeyCode) == Char.ToUpper((char)other.KeyCode));
        }

        /// <summary>
        /// Get hash code of key event
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Hashes the upper-cased char of the key code, so keys that Equals treats as equal
            // produce the same hash code.
            return (EventType.ToString() + ((int)Char.ToUpper((char)KeyCode)).ToString()).GetHashCode();
        }

        #endregion
    }
}
