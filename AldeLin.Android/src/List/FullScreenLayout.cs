/*
 * Builds a scrolling grid: the base class inflates a RecyclerView and records the direction of the
 * last scroll, and FullScreenLayout gives it a GridLayoutManager with the requested column count
 * and a RecyclerAdapter. The adapter starts empty. RefreshData hands it the item collection and
 * list view model and forces a full rebind, and it rebuilds the layout manager when the column
 * count changes. Row views come from a caller-supplied generator and are tagged with their
 * position, which Customholder passes to the long-click callback. RecyclerViewDiveder reserves
 * space on items' right and bottom edges and paints a tinted drawable into it. Destroy clears the
 * holders' callbacks first, then the adapter's, and the adapter also destroys the view model.
 */
namespace AldeLin.List
{
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;
    using AndroidX.RecyclerView.Widget;
    using GalaSoft.MvvmLight.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Owns a RecyclerView inflated from the RecyclerCustom layout and registers itself as that
    /// view's scroll listener, so it can remember the direction of the last scroll.
    /// </summary>
    public class FRecylerView : RecyclerView.OnScrollListener
    {
        public RecyclerView View;

        /// <summary>
        /// Set to true after a scroll whose dy is zero or more, covering both a downward scroll and
        /// no vertical move, and to false after an upward scroll. It stays false until the first
        /// scroll event.
        /// </summary>
        protected bool ScrolledDown;

        public FRecylerView(Context context)
        {
            View = LayoutInflater.From(context).Inflate(Resource.Layout.RecyclerCustom, null) as RecyclerView;
            View.AddOnScrollListener(this);
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            ScrolledDown = dy >= 0;
            base.OnScrolled(recyclerView, dx, dy);
        }
    }

    public class FullScreenLayout : FRecylerView
    {
        public RecyclerAdapter FullScreenAdapter { get; set; }

        /// <summary>
        /// The item generator lambda reads this field at bind time, so a column count changed by
        /// RefreshData reaches every view bound afterwards.
        /// </summary>
        int _ColumnNumber;
        public FullScreenLayout(Context context, int columnNumber, Func<int, View, ViewGroup, int?, View> generateItem, Action<int> onLongClick) : base(context)
        {
            _ColumnNumber = columnNumber;

            GridLayoutManager gridLayoutManager = new GridLayoutManager(context, _ColumnNumber, GridLayoutManager.Vertical, false);
            View.SetLayoutManager(gridLayoutManager);

            // The adapter is created with null items and a null view model, so ItemCount is 0 and
            // binding returns early until RefreshData supplies both.
            FullScreenAdapter = new RecyclerAdapter(null, null, (a, b, c) =>
            {
                return generateItem(a, b, c, _ColumnNumber);
            }, onLongClick);
            View.SetAdapter(FullScreenAdapter);
        }

        public void AddItemDecoration(Context context, int separatorWidth, Android.Graphics.Color color)
        {
            if (separatorWidth > 0)
            {
                View.AddItemDecoration(new RecyclerViewDiveder(true, true, separatorWidth, context, color));
            }
        }

        public void RefreshData(ListViewModel viewModel, ObservableCollection<ListItemRowViewModel> items)
        {
            RefreshData(viewModel, items, _ColumnNumber);
        }

        /// <summary>
        /// The layout manager is replaced only when the column count differs, so scroll state is
        /// kept otherwise. NotifyDataSetChanged then rebinds every item, because the adapter is not
        /// told what changed.
        /// </summary>
        public void RefreshData(ListViewModel viewModel, ObservableCollection<ListItemRowViewModel> items, int columnNumber)
        {
            if (_ColumnNumber != columnNumber)
            {
                _ColumnNumber = columnNumber;
                GridLayoutManager gridLayoutManager = new GridLayoutManager(View.Context, _ColumnNumber, GridLayoutManager.Vertical, false);
                View.SetLayoutManager(gridLayoutManager);
            }

            FullScreenAdapter.RefreshData(items, viewModel);
            FullScreenAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns the last visible position while ScrolledDown is set, and the first visible
        /// position otherwise.
        /// </summary>
        public int GetFirstVisibleItemPosition()
        {
            if (ScrolledDown)
            {
                return ((GridLayoutManager)View.GetLayoutManager()).FindLastVisibleItemPosition();
            }
            else
            {
                return ((GridLayoutManager)View.GetLayoutManager()).FindFirstVisibleItemPosition();
            }
        }

        /// <summary>
        /// Returns without scrolling when the item is null or its Index is -1. It also does nothing
        /// when Index lies between the first completely visible position and one before the last
        /// completely visible position. Example: if positions 4 to 11 are fully visible, the range
        /// is 4 to 10, so Index 10 stays put and Index 11 scrolls.
        /// </summary>
        public void ScrollToItem(ListItemRowViewModel item)
        {
            if (item == null || item.Index == -1)
            {
                return;
            }
            int lastVisibleItemPosition = ((GridLayoutManager)View.GetLayoutManager()).FindFirstCompletelyVisibleItemPosition();
            int firstVisibleItemPosition = ((GridLayoutManager)View.GetLayoutManager()).FindLastCompletelyVisibleItemPosition() - 1;

            if (lastVisibleItemPosition <= item.Index && firstVisibleItemPosition >= item.Index)
            {
                return;
            }

            View.ScrollToPosition(item.Index);

        }
        /// <summary>
        /// Only the currently attached children are visited. Each Customholder drops its long-click
        /// callback before the adapter releases its own references and the view model.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < View.ChildCount; i++)
            {
                View view = View.GetChildAt(i);
                var holder = View.GetChildViewHolder(view);
                if (holder != null && holder is Customholder)
                {
                    ((Customholder)holder).Destroy();
                }
            }

            FullScreenAdapter.Destroy();
        }
    }

