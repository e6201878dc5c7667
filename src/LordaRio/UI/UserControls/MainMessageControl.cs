namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.UI.Common;

    /// <summary>
    /// The view of the messages panel: an HTML page in a web browser where one renders, else (on
    /// Windows Server Core, and on Mono, whose WebBrowser has no document) the messages as
    /// coloured lines of a read-only rich text box, their anchors as links that raise
    /// NavigatingRtb with the anchor's target.
    /// </summary>
    public class MainMessageControl : UserControl
    {
        private static readonly Regex AnchorRegex = new Regex("<a\\s[^>]*href\\s*=\\s*[\"']?([^\"'>\\s]*)[\"']?[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex BreakRegex = new Regex("<br\\s*/?>", RegexOptions.IgnoreCase);
        private static readonly Regex TagRegex = new Regex("<[^>]+>");

        private readonly UGWebBrowser _browser;
        private readonly RichTextBox _textView;
        private readonly List<KeyValuePair<Range, string>> _links = new List<KeyValuePair<Range, string>>();
        private int _verticalPosition;

        public event WebBrowserNavigatingEventHandler NavigatingWb;

        public event NavigatingEventHandler NavigatingRtb;

        private struct Range
        {
            public int Start;
            public int Length;
        }

        public MainMessageControl()
        {
            if (IsBrowserView)
            {
                _browser = new UGWebBrowser { Dock = DockStyle.Fill, Name = "wbBrowser" };
                _browser.Navigating += (sender, e) =>
                {
                    if (NavigatingWb != null)
                    {
                        NavigatingWb(this, e);
                    }
                };
                Controls.Add(_browser);
            }
            else
            {
                _textView = new RichTextBox
                {
                    Dock = DockStyle.Fill,
                    Name = "rtbBrowser",
                    ReadOnly = true,
                    BackColor = Colors.MessagesBackColor,
                    BorderStyle = BorderStyle.None,
                    DetectUrls = false,
                    WordWrap = true
                };
                _textView.MouseUp += TextViewOnMouseUp;
                _textView.MouseMove += TextViewOnMouseMove;
                Controls.Add(_textView);
            }
        }

        /// <summary>
        /// True where the messages are an HTML page: a web browser renders here.
        /// </summary>
        public static bool IsBrowserView
        {
            get { return Type.GetType("Mono.Runtime") == null && !CommonUtils.CheckServerCoreOs(); }
        }

        /// <summary>
        /// The shown page; null in the text view and until the browser has one.
        /// </summary>
        public HtmlDocument Document
        {
            get { return _browser != null ? _browser.Document : null; }
        }

        public string DocumentText
        {
            set
            {
                if (_browser != null)
                {
                    _browser.DocumentText = value;
                }
                else
                {
                    _links.Clear();
                    _textView.Text = value;
                }
            }
        }

        public bool IsWebBrowserContextMenuEnabled
        {
            get { return _browser == null || _browser.IsWebBrowserContextMenuEnabled; }
            set
            {
                if (_browser != null)
                {
                    _browser.IsWebBrowserContextMenuEnabled = value;
                }
            }
        }

        /// <summary>
        /// How far down the view is scrolled, in pixels; each page drawn is scrolled to it.
        /// </summary>
        public int VerticalPosition
        {
            get { return _verticalPosition; }
            set
            {
                _verticalPosition = value;
                ScrollToPosition();
            }
        }

        private void ScrollToPosition()
        {
            if (_browser != null)
            {
                if (_browser.Document != null && _browser.Document.Window != null)
                {
                    _browser.Document.Window.ScrollTo(0, _verticalPosition);
                }
            }
            else if (_textView.TextLength > 0)
            {
                _textView.SelectionStart = _textView.GetCharIndexFromPosition(new Point(0, _verticalPosition));
                _textView.SelectionLength = 0;
                _textView.ScrollToCaret();
            }
        }

        /// <summary>
        /// The browser, which fills the control, shows the control's context menu (its own is
        /// turned off by IsWebBrowserContextMenuEnabled).
        /// </summary>
        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            if (_browser != null)
            {
                _browser.ContextMenuStrip = ContextMenuStrip;
            }
        }

        /// <summary>
        /// The browser opens the address; the text view has pages only of messages, so any address
        /// shows it empty.
        /// </summary>
        public void Navigate(string url)
        {
            if (_browser != null)
            {
                _browser.Navigate(url);
            }
            else
            {
                DocumentText = string.Empty;
            }
        }

        /// <summary>
        /// Writes a whole new HTML page in the browser.
        /// </summary>
        public void OpenNew(string html)
        {
            if (_browser == null || _browser.Document == null)
            {
                return;
            }

            HtmlDocument document = _browser.Document.OpenNew(true);
            document.Write(html);
            ScrollToPosition();
        }

        /// <summary>
        /// Shows the messages in the text view, one a paragraph in its colour; an anchor shows its
        /// text underlined as a link to its target, a line break starts a new line and other tags
        /// are dropped.
        /// </summary>
        public void OpenNew(List<TextBoxMessage> messages)
        {
            if (_textView == null)
            {
                return;
            }

            _textView.Clear();
            _links.Clear();
            foreach (TextBoxMessage message in messages)
            {
                string text = BreakRegex.Replace(message.Message ?? string.Empty, Environment.NewLine);
                int position = 0;
                foreach (Match anchor in AnchorRegex.Matches(text))
                {
                    AppendText(text.Substring(position, anchor.Index - position), message.Color, false);
                    int start = _textView.TextLength;
                    string caption = AppendText(anchor.Groups[2].Value, Colors.LinkColor, true);
                    _links.Add(new KeyValuePair<Range, string>(new Range { Start = start, Length = caption.Length }, anchor.Groups[1].Value));
                    position = anchor.Index + anchor.Length;
                }

                AppendText(text.Substring(position), message.Color, false);
                AppendText(Environment.NewLine, message.Color, false);
            }

            ScrollToPosition();
        }

        private string AppendText(string html, Color color, bool link)
        {
            string text = System.Net.WebUtility.HtmlDecode(TagRegex.Replace(html, string.Empty));
            if (text.Length == 0)
            {
                return text;
            }

            _textView.SelectionStart = _textView.TextLength;
            _textView.SelectionLength = 0;
            _textView.SelectionColor = color;
            _textView.SelectionFont = new Font(_textView.Font, link ? FontStyle.Underline : FontStyle.Regular);
            _textView.AppendText(text);
            return text;
        }

        private string LinkAt(Point location)
        {
            if (_textView.TextLength == 0)
            {
                return null;
            }

            int index = _textView.GetCharIndexFromPosition(location);
            foreach (KeyValuePair<Range, string> link in _links)
            {
                if (index >= link.Key.Start && index < link.Key.Start + link.Key.Length)
                {
                    return link.Value;
                }
            }

            return null;
        }

        private void TextViewOnMouseMove(object sender, MouseEventArgs e)
        {
            _textView.Cursor = LinkAt(e.Location) != null ? Cursors.Hand : Cursors.IBeam;
        }

        private void TextViewOnMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || _textView.SelectionLength > 0)
            {
                return;
            }

            string link = LinkAt(e.Location);
            if (link != null && NavigatingRtb != null)
            {
                NavigatingRtb(this, new NavigatingEventArgs(link));
            }
        }

        /// <summary>
        /// The text selected in the view; empty when none.
        /// </summary>
        public string GetSelectedBrowserText()
        {
            if (_browser != null)
            {
                return _browser.GetSelectedBrowserText();
            }

            return _textView.SelectedText;
        }
    }
}
