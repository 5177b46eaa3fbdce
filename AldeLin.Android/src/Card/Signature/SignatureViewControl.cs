/*
 * Records finger strokes as paths and draws all of them with one shared paint. A touch down starts
 * a new path, calling the first-stroke callback when the pad is empty; moves and the lift add
 * straight segments, and each handled event redraws the view. getBitmap paints the same list onto
 * a new bitmap over the background colour, and Clear empties it so the callback fires again on the
 * next stroke.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace AldeLin.Card.Signature
{
    /// <summary>
    /// The signature pad of SignatureViewAndroid: touches draw strokes in the current paint, the first stroke
    /// calls the callback given with the paint, getBitmap renders the strokes on the background and Clear
    /// removes them.
    /// </summary>
    public class SignatureViewControl : View
    {
        private const int DefaultWidth = 800;
        private const int DefaultHeight = 480;

        private readonly List<Path> _Strokes = new List<Path>();
        private Path _CurrentStroke;
        /// <summary>
        /// One paint for every stroke, so a later SetCurrentPaint recolours strokes already drawn
        /// at the next redraw.
        /// </summary>
        private Paint _Paint = new Paint(PaintFlags.AntiAlias);
        private Color _BackgroundColor = Color.White;
        private Action _FirstStrokeCallback;

        public SignatureViewControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsEmpty
        {
            get { return _Strokes.Count == 0; }
        }

        public void SetCurrentPaint(float strokeWidth, Color strokeColor, Color backgroundColor, Action firstStrokeCallback)
        {
            _Paint = new Paint(PaintFlags.AntiAlias) { Color = strokeColor, StrokeWidth = strokeWidth, StrokeCap = Paint.Cap.Round, StrokeJoin = Paint.Join.Round };
            // Stroke style draws the path as a line instead of filling the shape it encloses.
            _Paint.SetStyle(Paint.Style.Stroke);
            _BackgroundColor = backgroundColor;
            _FirstStrokeCallback = firstStrokeCallback;
            SetBackgroundColor(backgroundColor);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    if (_Strokes.Count == 0)
                    {
                        _FirstStrokeCallback?.Invoke();
                    }
                    _CurrentStroke = new Path();
                    _CurrentStroke.MoveTo(e.GetX(), e.GetY());
                    _Strokes.Add(_CurrentStroke);
                    break;
                case MotionEventActions.Move:
                case MotionEventActions.Up:
                    // Null after a lift or a Clear, so a move without its own down adds nothing.
                    _CurrentStroke?.LineTo(e.GetX(), e.GetY());
                    if (e.ActionMasked == MotionEventActions.Up)
                    {
                        _CurrentStroke = null;
                    }
                    break;
                default:
                    // Cancel and other actions are left unhandled. Returning true on Down is what
                    // makes Android deliver the rest of the gesture to this view.
                    return false;
            }
            Invalidate();
            return true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            foreach (var stroke in _Strokes)
            {
                canvas.DrawPath(stroke, _Paint);
            }
        }

        /// <summary>
        /// The signature as drawn, at the pad's size (800x480 while it has not been laid out).
        /// </summary>
        public Bitmap getBitmap()
        {
            // A pad laid out at 600x300 gives a 600x300 bitmap; before layout Width and Height are
            // 0 and the 800x480 fallback is used.
            var bitmap = Bitmap.CreateBitmap(Width > 0 ? Width : DefaultWidth, Height > 0 ? Height : DefaultHeight, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            // OnDraw draws only the strokes, so the background is filled here first.
            canvas.DrawColor(_BackgroundColor);
            OnDraw(canvas);
            return bitmap;
        }

        public void Clear()
        {
            _Strokes.Clear();
            _CurrentStroke = null;
            Invalidate();
        }
    }
}
