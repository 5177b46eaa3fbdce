/*
 * Gives screens a base control that passes key events to one registered callback, and provides
 * static helpers that enlarge Resco UI elements, WinForms controls, list and tree templates, and
 * image lists by the shared Scale factor. Margins, heights, positions and sizes are multiplied
 * from their current values, so running a helper twice on one element multiplies them again. Fonts
 * are instead rebuilt from a fixed Tahoma base size. Each overload chain fills in defaults
 * (Regular style, font applied) and ends in one method per target type, and these use
 * GetScaledLocation and GetScaledSize for coordinates.
 */
using System;
using System.Windows.Forms;
using Resco.UIElements;
using System.Drawing;
using AldeLin.Common.ViewModelController;

namespace AldeLin
{
    /// <summary>
    /// Derived screens register a key handler with SetOnKeyEventOccured and release it in Destroy.
    /// IsUIReady reports true unless overridden.
    /// </summary>
    public class MNUserControl : UserControl, IViewBase
    {
        /// <summary>
        /// Callback that HandleKeyEvent forwards to. While it is null, every key event is reported
        /// as unhandled.
        /// </summary>
        protected Func<MNKeyEventData, bool> _OnKeyEventOccured;

        /// <summary>
        /// Shared multiplier read by every static helper. At its default of 1 the helpers leave
        /// sizes unchanged. Values that were already scaled are not recomputed when it changes, so
        /// set it before the helpers run.
        /// </summary>
        public static int Scale = 1;

        public virtual bool IsUIReady
        {
            get { return true; }
        }

        public void SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured)
        {
            _OnKeyEventOccured = onKeyEventOccured;
        }

