using System;
using System.Collections;
using System.IO;
using System.Text;
using Mabry.Net.Mime;
using WelmeVio.Logging;

namespace WelmeVio.Web.Mail
{
    /// <summary>
    /// Contains the mail contents
    /// </summary>
	[Serializable]
	public class MailContent
	{
		public string Subject = string.Empty;
		public string PlainTextBody = string.Empty;
        /// <summary>
        /// When set to true images in the HTML body are referenced as inline images.
        /// In addition, with CortexMail a new HTML body is created wherein the previous images
        /// are embedded (using the IMG SRC="data:image/png;base64,ENCODED_DATA").
        /// If set to false no inline images are created and no new HTML body is created.
        /// In this case IMG SRC protocol should be https or http because file images are not send.
        /// Default value is true
        /// </summary>
        public bool ProcessHTMLImages = true;
        /// <summary>
        /// This is not used anymore (previously used to create HTML body in CortexMail)
        /// IMG SRC tags may not point to an image outside the application directory
        /// So is desired the referencedImages (which when placed in the application directory should be
        /// indicated in the HTML body with IMG SRC="AppDir/ReferencedImage/file.*"
        /// </summary>
		public string InlineImageBasePath = string.Empty;
		private string htmlBody	= string.Empty;
		private ArrayList fileAttachments;

		public MailContent()
		{
			this.fileAttachments = new ArrayList();
		}

		public string HTMLBody
		{
			get
			{
				return this.htmlBody;
			}
			set
			{
				this.htmlBody	= value;
			}
		}

		public ArrayList FileAttachments
		{
			get
			{
				return this.fileAttachments;
			}
			set
			{
				this.fileAttachments = value;
			}
		}



        public static string EncodeHeaderForNonAscii(string text)
        {
            // The charset label comes from Encoding.Default, so it must match the encoding that
            // EncodeQuotedPrintable produces.
            var initial = "=?" + FetchCurrentCharset() + "?Q?";
            string final = "?=";
            /* RFC-2047: encoded-words may not be greater than 75 characters */
            int maxLength = initial.Length + final.Length;
            string result = "";
            string work = text;
            // Empty text skips the loop and returns an empty string.
            while (work.Length > 0)
            {
                string fragment = work;
                string encoded = null;
                string unencoded = null;
                /* Determine the maximum number of characters that can be encoded into
                 * 75 characters. Because the text is UTF-8, that could mean 25% to
                 * 100% can be encoded, so we start at a half and incrementally look for
                 * bigger fits */
                do
                {
                    encoded = EncodeQuotedPrintable(fragment);
                    unencoded = fragment;
                    // Each pass halves the candidate fragment until its encoded form plus wrapper
                    // fits in 75 characters; "unencoded" holds the fragment that was actually
                    // encoded. If the fallback in EncodeQuotedPrintable returns long plain text,
                    // halving still ends once the fragment is short enough.
                    fragment = fragment.Substring(0, fragment.Length / 2);
                } while (encoded.Length + maxLength > 75);
                work = work.Substring(unencoded.Length);
                // Following encoded-words are joined by CRLF plus a space, which folds the header
                // onto continuation lines.
                result += (result == "" ? "" : "\r\n ") + initial + encoded + final;
            }
            return result;
        }
        public static string FetchCurrentCharset()
        {
            return Encoding.Default.BodyName;
        }

        public static string EncodeQuotedPrintable(string plain)
        {
            try
            {
                using (QuotedPrintableEncoder encoder = new QuotedPrintableEncoder(plain))
                {
                    using (StreamReader reader = new StreamReader(encoder))
                    {
                        string encoded = reader.ReadToEnd();
                        // remove trailing \r\n
                        encoded = encoded.Substring(0, encoded.Length - 2);
                        // The library we are using doesn't quite follow RFC-4021 in that it must also
                        // encode spaces, tabs, and question marks
                        return encoded.Replace(" ", "=20").Replace("\t", "=09").Replace("?", "=3F").Replace("_", "=5F");
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Warning, "MailContent", "MC01", "EncodeQuotedPrintable failed", e);
                // On failure the text is returned unencoded, so the header may then contain raw
                // non-ASCII characters.
                return plain;
            }
        }

    }
}
