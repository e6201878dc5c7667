using System;

using WelmeVio.Logging;

namespace WelmeVio.Text
{
    public abstract class Any { }
    public abstract class HeadElement : Any { }
    public abstract class Head : Any { }
    public abstract class Body : Any { }
    public abstract class TableRow : Any { }
    public abstract class TableCell : Any { }
    public abstract class ListItem : Any { }
    public abstract class Anchor : Any { }

    /// <summary>
    /// Breaks long HTML lines in to tags so that the e-mail is presented correctly by all browsers.
    /// </summary>
    [Serializable]
    public class HTMLLineBreaker
    {
        /// <summary>
        /// Lines shorter than maxLineLength are copied unchanged. Longer ones are split only at the
        /// space that follows a tag name, so text and attribute values are never cut. Every output
        /// line ends with Environment.NewLine.
        /// </summary>
        public static string BreakDocument(string html, int maxLineLength)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Dropping carriage returns lets CRLF and LF input split into the same lines.
            html = html.Replace("\r", "");

            string[] lines = html.Split('\n');

            foreach (string line in lines)
            {
                if (line.Length < maxLineLength)
                {
                    sb.AppendLine(line);
                    continue;
                }

                string lineRef = line;

                while (lineRef.Length >= maxLineLength)
                {
                    int afterSpace = -1;
                    // Find the space following an HTML tag name, stopping once past maxLineLength
                    for (int i = 0; i < lineRef.Length; i++)
                    {
                        // Check if we are in a HTML tag
                        if (lineRef[i] == '<')
                        {
                            i++;
                            // Skip the tag (tag ends with '>' or ' ')
                            for (; (i < lineRef.Length) && (lineRef[i] != ' ') && (lineRef[i] != '>'); i++) { }

                            // break if last tag or if space found
                            if (i >= lineRef.Length)
                            {
                                break;
                            }
                            else if (lineRef[i] == ' ')
                            {
                                // Keeps the first candidate at or beyond maxLineLength, otherwise
                                // the last one seen. With max 80 and candidates at 30, 70, 95 and
                                // 120, the break is at 95, so a piece may exceed the limit.
                                if (afterSpace >= maxLineLength && afterSpace != -1)
                                {
                                    break;
                                }

                                afterSpace = i;
                                i++;
                            }
                        }
                    }

                    // No break point was found, so the rest is written unsplit, which also ends
                    // the loop.
                    if (afterSpace <= 0)
                    {
                        break;
                    }

                    sb.AppendLine(lineRef.Substring(0, afterSpace));
                    // The remainder begins with the space, so "<td class=..." becomes "<td", then
                    // a new line with " class=...", and the markup parses the same.
                    lineRef = lineRef.Substring(afterSpace);
                }

                sb.AppendLine(lineRef);
            }

            return sb.ToString();
        }
    }
}
