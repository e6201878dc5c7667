using System.Drawing;
using System.Drawing.Drawing2D;

namespace BitLockerPrepare.Properties
{
    /// <summary>
    /// The program's pictures: its window icon (a padlock) and the 16-pixel pictures of a row's
    /// buttons, drawn once on first use.
    /// </summary>
    internal static class Resources
    {
        private static Icon bitLocker;
        private static Bitmap play, pause, eject, refresh;

        internal static Icon BitLocker
        {
            get
            {
                if (bitLocker == null)
                {
                    using (Bitmap picture = Draw(32, (g, pen, brush) =>
                    {
                        g.DrawArc(new Pen(Color.DimGray, 4), 8, 2, 16, 20, 180, 180);
                        g.FillRectangle(new SolidBrush(Color.Goldenrod), 5, 13, 22, 17);
                        g.FillEllipse(Brushes.DimGray, 14, 18, 5, 5);
                    }))
                    {
                        bitLocker = Icon.FromHandle(picture.GetHicon());
                    }
                }
                return bitLocker;
            }
        }

        internal static Bitmap play16
        {
            get { return play ?? (play = Draw(16, (g, pen, brush) => g.FillPolygon(brush, new[] { new Point(4, 2), new Point(13, 8), new Point(4, 14) }))); }
        }

        internal static Bitmap pause16
        {
            get { return pause ?? (pause = Draw(16, (g, pen, brush) => { g.FillRectangle(brush, 3, 2, 4, 12); g.FillRectangle(brush, 9, 2, 4, 12); })); }
        }

        internal static Bitmap eject16
        {
            get { return eject ?? (eject = Draw(16, (g, pen, brush) => { g.FillPolygon(brush, new[] { new Point(8, 2), new Point(14, 9), new Point(2, 9) }); g.FillRectangle(brush, 2, 11, 12, 3); })); }
        }

        internal static Bitmap refresh16
        {
            get
            {
                return refresh ?? (refresh = Draw(16, (g, pen, brush) =>
                {
                    g.DrawArc(pen, 2, 2, 12, 12, 300, 300);
                    g.FillPolygon(brush, new[] { new Point(10, 0), new Point(15, 4), new Point(9, 6) });
                }));
            }
        }

        private delegate void Painter(Graphics g, Pen pen, Brush brush);

        private static Bitmap Draw(int size, Painter paint)
        {
            Bitmap picture = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(picture))
            using (Pen pen = new Pen(Color.FromArgb(40, 90, 160), 2))
            using (Brush brush = new SolidBrush(Color.FromArgb(40, 90, 160)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                paint(g, pen, brush);
            }
            return picture;
        }
    }
}
