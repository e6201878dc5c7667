using System;

namespace WelmeVio.Web.Mail
{
    /// <summary>
    /// One mail address with the recipient's name and the format (HTML, plain or summary) they
    /// want their mails in; HTML unless set otherwise.
    /// </summary>
    [Serializable]
    public class MailAddress
    {
        private string name;
        private string emailAddress;
        private MailContentType contentType = MailContentType.HTML;

        public MailAddress(string emailAddress)
            : this(string.Empty, emailAddress)
        {
        }

        public MailAddress(string name, string emailAddress)
        {
            this.name = name;
            this.emailAddress = emailAddress;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }

        public MailContentType ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }

        /// <summary>
        /// The address as a mail header gives it: "Name" &lt;address&gt;, or the bare address where
        /// there is no name.
        /// </summary>
        public string ToAddressString()
        {
            if (string.IsNullOrEmpty(name))
            {
                return emailAddress;
            }
            return "\"" + name + "\" <" + emailAddress + ">";
        }

        /// <summary>
        /// Equal where the address (in any case) and the format are the same; the name does not
        /// count.
        /// </summary>
        public override bool Equals(object obj)
        {
            MailAddress other = obj as MailAddress;
            if (other == null)
            {
                return false;
            }
            return string.Equals(emailAddress, other.emailAddress, StringComparison.OrdinalIgnoreCase) && contentType == other.contentType;
        }

        public override int GetHashCode()
        {
            return ((int)contentType).ToString().GetHashCode() ^ (emailAddress ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return ToAddressString();
        }
    }
}
