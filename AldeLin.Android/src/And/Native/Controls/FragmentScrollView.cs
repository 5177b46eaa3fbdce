/*
 * A horizontal scroller that lays out fragment columns side by side in one inner LinearLayout,
 * sizes them so one or several columns fill the screen, and snaps the scroll position to column
 * boundaries. Initialize must run first: it finds the inner container, computes all sizes through
 * RecalculateFragments, wires the touch handler, and creates the gesture detector used by both the
 * touch handler and OnInterceptTouchEvent. A fling moves by one column, and releasing a drag snaps
 * to the column that is mostly in view. Column changes are pushed to an optional
 * CirclePageIndicator and IMotionEventListener. Configuration and full-screen changes go through
 * ApplyConfigurationChanges, which resizes the columns and records a column that OnSizeChanged
 * scrolls to once the new width is known.
 */
using System;
using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AldeLin.Utils;
using Android.Runtime;
using Trace = AldeLin.Utils.Trace;

namespace AldeLin.And.Native.Controls
{
    public class FragmentScrollView : HorizontalScrollView
    {
        /// <summary>
        /// Set true by OnTouchEvent; while it is false, OnScrollChanged does not notify the motion
        /// listener, so scrolls made before any user touch go unreported.
        /// </summary>
        public bool IsManual = false;

        /// <summary>
        /// Horizontal padding on each side of every column container, in pixels;
        /// RecalculateFragments sets it to 5 dp.
        /// </summary>
        private int _FramePaddingWidth = 5;
        private Context _Context;
        /// <summary>
        /// Column to restore after the next width change, or -1 for none; ApplyConfigurationChanges
        /// sets it and OnSizeChanged consumes and resets it.
        /// </summary>
        private int _ScrollToFragmentId = -1;
        /// <summary>
        /// The scroller's single child; every column FrameLayout is added to it, and child
        /// positions serve as fragment ids.
        /// </summary>
        private LinearLayout _FragementContainer;
        /// <summary>
        /// Extra x added to every column's scroll target: 0 on large layouts, and border plus
        /// padding on phones.
        /// </summary>
        private int _FrameScrollOffset;
        private int _ScreenWidth;
        /// <summary>
        /// Width in pixels of one column including its padding, so column n starts at n *
        /// _FrameWidth.
        /// </summary>
        private int _FrameWidth;

        private float _Density;
        private int _VisibleFrameCount;
        private int _SwipeMinDistance;
        private int _SwipeMinVelocity;
        /// <summary>
        /// Per-event horizontal distance in pixels above which XScrollDetector.OnScroll claims the
        /// gesture.
        /// </summary>
        private int _XScrollMinDistance;
        /// <summary>
        /// Static, so it is shared by all instances; each RecalculateFragments call overwrites it
        /// with a density-scaled value.
        /// </summary>
        private static int _LayoutBorder = 10;
        private bool _IsFullScreen = false;
        /// <summary>
        /// Width of one column when all visible columns share the screen; it keeps that value in
        /// full screen.
        /// </summary>
        private int _OnePageColumnSize = 0;
        /// <summary>
        /// Most recent ScrollTo target; posted callbacks for any other target return without
        /// scrolling.
        /// </summary>
        private int _LastScrollToValue = 0;

        private GestureDetector mXScrollDetector;

        private IMotionEventListener _MotionEventListener = null;

        private CirclePageIndicator _CirclePageIndicator = null;

        /// <summary>
        /// Column shown alone while in full-screen mode, and null otherwise.
        /// </summary>
        public int? FullScreenIndex = null;

        /// <summary>
        /// Supplied to Initialize; after a width change it returns the column to show, or -1 for
        /// none.
        /// </summary>
        private Func<int> _GetSelectedIndex;

        #region public constructors
        public FragmentScrollView(Context context)
            : base(context)
        {
            this._Context = context;
        }

        public FragmentScrollView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this._Context = context;
        }

