/*
 * Runs the BaseAuth flow with every endpoint, credential and scope supplied by the caller at
 * construction, and appends an optional caller-supplied query string to the authorize URL. The
 * constructor leaves addCodeVerifier, addState and addNonce at false, so the URL carries no PKCE
 * challenge, state or nonce, and no state or nonce is checked when the code comes back.
 */
using System;

namespace WelmeVio.OAuth2
{
    public class CustomOAuth2 : BaseAuth
    {
        private string _clientId;
        private string _clientSecret;
        private string _authorizationUrl;
        private string _tokenUrl;
        private string _scope;
        private string _extraQueryString = null;

        protected override string ClientId
        {
            get { return _clientId; }
        }

        protected override string ClientSecret
        {
            get { return _clientSecret; }
        }

        protected override string AuthorizeUrl
        {
            get { return _authorizationUrl; }
        }

        protected override string AccessTokenUrl
        {
            get { return _tokenUrl; }
        }

        protected override string Scope
        {
            get { return _scope; }
        }

        public CustomOAuth2(string clientId, string clientSecret, string authorizationUrl, string tokenUrl, string scope, string extraQueryString)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _authorizationUrl = authorizationUrl;
            _tokenUrl = tokenUrl;
            _scope = scope;
            _extraQueryString = extraQueryString;
            // add & to the extraQueryString so we don't have to add it later
            if (!string.IsNullOrEmpty(_extraQueryString) && !_extraQueryString.StartsWith("&"))
            {
                _extraQueryString = "&" + _extraQueryString;
            }
        }

        /// <summary>
        /// The extra string is appended as given, without URL encoding; for example
        /// "prompt=consent" was stored as "&amp;prompt=consent" and lands after the base
        /// parameters, while a null or empty value appends nothing.
        /// </summary>
        public override string GetAuthorizeUrl()
        {
            return base.GetAuthorizeUrl() + _extraQueryString;
        }
    }
}
