// Stand-in for Android.Views (part of Mono.Android): View and ViewGroup keep their state (id, text, visibility, children,
// layout parameters, listeners) so that the code driving them works; LayoutInflater builds views from the app's layout
// XML (Resources/layout); key and touch events are delivered through the view's listeners; Window holds the content view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17,
        Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112, Fill = 119, ClipHorizontal = 8, ClipVertical = 128,
    }

    public enum DescendantFocusability { BeforeDescendants = 0x20000, AfterDescendants = 0x40000, BlockDescendants = 0x60000 }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2, StateAlwaysHidden = 3, AdjustNothing = 48, AdjustUnspecified = 0 }

    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2 }

    public enum LayoutDirection { Ltr = 0, Rtl = 1, Inherit = 2, Locale = 3 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128, Secure = 8192, Fullscreen = 1024 }

    [Register("android/view/View", DoNotGenerateAcw = true)]
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        static int lastGeneratedId;

        /// <summary>A new id for a view made in code (Android counts up from 1, below the ids aapt gives).</summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref lastGeneratedId);

        ViewStates visibility = ViewStates.Visible;
        readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();

        public View(Context context) { Context = context; }
        /// <summary>
        /// The attribute set is ignored here, so no XML attribute or style reaches the view, unlike
        /// Android, whose constructor reads them.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public virtual int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual ViewStates Visibility { get => visibility; set => visibility = value; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; private set; }
        public bool HasFocus => IsFocused;
        public bool Selected { get; set; }
        public bool HorizontalFadingEdgeEnabled { get; set; }
        public bool VerticalFadingEdgeEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public bool Activated { get; set; }
        public bool Pressed { get; set; }
        public float Alpha { get; set; } = 1f;
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float Elevation { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public float GetX() => Left + TranslationX;
        public float GetY() => Top + TranslationY;
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public string ContentDescription { get; set; }
        public Drawable Background { get; set; }
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MinimumHeight { get; set; }
        public int MinimumWidth { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public LayoutDirection LayoutDirection { get; set; }
        /// <summary>
        /// Gives the layout's width when it is positive, else the measured width; Android gives
        /// right minus left from the last layout pass, so Layout() here moves the view without
        /// changing Width.
        /// </summary>
        public virtual int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : MeasuredWidth;
        public virtual int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : MeasuredHeight;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.System;
        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }
        public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View p) || p.IsShown);
        public bool IsAttachedToWindow => RootView is Window.DecorViewGroup;
        public int[] DrawableState => new[] { Pressed ? Android.Resource.Attribute.StatePressed : 0, Selected ? Android.Resource.Attribute.StateSelected : 0, Enabled ? Android.Resource.Attribute.StateEnabled : 0 }.Where(s => s != 0).ToArray();

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;
        public event EventHandler ViewAttachedToWindow;

        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;
        IOnTouchListener touchListener;
        IOnKeyListener keyListener;

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
        public bool HasOnClickListeners => clickListener != null || Click != null;
        public void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; LongClickable = true; }
        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

        /// <summary>A click on the view (as the user's tap): listener and Click handlers run; false if none.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view returns false here, unlike Android, whose performClick calls the
            // listener whether or not the view is enabled.
            if (!Enabled)
                return false;
            bool handled = false;
            if (clickListener != null) { clickListener.OnClick(this); handled = true; }
            if (Click != null) { Click(this, EventArgs.Empty); handled = true; }
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            if (longClickListener != null && longClickListener.OnLongClick(this))
                return true;
            var e = new LongClickEventArgs(true);
            if (LongClick == null)
                return false;
            LongClick(this, e);
            return e.Handled;
        }

        /// <summary>Delivers a touch event: the touch listener and Touch handlers first, then OnTouchEvent; a tap (Up) clicks.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (touchListener != null && touchListener.OnTouch(this, e))
                return true;
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Any Up event clicks a clickable view here, with no Down needed; Android clicks only
            // when the press began on the view and the view is enabled.
            if (e.Action == MotionEventActions.Up && (Clickable || Click != null))
                return PerformClick();
            return Clickable;
        }

        /// <summary>Delivers a key event: the key listener and KeyPress handlers, then OnKeyDown/OnKeyUp.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (keyListener != null && keyListener.OnKey(this, e.KeyCode, e))
                return true;
            if (KeyPress != null)
            {
                var args = new KeyEventArgs(true, e.KeyCode, e);
                KeyPress(this, args);
                if (args.Handled)
                    return true;
            }
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        public bool RequestFocus()
        {
            // Visibility and Enabled are not checked, so a hidden or disabled view can take focus
            // here, unlike Android.
            if (!Focusable && !(this is Android.Widget.EditText))
                return false;
            (RootView.FindFocus())?.SetFocused(false);
            SetFocused(true);
            return true;
        }

        public void ClearFocus() => SetFocused(false);

        void SetFocused(bool focused)
        {
            if (IsFocused == focused)
                return;
            IsFocused = focused;
            OnFocusChanged(focused, FocusSearchDirection.Forward, null);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, focused));
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect) { }

        public virtual View FindFocus() => IsFocused ? this : null;

        public virtual View FindViewById(int id) => id == Id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public virtual View FindViewWithTag(Java.Lang.Object tag) => Equals(Tag, tag) ? this : null;

        public void SetTag(int key, Java.Lang.Object tag) => tags[key] = tag;
        public Java.Lang.Object GetTag(int key) => tags.TryGetValue(key, out var t) ? t : null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = Context.Resources.GetDrawable(resid);
        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundDrawable(Drawable background) => Background = background;
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
        public void Layout(int l, int t, int r, int b) { Left = l; Top = t; OnLayout(true, l, t, r, b); LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b)); }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void Draw(Canvas canvas) => OnDraw(canvas);
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }
        /// <summary>
        /// These do nothing: no draw or layout pass follows, so sizes change only through explicit
        /// Measure and Layout calls.
        /// </summary>
        public void Invalidate() { }
        public void PostInvalidate() { }
        public void RequestLayout() { }
        public void ForceLayout() { }
        public bool Post(Action action) { Android.App.ActivityHost.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler().PostDelayed(action, delayMillis);
        public void ScrollTo(int x, int y) { int ox = ScrollX, oy = ScrollY; ScrollX = x; ScrollY = y; ScrollChange?.Invoke(this, new ScrollChangeEventArgs(x, y, ox, oy)); }
        public void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);
        /// <summary>
        /// Only this view's own Left/Top plus translation are written; Android adds every
        /// ancestor's offset and the window's position, so a nested view gets a parent-relative
        /// spot here.
        /// </summary>
        public void GetLocationOnScreen(int[] location) { location[0] = (int)GetX(); location[1] = (int)GetY(); }
        public void GetLocationInWindow(int[] location) => GetLocationOnScreen(location);
        /// <summary>
        /// The rectangle is neither offset nor clipped by ancestors, unlike Android, and the result
        /// is true whenever the view is shown, even at zero size.
        /// </summary>
        public bool GetGlobalVisibleRect(Rect r) { r.Set((int)GetX(), (int)GetY(), (int)GetX() + Width, (int)GetY() + Height); return IsShown; }
        public void GetHitRect(Rect outRect) => GetGlobalVisibleRect(outRect);
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public void StartAnimation(Android.Views.Animations.Animation animation) { }
        public void ClearAnimation() { }
        public void SetLayerType(LayerType layerType, Paint paint) { }
        public void SetWillNotDraw(bool willNotDraw) { }
        public void BringToFront() { }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        /// <summary>
        /// Always null here, while Android gives a token once the view is attached to a window.
        /// </summary>
        public IBinder WindowToken => null;
        public interface IBinder { }
        internal void RaiseAttached() => ViewAttachedToWindow?.Invoke(this, EventArgs.Empty);

        /// <summary>The view as text (its kind, id name, text and state), for reading a run.</summary>
        public virtual string Describe() => GetType().Name + IdName;

        protected string IdName
        {
            get
            {
                string name = Id == NoId ? null : Android.Content.Res.ResourceTable.NameOf(Id);
                return name == null ? "" : " #" + name.Substring(name.IndexOf('/') + 1);
            }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));
        }

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public interface IOnKeyListener : IJavaObject { bool OnKey(View v, Keycode keyCode, KeyEvent e); }

        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs { public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool handled, bool hasFocus) { Handled = handled; HasFocus = hasFocus; } public bool Handled { get; set; } public bool HasFocus { get; } }
        public class KeyEventArgs : EventArgs { public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; } public bool Handled { get; set; } public Keycode KeyCode { get; } public KeyEvent Event { get; } }
        public class ScrollChangeEventArgs : EventArgs { public ScrollChangeEventArgs(int x, int y, int oldX, int oldY) { ScrollX = x; ScrollY = y; OldScrollX = oldX; OldScrollY = oldY; } public int ScrollX { get; } public int ScrollY { get; } public int OldScrollX { get; } public int OldScrollY { get; } }
        public class LayoutChangeEventArgs : EventArgs { public LayoutChangeEventArgs(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; } public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; } }
    }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public enum FocusSearchDirection { Backward = 1, Forward = 2, Left = 17, Up = 33, Right = 66, Down = 130 }

    public interface IViewParent : IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
        internal void RaiseGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator Rotation(float value) { view.Rotation = value; return this; }
        public ViewPropertyAnimator TranslationX(float value) { view.TranslationX = value; return this; }
        public ViewPropertyAnimator TranslationY(float value) { view.TranslationY = value; return this; }
        public ViewPropertyAnimator ScaleX(float value) { view.ScaleX = value; return this; }
        public ViewPropertyAnimator ScaleY(float value) { view.ScaleY = value; return this; }
        /// <summary>
        /// Duration is ignored and each property was already set when its method ran, so values
        /// jump at once rather than animate; Start does nothing.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        /// <summary>
        /// The end action runs at once, before Start, unlike Android, which runs it when the
        /// animation ends.
        /// </summary>
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { runnable.Run(); return this; }
        public void Start() { }
    }

    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public DescendantFocusability DescendantFocusability { get; set; }
        public bool ClipChildren { get; set; } = true;
        public bool ClipToPadding { get; set; } = true;
        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params ?? child.LayoutParameters ?? GenerateDefaultLayoutParams();
            child.Parent = this;
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        /// <summary>A child's layout parameters as this kind of group keeps them (the inflater gives each child its parent's kind).</summary>
        protected internal virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
                ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, view));
            }
        }

        public void RemoveViewAt(int index) => RemoveView(children[index]);
        public void RemoveViews(int start, int count) { foreach (View v in children.GetRange(start, count)) RemoveView(v); }
        public virtual void RemoveAllViews() { foreach (View v in children.ToList()) RemoveView(v); }
        public void RemoveAllViewsInLayout() => RemoveAllViews();

        public override View FindViewById(int id)
        {
            if (id == Id)
                return this;
            foreach (View child in children)
            {
                View found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public override View FindViewWithTag(Java.Lang.Object tag) => base.FindViewWithTag(tag) ?? children.Select(c => c.FindViewWithTag(tag)).FirstOrDefault(v => v != null);

        public override View FindFocus() => base.FindFocus() ?? children.Select(c => c.FindFocus()).FirstOrDefault(v => v != null);

        /// <summary>
        /// Touches never reach children: a touch not intercepted goes to this group's own listeners
        /// and OnTouchEvent, while Android first hands it to the child under the touch point.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e) => OnInterceptTouchEvent(e) ? OnTouchEvent(e) : base.DispatchTouchEvent(e);
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            View focused = children.Select(c => c.FindFocus() != null ? c : null).FirstOrDefault(c => c != null);
            return (focused != null && focused.DispatchKeyEvent(e)) || base.DispatchKeyEvent(e);
        }

        public override string Describe() => base.Describe();

        public class ChildViewAddedEventArgs : EventArgs { public ChildViewAddedEventArgs(View parent, View child) { Parent = parent; Child = child; } public View Parent { get; } public View Child { get; } }
        public class ChildViewRemovedEventArgs : EventArgs { public ChildViewRemovedEventArgs(View parent, View child) { Parent = parent; Child = child; } public View Parent { get; } public View Child { get; } }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                    SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }

            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();

        public class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams() : base(MatchParent, MatchParent) { }
            public WindowManagerFlags Flags { get; set; }
            public SoftInput SoftInputMode { get; set; }
        }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Rotation comes from screen shape alone (wider than tall gives Rotation90), while Android
        /// reports the turn from the device's natural orientation.
        /// </summary>
        public SurfaceOrientation Rotation => Android.Content.Res.Resources.Metrics.WidthPixels > Android.Content.Res.Resources.Metrics.HeightPixels ? SurfaceOrientation.Rotation90 : SurfaceOrientation.Rotation0;
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.CopyFrom(Android.Content.Res.Resources.Metrics);
        /// <summary>
        /// Same as GetMetrics here; Android's real metrics include the areas taken by system bars.
        /// </summary>
        public void GetRealMetrics(DisplayMetrics outMetrics) => GetMetrics(outMetrics);
        public void GetSize(Android.Graphics.Point outSize) { outSize.X = Android.Content.Res.Resources.Metrics.WidthPixels; outSize.Y = Android.Content.Res.Resources.Metrics.HeightPixels; }
        public int Width => Android.Content.Res.Resources.Metrics.WidthPixels;
        public int Height => Android.Content.Res.Resources.Metrics.HeightPixels;
    }

    /// <summary>An activity's window: its decor view holds the content view.</summary>
    public class Window : Java.Lang.Object
    {
        internal sealed class DecorViewGroup : Android.Widget.FrameLayout
        {
            public DecorViewGroup(Context context) : base(context) { }
        }

        readonly DecorViewGroup decor;

        internal Window(Context context) { decor = new DecorViewGroup(context); Attributes = new WindowManager.LayoutParams(); }

        public View DecorView => decor;
        public View ContentView => decor.ChildCount > 0 ? decor.GetChildAt(0) : null;
        public WindowManager.LayoutParams Attributes { get; set; }
        public View CurrentFocus => decor.FindFocus();

        internal void SetContentView(View view)
        {
            decor.RemoveAllViews();
            decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public Color StatusBarColor { get; private set; }
        public void SetBackgroundDrawable(Drawable drawable) => decor.Background = drawable;
        public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
    }

    /// <summary>Builds views from layout XML: each element names a widget class (Android.Widget, Android.Views or a full
    /// class name); android:id="@+id/x" gives the id the Resource class holds; text, visibility, orientation and
    /// layout_width/height are read.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XElement element = XDocument.Parse(Android.Content.Res.ResourceTable.Layout(resource)).Root;
            View view = Build(element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Build(XElement element)
        {
            string name = element.Name.LocalName;
            // A merge root becomes a FrameLayout holding its children, unlike Android, which adds
            // merge children straight to the root and throws when there is no root to attach to.
            if (name == "merge")
                name = "FrameLayout";
            View view = Create(name);
            // Every view gets margin layout params from its width and height even with no root,
            // and margin attributes are not read; Android leaves a rootless top view without
            // params.
            ViewGroup.LayoutParams lp = new ViewGroup.MarginLayoutParams(Size(Attr(element, "layout_width")), Size(Attr(element, "layout_height")));
            view.LayoutParameters = lp;
            string id = Attr(element, "id");
            if (id != null)
                view.Id = Android.Content.Res.ResourceTable.Identifier(id.Substring(id.IndexOf('/') + 1), "id");
            string visibility = Attr(element, "visibility");
            if (visibility != null)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            string text = Attr(element, "text");
            if (text != null && view is Android.Widget.TextView tv)
                tv.Text = text.StartsWith("@string/") ? Context.Resources.GetString(Android.Content.Res.ResourceTable.Identifier(text.Substring(8), "string")) : text;
            string hint = Attr(element, "hint");
            if (hint != null && view is Android.Widget.TextView hv)
                hv.Hint = hint;
            string orientation = Attr(element, "orientation");
            if (orientation != null && view is Android.Widget.LinearLayout ll)
                ll.Orientation = orientation == "vertical" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            if (view is ViewGroup group)
                foreach (XElement child in element.Elements())
                {
                    View childView = Build(child);
                    group.AddView(childView, group.GenerateLayoutParams(childView.LayoutParameters));
                }
            return view;
        }

        static string Attr(XElement element, string name) => (string)element.Attribute(XName.Get(name, AndroidNs));

        static int Size(string value)
        {
            if (value == null || value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            string number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            float size = float.Parse(number, System.Globalization.CultureInfo.InvariantCulture);
            // Every unit but px is scaled by Density, so sp ignores font scale and pt, in and mm
            // are treated as dp, unlike Android; "16dp" with Density 2 gives 32.
            return (int)Math.Round(value.EndsWith("px") ? size : size * Android.Content.Res.Resources.Metrics.Density);
        }

        View Create(string name)
        {
            Type type = null;
            foreach (string candidate in name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name })
            {
                // The lookup ignores case, so a tag such as textview still finds TextView, where
                // Android's class names are case-sensitive.
                type = Type.GetType(candidate) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(candidate, false, true)).FirstOrDefault(t => t != null);
                if (type != null)
                    break;
            }
            if (type == null)
                throw new InflateException("Error inflating class " + name);
            // Only the (Context) constructor is called, so no attributes reach the view, unlike
            // Android, which calls the (Context, AttributeSet) one.
            return (View)Activator.CreateInstance(type, Context);
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
}