    /// <summary>
    /// Builds its rows with a caller-supplied generator instead of binding fields into the holder's
    /// view.
    /// </summary>
    public class RecyclerAdapter : RecyclerView.Adapter
    {
        ObservableCollection<ListItemRowViewModel> Items;
        ListViewModel _ListViewModel = null;
        Func<int, View, ViewGroup, View> _GenerateView;
        Action<int> OnLongClicked;

        public RecyclerAdapter(ObservableCollection<ListItemRowViewModel> items, ListViewModel listViewModel, Func<int, View, ViewGroup, View> generateView, Action<int> onLongClick)
        {
            Items = items;
            _ListViewModel = listViewModel;
            _GenerateView = generateView;
            OnLongClicked = onLongClick;
        }

        public override int ItemCount
        {
            get
            {
                if (Items != null) { return Items.Count; }
                return 0;
            }
        }

        /// <summary>
        /// Does nothing while no view model is set. Reading Items[position] throws if the position
        /// is outside the collection. The generator receives the current item view, and its result
        /// replaces the holder's view. The position stored in Tag is what Customholder reads on a
        /// long click.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (_ListViewModel == null)
            {
                return;
            }
            _ = Items[position];

            var view = holder.ItemView;
            holder.ItemView = _GenerateView(position, view, null);
            holder.ItemView.Tag = position;
        }

