/*
 * A LinearLayout that caps its measured size at an optional maximum width and height. The caps are
 * read from XML attributes when the attribute constructor is used. It measures normally first and
 * then clamps each dimension, so the children are measured against the original spec and only the
 * layout's own reported size is limited.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using Android.Util;
using Android.Content.Res;

using AldeLin.Utils;

namespace AldeLin.And.Native.Controls
{
    public class MaxLinearLayout : LinearLayout
    {
        /// <summary>
        /// int.MaxValue means no cap; the code-only constructor keeps both at this value.
        /// </summary>
        private int _MaxWidth = int.MaxValue;
        private int _MaxHeight = int.MaxValue;

        /// <summary>
        /// Min width and Min Height are not supported.
        /// </summary>
        /// <param name="context"></param>
        public MaxLinearLayout(Context context) : base(context)
        {
        }
        
        public MaxLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TypedArray attributes = Context.ObtainStyledAttributes(attrs, Resource.Styleable.MaxLinearLayout);
            // A missing attribute leaves int.MaxValue, so that dimension is not capped.
            _MaxWidth = attributes.GetDimensionPixelSize(Resource.Styleable.MaxLinearLayout_max_width, int.MaxValue);
            _MaxHeight = attributes.GetDimensionPixelSize(Resource.Styleable.MaxLinearLayout_max_height, int.MaxValue);    
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // For example, a measured width of 900 with a cap of 600 reports 600.
            var width = Math.Min(MeasuredWidth, _MaxWidth);
            var height = Math.Min(MeasuredHeight, _MaxHeight);
            SetMeasuredDimension(width, height);
        }
    }
}
