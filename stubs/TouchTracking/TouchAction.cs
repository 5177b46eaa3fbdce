// Stand-in for TouchTracking's touch event types: what a touch did, where, and which finger (Id) did it.
namespace TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public struct TouchTrackingPoint
    {
        public TouchTrackingPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public class TouchActionEventArgs : System.EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, TouchTrackingPoint location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        /// <summary>In the element's device-independent units, from its top left corner.</summary>
        public TouchTrackingPoint Location { get; }

        public bool IsInContact { get; }
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
