using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using LordaRio.UI.Common;

namespace LordaRio.ServiceClasses
{
    public static class Utils
    {
        /// <summary>
        /// Turns a message with resource macros into text: each "@@Key|arg|...@@" becomes the
        /// string App/Strings/Key (the key itself when there is none) formatted with its arguments;
        /// a key marked "##R" is an error, shown red when markErrors is set. removeTags turns line
        /// breaks into new lines and drops the other HTML tags, for plain controls.
        /// </summary>
        public static string ParseString(string text, bool removeTags, bool markErrors)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            string[] segments = text.Split(new[] { "@@" }, StringSplitOptions.None);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < segments.Length; i++)
            {
                if (i % 2 == 0 || i == segments.Length - 1)
                {
                    sb.Append(segments[i]);
                    continue;
                }
                string macro = segments[i];
                bool isError = macro.StartsWith("##R");
                if (isError)
                {
                    macro = macro.Substring(3);
                }
                string[] parts = macro.Split('|');
                string value;
                if (!ProductManager.ReadResource("App/Strings/" + parts[0], out value) || value == null)
                {
                    value = parts[0];
                }
                if (parts.Length > 1)
                {
                    object[] args = new object[parts.Length - 1];
                    Array.Copy(parts, 1, args, 0, args.Length);
                    value = string.Format(value, args);
                }
                if (isError && markErrors)
                {
                    value = "<font color=\"red\">" + value + "</font>";
                }
                sb.Append(value);
            }
            string result = sb.ToString();
            if (removeTags)
            {
                result = Regex.Replace(result, "<br\\s*/?>", Environment.NewLine, RegexOptions.IgnoreCase);
                result = Regex.Replace(result, "<[^>]+>", string.Empty);
            }
            return result;
        }

        /// <summary>
        /// The colour as HTML writes it, e.g. "#F0F0F0".
        /// </summary>
        public static string GetHexColor(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
