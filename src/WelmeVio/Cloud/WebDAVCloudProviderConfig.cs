/*
 * Holds the WebDAV server address, credentials, the choice to ignore SSL warnings, and a timeout.
 * Everything except the timeout is fixed at construction.
 */
using System;

namespace WelmeVio.Cloud
{
	public class WebDAVCloudProviderConfig
	{
		readonly string _url, _user, _password;
		readonly bool _ignoreSSLWarnings;
		public string Url
		{
			get
			{
				return _url;
			}
		}

		public string User
		{
			get
			{
				return _user;
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
		}

		public bool IgnoreSSLWarnings
		{
			get
			{
				return _ignoreSSLWarnings;
			}
		}

		public TimeSpan TimeoutValue { get; set; }

		public WebDAVCloudProviderConfig(string url, string user, string password, bool ignoreSSLWarnings)
		{
			this._url = url;
			// Adds a trailing slash if missing, so a url ending in "dav" is stored ending in
			// "dav/". url must not be null, since EndsWith is called on it.
			if (!_url.EndsWith("/"))
			{
				_url = _url + "/";
			}
			this._user = user;
			this._password = password;
			this._ignoreSSLWarnings = ignoreSSLWarnings;
		}

		public WebDAVCloudProviderConfig(string url, string user, string password, bool ignoreSSLWarnings, TimeSpan timeoutValue) :
			this(url, user, password, ignoreSSLWarnings)
		{
			this.TimeoutValue = timeoutValue;
		}
	}
}
