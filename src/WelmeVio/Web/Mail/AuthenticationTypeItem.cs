/*
 * Pairs an AuthenticationType value with a display text taken from static strings marked for
 * localization. The static constructor hands the type to LocalizedSettings.Load before any
 * instance exists, so the constructor's switch reads whatever those strings hold by then. Enum
 * values outside the four known cases get the fallback text, which ToString also returns when
 * Description has been set to null.
 */
using System;
using WelmeVio.Globalization;

namespace WelmeVio.Web.Mail
{
    [Serializable]
    public class AuthenticationTypeItem
    {

        [LocalizedSetting] private static string Office365Text = "Office 365";
        [LocalizedSetting] private static string GoogleText = "Google";
        [LocalizedSetting] private static string SMTPText = "SMTP";
        [LocalizedSetting] private static string OAuth2Text = "Custom OAuth2";
        [LocalizedSetting] private static string defaultDescription = "Unknown authentication type, check AuthenticationTypeItem";

        public AuthenticationType Type;
        public string Description;

        /// <summary>
        /// A static constructor runs once, before the first instance is created, so the constructor
        /// below never reads the texts before this load has run.
        /// </summary>
        static AuthenticationTypeItem(){
            LocalizedSettings.Load(typeof(AuthenticationTypeItem));
        }

        public AuthenticationTypeItem(AuthenticationType type){
            Type = type;
            switch(Type)
            {
            case AuthenticationType.Office365:
                Description = AuthenticationTypeItem.Office365Text;
                break;
            case AuthenticationType.Google:
                Description = AuthenticationTypeItem.GoogleText;
                break;
            case AuthenticationType.CustomOAuth2:
                Description = AuthenticationTypeItem.OAuth2Text;
                break;
            case AuthenticationType.SMTP:
                Description = AuthenticationTypeItem.SMTPText;
                break;
            // Any other value, such as an integer cast to AuthenticationType, ends up here.
            default:
                Description = AuthenticationTypeItem.defaultDescription;
                break;
            }
        }

        public override string ToString(){
            // Description is a public field that callers can set to null after construction.
            if (Description != null) {
                return Description;
            }
            return defaultDescription;
        }
    }
}
