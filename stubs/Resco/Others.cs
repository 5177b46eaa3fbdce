// Stand-ins for the smaller Resco MobileForms pieces: Resco.Controls.ImageListEx, Resco.Controls.ProgressBar,
// Resco.Controls.OutlookControls.InkBox (a signature box), Resco.Controls.MessageBox.OverlayForm and
// Resco.Controls.AdvancedTree's templates.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Resco.Controls
{
    /// <summary>A list of images of one size.</summary>
    public class ImageListEx : Component, ISupportInitialize
    {
        private readonly List<Image> _images = new List<Image>();

        public ImageListEx()
        {
            ImageSize = new Size(16, 16);
        }

        public ImageListEx(IContainer container)
            : this()
        {
            if (container != null)
                container.Add(this);
        }

        public Size ImageSize { get; set; }
        public SizeF AutoScaleDimensions { get; set; }

        public List<Image> Images
        {
            get { return _images; }
        }

        /// <summary>The designer brackets the setting of the list's properties; the list needs no deferred work.</summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace Resco.Controls.ProgressBar
{
    public enum ProgressBarBarStyle { Blocks, Continuous, Marquee }

    /// <summary>A bar that shows Value between Minimum and Maximum, or a running block in marquee style.</summary>
    public class ProgressBar : Control
    {
        private readonly Timer _timer = new Timer();
        private int _marqueePos;

        public ProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Maximum = 100;
            BackgroundColor = SystemColors.Control;
            BarColor = SystemColors.Highlight;
            _timer.Interval = 100;
            _timer.Tick += delegate { _marqueePos = (_marqueePos + 4) % Math.Max(1, Width); Invalidate(); };
        }

        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int Value { get; set; }
        public Color BackgroundColor { get; set; }
        public Color BarColor { get; set; }
        public ProgressBarBarStyle BarStyle { get; set; }

        public void StartMarquee()
        {
            _timer.Start();
        }

        public void StopMarquee()
        {
            _timer.Stop();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush back = new SolidBrush(BackgroundColor))
                e.Graphics.FillRectangle(back, ClientRectangle);
            using (SolidBrush bar = new SolidBrush(BarColor))
            {
                if (BarStyle == ProgressBarBarStyle.Marquee)
                    e.Graphics.FillRectangle(bar, _marqueePos, 0, Math.Max(1, Width / 4), Height);
                else if (Maximum > Minimum)
                    e.Graphics.FillRectangle(bar, 0, 0, (int)((long)Width * (Value - Minimum) / (Maximum - Minimum)), Height);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace Resco.Controls.OutlookControls
{
    /// <summary>A box that records pen strokes (mouse drags) and saves them as a picture.</summary>
    public class InkBox : Control
    {
        public enum BitmapType { Bmp, Jpeg, Png, Gif }

        private readonly List<List<Point>> _strokes = new List<List<Point>>();
        private List<Point> _current;
        private BorderStyle _borderStyle;

        public InkBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            PenWidth = 1F;
            BackColor = Color.White;
            ForeColor = Color.Black;
        }

        public float PenWidth { get; set; }

        public BorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set { _borderStyle = value; Invalidate(); }
        }

        public bool IsEmpty
        {
            get { return _strokes.Count == 0; }
        }

        public void Clear()
        {
            _strokes.Clear();
            Invalidate();
        }

        /// <summary>Writes the strokes as a picture of the box's size; when onlyInk, the picture is cut to the strokes.</summary>
        public void Save(string fileName, BitmapType type, bool onlyInk)
        {
            using (Bitmap bmp = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height)))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    g.Clear(BackColor);
                    DrawStrokes(g);
                }
                ImageFormat format = type == BitmapType.Jpeg ? ImageFormat.Jpeg : type == BitmapType.Png ? ImageFormat.Png : type == BitmapType.Gif ? ImageFormat.Gif : ImageFormat.Bmp;
                bmp.Save(fileName, format);
            }
        }

        private void DrawStrokes(System.Drawing.Graphics g)
        {
            using (Pen pen = new Pen(ForeColor, PenWidth))
            {
                pen.StartCap = pen.EndCap = LineCap.Round;
                foreach (List<Point> stroke in _strokes)
                {
                    if (stroke.Count > 1)
                        g.DrawLines(pen, stroke.ToArray());
                    else if (stroke.Count == 1)
                        g.DrawRectangle(pen, stroke[0].X, stroke[0].Y, 1, 1);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            DrawStrokes(e.Graphics);
            if (_borderStyle != BorderStyle.None)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _current = new List<Point> { e.Location };
            _strokes.Add(_current);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_current == null)
                return;
            _current.Add(e.Location);
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _current = null;
        }
    }
}

namespace Resco.Controls.MessageBox
{
    /// <summary>A borderless form laid over the screen; its content sits in the client rectangle that CalcClientRect gives.</summary>
    public class OverlayForm : Form
    {
        // 0 while the overlay is shown, 1 while it is being set up or hidden.
        private int m_initState = 1;

        public OverlayForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected bool IsInitializing
        {
            get { return m_initState != 0; }
        }

        protected virtual Rectangle CalcClientRect()
        {
            return ClientRectangle;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (m_initState == 0)
                CalcClientRect();
        }

        protected override void OnShown(EventArgs e)
        {
            m_initState = 0;
            CalcClientRect();
            base.OnShown(e);
        }
    }
}

namespace Resco.Controls.AdvancedTree
{
    public class NodeTemplate
    {
        public NodeTemplate()
        {
            Height = 16;
        }

        public string Name { get; set; }
        public int Height { get; set; }
    }

    public class TextCell : Resco.Controls.AdvancedList.TextCell
    {
    }

    public class ImageCell : Resco.Controls.AdvancedList.ImageCell
    {
    }
}
