// Stand-in for the input side of Android.Views (part of Mono.Android): key and motion events, key codes, gesture
// detection, action modes and menus, the soft keyboard (InputMethodManager) and view animations.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    [Flags]
    public enum MetaKeyStates { None = 0, ShiftOn = 1, AltOn = 2, CtrlOn = 4096, ShiftLeftOn = 64 }

    public enum Keycode
    {
        Unknown = 0, SoftLeft = 1, SoftRight = 2, Home = 3, Back = 4, Call = 5, Endcall = 6,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
        VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Clear = 28,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41, N = 42, O = 43, P = 44,
        Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
        Comma = 55, Period = 56, AltLeft = 57, AltRight = 58, ShiftLeft = 59, ShiftRight = 60, Tab = 61, Space = 62, Sym = 63,
        Explorer = 64, Envelope = 65, Enter = 66, Del = 67, Grave = 68, Minus = 69, Equals = 70, LeftBracket = 71, RightBracket = 72,
        Backslash = 73, Semicolon = 74, Apostrophe = 75, Slash = 76, At = 77, Num = 78, Headsethook = 79, Focus = 80, Plus = 81,
        Menu = 82, Notification = 83, Search = 84, PageUp = 92, PageDown = 93, Escape = 111, ForwardDel = 112, CtrlLeft = 113, CtrlRight = 114,
        MoveHome = 122, MoveEnd = 123, Insert = 124, F1 = 131, F2 = 132, F3 = 133, F4 = 134, F5 = 135, F6 = 136, F7 = 137, F8 = 138, F9 = 139,
        F10 = 140, F11 = 141, F12 = 142, NumpadEnter = 160, ButtonL1 = 102, ButtonR1 = 103,
    }

    /// <summary>A key press or release; its character is the one the key gives on a US keyboard (Shift held or not).</summary>
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState)
            : this(action, code) { DownTime = downTime; EventTime = eventTime; RepeatCount = repeat; MetaState = metaState; }
        /// <summary>A KeyEventActions.Multiple event carrying a string of characters (as a keyboard wedge can send).</summary>
        public KeyEvent(long time, string characters, int deviceId, int flags) : this(KeyEventActions.Multiple, Keycode.Unknown) { Characters = characters; DeviceId = deviceId; }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        public int RepeatCount { get; }
        public MetaKeyStates MetaState { get; }
        public string Characters { get; }
        public int DeviceId { get; set; }
        public int ScanCode { get; set; }
        public bool IsShiftPressed => (MetaState & MetaKeyStates.ShiftOn) != 0;
        public bool IsCtrlPressed => (MetaState & MetaKeyStates.CtrlOn) != 0;
        public bool IsAltPressed => (MetaState & MetaKeyStates.AltOn) != 0;
        public int UnicodeChar => GetUnicodeChar(MetaState);
        public char DisplayLabel => char.ToUpperInvariant((char)GetUnicodeChar(MetaKeyStates.None));
        public int Number => KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9 ? '0' + (KeyCode - Keycode.Num0) : 0;

        static readonly Dictionary<Keycode, string> symbols = new Dictionary<Keycode, string>
        {
            { Keycode.Space, "  " }, { Keycode.Comma, ",<" }, { Keycode.Period, ".>" }, { Keycode.Minus, "-_" }, { Keycode.Equals, "=+" },
            { Keycode.LeftBracket, "[{" }, { Keycode.RightBracket, "]}" }, { Keycode.Backslash, "\\|" }, { Keycode.Semicolon, ";:" },
            { Keycode.Apostrophe, "'\"" }, { Keycode.Slash, "/?" }, { Keycode.Grave, "`~" }, { Keycode.At, "@@" }, { Keycode.Plus, "++" },
            { Keycode.Star, "**" }, { Keycode.Pound, "##" }, { Keycode.Tab, "\t\t" }, { Keycode.Enter, "\n\n" },
        };

        public int GetUnicodeChar(MetaKeyStates metaState)
        {
            bool shift = (metaState & (MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn)) != 0;
            if (KeyCode >= Keycode.A && KeyCode <= Keycode.Z)
                return (shift ? 'A' : 'a') + (KeyCode - Keycode.A);
            if (KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9)
                return shift ? ")!@#$%^&*("[KeyCode - Keycode.Num0] : '0' + (KeyCode - Keycode.Num0);
            return symbols.TryGetValue(KeyCode, out string s) ? s[shift ? 1 : 0] : 0;
        }

        public int GetUnicodeChar(int metaState) => GetUnicodeChar((MetaKeyStates)metaState);

        public static bool IsModifierKey(Keycode keyCode) =>
            keyCode == Keycode.ShiftLeft || keyCode == Keycode.ShiftRight || keyCode == Keycode.AltLeft || keyCode == Keycode.AltRight || keyCode == Keycode.CtrlLeft || keyCode == Keycode.CtrlRight;
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 255 }

    public class MotionEvent : Java.Lang.Object
    {
        /// <summary>
        /// RawX and RawY equal X and Y here; on Android they are screen coordinates and differ from
        /// the view-relative X and Y.
        /// </summary>
        MotionEvent(MotionEventActions action, float x, float y, long downTime, long eventTime) { Action = action; X = x; Y = y; RawX = x; RawY = y; DownTime = downTime; EventTime = eventTime; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y, downTime, eventTime);

        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public float X { get; }
        public float Y { get; }
        public float RawX { get; }
        public float RawY { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        /// <summary>
        /// Only one pointer exists: the pointer index is ignored, ids are always 0 and Recycle does
        /// nothing.
        /// </summary>
        public int PointerCount => 1;
        public float GetX() => X;
        public float GetY() => Y;
        public float GetX(int pointerIndex) => X;
        public float GetY(int pointerIndex) => Y;
        public int GetPointerId(int pointerIndex) => 0;
        public void SetAction(MotionEventActions action) => Action = action;
        public void Recycle() { }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
        public int ScaledTouchSlop => (int)(8 * Android.Content.Res.Resources.Metrics.Density);
        public int ScaledPagingTouchSlop => ScaledTouchSlop * 2;
        public int ScaledMinimumFlingVelocity => (int)(50 * Android.Content.Res.Resources.Metrics.Density);
        public int ScaledMaximumFlingVelocity => (int)(8000 * Android.Content.Res.Resources.Metrics.Density);
        public static int LongPressTimeout => 500;
        public static int TapTimeout => 100;
    }

    /// <summary>Turns a Down ... Move ... Up sequence into OnDown, OnScroll and OnFling/OnSingleTapUp calls of its listener.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down, last;

        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }
        public GestureDetector(IOnGestureListener listener) { this.listener = listener; }

        /// <summary>
        /// No timers run, so OnShowPress and OnLongPress are never called, unlike Android; OnScroll
        /// runs on every Move with no touch-slop check, and any other action, a second pointer's
        /// PointerDown included, drops the gesture.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    down = last = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    if (down == null)
                        return false;
                    bool scrolled = listener.OnScroll(down, e, last.X - e.X, last.Y - e.Y);
                    last = e;
                    return scrolled;
                case MotionEventActions.Up:
                    if (down == null)
                        return false;
                    bool handled;
                    // Velocity is averaged over the whole gesture in pixels per second, not read
                    // from recent motion as on Android: Down at 0 ms and Up 300 px away at 150 ms
                    // give dt 0.15 s and vx 2000. Moves under 8 px on both axes count as a tap;
                    // otherwise OnFling runs with no minimum velocity.
                    float dt = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
                    float vx = (e.X - down.X) / dt, vy = (e.Y - down.Y) / dt;
                    if (Math.Abs(e.X - down.X) < 8 && Math.Abs(e.Y - down.Y) < 8)
                        handled = listener.OnSingleTapUp(e);
                    else
                        handled = listener.OnFling(down, e, vx, vy);
                    down = null;
                    return handled;
                default:
                    down = null;
                    return false;
            }
        }

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }

    public class ActionMode : Java.Lang.Object
    {
        public interface ICallback : IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }

        /// <summary>
        /// Finish does nothing here; on Android it closes the mode and calls the callback's
        /// OnDestroyActionMode.
        /// </summary>
        public void Finish() { }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        IMenuItem FindItem(int id);
        void Clear();
        int Size();
        IMenuItem GetItem(int index);
        void RemoveItem(int id);
    }

    /// <summary>A menu's items (what an action mode or options menu shows).</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> items = new List<MenuItem>();
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        /// <summary>
        /// groupId and order are ignored, so items stay in the order they were added, where Android
        /// sorts them by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem(itemId, new Java.Lang.String(title)); items.Add(i); return i; }
        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) { var i = new MenuItem(itemId, title); items.Add(i); return i; }
        public IMenuItem FindItem(int id) => items.Find(i => i.ItemId == id);
        public void Clear() => items.Clear();
        public int Size() => items.Count;
        public IMenuItem GetItem(int index) => items[index];
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, Java.Lang.ICharSequence title) { ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public Java.Lang.ICharSequence TitleFormatted { get; }
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7, ImeMaskAction = 255, ImeFlagNoExtractUi = 0x10000000 }

    /// <summary>The soft keyboard: only whether it is shown is kept.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsKeyboardShown { get; private set; }
        /// <summary>
        /// Here this only mirrors IsKeyboardShown, whereas Android's IsActive reports whether a
        /// view is the input method's target.
        /// </summary>
        public bool IsActive => IsKeyboardShown;
        /// <summary>
        /// The token and flags are ignored: even ImplicitOnly hides a keyboard that was shown
        /// explicitly, which Android does not do.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { bool was = IsKeyboardShown; IsKeyboardShown = false; return was; }
        public bool HideSoftInputFromWindow(View.IBinder windowToken, HideSoftInputFlags flags) => HideSoftInputFromWindow((IBinder)null, flags);
        public bool ShowSoftInput(View view, ShowFlags flags) { IsKeyboardShown = true; return true; }
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsKeyboardShown = !IsKeyboardShown;
        public interface IBinder { }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public int RepeatCount { get; set; }
        public IInterpolator Interpolator { get; set; }
    }

    public interface IInterpolator : IJavaObject
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { FromDegrees = fromDegrees; ToDegrees = toDegrees; }
        public float FromDegrees { get; }
        public float ToDegrees { get; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }

    public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }
}

namespace Java.Lang
{
    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        readonly System.Action action;
        public Runnable(System.Action action) { this.action = action; }
        public void Run() => action();
    }
}
