using WelmeVio.Config;
using WelmeVio.Settings;
using WelmeVio.Logging;
using System;

namespace WelmeVio.OAuth2
{
    /// <summary>
    /// Represents an Access token and its credntials (to update)
    /// 
    /// Returned by the authentication class.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class OAuth2Credentials : SettingsBase
    {
        /// <summary>
        /// the current access token
        /// </summary>
        [EncryptedHiddenSetting]
        public string AccessToken = "";
        /// <summary>
        /// the refresh token - should not change after first successful auth
        /// </summary>
        [EncryptedHiddenSetting]
        public string RefreshToken = "";
        /// <summary>
        /// the expiry time of the access token
        /// </summary>
        [Setting]
        public DateTime AccessTokenExpire;
        /// <summary>
        /// the username of the account assiciuated with the access token - deduced at the start of auth flow, hence only filled-in at the end, at the redirection back to ourselves...
        /// </summary>
        [EncryptedSetting]
        public string Username = "";
        /// <summary>
        /// client ID - must match what was used when obtaining the access token in the first place
        /// </summary>
        [EncryptedSetting]
        public string ClientID = "";
        /// <summary>
        /// client secret - here for convenience so just pass the Credentials object around
        /// </summary>
        [EncryptedSetting]
        public string ClientSecret = "";
        /// <summary>
        /// authorization url - must match what was used when obtaining the access token in the first place
        /// </summary>
        [Setting]
        public string AuthorizationUrl = "";
        /// <summary>
        /// token url - here for convenience so just pass the Credentials object around
        /// </summary>
        [Setting]
        public string TokenUrl = "";
        /// <summary>
        /// scope - here for convenience so just pass the Credentials object around
        /// </summary>
        [Setting]
        public string Scope = "";
        /// <summary>
        /// additional query string such as prompt, login_hint - here for convenience so just pass the Credentials object around
        /// </summary>
        [Setting]
        public string ExtraQueryString = "";

        public OAuth2Credentials() { }

        public OAuth2Credentials(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Update access token if it's expired (or we are forcing an update).
        /// </summary>
        /// <param name="auth">Own or custom auth object.</param>
        /// <param name="force">Forcefully update access token.</param>
        /// <exception cref="AuthenticationException" />
        public void UpdateAccessToken(BaseAuth auth, bool force = false)
        {
            // Force a token refresh when specified in the registry for grid testing purposes.
            if (((IConfigHelper)ConfigHelper.RegistryOnly)
                .GetPropertyAsBool("", "TestForceOAuth2TokenRefresh", false))
            {
                force = true;
            }

            // Check if we have to update the access token
            if (!force && !string.IsNullOrEmpty(AccessToken) && this.AccessTokenExpire > DateTime.Now)
            {
                return;
            }

            try
            {
                auth.UpdateAccessToken(RefreshToken);
            }
            catch (Exception ex)
            {
                // A missing client secret keeps its own message because it explains the build or
                // registry fix; every other failure asks the user to re-authenticate.
                string message = ex is ClientSecretUnavailableException
                    ? ex.Message
                    : "Cannot update tokens. Please re-authenticate.";
                EventLog.LogError(ErrorLevel.Error, "OAuth2Credentials", string.Empty, message, ex);
                throw new AuthenticationException(message, ex);
            }

            // save the values
            this.AccessToken = auth.AccessToken;
            // The refresh response may omit a refresh token; BaseAuth then keeps the one it was given.
            this.RefreshToken = auth.RefreshToken;
            this.AccessTokenExpire = auth.AccessTokenExpire;

            // make sure you call SaveMyProperties() afterwards on this object to store the values...
        }
    }
}
