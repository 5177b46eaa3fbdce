// Stand-in for Microsoft.WindowsCE.Forms.InputPanel (.NET Compact Framework): the soft input panel (SIP).
// This machine has no soft keyboard: the panel keeps its Enabled state and reports it, and its Bounds
// cover no screen area, so the forms that make room for it keep their full size.
using System;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool _enabled;

        public InputPanel()
        {
        }

        public InputPanel(IContainer container)
            : this()
        {
            if (container != null)
                container.Add(this);
        }

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                EventHandler handler = EnabledChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>The panel's rectangle on the screen: empty height, as no soft keyboard exists here.</summary>
        public Rectangle Bounds
        {
            get { return Rectangle.Empty; }
        }

        /// <summary>The screen area that the panel leaves free.</summary>
        public Rectangle VisibleDesktop
        {
            get { return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea; }
        }
    }
}
