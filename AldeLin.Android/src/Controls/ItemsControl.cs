/*
 * Rebuilds every child view from scratch whenever the source, the template or the contents of an
 * observable source change. It lays the children out itself instead of using Grid rows and
 * columns, taking RowSpacing and ColumnSpacing as the gaps. Measuring and layout both go through
 * Arrange, so the size it reports is the size it fills; Destroy must be called to unhook the
 * collection handler.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace AldeLin.Controls
{
    /// <summary>
    /// Shows one view per item of ItemsSource, made from ItemTemplate with the item as its binding
    /// context. The views run left to right and wrap to a new row when the next one does not fit;
    /// a view without a width request takes a whole row.
    /// </summary>
    public class ItemsControl : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ItemsControl)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ItemsControl)bindable).CreateItemViews());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // The old collection is unhooked so it no longer rebuilds this control.
            if (oldItems is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }

            if (newItems is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }

            CreateItemViews();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, even one added item, recreates all views.
            CreateItemViews();
        }

        private void CreateItemViews()
        {
            // Cleared first, so a null source or template leaves the control empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                // A DataTemplateSelector picks a template per item; a plain template serves all
                // items.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Arrange(0, 0, widthConstraint, false));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(x, y, width, true);
        }

        private Size Arrange(double x, double y, double width, bool layout)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var request = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                // A child without a width request (negative) takes the whole width when it is
                // bounded; otherwise it gets its requested width, capped at the available width.
                var childWidth = child.WidthRequest < 0 && !double.IsInfinity(width) ? width : Math.Min(request.Width, width);

                // Wraps only when the row already holds something, so a child as wide as the row
                // starts a row of its own instead of wrapping forever. With width 300, column
                // spacing 10 and three 120-wide children: x = 0, then 130, then 260 + 120 > 300
                // wraps the third to x = 0 on the next row.
                if (rowX > 0 && rowX + childWidth > width)
                {
                    rowY += rowHeight + RowSpacing;
                    rowX = 0;
                    rowHeight = 0;
                }

                if (layout)
                {
                    LayoutChildIntoBoundingRegion(child, new Rectangle(x + rowX, y + rowY, childWidth, request.Height));
                }

                rowX += childWidth + ColumnSpacing;
                rowHeight = Math.Max(rowHeight, request.Height);
                // Drops the trailing spacing; in the example above the used width is 250.
                usedWidth = Math.Max(usedWidth, rowX - ColumnSpacing);
            }

            return new Size(usedWidth, rowY + rowHeight);
        }

        /// <summary>
        /// Lets go of the items and their views.
        /// </summary>
        public void Destroy()
        {
            if (ItemsSource is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }

            Children.Clear();
            BindingContext = null;
        }
    }
}
