/*
 * Receives raw Android motion events and scroll updates giving the first visible fragment and the
 * fragment count.
 */
using Android.Views;

namespace AldeLin.And.Native.Controls
{
    public interface IMotionEventListener
    {
        void OnMotionEvent(MotionEvent e);

        void OnScrollPositionChanged(int firstVisibleFragment, int fragmentCount);
    }
}
