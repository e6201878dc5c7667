/*
 * Bundles a WebDAV session with one container's name and URI, plus a timeout copied from the
 * provider settings.
 */
using System;
using DecaTec.WebDav;

namespace WelmeVio.Cloud
{
	public class WebDAVCloudContainerConfig
	{
		readonly WebDavSession _webDAV;
		readonly string _containerName;
		readonly Uri _containerUri;

		public WebDavSession Session
		{
			get
			{
				return _webDAV;
			}
		}

		public string ContainerName
		{
			get
			{
				return _containerName;
			}
		}

		public Uri ContainerUri
		{
			get
			{
				return _containerUri;
			}
		}


		public TimeSpan TimeoutValue { get; set; }

		public WebDAVCloudContainerConfig(
			WebDAVCloudProviderConfig providerConfig,
			WebDavSession webDAV, string containerName, Uri containerUri)
		{
			this._webDAV = webDAV;
			this._containerName = containerName;
			this._containerUri = containerUri;

			// A null providerConfig leaves TimeoutValue at TimeSpan.Zero until a caller sets it.
			if (providerConfig != null)
			{
				this.TimeoutValue = providerConfig.TimeoutValue;
			}
		}
	}
}