        /// <summary>
        /// There is a single view type: every holder inflates RecyclerTileCust and gets the
        /// adapter's current long-click callback.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new Customholder(LayoutInflater.From(parent.Context)
                            .Inflate(Resource.Layout.RecyclerTileCust, parent, false), OnLongClicked);
        }

        public void RefreshData(ObservableCollection<ListItemRowViewModel> items, ListViewModel listViewModel)
        {
            Items = items;
            _ListViewModel = listViewModel;
        }

        /// <summary>
        /// Also destroys the view model last passed to RefreshData, then drops both callbacks.
        /// </summary>
        public void Destroy()
        {
            if (_ListViewModel != null)
            {
                _ListViewModel.Destroy();
            }
            OnLongClicked = null;
            _GenerateView = null;
        }
    }

    public class Customholder : RecyclerView.ViewHolder, View.IOnLongClickListener
    {
        Action<int> OnLongClicked;
        public Customholder(View itemView, Action<int> onLongClick) : base(itemView)
        {
            itemView.SetOnLongClickListener(this);
            this.OnLongClicked = onLongClick;
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor to wrap an existing Java instance. It sets no
        /// callback, so OnLongClick only consumes the event.
        /// </summary>
        public Customholder(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Reads the position from the view's Tag, which OnBindViewHolder sets. Returning true
        /// marks the long press as handled.
        /// </summary>
        public bool OnLongClick(View v)
        {
            OnLongClicked?.Invoke((int)v.Tag);
            return true;
        }

        public void Destroy()
        {
            OnLongClicked = null;
        }
    }

    /// <summary>
    /// Reserves space on items' right and bottom edges and fills it with the separator_line
    /// drawable, tinted to a single color through SrcIn.
    /// </summary>
    public class RecyclerViewDiveder : RecyclerView.ItemDecoration
    {
        Rect mBounds = new Rect();
        bool _IsVertical;
        bool _IsHorizontal;
        Drawable _Border;
        int _SeparatorWidth;

        public RecyclerViewDiveder(bool isVertical, bool isHorizontal, int separatorWidth, Context context, Android.Graphics.Color color)
        {
            _IsVertical = isVertical;
            _IsHorizontal = isHorizontal;
            _Border = context.GetDrawable(Resource.Drawable.separator_line);
            _Border.SetColorFilter(new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn));
            // The width is stored as one less than requested, and each use adds the drawable's
            // intrinsic size back. GetHeight adds 1, so a separatorWidth of 3 is stored as 2 and
            // gives a 3-pixel row step there.
            _SeparatorWidth = separatorWidth - 1;
        }

        public override void OnDraw(Android.Graphics.Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            if (parent.GetLayoutManager() == null) { return; }

            // Draws vertical strips at the children's right edges. In a grid only the first
            // SpanCount children are visited, and each strip runs from top to bottom, so one strip
            // per column covers every row.
            if (_IsHorizontal)
            {
                c.Save();
                int top;
                int bottom;
                if (parent.ClipToPadding)
                {
                    top = parent.PaddingTop;
                    // The bottom is the summed height of the laid-out rows, so the column strips
                    // stop under the last row instead of at the padding edge.
                    bottom = GetHeight((GridLayoutManager)parent.GetLayoutManager());
                    c.ClipRect(parent.PaddingLeft, top, parent.Width - parent.PaddingRight, bottom);
                }
                else
                {
                    top = 0;
                    bottom = parent.Height;
                }

                int count = parent.ChildCount;
                if (parent.GetLayoutManager() is GridLayoutManager)
                {
                    count = ((GridLayoutManager)parent.GetLayoutManager()).SpanCount;
                }
                for (int i = 0; i < count; i++)
                {
                    View child = parent.GetChildAt(i);
                    if (child == null)
                    {
                        break;
                    }

                    parent.GetLayoutManager().GetDecoratedBoundsWithMargins(child, mBounds);
                    int right = mBounds.Right + (int)Math.Round(child.TranslationX);
                    // Each strip is the drawable's width plus _SeparatorWidth wide. It ends at the
                    // child's decorated right edge, shifted by any current horizontal translation.
                    int left = right - _Border.IntrinsicWidth - _SeparatorWidth;
                    _Border.SetBounds(left, top, right, bottom);
                    _Border.Draw(c);
                }
                c.Restore();
            }

            // Draws a horizontal strip along the bottom edge of each attached child.
            if (_IsVertical)
            {
                c.Save();
                int left;
                int right;

                if (parent.ClipToPadding)
                {
                    left = parent.PaddingLeft;
                    right = parent.Width - parent.PaddingRight;

                    c.ClipRect(left, parent.PaddingTop, right, parent.Height - parent.PaddingBottom);
                }
                else
                {
                    left = 0;
                    right = parent.Width;
                }

                int count = parent.ChildCount;
                int lastRowItemCount = 0;
                int rowItemCount = 0;
                if (parent.GetLayoutManager() is GridLayoutManager)
                {
                    GridLayoutManager l = (GridLayoutManager)parent.GetLayoutManager();
                    // This is the number of children in the last row, and an exact multiple of
                    // SpanCount counts as a full last row. Outside a grid both counts stay 0, and
                    // the width change below never happens, because count - 0 never equals an i
                    // below count.
                    lastRowItemCount = count % l.SpanCount;
                    rowItemCount = l.SpanCount;

                    if (lastRowItemCount == 0)
                    {
                        lastRowItemCount = l.SpanCount;
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    if (count - lastRowItemCount == i)
                    {
                        // Shortens the last row's strips in proportion to how full that row is.
                        // Example: 3 columns and 7 children give lastRowItemCount 1, so from child
                        // 6 on, right becomes right / 3. With 6 children the ratio is 1 and right
                        // is unchanged.
                        right = (int)(right / ((float)rowItemCount / (float)lastRowItemCount));
                    }

                    View child = parent.GetChildAt(i);
                    if (child == null)
                    {
                        break;
                    }
                    parent.GetDecoratedBoundsWithMargins(child, mBounds);
                    int bottom = mBounds.Bottom + (int)Math.Round(child.TranslationY);
                    int top = bottom - _Border.IntrinsicHeight - _SeparatorWidth;
                    _Border.SetBounds(left, top, right, bottom);
                    _Border.Draw(c);
                }
                c.Restore();
            }
        }


        /// <summary>
        /// Adds one height per row, taken from the first child of each row, plus a separator step
        /// of 1 + _SeparatorWidth.
        /// </summary>
        int GetHeight(GridLayoutManager layoutManager)
        {
            int height = 0;
            for (int i = 0; i < layoutManager.ChildCount; i++)
            {
                if (i % layoutManager.SpanCount == 0)
                {
                    height += layoutManager.GetChildAt(i).Height + 1 + _SeparatorWidth;
                }
            }

            return height;
        }

        /// <summary>
        /// Reserves the space that OnDraw paints. Example: with both flags set, a 2-pixel intrinsic
        /// drawable and _SeparatorWidth 2, each item gets 4 pixels on its right and on its bottom.
        /// </summary>
        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            if (_Border == null)
            {
                outRect.Set(0, 0, 0, 0);
                return;
            }
            if (_IsVertical && _IsHorizontal)
            {
                outRect.Set(0, 0, _Border.IntrinsicWidth + _SeparatorWidth, _Border.IntrinsicHeight + _SeparatorWidth);
            }
            else if (_IsVertical)
            {
                outRect.Set(0, 0, 0, _Border.IntrinsicHeight + _SeparatorWidth);
            }
            else
            {
                outRect.Set(0, 0, _Border.IntrinsicWidth + _SeparatorWidth, 0);
            }
        }
    }
}
