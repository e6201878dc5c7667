/*
 * Sends mail through the Mabry SMTP client. Connect must run first: it creates fresh SMTP and POP3
 * client objects and, for some connection types, opens and closes a POP3 session. It then picks
 * anonymous or LOGIN SMTP authentication, checks that the server answers, and connects. SendEmail
 * builds a MIME tree from MailContent: a single text/plain message for summaries, or
 * multipart/mixed with optional text, an HTML alternative carrying inline images rewritten to cid:
 * references, and file attachments. Every SMTP debug line is appended to CommunicationLog.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

using Mabry.Net;
using Mabry.Net.Clients.Mail;
using Mabry.Net.Mime;

using WelmeVio.IO;
using WelmeVio.Logging;

namespace WelmeVio.Web.Mail.Wrappers
{
    [Serializable]
    public class MabryMailComponent : IMailComponent 
    {
        #region Class: InlineImage

        /// <summary>
        /// Pairs a local image path with the Content-ID that the rewritten HTML refers to as "cid:"
        /// plus that ID.
        /// </summary>
        private class InlineImage
        {
            public String Path;
            public String ContentID;

            public InlineImage(String path, String contentID)
            {
                Path = path;
                ContentID = contentID;
            }
        }

        #endregion

        #region Class: MailAttachment

        /// <summary>
        /// Wraps one file path. The MIME type is worked out lazily and cached, and each read of
        /// Base64 loads the whole file again.
        /// </summary>
        private class MailAttachment
        {
            private string fileName;
            public string FileName
            {
                get { return fileName; }
            }

            public bool Exists
            {
                get { return File.Exists(fileName); }
            }

            private MimeType mimeType;
            public MimeType MimeType
            {
                get
                {
                    if (mimeType == null)
                        mimeType = new MimeType(fileName);

                    return mimeType;
                }
            }

            public string BaseFilename
            {
                get { return Path.GetFileName(fileName); }
            }

            public Mabry.Net.Mime.Base64Encoder Base64
            {
                // Each get reopens the file and builds a new encoder, so each caller reads this
                // only once per part.
                get { return GetBase64(fileName); }
            }

            public MailAttachment(string fileName)
            {
                this.fileName = fileName;
            }

            /// <summary>
            /// Copies the file into memory in 8192-byte chunks and wraps the memory stream in a
            /// Base64 encoder.
            /// </summary>
            private static Mabry.Net.Mime.Base64Encoder GetBase64(string filename)
            {
                int bytesRead;
                byte[] buffer = new byte[8192];
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                MemoryStream ms = new MemoryStream();

                // Read returns 0 only at end of file, so the loop copies the whole file. An empty
                // file yields an empty stream.
                do
                {
                    bytesRead = fs.Read(buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                        ms.Write(buffer, 0, bytesRead);
                }
                while (bytesRead > 0);

                fs.Close();
                ms.Flush();
                // The writes leave the position at the end of the data, and this moves it back to
                // the start before the encoder receives the stream.
                ms.Position = 0;    // This prevents trouble somewhere in the Mabry mail library

                Mabry.Net.Mime.Base64Encoder b64 = new Mabry.Net.Mime.Base64Encoder(ms);

                return b64;
            }
        }

        #endregion


        /// <summary>
        /// Created anew by each Connect call. SendEmail and Disconnect use it, so they need a prior
        /// Connect.
        /// </summary>
        private Mabry.Net.Clients.Mail.Smtp smtpServer;
        private Mabry.Net.Clients.Mail.Pop3 popServer;
        /// <summary>
        /// Grows with every debug event and is never cleared, even when Connect creates a new SMTP
        /// object.
        /// </summary>
        private String debugLog = String.Empty;

        public String CommunicationLog
        {
            get { return debugLog; }
        }

        public MabryMailComponent()
        {}

        /// <summary>
        /// Sets only the license keys. Connect and SendEmail set them again themselves.
        /// </summary>
        public void Init()
        {
            SetLicenseKeys();            
        }

        static void SetLicenseKeys() 
        {
            Mabry.Net.Clients.Mail.Licenser.Key = "YOUR-MABRY-LICENSE-KEY";
            Mabry.Net.Mime.Licenser.Key = "YOUR-MABRY-LICENSE-KEY";

            return;
        }
        
        public void Connect(ConnectionType connectionType, string serverName, bool hasAuthentication, string userName, string password, int popTimeoutInSeconds, int serverPort, int smtpTimeoutInSeconds)
        {
            // SSL is refused before any object is created, and the refusal is wrapped in the same
            // exception type as connection failures.
            if (connectionType == ConnectionType.SSL) { throw new CannotConnectToSMTPServerException(serverName, serverPort, new ArgumentException("Invalid to UseSSL with the Mabry email component")); }

            SetLicenseKeys();
            InstantiatePOPServerObject();
            InstantiateSMTPServerObject();

            // DebugMode is turned on so that the client raises Debug events, which
            // smtpServer_Debug appends to CommunicationLog.
            smtpServer.AuthenticationType = Smtp.AuthenticationTypes.None;
            smtpServer.DebugMode = DebugModes.Bidirectional;

            // The POP3 session is only opened and then closed. Any error from disconnecting or
            // disposing is swallowed, while a failure in Connect still propagates after the
            // cleanup. A new Pop3 object replaces the disposed one, so popServer is never left
            // disposed.
            if (MailServer.IsPopConnect(connectionType, hasAuthentication)) {
                try {
                    popServer.Connect(serverName, userName, password, popTimeoutInSeconds);
                }
                finally {
                    try {
                        popServer.Disconnect(popTimeoutInSeconds);
                    } catch {}
                    try {
                        popServer.Dispose();
                    } catch {}

                    InstantiatePOPServerObject();
                }
            }

            // Any combination that is neither anonymous nor authenticated throws here, which
            // happens after the POP3 step has already run.
            if (MailServer.IsAnonymousSMTPConnect(connectionType, hasAuthentication)) {
                smtpServer.AuthenticationType = Smtp.AuthenticationTypes.None;
                smtpServer.LogonName = string.Empty;
                smtpServer.LogonPassword = string.Empty;
            } 
            else if (MailServer.IsAuthenticatedSMTPConnect(connectionType, hasAuthentication)) {
                smtpServer.AuthenticationType = Smtp.AuthenticationTypes.LOGIN;
                smtpServer.LogonName = userName;
                smtpServer.LogonPassword = password;
            } 
            else {
                throw new ApplicationException("Incorrect authentication/connection type combination in mail component");
            }
            try {
                // Each failure of this probe is rethrown as CannotConnectToSMTPServerException
                // with the server name and port.
                MailServer.CheckSMTPServerResponds(serverName, serverPort, smtpTimeoutInSeconds);
            }
            catch (Exception e) {
                throw new CannotConnectToSMTPServerException(serverName, serverPort, e);
            }
            // This call is not wrapped, so its exceptions reach the caller unchanged.
            smtpServer.Connect(serverName, serverPort, smtpTimeoutInSeconds);
        }

        /// <summary>
        /// The Mabry SMTP client logs on with a password only: an OAuth2 logon is refused, as SSL
        /// is.
        /// </summary>
        public void Connect(string serverName, WelmeVio.OAuth2.OAuth2Credentials credentials, int serverPort, int smtpTimeoutInSeconds, WelmeVio.OAuth2.BaseAuth auth)
        {
            // Thrown before anything else runs, so smtpServer keeps whatever state an earlier
            // Connect gave it.
            throw new CannotConnectToSMTPServerException(serverName, serverPort, new ArgumentException("Invalid to use OAuth2 with the Mabry email component"));
        }

        public void Disconnect()
        {
            // Closes only the SMTP connection, because the POP3 session was already closed inside
            // Connect.
            smtpServer.Disconnect();

            return;
        }
        
        
        /// <summary>
        /// Returns true only when SendMessage succeeds. An XmlException while parsing image tags,
        /// or any send error, is logged and gives false. Other exceptions raised while the parts
        /// are being built, such as the one AddInlineImage throws for a non-image file, reach the
        /// caller.
        /// </summary>
        public bool SendEmail(MailContentType mailContentType, MailAddress fromAddress, MailContent message, MailRecipients recipients)
        {
            SetLicenseKeys();

            Message mmessage = new Message();
            bool retVal = false;
            
            if (!retVal) {
                mmessage.From = fromAddress.ToAddressString();
                mmessage.To = recipients.ToHeaderString();
                mmessage.CC = recipients.CCHeaderString();
                mmessage.BCC = recipients.BCCHeaderString();

                // Summary mail is a single text/plain message rather than a multipart one.
                if (mailContentType == MailContentType.Summary) {
                    mmessage.ContentType = "text";
                    mmessage.ContentSubtype = "plain";
                    mmessage.Subject = MailContent.EncodeHeaderForNonAscii(message.Subject);
                }
                else {
                    mmessage.ContentType = "multipart";
                    mmessage.ContentSubtype = "mixed";
                    mmessage.Subject = MailContent.EncodeHeaderForNonAscii(message.Subject);

                    // The boundary comes from the current tick count. The nested alternative and
                    // related parts append "alt" and "rlt" to it, so all three boundaries differ.
                    mmessage.MultipartBoundary = "----Contoso-Part-" + DateTimeEx.Now.Ticks;

                    // Stays null unless the type is HTML. Only the HTML branches below add to it.
                    Part body = null;
                    
                    if (mailContentType == MailContentType.HTML) {
                        body = new Part("multipart", "alternative");
                        body.MultipartBoundary = mmessage.MultipartBoundary + "alt";
                    }
                    
                    // A text part is added only for a non-empty PlainTextBody, so a plain-text
                    // mail with an empty body has no text part at all.
                    if (message.PlainTextBody != null && message.PlainTextBody.Length > 0) {
                        Part textPart = new Part("text", "plain");

                        // Any existing charset parameter is removed first so that the part carries
                        // exactly one, taken from the system default encoding.
                        const string charSetKey = "charset";
                        if (textPart.ContentSubtypeParameters[charSetKey] != null)
                            textPart.ContentSubtypeParameters.Remove(charSetKey);
                        string charSetValue = System.Text.Encoding.Default.BodyName;
                        textPart.ContentSubtypeParameters.Add(charSetKey, charSetValue);

                        // The header is replaced in the same way and names quoted-printable,
                        // matching the encoder that is set as the body stream below.
                        const string transferEncodingKey = "Content-Transfer-Encoding";
                        if (textPart.Headers[transferEncodingKey] != null)
                            textPart.Headers.Remove(transferEncodingKey);
                        textPart.Headers.Add(transferEncodingKey, "quoted-printable");

                        textPart.BodyStream = new QuotedPrintableEncoder(message.PlainTextBody);

                        // For PlainText the text part goes directly under multipart/mixed. For
                        // HTML it becomes the plain fallback inside multipart/alternative.
                        if (mailContentType == MailContentType.PlainText)
                            mmessage.Parts.Add(textPart);
                        else
                            body.Parts.Add(textPart);
                    }

                    if (mailContentType == MailContentType.HTML) {
                        if (message.HTMLBody != null && message.HTMLBody.Length > 0) {
                            Part html = new Part("multipart", "related");
                            html.MultipartBoundary = mmessage.MultipartBoundary + "rlt";

                            Part htmlPart = new Part("text", "html");
                            // Unlike the text part, the HTML charset is always UTF-8, whatever the
                            // system default encoding is.
                            if (htmlPart.ContentSubtypeParameters.IndexOf("charset") >= 0)
                                htmlPart.ContentSubtypeParameters.Remove("charset");
                            htmlPart.ContentSubtypeParameters.Add("charset", "UTF-8");

                            // Stays empty when image processing is off, and the HTML is then sent
                            // unchanged.
                            InlineImage[] images = new InlineImage[0];
                            string htmlBody = message.HTMLBody;
                            if (message.ProcessHTMLImages) {
                                try {
                                    htmlBody = SetHTMLAndImages(htmlBody, message.InlineImageBasePath, out images);
                                }
                                catch (XmlException e) {
                                    EventLog.AlternateLog("MABRY", e.ToString());
                                    return false;
                                }
                            }
                            
                            htmlPart.Body = htmlBody;
                            html.Parts.Add(htmlPart);

                            // The images are placed after the HTML part inside multipart/related,
                            // where the cid: references in the HTML point to them.
                            foreach (InlineImage image in images)
                                AddInlineImage(html, image.Path, image.ContentID);

                            body.Parts.Add(html);
                        }

                        // Added even when HTMLBody is empty, in which case the alternative part
                        // holds only the text part, or nothing.
                        mmessage.Parts.Add(body);
                    }

                    // Attachments sit at the top level for both PlainText and HTML mail. A missing
                    // file is logged and left out.
                    foreach (string filename in message.FileAttachments) 
                        AddAttachment(mmessage, filename);
                }

                try {
                    // The send timeout is fixed at 30 here, unlike the timeouts that Connect
                    // receives as arguments.
                    smtpServer.SendMessage(mmessage, 30);
                    retVal = true;
                }
                catch (Exception e) {
                    EventLog.AlternateLog("MABRY", e.ToString());
                    retVal = false;
                }
            }

            return retVal;
        }

        string SetHTMLAndImages(string html, string inlineImageBasePath, out InlineImage[] inlineImages)
        {
            inlineImages = new InlineImage[0];

            if (html == null)
                return null;

            System.Collections.ArrayList imagesInclude = new System.Collections.ArrayList();

            // Matches "<img " and the text up to ">", and captures a closing "/" in the group end.
            // Both <img src="x"/> and <img src="x"> match, but a tag with no space after img does
            // not.
            Regex r = new Regex("<img [^>]*[^>/](?<end>/)?>", RegexOptions.IgnoreCase);
            MatchCollection mc = r.Matches(html);

            if (mc.Count > 0) {
                XmlDocument xmlDoc = new XmlDocument();

                string[] imageRefs = new string[mc.Count];
                int imgCount = 0;
                foreach (Match m in mc) {
                    bool endWithSlash = (m.Groups["end"] != null && m.Groups["end"].Value.Length > 0);
                    string srcElem = m.Value;
                    // A tag without a self-closing slash gets "</img>" appended so that it can be
                    // loaded as an XML element.
                    if (!endWithSlash)
                        srcElem += "</img>";

                    // Each tag must be valid XML on its own, or LoadXml throws and SendEmail logs it
                    // and returns false.
                    xmlDoc.LoadXml(srcElem);
                    // A tag without src leaves a null slot in imageRefs, and that slot is skipped
                    // below.
                    XmlAttribute srcAttr = xmlDoc.DocumentElement.Attributes["src"];
                    if (srcAttr != null)
                        imageRefs[imgCount++] = srcAttr.Value;
                }

                System.Collections.SortedList images = new System.Collections.SortedList();
                foreach (string src in imageRefs) {
                    if (src == null)
                        continue;

                    string srcPath = null;
                    
                    r = new Regex(@"^(?<protocol>[a-z]+)://(?<path>.+)$", RegexOptions.IgnoreCase);
                    Match srcMatch = r.Match(src);
                    if (srcMatch != null && srcMatch.Success) {
                        if (srcMatch.Groups["protocol"].Value == "file") {
                            srcPath = srcMatch.Groups["path"].Value.ToLower();
                            if (srcPath.StartsWith("/"))
                                srcPath = srcPath.Substring(1);
                        }
                    }
                    else if (!String.IsNullOrEmpty(inlineImageBasePath))
                        srcPath = Path.Combine(inlineImageBasePath, src);
                    
                    // An exact duplicate src maps to one entry, so it gets a single image part and
                    // a single Content-ID.
                    if (srcPath != null && !images.Contains(src))
                        images.Add(src, srcPath);
                }

                imgCount = 0;
                foreach (string src in images.Keys) {
                    // IDs follow the sorted key order, with at least three digits: the third
                    // source becomes BA002, and the thousandth becomes BA999.
                    string imageContentID = String.Format("BA{0:D3}", imgCount++);
                    string imageFilename = (string)images[src];
                    imagesInclude.Add(new InlineImage(imageFilename, imageContentID));
                    
                    // The match ignores case and covers the whole HTML, not only src attributes.
                    // Each pass searches again from the start until no occurrence remains.
                    int match = html.IndexOf(src, StringComparison.OrdinalIgnoreCase);
                    while (match > -1) {
                        html = html.Substring(0, match) + "cid:" + imageContentID + html.Substring(match + src.Length);

                        match = html.IndexOf(src, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            // The array has the same order as the Content-IDs, which is the sorted order of the
            // sources.
            inlineImages = (InlineImage[])imagesInclude.ToArray(typeof(InlineImage));
            return html;
        }

        /// <summary>
        /// A missing file is logged at Info level and skipped, so the mail is still sent without
        /// it.
        /// </summary>
        void AddAttachment(Message mmessage, string fileName)
        {
            MailAttachment att = new MailAttachment(fileName);
            
            if (att.Exists == false)
            {
                EventLog.LogEvent(EventLevel.Info, "MabryMailComponent", "Warning: image '" + fileName + "' doesn't exist and cannot be attached to the email");
                return;
            }

            Mabry.Net.Mime.Base64Encoder b64Attachment = att.Base64;
            // The subtype string carries a name parameter with the bare file name, so the receiver
            // sees the file's name without its folder.
            Part part = new Part(att.MimeType.PrimaryType, att.MimeType.SubType + ";name=\"" + att.BaseFilename + "\"", b64Attachment);
            
            part.Headers.Add("Content-Transfer-Encoding", "base64");
            part.Headers.Add("Content-Disposition", "attachment");

            mmessage.Parts.Add(part);

            return;
        }

        void AddInlineImage(Part mmessage, string uriFilename, string contentID)
        {
            // The path string is parsed as a Uri and its LocalPath is used, so "c:/a.png" becomes
            // the Windows path c:\a.png.
            MailAttachment att = new MailAttachment(new Uri(uriFilename).LocalPath);

            if (att.Exists == false)
            {
                EventLog.LogEvent(EventLevel.Info, "MabryMailComponent", "Warning: image '" + uriFilename + "' doesn't exist and cannot be attached to the email");
                return;
            }

            // Thrown outside every try block in SendEmail, so the exception reaches SendEmail's
            // caller.
            if (att.MimeType.PrimaryType != "image")
                throw new ArgumentException("image uriFilename isn't an image");

            Part image = new Part(att.MimeType.PrimaryType, att.MimeType.SubType + ";name=\"" + att.BaseFilename + "\"", att.Base64);

            image.Body += "\n";

            image.Headers.Add("Content-Transfer-Encoding", "base64");
            image.Headers.Add("Content-Disposition", "inline");
            // The angle brackets form the Content-ID header value that the "cid:" references in
            // the HTML resolve to.
            image.Headers.Add("Content-ID", "<" + contentID + ">");

            mmessage.Parts.Add(image);

            return;
        }

        private void InstantiateSMTPServerObject()
        {
            // Up to five attempts are made. Only InvalidOperationException is retried, and the
            // fifth failure brings the counter to 0 and is rethrown.
            for (int retryCount = 5; retryCount > 0; ) {
                try {
                    smtpServer = new Smtp();
                    break;
                } catch (InvalidOperationException e) {
                    if (--retryCount == 0)
                        throw e;
                }
            }

            // The debug handler is attached to each new SMTP object, so every reconnect keeps
            // feeding CommunicationLog.
            smtpServer.Debug += new Smtp.DebugEventHandler(smtpServer_Debug);
        }

        private void InstantiatePOPServerObject()
        {
            // The same five-attempt retry as for SMTP, but no debug handler is attached.
            for (int retryCount = 5; retryCount > 0; ) {
                try {
                    popServer = new Pop3();
                    break;
                } catch (InvalidOperationException e) {
                    if (--retryCount == 0)
                        throw e;
                }
            }
        }

        private void smtpServer_Debug(object sender, DebugEventArgs e)
        {
            // Each debug message becomes one line of CommunicationLog.
            debugLog += e.DebugMessage + '\n';
        }

    }
}