        public FragmentScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this._Context = context;
        }

        #endregion
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }

        /* The 'scrollView' part of the name is slightly misleading because this subclasss the HorizontalScrollView. We simply need something that responds
                              to the left/right swipes and width.
        */
        #region public methods
        public void Initialize(Func<int> getSelectedIndex)
        {
            // Must run after the children exist, because it looks up the inner container by id;
            // the touch handler relies on mXScrollDetector, which is assigned at the end of this
            // method.
            _GetSelectedIndex = getSelectedIndex;
            HorizontalFadingEdgeEnabled = false;
            VerticalFadingEdgeEnabled = false;
            SmoothScrollingEnabled = true;

            if (MNActivityBase.IsXLargeLayout(Context)) // On ipad mimic paging by remove horizontal scroll bar - important to do otherwise Siplink e.tc will not function properly
            {
                HorizontalScrollBarEnabled = false;
            }

            _FragementContainer = (LinearLayout)FindViewById(AldeLin.And.Native.Resource.Id.fragment_scroll_id);

            RecalculateFragments();
            
            this.Touch += (object view, TouchEventArgs e) =>
            {
                // In full screen every touch is swallowed, so the single column cannot be dragged
                // away.
                if (_IsFullScreen == true)
                {
                    e.Handled = true;
                    return;
                }

                bool touchHandled = false;
                // When the detector consumes the event, meaning a fling it acted on or a large
                // horizontal step, the view's own touch handling is skipped for that event.
                if (this.mXScrollDetector.OnTouchEvent(e.Event))
                {
                    Trace.LogDebug("FragmentScrollView.onTouch: Gesture detected...");
                    touchHandled = true;
                }
                else if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel)
                {
                    // On release, snap to the column whose left half is in view; with frame width
                    // 400 and ScrollX 650 this is (650 + 200) / 400 = 2.
                    int mainId = GetFirstMainlyVisibleFragmentId();
                    if (_CirclePageIndicator != null)
                    {
                        _CirclePageIndicator.SetCurrentItem2(mainId);
                    }

                    if (_MotionEventListener != null)
                    {
                        _MotionEventListener.OnScrollPositionChanged(mainId, GetVisibleFrameCount());
                    }
                    int scrollToXValue = GetScrollXForFragment(mainId);
                    Trace.LogDebug("FragmentScrollView.onTouch: Scrolling to closest fragment...");
                    this.SmoothScrollTo(scrollToXValue, 0);
                    touchHandled = true;
                }

                // Down and ordinary move events stay unhandled, so HorizontalScrollView still
                // performs the drag scroll.
                e.Handled = touchHandled;
            };

            // Object that detects swipe gestures and dispatches these events to the FragmentScrollView
            mXScrollDetector = new GestureDetector(_Context, new XScrollDetector(this, () => { return _IsFullScreen; }));
        }

        public void SetFullscreen(bool isFullScreen, int index)
        {
            // Only a change of state does anything; repeating the current state does not even
            // scroll to the new index.
            if (_IsFullScreen != isFullScreen)
            {
                _IsFullScreen = isFullScreen;

                if (_IsFullScreen == true)
                {
                    FullScreenIndex = index;
                }
                else
                {
                    FullScreenIndex = null;
                }

                // ApplyConfigurationChanges reads _IsFullScreen, so the flag must be set before
                // it; entering full screen makes the frame as wide as the screen.
                ApplyConfigurationChanges();
                RequestLayout();
                // ScrollTo posts its work, so the scroll runs from the message queue after the
                // layout request above.
                ScrollTo(index);
            }
        }

        #endregion
        
        private void RecalculateFragments()
        {
            // Derives every pixel size from display density and screen width; it is called from
            // Initialize and from ApplyConfigurationChanges.
            ViewConfiguration vc = ViewConfiguration.Get(Context);
            
            _Density = Resources.DisplayMetrics.Density;

            _LayoutBorder = (int)(10 * _Density); // Things like actions panel in Orders are attached to edges using a small border - set explicitly so it's independent from densities

            _FramePaddingWidth = (int)(5 * _Density);

            _SwipeMinDistance = vc.ScaledTouchSlop;
            _SwipeMinVelocity = vc.ScaledMinimumFlingVelocity;

            _XScrollMinDistance = (int)(10 * _Density);

            // Context must be an Activity; the whole display width is used, not this view's own
            // width.
            Point screenSize = new Point();
            ((Activity)Context).WindowManager.DefaultDisplay.GetSize(screenSize);
            _ScreenWidth = screenSize.X;

            int screenWidthDpi = (int)(_ScreenWidth / _Density);

            Trace.LogDebug("Width: " + _ScreenWidth + " - Density: " + _Density);

            if (MNActivityBase.IsLargeLayout(Context) || MNActivityBase.IsMultiWindowMode(Context))
            {
                // For example, 1280 px at density 2 is 640 dp, which gives 2 columns of 640 px
                // each.
                _VisibleFrameCount = GetRealVisibleFrameCount(screenWidthDpi);
                var me = _VisibleFrameCount; // Added for FULL-SCREEN
                _OnePageColumnSize = _ScreenWidth / me;

                // Full screen widens one column to the whole screen, but _VisibleFrameCount and
                // _OnePageColumnSize keep their multi-column values.
                if (_IsFullScreen == true)
                {
                    me = 1; // Added for FULL-SCREEN.
                }

                _FrameScrollOffset = 0;

                _FrameWidth = _ScreenWidth / me;

                // Rounds up so the columns cover the full width; 1000 / 3 = 333, and 999 < 1000
                // gives 334.
                if ((_FrameWidth * me) < _ScreenWidth)
                {
                    _FrameWidth = _FrameWidth + 1;
                }
            }
            else
            {
                // With phone, attach a 10 dpi rounded border which is used to hint the user there are more columns. The first / last column has a scroll offset
                // in order to attach this border and let us scroll onto it. The borders has numeric size 10 px hard coded, independent of device density.
                // Padding width is 5px between columns.

                _FrameScrollOffset = _LayoutBorder + _FramePaddingWidth;

                // Example at density 2 on a 720 px screen: border 20 and padding 10 give a frame
                // of 720 + 40 + 20 = 780 and an offset of 30, so column n scrolls to 780n + 30.
                _FrameWidth = _ScreenWidth - (2 * 0) + (2 * _LayoutBorder) + (2 * _FramePaddingWidth); // Divide by frame size to nearest integer so we scroll left and right with the same distance each swipe

                _VisibleFrameCount = 1;
                // On phones one page is one full frame.
                _OnePageColumnSize = _FrameWidth;
            }

            Trace.LogInfo("FragmentScrollView.recalculateFragments" +
                    " - VisibleFragments: " + _VisibleFrameCount +
                    ", Density: " + _Density +
                    ", ScreenWidth: " + _ScreenWidth + "=" + screenWidthDpi + "dp" +
                    ", FrameWidth: " + _FrameWidth + "=" + (int)(_FrameWidth / _Density) + "dp" +
                    ", SwipeMinDistance: " + _SwipeMinDistance +
                    ", SwipeMinVelocity: " + _SwipeMinVelocity +
                    ", XScrollMinDistance: " + _XScrollMinDistance);
        }

        /// <summary>
        /// Recomputes the count from the current screen width and ignores full-screen mode.
        /// </summary>
        public int GetRealVisibleFrameCount()
        {
            return GetRealVisibleFrameCount((int)(_ScreenWidth / _Density));
        }
        /// <summary>
        /// Thresholds are in dp; above 1360 dp, 1400 gives (1400 - 161) / 400 = 3 after truncation,
        /// plus 1, so 4 columns. From 960 to 1360 gives 3, from 561 to 959 gives 2, and anything
        /// else gives 1.
        /// </summary>
        private int GetRealVisibleFrameCount(float screenWidthDp)
        {
            if (screenWidthDp > 1360) // three wide columns + LHS and RHS menu columns + 1 pixel left margin on each ( > 10 inch tablet )
            {
                return Math.Max((int)((screenWidthDp - 160 - 1) / 400) + 1, 1);
            }

            if (screenWidthDp >= 960) // three columns with small menu ( > 7 inch tablet )
            {
                return 3;
            }

            if (screenWidthDp > 560) // two columns ( 5.3 inch not multiview and 6.5 inch multiview )
            {
                return 2;
            }

            return 1; // phone
        }

        #region private Methods
        /// <summary>
        /// Rounds ScrollX / frame width to the nearest column; _FrameWidth must be nonzero, which
        /// holds only after Initialize, or the integer division throws.
        /// </summary>
        private int GetFirstMainlyVisibleFragmentId()
        {
            return ((ScrollX + (GetFrameContainerWidth() / 2)) / GetFrameContainerWidth());
        }

        /// <summary>
        /// Truncates, giving the leftmost column with any part in view.
        /// </summary>
        private int GetFirstPartlyVisibleFragmentId()
        {
            return ScrollX / GetFrameContainerWidth();
        }

        /// <summary>
        /// With phone offset 30 and width 780, ScrollX 810 gives 810 % 780 = 30, which is aligned,
        /// so the result is false.
        /// </summary>
        private bool IsScrollingNeeded()
        {
            // Am I currently scrolled to visible fragment symmetrically (if I am this is a no and I should not be scrolling)
            return (ScrollX % GetFrameContainerWidth()) != _FrameScrollOffset;
        }

        /// <summary>
        /// Rightmost visible column: it adds (visible - 1) frame widths before converting. With 3
        /// visible, width 400 and ScrollX 800, (800 + 800) / 400 = 4, clamped to the last
        /// container.
        /// </summary>
        public int GetCurrentFrameId()
        {
            return GetFragmentIdForScrollX(ScrollX + ((_VisibleFrameCount - 1) * GetFrameContainerWidth()));
        }

        /// <summary>
        /// Inverse of GetFragmentIdForScrollX, plus the phone border offset.
        /// </summary>
        private int GetScrollXForFragment(int fragmentId)
        {
            return fragmentId * GetFrameContainerWidth() + _FrameScrollOffset;
        }

        /// <summary>
        /// Clamps to the last container index; with no containers it returns -1.
        /// </summary>
        private int GetFragmentIdForScrollX(int scrollX)
        {
            int frameId = scrollX / GetFrameContainerWidth();
            if (frameId >= GetFragmentContainerCount())
            {
                return GetFragmentContainerCount() - 1;
            }
            return frameId;
        }

        private int GetFrameContainerWidth()
        {
            return _FrameWidth;
        }

        #endregion

        /// <summary>
        /// Every event goes to the motion listener first. The non-short-circuit &amp; makes the
        /// detector see every event, which keeps its gesture state intact, and the event is
        /// intercepted only when both the base class and the detector want it.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (_MotionEventListener != null)
            {
                _MotionEventListener.OnMotionEvent(ev);
            }

            bool intercept1 = base.OnInterceptTouchEvent(ev);
            bool intercept2 = this.mXScrollDetector.OnTouchEvent(ev);

            return intercept1 & intercept2;
        }

        /// <summary>
        /// In full screen only the full-screen column with count 1 is reported, and base handling
        /// and indicator updates are skipped.
        /// </summary>
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            if (_IsFullScreen == true)
            {
                if (_MotionEventListener != null && FullScreenIndex != null)
                {
                    _MotionEventListener.OnScrollPositionChanged((int)FullScreenIndex, 1);
                }
                return;
            }

            base.OnScrollChanged(l, t, oldl, oldt);

            if (_CirclePageIndicator != null)
            {
                _CirclePageIndicator.SetCurrentItem2(GetFirstMainlyVisibleFragmentId());
            }

            // Listener updates here start only after the user has touched the view.
            if (_MotionEventListener != null && IsManual)
            {
                _MotionEventListener.OnScrollPositionChanged(GetFirstMainlyVisibleFragmentId(), GetVisibleFrameCount());
            }
        }

        /// <summary>
        /// Marks that the user has interacted; nothing in this class clears the flag again.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            IsManual = true;
            
            return base.OnTouchEvent(e);
        }

        #region public methods
        /// <summary>
        /// Keeps the child at index 0 and removes every child after it.
        /// </summary>
        public void RemoveFragments()
        {
            _FragementContainer.RemoveViews(1, _FragementContainer.ChildCount - 1);
        }

        public int GetFragmentContainerCount()
        {
            return _FragementContainer.ChildCount;
        }

        /// <summary>
        /// Appends a new FrameLayout column that is _FrameWidth wide, with padding on both sides.
        /// The id comes from GenerateViewId on API 17 and later, and otherwise is the new child's
        /// 1-based position.
        /// </summary>
        public ViewGroup GetNewContainer()
        {
            FrameLayout fragment_container = new FrameLayout(Context);
            if ((int)Build.VERSION.SdkInt >= 17)
            {
                fragment_container.Id = View.GenerateViewId();
            }
            else
            {
                fragment_container.Id = GetFragmentContainerCount() + 1;
            }

            // Scrolling with Left/Right Paddings/Margin: http://www.helloandroid.com/tutorials/scrolling-facebook-style-scrollgallery-google-android-developers
            // Fit #5: http://developer.android.com/guide/practices/ui_guidelines/fit_and_finish.html#layoutandmargins
            FrameLayout.LayoutParams frame_params = new FrameLayout.LayoutParams(_FrameWidth, FrameLayout.LayoutParams.MatchParent);

            fragment_container.SetPadding(_FramePaddingWidth, 0, _FramePaddingWidth, 0); // To achieve the above scroll effect
            fragment_container.LayoutParameters = frame_params;
            _FragementContainer.AddView(fragment_container);

            return fragment_container;
        }

        public void ScrollTo(int fragmentId, bool smoothScroll = false) // fragmentId = NEW FRAGMENT POS or GRID COLUMN INDEX
        {
            // The target is recorded before posting, so earlier queued calls for a different id
            // see the mismatch and return; repeated calls for the same id all run.
            _LastScrollToValue = fragmentId;

            Post(() =>
            {
                // abort scroll to if there is an other scroll to queued which will be executed anyway
                if (fragmentId != _LastScrollToValue)
                    return;

                // Computed when the callback runs, so sizes from a preceding RecalculateFragments
                // are used.
                int scrollX = GetScrollXForFragment(fragmentId);

                Trace.LogDebug("FragmentScrollView.scrollTo - fragmentId: " + fragmentId + " - scrollX: " + scrollX + "");

                if (smoothScroll)
                    SmoothScrollTo(scrollX, 0);
                else
                {
                    // To ensure recalculated layout etc. has completed 
					ScrollTo(scrollX, 0);

                    // After 100 ms the target is checked once more; if ScrollX did not reach it, a
                    // single extra ScrollTo is issued and nothing retries after that.
                    PostDelayed(new Action(() => {
                        // abort scroll to AGAIN if there is is an other scroll to queued which will be executed anyway
                        if (fragmentId != _LastScrollToValue)
                            return;

                        if (scrollX != ScrollX)
                        {
                            // try again
                            Trace.LogDebug("FragmentScrollView.scrollTo AGAIN - fragmentId: " + fragmentId + " - scroll to: " + scrollX + "");
                            ScrollTo(scrollX, 0); 
                        }
                        }), 100);
                }
            }
            );
        }

        /// <summary>
        /// fragmentId is a child position in the inner container.
        /// </summary>
        public void RemoveFragmentContainer(int fragmentId)
        {
            _FragementContainer.RemoveViewAt(fragmentId);
        }

        public void ApplyConfigurationChanges()
        {
            // Captured before the sizes change, because GetCurrentFrameId uses the old frame
            // width.
            int current_frame_position = GetCurrentFrameId();
            Trace.LogDebug("FragmentScrollView.applyConfigurationChanges - currentFrameId: " + GetCurrentFrameId());

            // Recalculate and get new variables for new configuration
            RecalculateFragments();

            // Apply new fragment frame view sizes
            var children = _FragementContainer.ChildCount;
            for (var i = 0; i < children; i++)
            {
                // This only changes the existing params' width and requests no layout;
                // SetFullscreen calls RequestLayout afterwards.
                _FragementContainer.GetChildAt(i).LayoutParameters.Width = _FrameWidth;
            }

            // Calculate scrollToFragment. Start with au\tomatically keeping left most fragment.
            // View.getWidth() is not calculated yet so we have to wait until we get it from on onSizeChanged
            _ScrollToFragmentId = current_frame_position - (_IsFullScreen == true ? 1 : _VisibleFrameCount) + 1; // When in fullscreen mode index must emain the same because circle indicator is shared

            // Example: the rightmost column was 4 and 2 are now visible, so 4 - 2 + 1 = 3 keeps
            // columns 3 and 4 in view, while full screen keeps 4. The clamp covers cases with
            // fewer columns than the visible count.
            if (_ScrollToFragmentId < 0)
            {
                _ScrollToFragmentId = 0;
            }

            // Update circle indicator
            if (_CirclePageIndicator != null)
            {
                // The indicator gets the new count before the current item.
                _CirclePageIndicator.SetVisiblePagesCount(GetVisibleFrameCount());
                _CirclePageIndicator.SetCurrentItem2(_ScrollToFragmentId);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            Trace.LogDebug("FragmentScrollView.onSizeChanged");

            base.OnSizeChanged(w, h, oldw, oldh);

            // Height-only changes keep the current column.
            if (w == oldw)
                return;

            var selectedId = -1;
            // A selected index from the callback takes precedence over the column saved by
            // ApplyConfigurationChanges.
            if (_GetSelectedIndex != null)
            {
                selectedId = _GetSelectedIndex();
                if (selectedId != -1)
                    ScrollTo(selectedId);
            }

            if (_ScrollToFragmentId != -1 && selectedId == -1)
                ScrollTo(_ScrollToFragmentId);
            
            // Always cleared, so a saved column is restored at most once.
            _ScrollToFragmentId = -1;
        }
        #endregion
        
        #region public methods Getters/Setters
        public int FrameWidth
        {
            get
            {
                return _FrameWidth;
            }
        }

        /// <summary>
        /// Frame width without border and padding on both sides; on the 720 px phone example, 780 -
        /// 40 - 20 = 720.
        /// </summary>
        public int GetVisibleFrameWidth()
        {
            return _FrameWidth - (2 * _LayoutBorder) - (2 * _FramePaddingWidth);
        }

        public int FramePaddingWidth
        {
            get
            {
                return _FramePaddingWidth;
            }
        }

        public int OnePageColumnSize
        {
            get
            {
                return _OnePageColumnSize;
            }
        }

        /// <summary>
        /// With true, full screen reports 1; otherwise the multi-column count is returned even in
        /// full screen.
        /// </summary>
        public int GetVisibleFrameCount(bool calculateWithFullScreen)
        {
            if (calculateWithFullScreen) // Needed for GridWidget
            {
                if (_IsFullScreen == false)
                {
                    return _VisibleFrameCount;
                }
                else
                {
                    return 1;
                }
            }

            return _VisibleFrameCount;
        }

        public int GetVisibleFrameCount()
        {
            return GetVisibleFrameCount(false);
        }
        #endregion


        #region XScrollDetector
        /// <summary>
        /// Gesture listener that reads and drives private state of the outer view; it is created in
        /// Initialize.
        /// </summary>
        private class XScrollDetector : GestureDetector.SimpleOnGestureListener
        {
            private FragmentScrollView _FragmentScrollView;

            /// <summary>
            /// Callback reporting full-screen mode; it is set to null on Dispose, and OnFling
            /// checks for that.
            /// </summary>
            private Func<bool> _IsInFullScreen;

            public XScrollDetector(FragmentScrollView fragmentScrollView, Func<bool> isInFullscreen)
            {
                this._FragmentScrollView = fragmentScrollView;
                _IsInFullScreen = isInFullscreen;
            }

            /// <summary>
            /// Claims a step that is mostly horizontal and larger than the threshold; distanceX is
            /// measured since the previous OnScroll call, not from the start of the gesture.
            /// </summary>
            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                if ((Math.Abs(distanceX) > Math.Abs(distanceY)) && Math.Abs(distanceX) > _FragmentScrollView._XScrollMinDistance)
                {
                    Trace.LogDebug("FragmentScrollView.onScroll: intercepted");
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// In full screen the fling is consumed without any scrolling.
            /// </summary>
            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                if (_IsInFullScreen != null)
                {
                    if (_IsInFullScreen() == true)
                    {
                        return true;
                    }
                }

                Trace.LogDebug("FragmentScrollView.onFling");
                if ((Math.Abs(velocityX) > Math.Abs(velocityY)) && Math.Abs(velocityX) > _FragmentScrollView._SwipeMinVelocity)
                {
                    // Negative velocityX means the finger moved left, so the content advances to
                    // the next column.
                    if (velocityX < 0)
                    {
                        Trace.LogDebug("FragmentScrollView.onFling: Fling to right...");

                        // The next column after the leftmost partly visible one, capped so the
                        // last page stays full; with 6 containers and 3 visible the cap is 3.
                        int newFragmentId = Math.Min(
                                _FragmentScrollView.GetFirstPartlyVisibleFragmentId() + 1,
                                _FragmentScrollView.GetFragmentContainerCount() - _FragmentScrollView._VisibleFrameCount);

                        int scrollToXValue = _FragmentScrollView.GetScrollXForFragment(newFragmentId);
                        // If the view is already there, control falls through to the base handler.
                        if (scrollToXValue != _FragmentScrollView.ScrollX)
                        {
                            if (_FragmentScrollView._CirclePageIndicator != null)
                            {
                                _FragmentScrollView._CirclePageIndicator.SetCurrentItem2(newFragmentId);
                            }

                            if (_FragmentScrollView._MotionEventListener != null)
                            {
                                _FragmentScrollView._MotionEventListener.OnScrollPositionChanged(newFragmentId, _FragmentScrollView.GetVisibleFrameCount());
                            }
                            Trace.LogDebug("FragmentScrollView.onFling: Scrolling right...");
                            _FragmentScrollView.SmoothScrollTo(scrollToXValue, 0);
                            return true;
                        }
                    }
                    else
                    {
                        Trace.LogDebug("FragmentScrollView.onFling: Fling to left...");

                        // When exactly aligned, the target is one column back; otherwise it snaps
                        // to the leftmost partly visible column, floored at 0. With width 400 and
                        // offset 0, ScrollX 800 goes to 1, while ScrollX 850 goes to 2, which is
                        // 800.
                        int newFragmentId = Math.Max(
                            _FragmentScrollView.GetFirstPartlyVisibleFragmentId() - (_FragmentScrollView.IsScrollingNeeded() == false ? 1 : 0), 0);

                        int scrollToXValue = _FragmentScrollView.GetScrollXForFragment(newFragmentId);
                        if (scrollToXValue != _FragmentScrollView.ScrollX)
                        {
                            if (_FragmentScrollView._CirclePageIndicator != null)
                            {
                                _FragmentScrollView._CirclePageIndicator.SetCurrentItem2(newFragmentId);
                            }

                            Trace.LogDebug("FragmentScrollView.onFling: Scrolling left...");
                            _FragmentScrollView.SmoothScrollTo(scrollToXValue, 0);
                            return true;
                        }
                    }
                }

                // Flings that are not handled above go to the base listener.
                return base.OnFling(e1, e2, velocityX, velocityY);
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                _IsInFullScreen = null;
            }
        }
        #endregion

        /// <summary>
        /// If we have a motion event listener register it here. It will receive all motion events.
        /// </summary>
        /// <param name="listener"></param>
        public void SetMotionEventListener(IMotionEventListener listener)
        {
            _MotionEventListener = listener;
        }

        public void SetCirclePageIndicator(CirclePageIndicator indicator)
        {
            _CirclePageIndicator = indicator;
        }

        /// <summary>
        /// Every key except Back is reported as consumed and never reaches the base class or the
        /// children.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode != Keycode.Back)
            {
                return true;
            }
            return base.DispatchKeyEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Drops the selected-index callback on disposal.
            _GetSelectedIndex = null;
        }
    }
}
