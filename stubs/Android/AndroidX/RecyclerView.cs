// Stand-in for AndroidX.RecyclerView (Xamarin.AndroidX.RecyclerView): the recycler view binds one view holder per item
// of its adapter (all items, there is no scrolling window here), lays them out in its grid layout manager's rows and
// columns, and tells its scroll listeners of scrolls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        readonly Dictionary<View, ViewHolder> holders = new Dictionary<View, ViewHolder>();
        Adapter adapter;
        LayoutManager layoutManager;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetLayoutManager(LayoutManager layout) { layoutManager = layout; layout.RecyclerView = this; }
        public LayoutManager GetLayoutManager() => layoutManager;
        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
                this.adapter.Changed -= Rebind;
            this.adapter = adapter;
            if (adapter != null)
                adapter.Changed += Rebind;
            Rebind();
        }

        /// <summary>
        /// Decorations are kept but never asked for offsets or drawn in this stub, unlike AndroidX.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public void RemoveOnScrollListener(OnScrollListener listener) => scrollListeners.Remove(listener);
        public ViewHolder GetChildViewHolder(View child) => child != null && holders.TryGetValue(child, out var h) ? h : null;
        public void GetDecoratedBoundsWithMargins(View view, Rect outBounds) => layoutManager.GetDecoratedBoundsWithMargins(view, outBounds);

        /// <summary>The user scrolls the list by dy pixels.</summary>
        public new void ScrollBy(int dx, int dy)
        {
            base.ScrollBy(dx, dy);
            foreach (var l in scrollListeners.ToList())
                l.OnScrolled(this, dx, dy);
        }

        /// <summary>
        /// Both do nothing in this stub, unlike AndroidX, which scrolls to bring the position into
        /// view.
        /// </summary>
        public void ScrollToPosition(int position) { }
        public void SmoothScrollToPosition(int position) { }

        /// <summary>
        /// Rebind creates or reuses and binds a holder for every item and lays them all out as a
        /// grid, unlike AndroidX, which binds only the items its layout manager places on screen.
        /// </summary>
        void Rebind()
        {
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).Select(GetChildViewHolder).ToList();
            RemoveAllViews();
            holders.Clear();
            int count = adapter?.ItemCount ?? 0;
            int span = (layoutManager as GridLayoutManager)?.SpanCount ?? 1;
            for (int i = 0; i < count; i++)
            {
                ViewHolder holder = i < old.Count && old[i] != null ? old[i] : adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                holder.Position = i;
                adapter.OnBindViewHolder(holder, i);
                View view = holder.ItemView;
                if (view.Parent is ViewGroup p)
                    p.RemoveView(view);
                AddView(view);
                holders[view] = holder;
                int w = Math.Max(0, Width / span);
                view.Layout(i % span * w, i / span * Math.Max(0, view.Height), i % span * w + w, (i / span + 1) * Math.Max(0, view.Height));
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            /// <summary>
            /// Gives the position, unlike AndroidX, whose default is NO_ID (-1).
            /// </summary>
            public virtual long GetItemId(int position) => position;
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public void NotifyDataSetChanged() => Changed?.Invoke();
            /// <summary>
            /// Every notification here rebinds all items, unlike AndroidX, which updates only the
            /// named positions.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed?.Invoke();
            public void NotifyItemInserted(int position) => Changed?.Invoke();
            public void NotifyItemRemoved(int position) => Changed?.Invoke();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public View ItemView { get; set; }
            public int Position { get; internal set; }
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public class State : Java.Lang.Object
        {
            public int ItemCount { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView;
            public int ChildCount => RecyclerView?.ChildCount ?? 0;
            public View GetChildAt(int index) => RecyclerView?.GetChildAt(index);
            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;
            /// <summary>
            /// Gives the view's own bounds, without the decoration insets and margins that AndroidX
            /// adds.
            /// </summary>
            public void GetDecoratedBoundsWithMargins(View view, Rect outBounds) => outBounds.Set(view.Left, view.Top, view.Left + view.Width, view.Top + view.Height);
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; ReverseLayout = reverseLayout; }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }

        /// <summary>Every item is bound, so all count as visible.</summary>
        public int FindFirstVisibleItemPosition() => ItemCount > 0 ? 0 : -1;
        public int FindLastVisibleItemPosition() => ItemCount - 1;
        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
        public int FindLastCompletelyVisibleItemPosition() => FindLastVisibleItemPosition();
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
    }
}
