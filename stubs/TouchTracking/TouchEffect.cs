// Stand-in for TouchTracking.Forms' TouchEffect: a Xamarin.Forms routing effect that raises TouchAction for
// the touches on the element it is attached to. With no platform effect behind it, the host hands each touch
// in through OnTouchAction.
using TouchTracking;
using Xamarin.Forms;

namespace TouchTracking.Forms
{
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        /// <summary>When set, the element keeps getting a touch's moves after the touch leaves it.</summary>
        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
