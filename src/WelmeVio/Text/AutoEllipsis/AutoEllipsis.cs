using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.Text.AutoEllipsis
{
    /// <summary>
    /// Where a text too wide for its space is cut: at its start, its end or in its middle.
    /// </summary>
    public enum EllipsisFormat
    {
        None,
        End,
        Start,
        Middle
    }

    /// <summary>
    /// Shortens a text to the width given, drawn in the font given, by putting "..." where the
    /// format says in place of as many characters as it takes.
    /// </summary>
    public static class Ellipsis
    {
        public const string EllipsisChars = "...";

        public static string Compact(string text, Graphics graphics, int width, Font font, EllipsisFormat format)
        {
            if (string.IsNullOrEmpty(text) || format == EllipsisFormat.None || Fits(text, graphics, width, font))
                return text;

            // The longest part of the text that fits beside the ellipsis, found by halving.
            int shortest = 0;
            int longest = text.Length;
            while (shortest < longest)
            {
                int keep = (shortest + longest + 1) / 2;
                if (Fits(Cut(text, keep, format), graphics, width, font))
                    shortest = keep;
                else
                    longest = keep - 1;
            }
            return Cut(text, shortest, format);
        }

        private static bool Fits(string text, Graphics graphics, int width, Font font)
        {
            return TextRenderer.MeasureText(graphics, text, font).Width <= width;
        }

        private static string Cut(string text, int keep, EllipsisFormat format)
        {
            switch (format)
            {
                case EllipsisFormat.Start:
                    return EllipsisChars + text.Substring(text.Length - keep);
                case EllipsisFormat.Middle:
                    int head = keep / 2;
                    return text.Substring(0, head) + EllipsisChars + text.Substring(text.Length - (keep - head));
                default:
                    return text.Substring(0, keep) + EllipsisChars;
            }
        }
    }
}
