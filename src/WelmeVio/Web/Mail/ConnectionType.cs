/*
 * PopBeforeSMTP is 0, so an unset ConnectionType is PopBeforeSMTP, not None.
 */
namespace WelmeVio.Web.Mail {
public enum ConnectionType { PopBeforeSMTP, PopBeforeESMTP, SMTP, ESMTP, SSL, TLS, Office365, Google, CustomOAuth2, None, Auto }
}
