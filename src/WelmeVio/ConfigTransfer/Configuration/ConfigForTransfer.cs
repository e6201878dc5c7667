/*
 * Defines the root of a transfer template, which groups the four importable sections, and the
 * recipient entry used by the email section.
 */
using System;
using WelmeVio.Cloud.Imported;
using WelmeVio.Web.Mail;

namespace WelmeVio.ConfigTransfer.Configuration
{
    [Serializable]
    public class EmailRecipient
    {
        public string Name { get; set; } = string.Empty;

        public string EmailAddress { get; set; } = string.Empty;

        public MailContentType ContentType { get; set; }
    }

    [Serializable]
    public class ConfigForTransfer
    {
        public CryptoSafeGuardConfig CryptoSafeGuardConfig { get; set; }

        public EmailConfig EmailConfig { get; set; }

        public CmcConfig CmcConfig { get; set; }

        /// <summary>
        /// Typed as the abstract CloudConfig, so the concrete subclass survives serialization only
        /// through CloudConfig's XmlInclude list.
        /// </summary>
        public CloudConfig CloudConfig { get; set; }
    }
}
