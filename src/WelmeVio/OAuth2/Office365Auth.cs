/*
 * Configures BaseAuth for Office 365 on the common v2.0 endpoints, with PKCE, state and nonce
 * switched on and a scope covering SMTP sending, a refresh token and an id_token. The client ID
 * and secret prefer registry overrides over built-in values. RemoveSupersededClientSecretOverride
 * is a standalone static cleanup that deletes a secret override when the built-in secret can take
 * its place. ParseIdToken reads the user name from the id_token, falling back through several
 * claims.
 */
using WelmeVio.Config;
using WelmeVio.Logging;
using static WelmeVio.Security.Cryptography.Rijndael;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelmeVio.OAuth2
{
    public class Office365Auth : BaseAuth
    {
        /// <summary>
        /// Shared by the ClientId getter and by the cleanup, where its presence alone keeps the
        /// secret override in place.
        /// </summary>
        private const string ClientIdRegistryKey = "Office365ClientId";
        private const string ClientSecretRegistryKey = "Office365ClientSecret";

        protected override string ClientId
        {
            get
            {
                string encryptedClientId = ConfigHelper.GetProperty("", ClientIdRegistryKey, string.Empty);
                if (!string.IsNullOrEmpty(encryptedClientId))
                {
                    return K1.Base64DecodeAndDecrypt(encryptedClientId);
                }
                else
                {
                    return K1.Base64DecodeAndDecrypt(this.defaultClientId);
                }
            }
        }

        /// <summary>
        /// Throws ClientSecretUnavailableException when neither the registry value nor the built-in
        /// value yields a secret; a registry value that cannot be decrypted is logged and skipped
        /// in favour of the built-in one.
        /// </summary>
        protected override string ClientSecret
        {
            get
            {
                return ResolveClientSecretOrThrow(
                    ClientSecretRegistryKey,
                    defaultClientSecret,
                    "Office 365",
                    "OFFICE365_CLIENT_SECRET");
            }
        }

        public override bool IsClientSecretAvailable
        {
            get { return !string.IsNullOrEmpty(ResolveClientSecret(ClientSecretRegistryKey, defaultClientSecret)); }
        }

        /// <summary>
        /// Removes an Office 365 client secret override left in the registry by the Office 365
        /// credential tool, so this installation uses the credential built into the product.
        /// The override is kept when a client ID override is set alongside it, since the
        /// installation is then pointed at an application registration of its own, and when
        /// this build carries no client secret of its own.
        /// </summary>
        public static void RemoveSupersededClientSecretOverride()
        {
            // Every failure, including a registry read or delete that throws, is logged as a
            // warning and swallowed, so the caller continues either way.
            try
            {
                string secretOverride = ((IConfigHelper)ConfigHelper.RegistryOnly).GetProperty(
                    "", ClientSecretRegistryKey, string.Empty);
                // The checks run in order: no override means nothing to do; an override beside a
                // client ID override is kept; an override in a build without its own secret is
                // kept. Only an override with no client ID override and a non-empty built-in
                // secret reaches the delete.
                if (string.IsNullOrEmpty(secretOverride))
                {
                    EventLog.LogDebug("Office365Auth", string.Format(
                        "No {0} registry override is set; nothing to remove.", ClientSecretRegistryKey));
                    return;
                }

                string clientIdOverride = ((IConfigHelper)ConfigHelper.RegistryOnly).GetProperty(
                    "", ClientIdRegistryKey, string.Empty);

                if (!string.IsNullOrEmpty(clientIdOverride))
                {
                    EventLog.LogEvent(EventLevel.Info, "Office365Auth", string.Format(
                        "Kept the {0} registry override.", ClientSecretRegistryKey),
                        string.Format("The {0} override is set alongside it, so this installation ", ClientIdRegistryKey) +
                        "is pointed at its own application registration rather than repaired with the Office 365 credential tool.");
                    return;
                }

                // defaultClientSecret is a constant, so this outcome is fixed per build; deleting
                // here would leave ResolveClientSecretOrThrow with nothing to return.
                if (string.IsNullOrEmpty(defaultClientSecret))
                {
                    EventLog.LogEvent(EventLevel.Info, "Office365Auth", string.Format(
                        "Kept the {0} registry override.", ClientSecretRegistryKey),
                        "This build carries no Office 365 client secret of its own, so removing the override " +
                        "would leave this installation unable to send at all.");
                    return;
                }

                // The result of DeleteProperty is not used; the read that follows decides between
                // the warning and the success entry.
                ConfigHelper.RegistryOnly.DeleteProperty("", ClientSecretRegistryKey);

                // Confirm the value is gone before reporting it as removed.
                if (!string.IsNullOrEmpty(((IConfigHelper)ConfigHelper.RegistryOnly).GetProperty(
                        "", ClientSecretRegistryKey, string.Empty)))
                {
                    EventLog.LogError(ErrorLevel.Warning, "Office365Auth", string.Empty, string.Format(
                        "Could not remove the superseded {0} registry override.", ClientSecretRegistryKey),
                        "The value is still present after the removal was attempted. This installation keeps " +
                        "sending with the credential the Office 365 credential tool wrote, which no upgrade will " +
                        "replace. Remove the value by hand.");
                    return;
                }

                EventLog.LogEvent(EventLevel.Info, "Office365Auth", string.Format(
                    "Removed the superseded {0} registry override.", ClientSecretRegistryKey),
                    "This installation was repaired with the Office 365 credential tool. This build carries " +
                    "its own credential, so the override is no longer needed and has been removed to keep the " +
                    "installation on the credential the product ships with.");
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Warning, "Office365Auth", string.Empty, string.Format(
                    "Could not remove the {0} registry override", ClientSecretRegistryKey), ex);
            }
        }

        protected override string AuthorizeUrl
        {
            get { return "https://login.microsoftonline.com/common/oauth2/v2.0/authorize"; }
        }

        protected override string AccessTokenUrl
        {
            get { return "https://login.microsoftonline.com/common/oauth2/v2.0/token"; }
        }

        /// <summary>
        /// Built-in encrypted Office 365 client ID.
        /// </summary>
        private string defaultClientId = "<encrypted-office365-client-id>";
        private const string defaultClientSecret = "<encrypted-office365-client-secret>";

        protected override string Scope
        {
            // offline_access asks for a refresh token and openid for the id_token that
            // ParseIdToken reads; FormatUrlParams URL-encodes the space-separated list.
            get { return "https://outlook.office.com/SMTP.Send offline_access openid profile email"; }
        }

        public Office365Auth()
        {
            this.addCodeVerifier = true;
            this.addState = true;
            this.addNonce = true;
        }

        /// <summary>
        /// Falls back from email to preferred_username to name; when none is present and non-empty,
        /// Username keeps its prior value, which ObtainTokens clears to empty beforehand.
        /// </summary>
        protected override void ParseIdToken(Dictionary<string, string> response)
        {
            // id_token is a JWT token that contains the user information
            string idToken = response["id_token"];
            string[] splits = idToken.Split('.');
            // A JWT is header.payload.signature, so index 1 is the payload; DecodeBase64String
            // restores the Base64url padding before decoding.
            Dictionary<string, string> jsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(DecodeBase64String(splits[1]));

            // oauthNonce is set only by GetAuthorizeUrl, so the check is skipped on an instance
            // that never built a URL, such as one used only for refresh.
            if (!String.IsNullOrEmpty(oauthNonce) && oauthNonce != jsonObject["nonce"])
            {
                throw new BaseAuthException("Nonce mismatch!");
            }

            // Office365 will send the user info back in the id_token, so 
            // we didn't need to make another call to profile URL
            if (jsonObject.ContainsKey("email") && !string.IsNullOrEmpty(jsonObject["email"]))
            {
                this.Username = jsonObject["email"];
            }
            else if (jsonObject.ContainsKey("preferred_username") && !String.IsNullOrEmpty(jsonObject["preferred_username"]))
            {
                this.Username = jsonObject["preferred_username"];
            }
            else if (jsonObject.ContainsKey("name") && !String.IsNullOrEmpty(jsonObject["name"]))
            {
                this.Username = jsonObject["name"];
            }
        }
    }
}
