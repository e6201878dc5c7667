/*
 * Configures BaseAuth for Google: fixed Google endpoints and a mail scope, PKCE, state and nonce
 * all switched on, and offline access requested so a refresh token comes back. The client ID and
 * secret are each taken from a registry value when one is set, otherwise from a value held in the
 * class.
 */
using WelmeVio.Config;
using static WelmeVio.Security.Cryptography.Rijndael;

namespace WelmeVio.OAuth2
{
    public class GoogleAuth : BaseAuth
    {
        /// <summary>The registry value a deployment may hold its own Google client secret in.</summary>
        private const string ClientSecretRegistryKey = "GoogleClientSecret";

        protected override string ClientId
        {
            get
            {
                // Read on every access, so a registry change applies to the next URL or token
                // request; a non-empty value replaces the built-in one, and both pass through
                // Base64DecodeAndDecrypt.
                string encryptedClientId = ConfigHelper.GetProperty("", "GoogleClientId", string.Empty);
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

        protected override string ClientSecret
        {
            get
            {
                return ResolveClientSecretOrThrow(
                    ClientSecretRegistryKey,
                    defaultClientSecret,
                    "Google",
                    "GOOGLE_CLIENT_SECRET");
            }
        }

        /// <summary>
        /// Resolves without throwing, unlike ClientSecret, so callers can test for a secret before
        /// attempting a refresh or password grant.
        /// </summary>
        public override bool IsClientSecretAvailable
        {
            get { return !string.IsNullOrEmpty(ResolveClientSecret(ClientSecretRegistryKey, defaultClientSecret)); }
        }

        protected override string AuthorizeUrl
        {
            get { return "https://accounts.google.com/o/oauth2/auth"; }
        }

        protected override string AccessTokenUrl
        {
            get { return "https://accounts.google.com/o/oauth2/token"; }
        }

        private string defaultClientId = "<encrypted-google-client-id>";
        private const string defaultClientSecret = "<encrypted-google-client-secret>";

        protected override string Scope
        {
            // Two space-separated scopes; HttpUtility.UrlEncode turns the space into "+" in the
            // query.
            get { return "https://mail.google.com/ email"; }
        }

        public GoogleAuth()
        {
            this.addCodeVerifier = true;
            this.addState = true;
            this.addNonce = true;
        }

        public override string GetAuthorizeUrl()
        {
            // ask for a refresh token back, any time
            return base.GetAuthorizeUrl() + "&access_type=offline";
        }
    }
}
