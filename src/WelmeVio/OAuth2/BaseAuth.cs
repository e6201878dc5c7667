using WelmeVio.Config;
using WelmeVio.Logging;
using static WelmeVio.Security.Cryptography.Rijndael;
using WelmeVio.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace WelmeVio.OAuth2
{
    /// <summary>
    /// Authorization code flow with a loopback redirect: StartAuthListener must run before
    /// GetAuthorizeUrl so that Port, and with it the redirect URI, is set.
    /// </summary>
    public abstract class BaseAuth
    {
        protected AuthHttpServer httpServer;

        /// <summary>
        /// For Code flow, the client ID is known, so it's not sent by the browser using the connection
        /// </summary>
        protected abstract string ClientId { get; }
        /// <summary>
        /// For Code flow, the client secret is known, so it's not sent by the browser using the connection
        /// </summary>
        protected abstract string ClientSecret { get; }

        /// <summary>
        /// Every email provider has 2 base URLs that we make calls to.
        /// 1.) The URL to an HTML page where the user authenticate
        /// (this URL is opened in a browser)
        /// </summary>
        protected abstract string AuthorizeUrl { get; }

        /// <summary>
        /// Every email provider has 2 base URLs that we make calls to.
        /// 2.) The server-to-server API call to exchange the code for an Access Token
        /// </summary>
        protected abstract string AccessTokenUrl { get; }

        /// <summary>
        /// The URL on the email server to which we redirect when we are finished
        /// to handle the flow.
        /// 
        /// Note: We are in a special case since we are running an http server on a port on localhost.
        /// The providers will let us use http://localhost/... or http://127.0.0.1/... with a port in the URL
        /// so we don't run into an issue where we must specify a FQDN and use a commercial cert to submit
        /// a fully qualified hostname.
        /// </summary>
        public string RedirectUri
        {
            // The same URI must be sent in both the authorize request and the token request; a
            // port change between them makes the code exchange fail.
            get { return string.Format("http://localhost:{0}/", this.Port); }
        }

        /// <summary>
        /// The scope determines the rights and perissions the user is granting the application at authentication.
        /// </summary>
        protected abstract string Scope { get; }

        // options

        /// <summary>
        /// Followed OAuth2 specification <see href="https://tools.ietf.org/html/rfc7636"/>.
        /// </summary>
        protected bool addCodeVerifier;
        private string codeVerifier = "";

        /// <summary>
        /// Followed CSRF protection
        /// <see href="https://auth0.com/docs/api-auth/tutorials/adoption/state"/>.
        /// </summary>
        protected bool addState;
        private string oauthState = "";

        /// <summary>
        /// Method to providing service-side replay protection.
        /// <para> See https://auth0.com/docs/protocols/oidc/openid-connect-protocol for further details.</para>
        /// <para> See https://stytch.com/blog/fundamentals-of-nonce-in-oauth/ for the complete explanation of its usage in the authorization process.</para>
        /// </summary>
        protected bool addNonce;
        protected string oauthNonce = "";

        public BaseAuth() { }

        /// <summary>
        /// Whether a client secret is available for the token request. A password grant or a
        /// refresh grant cannot be performed without one, so callers check this rather than
        /// letting the request fail with a bare identifier error.
        /// </summary>
        public virtual bool IsClientSecretAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the client secret, preferring a value held in the registry over the one
        /// built into the product.
        /// </summary>
        protected static string ResolveClientSecret(string registryKey, string builtInEncryptedValue)
        {
            // A registry value that cannot be decrypted is logged and skipped, and the built-in
            // value is used instead.
            string registryValue = ConfigHelper.GetProperty(
                "", registryKey, string.Empty);
            if (!string.IsNullOrEmpty(registryValue))
            {
                string fromRegistry = DecryptOrEmpty(registryValue, registryKey);
                if (!string.IsNullOrEmpty(fromRegistry))
                {
                    LogClientSecretOverrideOnce(registryKey);
                    return fromRegistry;
                }
            }

            // An empty built-in value yields an empty secret, which callers treat as unavailable.
            if (string.IsNullOrEmpty(builtInEncryptedValue))
            {
                return string.Empty;
            }
            return DecryptOrEmpty(builtInEncryptedValue, null);
        }

        private static string DecryptOrEmpty(string encryptedValue, string registryKey)
        {
            try
            {
                return K1.Base64DecodeAndDecrypt(encryptedValue);
            }
            catch (Exception ex)
            {
                // A null registryKey marks the built-in value, which only changes the wording of
                // the log message.
                string source = registryKey == null
                    ? "compiled into this build"
                    : string.Format("in the {0} registry override", registryKey);
                WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, "BaseAuth", string.Empty,
                    string.Format("The client secret {0} could not be decrypted.", source),
                    ex, "It must be the encrypted form produced by the standard algorithm and first " +
                        "key. A value produced any other way, or transcribed incorrectly, cannot be " +
                        "read and is being ignored.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the client secret, or throws when none is available.
        /// </summary>
        protected static string ResolveClientSecretOrThrow(string registryKey, string builtInEncryptedValue,
            string providerName, string environmentVariable)
        {
            string clientSecret = ResolveClientSecret(registryKey, builtInEncryptedValue);
            if (!string.IsNullOrEmpty(clientSecret))
            {
                return clientSecret;
            }

            string registryHive = string.Format("HKEY_LOCAL_MACHINE\\{0}",
                Preferences.BasicPreferences.GetInstance().PrineRexRegistryKey);
            throw new ClientSecretUnavailableException(
                string.Format("No {0} client secret is available. This build was made without ", providerName) +
                string.Format("{0} set in the build environment. Either rebuild with it set, ", environmentVariable) +
                string.Format("or set the encrypted secret in the registry value {0} under ", registryKey) +
                string.Format("{0}. See BADEV-2779.", registryHive));
        }

        /// <summary>
        /// Shared across all instances and threads, hence the lock; each registry key is logged at
        /// most once per process.
        /// </summary>
        private static readonly HashSet<string> loggedSecretOverrides = new HashSet<string>();

        private static void LogClientSecretOverrideOnce(string registryKey)
        {
            lock (loggedSecretOverrides)
            {
                if (!loggedSecretOverrides.Add(registryKey))
                {
                    return;
                }
            }

            // The registry value is taken in preference to the credential compiled into the
            // product, so its presence changes which credential is in use. Logged once per value.
            WelmeVio.Logging.EventLog.LogEvent(EventLevel.Info, "BaseAuth",
                string.Format("The {0} registry override is supplying the client secret.", registryKey),
                "The credential built into this installation is not being used. An override is not replaced " +
                "when the product is upgraded, so this installation keeps the overridden credential until the " +
                "value is removed.");
        }

        /// <summary>
        /// The token responded from the authentication
        /// </summary>
        public string AccessToken { get; protected set; }

        /// <summary>
        /// The token to refresh the access token
        /// </summary>
        public string RefreshToken { get; protected set; }

        /// <summary>
        /// OAuth2 Access Tokens have a limited shelf-life
        /// If you store the access token, make sure you check this expiry time
        /// and then USE THE REFRESH TOKEN to get a new Access Token
        /// otherwise you must re-authenticate the end user to get a new Access Token
        /// </summary>
        public DateTime AccessTokenExpire { get; protected set; }

        /// <summary>
        /// The username / email address of the authenticating user (deduced during the Redirect Uri leg of the OAuth2 protocol)
        /// </summary>
        public string Username { get; protected set; }

        /// <summary>
        /// The port on which the HTTPListener is bound on 127.0.0.1 (for the redirect)
        /// </summary>
        protected int Port { get; set; }

        /// <summary>
        /// Use the OAuth2 protocol flows to prepare the URL to get the User(at the email provider) to authenticate and accept
        /// </summary>
        /// <returns>The Uri</returns>
        public virtual string GetAuthorizeUrl()
        {
            // Any call made while a debugger is attached throws here, so the sign-in flow cannot
            // be stepped through.
            if (Debugger.IsAttached)
                throw new Exception("Debugger is not allowed.");

            Dictionary<string, string> param = new Dictionary<string, string> {
                {"client_id", this.ClientId},
                {"scope", this.Scope},
                {"redirect_uri", this.RedirectUri},
                {"response_type", "code"}
            };

            // The verifier, state and nonce are reset on every call, so only the most recently
            // issued authorize URL can be completed.
            codeVerifier = "";
            // If generation fails, the parameter is left out and the value stays empty, which
            // later turns off the matching check.
            if (this.addCodeVerifier && GenerateCodeVerifier(out this.codeVerifier, out string code_challenge))
            {
                param.Add("code_challenge", code_challenge);
                param.Add("code_challenge_method", "S256");
            }

            oauthState = "";
            if (this.addState && GenerateState(out this.oauthState, 32))
            {
                param.Add("state", oauthState);
            }

            oauthNonce = "";
            if (this.addNonce && GenerateNonce(out this.oauthNonce, 32))
            {
                param.Add("nonce", oauthNonce);
            }

            // AuthorizeUrl must not already contain a query string, because "?" is always appended
            // here.
            return this.AuthorizeUrl + '?' + this.FormatUrlParams(param);
        }

        /// <summary>
        /// Follow PKCE specification <see href="https://tools.ietf.org/html/rfc7636"/>.
        /// </summary>
        public static bool GenerateCodeVerifier(out string code_verifier, out string code_challenge, int size = 64)
        {
            code_verifier = "";
            code_challenge = "";
            try
            {
                // 64 random bytes encode to 86 Base64url characters, which is within PKCE's 43 to
                // 128 character limit for a verifier.
                string verifier = GenerateRandomString(size);

                byte[] bytes = Encoding.UTF8.GetBytes(verifier);
                byte[] hash;

                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(bytes);
                }

                // S256 challenge: Base64url of the SHA-256 hash of the verifier's ASCII text; 32
                // hash bytes give 43 characters.
                string challenge = Base64UrlEncode(hash);

                code_verifier = verifier;
                code_challenge = challenge;
            }
            catch (Exception ex)
            {
                WelmeVio.Logging.EventLog.LogError(ErrorLevel.Warning, "BaseAuth", string.Empty, "Cannot generate code verifier and code challenge", ex);
                return false;
            }
            return true;
        }

        public static bool GenerateState(out string state, int size)
        {
            state = "";
            try
            {
                state = GenerateRandomString(size);
            }
            catch (Exception ex)
            {
                WelmeVio.Logging.EventLog.LogError(ErrorLevel.Warning, "BaseAuth", string.Empty, "Cannot generate state", ex);
                return false;
            }
            return true;
        }

        public static bool GenerateNonce(out string nonce, int size)
        {
            nonce = "";
            try
            {
                nonce = GenerateRandomString(size);
            }
            catch (Exception ex)
            {
                WelmeVio.Logging.EventLog.LogError(ErrorLevel.Warning, "BaseAuth", string.Empty, "Cannot generate nonce", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The returned length is about 4/3 of size with padding removed; for example, 32 bytes
        /// give 43 characters.
        /// </summary>
        private static string GenerateRandomString(int size = 64)
        {
            byte[] data = new byte[size];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }

            return Base64UrlEncode(data);
        }

        private static string Base64UrlEncode(byte[] data)
        {
            // Base64url form (RFC 4648): "+" and "/" are replaced and trailing "=" removed, so the
            // result is safe in URLs.
            return Convert.ToBase64String(data)
                .Replace("+", "-")
                .Replace("/", "_")
                .TrimEnd('=');
        }

        /// <summary>
        /// When the User has accepted the OAuth2 challenge offered, they are redirected back
        /// to your site with an Authentication Code.
        /// 
        /// Use the Authentication code to obtain the access token (and a refresh token) from the OAuth2 Server.
        /// </summary>
        /// <param name="authCode">A string.</param>
        /// <param name="state">A string.</param>
        /// <returns>Credentials.</returns>
        public OAuth2Credentials ObtainTokens(string authCode, string state)
        {
            // clear values
            this.AccessToken = "";
            this.RefreshToken = "";
            this.Username = "";
            // State is checked only when one was issued; a null or different state returned by the
            // listener is rejected.
            if (!string.IsNullOrEmpty(oauthState) && state != oauthState)
            {
                throw new BaseAuthException("State mismatch");
            }

            // now call the oauth server to exchange for the actual access token and the refresh token
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                {"client_id", this.ClientId},
                {"client_secret", this.ClientSecret},
                {"grant_type", "authorization_code"},
                {"redirect_uri", this.RedirectUri},
                {"code", authCode}
            };

            if (this.addCodeVerifier && !string.IsNullOrEmpty(codeVerifier))
            {
                param.Add("code_verifier", codeVerifier);
            }

            this.RequestAccessToken(this.FormatUrlParams(param));

            // ClientSecret is evaluated again here and may throw; ExtraQueryString is not filled
            // in.
            var credentials = new OAuth2Credentials()
            {
                AccessToken = this.AccessToken,
                RefreshToken = this.RefreshToken,
                AccessTokenExpire = this.AccessTokenExpire,
                Username = this.Username,
                ClientID = this.ClientId,
                ClientSecret = this.ClientSecret,
                AuthorizationUrl = this.AuthorizeUrl,
                TokenUrl = this.AccessTokenUrl,
                Scope = this.Scope,
            };

            return credentials;
        }

        /// <summary>
        /// Use the supplied refresh token to acquire a new access token (in this Credentials object)
        /// 
        /// Note: You should store the new NEW refresh token forth-with as this may have changed too (the API doc insists you do this)
        /// </summary>
        /// <param name="refreshToken">A string.</param>
        public void UpdateAccessToken(string refreshToken)
        {
            // clear values
            this.AccessToken = "";
            // The old values are cleared first, so a failed refresh leaves this object without a
            // token instead of a stale one.
            this.RefreshToken = "";

            // now call the oauth server to exchange for the actual access token and the refresh token
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                {"client_id", this.ClientId},
                {"client_secret", this.ClientSecret},
                {"grant_type", "refresh_token"},
                {"refresh_token", refreshToken}
            };

            this.RequestAccessToken(this.FormatUrlParams(param));
            if (string.IsNullOrEmpty(this.RefreshToken))
            {
                this.RefreshToken = refreshToken;
            }
        }

        /// <summary>
        /// Both keys and values are URL-encoded; the same output serves as the query string and the
        /// form-encoded POST body.
        /// </summary>
        protected string FormatUrlParams(Dictionary<string, string> param)
        {
            List<string> formattedParam = new List<string>();
            foreach (KeyValuePair<string, string> kv in param)
            {
                formattedParam.Add(String.Format("{0}={1}", HttpUtility.UrlEncode(kv.Key), HttpUtility.UrlEncode(kv.Value)));
            }

            return String.Join("&", formattedParam);
        }

        /// <summary>
        /// HTTPS POST to the Access Token URL at the email provider
        /// 
        /// Returns the Access Token, an Expiry time, a Refresh token and sets the Email from the response
        /// </summary>
        /// <param name="body">A string.</param>
        private void RequestAccessToken(string body)
        {
            HttpWebRequest accessTokenRequest = (HttpWebRequest)WebRequestFactory.Create(this.AccessTokenUrl, true);
            accessTokenRequest.Method = "POST";
            accessTokenRequest.ContentType = "application/x-www-form-urlencoded";
            // ASCII is sufficient because FormatUrlParams has already percent-encoded every
            // non-ASCII character.
            var authCodePost = System.Text.Encoding.ASCII.GetBytes(body);
            accessTokenRequest.ContentLength = authCodePost.Length;

            using (var writer = accessTokenRequest.GetRequestStream())
            {
                writer.Write(authCodePost, 0, authCodePost.Length);
            }

            try
            {
                // HTTP error statuses raise WebException, so the provider's error body is not
                // parsed here; it only reaches the log.
                var response = (HttpWebResponse)accessTokenRequest.GetResponse();
                string responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                this.ParseResponse(responseString);
            }
            catch (Exception e)
            {
                WebExceptionHelper.LogRequestException("BaseAuth", e, this.AccessTokenUrl);
                throw new BaseAuthException("Cannot get an access token.", e);
            }
        }

        /// <summary>
        /// The response must be a flat JSON object of string values; "access_token", "expires_in"
        /// and "id_token" are required, and a missing one throws.
        /// </summary>
        private void ParseResponse(string responseString)
        {
            Dictionary<string, string> response = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);

            // Any error returned from the call will be surfaced to the user but not processed any further
            if (response.ContainsKey("error"))
            {
                throw new AuthenticationException(string.Format("Error received: {0}", response["error"]));
            }

            // The ID token is parsed before the access token is stored, so a nonce mismatch leaves
            // AccessToken empty.
            this.ParseIdToken(response);
            this.AccessToken = response["access_token"];
            if (response.ContainsKey("refresh_token"))
            {
                this.RefreshToken = response["refresh_token"];
            }
            // Set the Expiry time.
            if (int.TryParse(response["expires_in"], out int expire_seconds) && expire_seconds > 0)
            {
                this.AccessTokenExpire = DateTime.Now + TimeSpan.FromSeconds(expire_seconds);
            }
            else
            {
                this.AccessTokenExpire = DateTime.Now + TimeSpan.FromSeconds(3600);
            }
        }

        protected virtual void ParseIdToken(Dictionary<string, string> response)
        {
            // id_token is a JWT token that contains the user information
            string idToken = response["id_token"];
            string[] splits = idToken.Split('.');
            Dictionary<string, string> jsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(DecodeBase64String(splits[1]));

            if (!string.IsNullOrEmpty(oauthNonce) && oauthNonce != jsonObject["nonce"])
            {
                throw new BaseAuthException("Nonce mismatch!");
            }

            if (jsonObject.ContainsKey("email") && !string.IsNullOrEmpty(jsonObject["email"]))
            {
                this.Username = jsonObject["email"];
            }
        }

        /// <summary>
        /// Starts a local http server to receive the oauth response
        /// </summary>
        public void StartAuthListener()
        {
            httpServer = new AuthHttpServer();
            httpServer.Run();
            Port = httpServer.ListeningPort;
        }

        /// <summary>
        /// Gets the authentication code, If user login stage fails, the authCode will be set "".
        /// </summary>
        /// <param name="code">Authentication code.</param>
        /// <param name="state">Authentication state code.</param>
        public void GetAuthenticationCode(out string code, out string state)
        {
            httpServer.GetAuthenticationCode(out code, out state);
        }

        /// <summary>
        /// The body of the tokens are obfuscated with Base64 encription, so we need to decode and retrive it.
        /// </summary>
        /// <param name="base64Str">the encoded string.</param>
        /// <returns>The decoded string.</returns>
        protected string DecodeBase64String(string base64Str)
        {
            // JWT segments are Base64url without padding; padding is restored here, e.g. length 10
            // gets "==". A remainder of 1 cannot be padded and Convert throws. The "-" and "_"
            // characters are mapped back to "+" and "/" first.
            base64Str = base64Str.Replace('-', '+').Replace('_', '/');
            int mod4 = base64Str.Length % 4;
            if (mod4 > 0)
            {
                base64Str += new string('=', 4 - mod4);
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64Str));
        }
    }
}
