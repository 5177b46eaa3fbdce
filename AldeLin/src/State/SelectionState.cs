/*
 * Keeps the page focus together with the first and last visible page indices of a selection view.
 */
namespace AldeLin.State
{
    public class SelectionState
    {
        public PageFocusState PageFocusState { get; set; }
        public int FirstVisiblePageIndexA { get; set; }
        public int LastVisiblePageIndexA { get; set; }
    }
}
