/*
 * Mail authentication kinds, with Undefined as the zero default.
 */
namespace WelmeVio.Web.Mail {
public enum AuthenticationType { Undefined, SMTP, Office365, Google, CustomOAuth2 }
}
