// Stand-in for Android.Widget (part of Mono.Android): the widgets keep their state (text, checked, children, adapter,
// listeners) so that the code driving them works; Toast keeps the toasts shown, so that a run can read them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class Toast : Java.Lang.Object
    {
        /// <summary>The toasts shown so far (text), newest last.</summary>
        public static readonly List<string> Shown = new List<string>();

        Toast(Context context, string text, ToastLength duration) { Context = context; Text = text; Duration = duration; }

        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }
        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(context, text?.ToString(), duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.Resources.GetString(resId), duration);

        public void SetText(string text) => Text = text;
        /// <summary>
        /// Gravity and offsets are ignored here, unlike Android, where they place the toast on
        /// screen.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() { lock (Shown) Shown.Add(Text); Console.WriteLine("toast: " + Text); }
        /// <summary>
        /// Does nothing in this stub; on Android it hides a toast that is showing.
        /// </summary>
        public void Cancel() { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool MeasureAllChildren { get; set; }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }
        public float WeightSum { get; set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
        public GravityFlags Gravity { get; set; }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public void AddRule(LayoutRules verb) => rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => rules[verb] = subject;
        }
    }

    public enum LayoutRules { AlignParentTop = 10, AlignParentBottom = 12, AlignParentLeft = 9, AlignParentRight = 11, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, Below = 3, Above = 2, RightOf = 1, LeftOf = 0 }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool FillViewport { get; set; }
        /// <summary>
        /// Jumps to the position at once here; Android animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        /// <summary>
        /// Never scrolls in this stub and always returns true; Android's FullScroll scrolls to the
        /// top or bottom edge.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        public bool FullScroll(FocusSearchDirection direction) => true;
        public bool SmoothScrollingEnabled { get; set; } = true;
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
    }

    public class GridLayout : ViewGroup
    {
        public const int Undefined = int.MinValue;
        public static readonly Alignment Fill = new Alignment("FILL");
        public static readonly Alignment Center = new Alignment("CENTER");
        public static readonly Alignment Start = new Alignment("START");

        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
        public bool UseDefaultMargins { get; set; }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        public class Alignment : Java.Lang.Object
        {
            internal Alignment(string name) { Name = name; }
            public string Name { get; }
        }

        public class Spec : Java.Lang.Object
        {
            internal Spec(int start, int size, Alignment alignment, float weight) { Start = start; Size = size; Alignment = alignment; Weight = weight; }
            public int Start { get; }
            public int Size { get; }
            public Alignment Alignment { get; }
            public float Weight { get; }
        }

        public static Spec InvokeSpec(int start) => new Spec(start, 1, null, 0);
        public static Spec InvokeSpec(int start, int size) => new Spec(start, size, null, 0);
        public static Spec InvokeSpec(int start, float weight) => new Spec(start, 1, null, weight);
        public static Spec InvokeSpec(int start, Alignment alignment) => new Spec(start, 1, alignment, 0);
        public static Spec InvokeSpec(int start, int size, Alignment alignment) => new Spec(start, size, alignment, 0);
        public static Spec InvokeSpec(int start, int size, float weight) => new Spec(start, size, null, weight);
        public static Spec InvokeSpec(int start, Alignment alignment, float weight) => new Spec(start, 1, alignment, weight);
        public static Spec InvokeSpec(int start, int size, Alignment alignment, float weight) => new Spec(start, size, alignment, weight);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams() : base(WrapContent, WrapContent) { }
            public LayoutParams(Spec rowSpec, Spec columnSpec) : base(WrapContent, WrapContent) { RowSpec = rowSpec; ColumnSpec = columnSpec; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public Spec RowSpec { get; set; }
            public Spec ColumnSpec { get; set; }
            public void SetGravity(GravityFlags gravity) => Gravity = gravity;
            public GravityFlags Gravity { get; set; }
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        /// <summary>
        /// Both column settings are ignored in this stub; on Android they let columns stretch or
        /// shrink to fit the table width.
        /// </summary>
        public void SetColumnStretchable(int columnIndex, bool isStretchable) { }
        public void SetColumnShrinkable(int columnIndex, bool isShrinkable) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : View
    {
        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        string text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string Text
        {
            get => text;
            set
            {
                string before = text;
                text = value ?? "";
                if (before != text)
                {
                    // BeforeTextChanged is raised after the new text is stored, so a handler
                    // reading Text sees the new value; Android calls it before the text is
                    // replaced.
                    BeforeTextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(before, 0, before.Length, text.Length));
                    TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
                    AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(text));
                }
            }
        }

        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public float TextSize { get; set; } = 14f * Android.Content.Res.Resources.Metrics.ScaledDensity;
        public Typeface Typeface { get; set; }
        public GravityFlags Gravity { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        /// <summary>
        /// Counts only '\n' breaks with no wrapping, so a long single line gives 1; Android counts
        /// laid-out lines and gives 0 before layout.
        /// </summary>
        public int LineCount => Text.Split('\n').Length;
        public bool SingleLine { get; private set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }
        public Android.Text.IInputFilter[] GetFilters() => filters;
        public void SetFilters(Android.Text.IInputFilter[] filters) => this.filters = filters ?? new Android.Text.IInputFilter[0];
        Android.Text.IInputFilter[] filters = new Android.Text.IInputFilter[0];
        public bool TextIsSelectable { get; private set; }
        public ActionMode.ICallback CustomSelectionActionModeCallback { get; set; }
        public ActionMode.ICallback CustomInsertionActionModeCallback { get; set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public bool Underlined { get; private set; }
        public Android.Graphics.PaintFlags PaintFlags { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public event EventHandler<Android.Text.TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        public void SetText(int resid) => Text = Context.Resources.GetString(resid);
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextColor(Android.Content.Res.ColorStateList colors) => CurrentTextColor = new Color(colors.DefaultColor);
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Android.Content.Res.Resources.Metrics);
        public void SetTypeface(Typeface tf) => Typeface = tf;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        /// <summary>
        /// Sets only MaxLines here, while Android's SetLines fixes both the minimum and the maximum
        /// line count.
        /// </summary>
        public void SetLines(int lines) => MaxLines = lines;
        public void SetSingleLine(bool singleLine) { SingleLine = singleLine; if (singleLine) MaxLines = 1; }
        public void SetTextIsSelectable(bool selectable) => TextIsSelectable = selectable;
        public void SetHint(string hint) => Hint = hint;
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => CompoundDrawables = new[] { left, top, right, bottom };
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => CompoundDrawables = new[] { left, top, right, bottom };
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
        public void SetSelection(int index) => SetSelection(index, index);
        public void SetSelection(int start, int stop)
        {
            // An index past the end is clamped to the text length here, where Android's EditText
            // throws IndexOutOfBoundsException.
            SelectionStart = Math.Min(start, Text.Length);
            SelectionEnd = Math.Min(stop, Text.Length);
            OnSelectionChanged(SelectionStart, SelectionEnd);
        }
        protected virtual void OnSelectionChanged(int selStart, int selEnd) { }
        public bool ShowSoftInputOnFocus { get; set; } = true;
        public void SelectAll() => SetSelection(0, Text.Length);
        public void Append(string text) => Text += text;

        /// <summary>The user presses the keyboard's action key (Done, Go ...).</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            var e = new EditorActionEventArgs(false, actionCode, null);
            EditorAction?.Invoke(this, e);
            return e.Handled;
        }

        public override string Describe() => base.Describe() + " \"" + Text + "\"";

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = true; }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The user types text (filters applied as the widget applies them).</summary>
        public void Type(string typed)
        {
            string accepted = typed;
            foreach (var filter in GetFilters())
            {
                // Filters get null as the destination here, while Android passes the current text,
                // so a filter that reads the destination must handle null.
                var r = filter.FilterFormatted(new Java.Lang.String(accepted), 0, accepted.Length, null, Text.Length, Text.Length);
                if (r != null)
                    accepted = r.ToString();
            }
            // Typed text always goes at the end, whatever the selection; Android inserts typed
            // text at the cursor.
            Text += accepted;
            SetSelection(Text.Length);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public Android.Content.Res.ColorStateList ButtonTintList { get; set; }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Toggle() => Checked = !Checked;
        /// <summary>
        /// Always returns true, even with no click listener; Android's CompoundButton returns only
        /// what the base click reports, which is false when no listener ran.
        /// </summary>
        public override bool PerformClick() { Toggle(); return base.PerformClick() || true; }
        public override string Describe() => base.Describe() + (Checked ? " [x]" : " [ ]");

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        // a switch has the platform's thumb and track until the app sets its own
        public Drawable ThumbDrawable { get; set; } = new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.White);
        public Drawable TrackDrawable { get; set; } = new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.Gray);
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public class ImageView : View
    {
        public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitEnd, FitStart, FitXy, Matrix }

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }
        public ScaleType Scale { get; private set; }
        public bool AdjustViewBounds { get; set; }
        public ColorFilter ColorFilter { get; private set; }
        public Android.Content.Res.ColorStateList ImageTintList { get; set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
        public void SetImageResource(int resId) => Drawable = Context.Resources.GetDrawable(resId);
        /// <summary>
        /// Only the URI's path is decoded as a file, while Android also opens content and resource
        /// URIs through the content resolver.
        /// </summary>
        public void SetImageURI(Android.Net.Uri uri) => Drawable = new BitmapDrawable(BitmapFactory.DecodeFile(uri.Path));
        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
        public void SetColorFilter(int color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(new Color(color), mode);
        public void ClearColorFilter() => ColorFilter = null;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Progress is stored unchecked, so values below 0 or above Max are kept; Android clamps
        /// progress to the bar's range.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; set; }
        public Drawable ProgressDrawable { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Drawable Thumb { get; private set; }
        public void SetThumb(Drawable thumb) => Thumb = thumb;
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public bool Is24HourView { get; set; }
    }

    public class NumberPicker : LinearLayout
    {
        int value;

        public NumberPicker(Context context) : base(context) { }
        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public string[] GetDisplayedValues() => displayed;
        public void SetDisplayedValues(string[] values) => displayed = values;
        string[] displayed;
        public bool WrapSelectorWheel { get; set; }
        public DescendantFocusability PickerFocusability { get; set; }

        public int Value
        {
            get => value;
            set
            {
                int old = this.value;
                this.value = Math.Max(MinValue, Math.Min(MaxValue, value));
                if (old != this.value)
                    ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, this.value));
            }
        }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(int oldVal, int newVal) { OldVal = oldVal; NewVal = newVal; }
            public int OldVal { get; }
            public int NewVal { get; }
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public event EventHandler DataSetChanged;
        public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
    }

    /// <summary>An adapter view: rows are the adapter's views, built when the adapter is set or its data changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        IListAdapter adapter;
        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.DataSetChanged -= Rebuild;
                adapter = value;
                if (adapter is BaseAdapter b)
                    b.DataSetChanged += Rebuild;
                // as on Android, the rows are laid out when the UI thread next runs, not inside the setter
                global::Android.App.ActivityHost.Post(() => Rebuild(this, EventArgs.Empty));
            }
        }

        public int SelectedItemPosition { get; private set; } = -1;
        public int Count => adapter?.Count ?? 0;
        public event EventHandler<ItemClickEventArgs> ItemClick;
        /// <summary>Whether a tap on a row does anything (the app listens for item clicks).</summary>
        internal bool TakesItemClicks => ItemClick != null;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        void Rebuild(object sender, EventArgs e)
        {
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                // Every position gets a row, which makes GetView run for the whole adapter;
                // Android's ListView creates only the rows that are visible.
                View row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                if (row.Parent is ViewGroup p)
                    p.RemoveView(row);
                AddView(row);
            }
        }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, position));
        }

        /// <summary>The user taps a row.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformItemLongClick(int position)
        {
            var e = new ItemLongClickEventArgs(true, this, GetChildAt(position), position, position);
            ItemLongClick?.Invoke(this, e);
            return ItemLongClick != null && e.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
        public bool ItemsCanFocus { get; set; }
        public ChoiceMode ChoiceMode { get; set; }
        public Drawable Selector { get; private set; }
        public void SetSelector(Drawable sel) => Selector = sel;
        /// <summary>
        /// Both smooth-scroll calls only set the selection here, which also raises ItemSelected;
        /// Android scrolls the list and leaves the selection unchanged.
        /// </summary>
        public void SmoothScrollToPosition(int position) => SetSelection(position);
        public void SmoothScrollToPositionFromTop(int position, int offset) => SetSelection(position);
        public void ScrollListBy(int y) => ScrollBy(0, y);
        public Android.Graphics.Color CacheColorHint { get; set; }
        public int FirstVisiblePosition => 0;
        public int LastVisiblePosition => ChildCount - 1;
    }

    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
    }
}
