// Stand-in for Mabry's MIME library (Mabry.Net.Mime): messages and parts that render to RFC 822 /
// MIME text, and the base64 and quoted-printable encoders, as WelmeVio.Web.Mail uses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mabry.Net.Mime
{
    /// <summary>
    /// The library's licence key; kept as given.
    /// </summary>
    public static class Licenser
    {
        public static string Key { get; set; }
    }

    /// <summary>
    /// Ordered name/value pairs: a part's headers, or the parameters after its content subtype.
    /// Names compare without case.
    /// </summary>
    public class NameValueList
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public int Count
        {
            get { return items.Count; }
        }

        public string this[string name]
        {
            get
            {
                int i = IndexOf(name);
                return i < 0 ? null : items[i].Value;
            }
        }

        public int IndexOf(string name)
        {
            return items.FindIndex(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Add(string name, string value)
        {
            items.Add(new KeyValuePair<string, string>(name, value));
        }

        public void Remove(string name)
        {
            items.RemoveAll(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<KeyValuePair<string, string>> Items
        {
            get { return items; }
        }
    }

    /// <summary>
    /// One MIME entity: a content type, headers, and either a body or (multipart) child parts.
    /// </summary>
    public class Part
    {
        private string body;
        private Stream bodyStream;

        public Part(string contentType, string contentSubtype)
        {
            ContentType = contentType;
            ContentSubtype = contentSubtype;
            Headers = new NameValueList();
            ContentSubtypeParameters = new NameValueList();
            Parts = new List<Part>();
        }

        public Part(string contentType, string contentSubtype, Stream bodyStream)
            : this(contentType, contentSubtype)
        {
            this.bodyStream = bodyStream;
        }

        public string ContentType { get; set; }
        public string ContentSubtype { get; set; }
        public string MultipartBoundary { get; set; }
        public NameValueList Headers { get; private set; }
        public NameValueList ContentSubtypeParameters { get; private set; }
        public List<Part> Parts { get; private set; }

        /// <summary>
        /// The body is read from this stream (e.g. an encoder) when the part is written.
        /// </summary>
        public Stream BodyStream
        {
            get { return bodyStream; }
            set { bodyStream = value; body = null; }
        }

        /// <summary>
        /// The body text; reading it takes in what a body stream holds.
        /// </summary>
        public string Body
        {
            get
            {
                if (body == null && bodyStream != null)
                {
                    using (StreamReader reader = new StreamReader(bodyStream, Encoding.ASCII))
                    {
                        body = reader.ReadToEnd();
                    }
                    bodyStream = null;
                }
                return body;
            }
            set
            {
                body = value;
                bodyStream = null;
            }
        }

        public bool IsMultipart
        {
            get { return string.Equals(ContentType, "multipart", StringComparison.OrdinalIgnoreCase); }
        }

        protected virtual void WriteHeaders(StringBuilder text)
        {
            StringBuilder contentType = new StringBuilder(ContentType + "/" + ContentSubtype);
            foreach (KeyValuePair<string, string> p in ContentSubtypeParameters.Items)
            {
                contentType.Append("; " + p.Key + "=" + p.Value);
            }
            if (IsMultipart)
            {
                contentType.Append("; boundary=\"" + MultipartBoundary + "\"");
            }
            text.Append("Content-Type: " + contentType + "\r\n");
            foreach (KeyValuePair<string, string> h in Headers.Items)
            {
                text.Append(h.Key + ": " + h.Value + "\r\n");
            }
        }

        /// <summary>
        /// Writes the headers, a blank line and the body or the child parts between boundaries.
        /// </summary>
        public void WriteTo(StringBuilder text)
        {
            WriteHeaders(text);
            text.Append("\r\n");
            if (IsMultipart)
            {
                foreach (Part part in Parts)
                {
                    text.Append("--" + MultipartBoundary + "\r\n");
                    part.WriteTo(text);
                    text.Append("\r\n");
                }
                text.Append("--" + MultipartBoundary + "--\r\n");
            }
            else
            {
                text.Append(Body ?? string.Empty);
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            WriteTo(text);
            return text.ToString();
        }
    }

    /// <summary>
    /// A whole mail: addresses and subject in its headers, then its content like any part.
    /// </summary>
    public class Message : Part
    {
        public Message()
            : base("text", "plain")
        {
        }

        public string From { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        /// <summary>
        /// Receives the mail but is never written into it.
        /// </summary>
        public string BCC { get; set; }
        public string Subject { get; set; }

        protected override void WriteHeaders(StringBuilder text)
        {
            text.Append("From: " + AddressHeader(From) + "\r\n");
            text.Append("To: " + AddressHeader(To) + "\r\n");
            if (!string.IsNullOrEmpty(CC))
            {
                text.Append("Cc: " + AddressHeader(CC) + "\r\n");
            }
            text.Append("Subject: " + Subject + "\r\n");
            text.Append("Date: " + DateTime.Now.ToString("ddd, dd MMM yyyy HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture) + DateTime.Now.ToString("zzz").Replace(":", "") + "\r\n");
            text.Append("MIME-Version: 1.0\r\n");
            base.WriteHeaders(text);
        }

        /// <summary>
        /// An address list as the header carries it: a quoted display name with characters outside
        /// ASCII goes as an RFC 2047 encoded-word (UTF-8, base64), the rest as given.
        /// </summary>
        private static string AddressHeader(string list)
        {
            return list == null ? null : System.Text.RegularExpressions.Regex.Replace(list, "\"([^\"]*[^\\x00-\\x7F][^\"]*)\"",
                m => "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(m.Groups[1].Value)) + "?=");
        }

        /// <summary>
        /// Every address of To, CC and BCC, without display names.
        /// </summary>
        public IEnumerable<string> Recipients
        {
            get
            {
                foreach (string list in new[] { To, CC, BCC })
                {
                    if (string.IsNullOrEmpty(list))
                    {
                        continue;
                    }
                    foreach (string address in list.Split(','))
                    {
                        string a = address.Trim();
                        int lt = a.LastIndexOf('<');
                        if (lt >= 0)
                        {
                            a = a.Substring(lt + 1).TrimEnd('>');
                        }
                        if (a.Length > 0)
                        {
                            yield return a;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A readable stream of the text produced by encoding some input.
    /// </summary>
    public abstract class EncoderStream : MemoryStream
    {
        protected void SetText(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Write(bytes, 0, bytes.Length);
            Position = 0;
        }
    }

    /// <summary>
    /// Reads the input stream from its current position and gives it base64 encoded, in lines of
    /// 76 characters.
    /// </summary>
    public class Base64Encoder : EncoderStream
    {
        public Base64Encoder(Stream input)
        {
            MemoryStream data = new MemoryStream();
            input.CopyTo(data);
            SetText(Convert.ToBase64String(data.ToArray(), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
        }
    }

    /// <summary>
    /// Gives the text quoted-printable encoded in the system's default code page: '=' and bytes
    /// outside printable ASCII become =XX, lines longer than 76 get soft breaks, and the output
    /// ends with CRLF. Spaces, tabs, '?' and '_' are left as they are.
    /// </summary>
    public class QuotedPrintableEncoder : EncoderStream
    {
        public QuotedPrintableEncoder(string text)
        {
            StringBuilder result = new StringBuilder();
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            foreach (string line in lines)
            {
                int lineLength = 0;
                foreach (byte b in Encoding.Default.GetBytes(line))
                {
                    string encoded = (b == (byte)'=' || b > 126 || (b < 32 && b != (byte)'\t'))
                        ? "=" + b.ToString("X2")
                        : ((char)b).ToString();
                    if (lineLength + encoded.Length > 75)
                    {
                        result.Append("=\r\n");
                        lineLength = 0;
                    }
                    result.Append(encoded);
                    lineLength += encoded.Length;
                }
                result.Append("\r\n");
            }
            SetText(result.ToString());
        }
    }
}
