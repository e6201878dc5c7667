/*
 * Carries the mail server settings and the global recipient list in a transfer template. Import
 * first writes the server fields and saves them, then passes all recipients to the global email
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.Web.Mail;

namespace WelmeVio.ConfigTransfer.Configuration
{
    [Serializable]
    public class EmailConfig : IImportableConfig
    {
        public EmailConfig()
        {
            // Defaults to the Auto connection type and an empty recipient list.
            SmtpConnectionType = ConnectionType.Auto;
            Recipients = new List<EmailRecipient>();
        }

        public bool Enabled { get; set; }

        public string FromName { get; set; } = string.Empty;

        public string FromEmailAddress { get; set; } = string.Empty;

        public string SmtpServerName { get; set; } = string.Empty;

        public int SmtpServerPort { get; set; }

        public ConnectionType SmtpConnectionType { get; set; }

        public string SmtpUserName { get; set; } = string.Empty;

        public string SmtpPassword { get; set; } = string.Empty;

        public List<EmailRecipient> Recipients { get; set; }

        public void Import()
        {
            // Starts from the saved settings, so server properties not assigned below keep their
            // current values.
            var mailServer = MailServer.CreateInstanceUsingSavedSettings();
            mailServer.Enabled = Enabled;
            mailServer.FromAddress = new MailAddress(FromName, FromEmailAddress);
            mailServer.ServerName = SmtpServerName;
            mailServer.ServerPort = SmtpServerPort;
            mailServer.ConnectionType = SmtpConnectionType;
            mailServer.Username = SmtpUserName;
            mailServer.Password = SmtpPassword;
            mailServer.SaveSettings();

            // Select throws if Recipients is null; each recipient becomes a BAMailAddress with its
            // address, name and content type.
            var mailAddresses = Recipients
                .Select(r => new BAMailAddress(r.EmailAddress, r.Name, r.ContentType)).ToArray();
            GlobalEmailList.Instance.Set(mailAddresses);
        }
    }
}
