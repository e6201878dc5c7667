using System;
using System.Xml.Serialization;
using WelmeVio.Globalization;

namespace WelmeVio.Web.Mail
{
	/// <summary>
	/// Description for the connection types mail
	/// </summary>
	[Serializable]
	public class ConnectionTypeItem
	{
		/// <summary>
		/// Constructor for a given connection item.
		/// </summary>
		/// <param name="type">Type of connection.</param>
		public ConnectionTypeItem( ConnectionType type)
		{
			Type =type;
			switch(Type)
			{
				// Each branch copies the current text, so a later change to the static strings
				// does not update items that already exist.
				case ConnectionType.ESMTP:
					Description = ESMTPText;
					break;
				case ConnectionType.PopBeforeESMTP:
					Description = PopBeforeESMTPText;
					break;
				case ConnectionType.PopBeforeSMTP:
					Description = PopBeforeSMTPText;
					break;
				case ConnectionType.SMTP:
					Description = SMTPText;
					break;
				case ConnectionType.SSL:
					Description = SSLText;
					break;
				case ConnectionType.TLS:
					Description = IntegratedTLSText;
					break;
                case ConnectionType.Office365:
                    Description = Office365;
                    break;
                case ConnectionType.Google:
                    Description = Google;
                    break;
                case ConnectionType.CustomOAuth2:
                    Description = CustomOAuth2;
                    break;
                // Any ConnectionType value without a case of its own, including one added to the
                // enum later, gets the generic fallback text.
                default:
					Description = defaultDescription;
					break;
			}
		}

		/// <summary>
		/// An ESMTP requires authentication
		/// </summary>
		[LocalizedSetting]
		private static string ESMTPText = "Extended SMTP";
		/// <summary>
		/// An ESMTP that should be connected with a popbefore
		/// </summary>
		[LocalizedSetting]
		private static string PopBeforeESMTPText = "POP before extended SMTP";
		/// <summary>
		/// An SMTP that should be connected with a popbefore
		/// </summary>
		[LocalizedSetting]
		private static string PopBeforeSMTPText = "POP before SMTP";
		/// <summary>
		/// A SMTP doesn't require authentication.
		/// </summary>
		[LocalizedSetting]
		private static string SMTPText = "Plain SMTP";
		/// <summary>
		/// An SMTP connection over SSL.
		/// </summary>
		[LocalizedSetting]
		private static string SSLText ="SSL";
		/// <summary>
		/// An SMTP connection over TLS.
		/// </summary>
		[LocalizedSetting]
		private static string IntegratedTLSText="TLS";
        /// <summary>
        /// An SMTP se using Office 365 servers.
        /// </summary>
        [LocalizedSetting]
        private static string Office365 = "Office 365";
        /// <summary>
        /// An SMTP se using Google/GSuite servers.
        /// </summary>
        [LocalizedSetting]
        private static string Google = "Google";
        /// <summary>
        /// Same kind of text as the ones above: shown for custom OAuth2 connections and open to
        /// translation.
        /// </summary>
        [LocalizedSetting]
        private static string CustomOAuth2 = "Custom OAuth2";
        /// <summary>
        /// Shown when the type has no case of its own in the constructor, or when Description is
        /// null.
        /// </summary>
        [LocalizedSetting]
        private static string defaultDescription="Unknown connection type, check ConnectionTypeItem";

		/// <summary>
		/// Type of connection
		/// </summary>
		public ConnectionType Type;
		/// <summary>
		/// Description of the connection type.
		/// </summary>
		public string Description;
		/// <summary>
		/// Returns true if authentication is required.
		/// </summary>
		public bool RequiresAuthentication
		{
		    // Only plain SMTP is treated as needing no sign-in; every other type, including
		    // unknown values, reports that it requires authentication.
		    get { return Type != ConnectionType.SMTP; }
		}
		/// <summary>
		/// Override the ToString(), so it returns the Description.
		/// </summary>
		/// <returns><see cref="Description"/></returns>
		public override string ToString()
		{
			// Description is a public field and can be set to null after construction, so the
			// fallback text keeps ToString from returning null in lists.
			if (Description!=null)
			{
				return Description;
			}
			return defaultDescription;
		}

        /// <summary>
        /// Runs once before the first instance is built, so the LocalizedSettings.Load call can
        /// replace the default English texts before any constructor copies one into Description.
        /// </summary>
        static ConnectionTypeItem()
        {
            LocalizedSettings.Load(typeof(WelmeVio.Web.Mail.ConnectionTypeItem));
        }
    }
}