        /// <summary>
        /// Returns false when no callback is set, and otherwise whatever the callback returns, so
        /// the callback decides whether the event counts as handled.
        /// </summary>
        public bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            return _OnKeyEventOccured != null && _OnKeyEventOccured(keyEventData);
        }

        protected void ApplyResources()
        {
            new AldeLin.ResourceHandler(this).ApplyResources();
        }

        public static void ApplyLayout(UIControl uiElement)
        {
            ApplyLayout(uiElement, true);
        }

        public static void ApplyLayout(UIControl uiElement, bool scaleWidth)
        {
            ApplyLayout(uiElement, scaleWidth, FontStyle.Regular);
        }

        public static void ApplyLayout(UIControl uiElement, bool scaleWidth, FontStyle fontStyle)
        {
            ApplyLayout(uiElement, scaleWidth, fontStyle, true);
        }

        /// <summary>
        /// Applies the font first, then multiplies margins and height. With Scale 2, a top margin
        /// of 4 becomes 8 and a height of 20 becomes 40.
        /// </summary>
        public static void ApplyLayout(UIControl uiElement, bool scaleWidth, FontStyle fontStyle, bool applyFont)
        {
            if (applyFont)
                ApplyFont(uiElement, fontStyle);
            var layout = uiElement.Layout;

            layout.LeftMargin = layout.LeftMargin * Scale;
            layout.RightMargin = layout.RightMargin * Scale;
            layout.TopMargin = layout.TopMargin * Scale;
            layout.BottomMargin = layout.BottomMargin * Scale;
            layout.Height = layout.Height * Scale;

            // A stretched element gets its width from its container, so that width is left alone.
            // Otherwise the width is scaled only when scaleWidth is true.
            if (layout.HorizontalAlignment != HAlignment.Stretch)
            {
                if (scaleWidth)
                {
                    layout.Width = layout.Width * Scale;
                }
            }

            // Writing the adjusted layout back through the property is what applies the new values
            // to the element.
            uiElement.Layout = layout;
        }

        public static void ApplyFont(UIControl control)
        {
            ApplyFont(control, FontStyle.Regular);
        }

        public static void ApplyFont(UIControl control, FontStyle fontStyle)
        {
            ApplyFont(control, 9f, fontStyle);
        }

        public static void ApplyFont(UIControl control, float size, FontStyle fontStyle)
        {
            // The base size is multiplied regardless of the control's previous font. With Scale 2
            // and the default 9, the result is 18-point Tahoma.
            control.Font = new Font("Tahoma", Scale * size, fontStyle);
        }

        /// <summary>
        /// Unlike the UIControl chain, this one passes scaleWidth as false by default.
        /// </summary>
        public static void ApplyLayout(System.Windows.Forms.Control control)
        {
            ApplyLayout(control, false);
        }

        public static void ApplyLayout(System.Windows.Forms.Control control, bool scaleWidth)
        {
            ApplyLayout(control, scaleWidth, FontStyle.Regular);
        }

        public static void ApplyLayout(System.Windows.Forms.Control control, bool scaleWidth, FontStyle fontStyle)
        {
            ApplyLayout(control, scaleWidth, fontStyle, true);
        }

        /// <summary>
        /// scaleWidth is not read here. Location and size both go through GetScaledLocation and
        /// GetScaledSize, which scale the width unless it is -1.
        /// </summary>
        public static void ApplyLayout(System.Windows.Forms.Control control, bool scaleWidth, FontStyle fontStyle,
            bool applyFont)
        {
            if (applyFont)
            {
                ApplyFont(control, fontStyle);
            }
            control.Location = MNUserControl.GetScaledLocation(control.Location);
            control.Size = MNUserControl.GetScaledSize(control.Size);
        }

        public static void ApplyFont(System.Windows.Forms.Control control)
        {
            ApplyFont(control, FontStyle.Regular);
        }

        public static void ApplyFont(System.Windows.Forms.Control control, FontStyle fontStyle)
        {
            control.Font = new Font("Tahoma", Scale * 9f, fontStyle);
        }

        /// <summary>
        /// Only the row height is multiplied; cells inside the template are not touched.
        /// </summary>
        public static void ApplyTemplateScale(Resco.Controls.AdvancedList.RowTemplate template)
        {
            template.Height = template.Height * MNUserControl.Scale;
        }

        public static void ApplyTemplateScale(Resco.Controls.AdvancedTree.NodeTemplate template)
        {
            template.Height = template.Height * MNUserControl.Scale;
        }

        public static void ApplyTemplateTextCellScale(Resco.Controls.AdvancedList.TextCell textCell)
        {
            ApplyTemplateTextCellScale(textCell, FontStyle.Regular);
        }

        public static void ApplyTemplateCellScale(Resco.Controls.AdvancedList.ButtonCell buttonCell)
        {
            ApplyTemplateCellScale(buttonCell, FontStyle.Regular);
        }

        /// <summary>
        /// Template cells use an 8-point base font rather than the 9 used for controls, so with
        /// Scale 2 the cell text is 16-point.
        /// </summary>
        public static void ApplyTemplateTextCellScale(Resco.Controls.AdvancedList.TextCell textCell, FontStyle fontStyle)
        {
            textCell.Location = GetScaledLocation(textCell.Location);
            textCell.Size = GetScaledSize(textCell.Size);
            textCell.TextFont = new Font("Tahoma", 8 * MNUserControl.Scale, fontStyle);
        }

        public static void ApplyTemplateCellScale(Resco.Controls.AdvancedList.ButtonCell textCell, FontStyle fontStyle)
        {
            textCell.Location = GetScaledLocation(textCell.Location);
            textCell.Size = GetScaledSize(textCell.Size);
            textCell.TextFont = new Font("Tahoma", 8 * MNUserControl.Scale, fontStyle);
        }

        public static void ApplyTemplateTextCellScale(Resco.Controls.AdvancedTree.TextCell textCell, FontStyle fontStyle)
        {
            textCell.Location = GetScaledLocation(textCell.Location);
            textCell.Size = GetScaledSize(textCell.Size);
            textCell.TextFont = new Font("Tahoma", 8 * MNUserControl.Scale, fontStyle);
        }

        public static void ApplyTemplateImageCellScale(Resco.Controls.AdvancedList.ImageCell imageCell)
        {
            imageCell.Location = GetScaledLocation(imageCell.Location);
            imageCell.Size = GetScaledSize(imageCell.Size);
        }

        public static void ApplyTemplateButtonCellScale(Resco.Controls.AdvancedList.ButtonCell buttonCell)
        {
            buttonCell.Location = GetScaledLocation(buttonCell.Location);
            buttonCell.Size = GetScaledSize(buttonCell.Size);
        }

        /// <summary>
        /// Keeps the cell anchored to the right edge maxX by scaling the gap between maxX and the
        /// cell's X instead of X itself.
        /// </summary>
        public static void ApplyTemplateButtonCellScaleFromRight(Resco.Controls.AdvancedList.ButtonCell buttonCell, int maxX)
        {
            buttonCell.Size = GetScaledSize(buttonCell.Size);
            buttonCell.Location = GetScaledLocationFromRight(maxX, buttonCell.Location);
        }

        public static void ApplyTemplateImageCellScale(Resco.Controls.AdvancedTree.ImageCell imageCell)
        {
            imageCell.Location = GetScaledLocation(imageCell.Location);
            imageCell.Size = GetScaledSize(imageCell.Size);
        }

        /// <summary>
        /// Goes through GetScaledSize, so an image width of -1 stays -1.
        /// </summary>
        public static void ApplyImageListScale(Resco.Controls.ImageListEx imageList)
        {
            imageList.ImageSize = GetScaledSize(imageList.ImageSize);
        }

        public static Size GetScaledSize(Size origSize)
        {
            int width = origSize.Width;
            // A width of -1 passes through unscaled, while any other width, and always the height,
            // is multiplied. With Scale 2, (-1, 16) becomes (-1, 32).
            if (width != -1)
            {
                width *= MNUserControl.Scale;
            }
            return new System.Drawing.Size(width, origSize.Height * MNUserControl.Scale);
        }

        public static Point GetScaledLocation(Point origPoint)
        {
            return new Point(origPoint.X * MNUserControl.Scale, origPoint.Y * MNUserControl.Scale);
        }

        public static Point GetScaledLocationFromRight(int maxX, Point location)
        {
            // Example with maxX 240, X 200, Y 10 and Scale 2: the gap of 40 becomes 80, giving X
            // 160, and Y becomes 20.
            return new Point(maxX - ((maxX - location.X) * MNUserControl.Scale), location.Y * MNUserControl.Scale);
        }

        /// <summary>
        /// Same steps as the four-argument Control ApplyLayout, with the font always applied.
        /// </summary>
        public static void ApplyLayoutAndFont(System.Windows.Forms.Control control, FontStyle fontStyle)
        {
            MNUserControl.ApplyFont(control, fontStyle);
            control.Location = MNUserControl.GetScaledLocation(control.Location);
            control.Size = MNUserControl.GetScaledSize(control.Size);
        }

        /// <summary>
        /// After this, HandleKeyEvent returns false until a new callback is registered. An override
        /// that skips the base call leaves the callback set.
        /// </summary>
        public virtual void Destroy()
        {
            _OnKeyEventOccured = null;
        }
    }
}
