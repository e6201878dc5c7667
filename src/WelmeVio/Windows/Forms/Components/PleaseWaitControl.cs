using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Components
{
    /// <summary>
    /// A waiting indicator: an arc that turns while Rotating is set, with an optional message
    /// beside it.
    /// </summary>
    public class PleaseWaitControl : Control
    {
        public enum IconSize
        {
            Small,
            Large
        }

        private readonly Timer turnTimer = new Timer { Interval = 100 };
        private IconSize displaySize = IconSize.Small;
        private string message = string.Empty;
        private int angle;

        public PleaseWaitControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            turnTimer.Tick += delegate { angle = (angle + 30) % 360; Invalidate(); };
        }

        public IconSize DisplaySize
        {
            get { return displaySize; }
            set { displaySize = value; Invalidate(); }
        }

        public string Message
        {
            get { return message; }
            set { message = value ?? string.Empty; Invalidate(); }
        }

        public bool Rotating
        {
            get { return turnTimer.Enabled; }
            set { turnTimer.Enabled = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = displaySize == IconSize.Small ? 16 : 32;
            Rectangle icon = new Rectangle(1, Math.Max(0, (Height - size) / 2) + 1, size - 3, size - 3);
            using (Pen pen = new Pen(ForeColor, displaySize == IconSize.Small ? 2 : 3))
            {
                e.Graphics.DrawArc(pen, icon, angle, 270);
            }
            if (message.Length > 0)
            {
                TextRenderer.DrawText(e.Graphics, message, Font, new Point(size + 4, Math.Max(0, (Height - Font.Height) / 2)), ForeColor);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                turnTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
