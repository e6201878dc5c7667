using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace WelmeVio.Runtime.Remoting.Channels.Ipc 
{
	/// <summary>
	/// The IpcClientChannel class is a custom client channel
	/// that functions the same as an HttpClientChannel,
	/// except that communication is done via named pipes
	/// instead of over HTTP.
	/// </summary>
	[Serializable]
	public class IpcClientChannel: IChannelSender 
	{
		private IClientChannelSinkProvider m_ClientProvider;

		/// <summary>
		/// Defaults to the shared pipe name; the "name" property overrides it.
		/// </summary>
		private string m_ChannelName = IpcChannelHelper.PipeName;
		private int m_ChannelPriority = 1;

		/// <summary>
		/// The no-argument constructor
		/// </summary>
		public IpcClientChannel() 
		{
			SetupClientChannel();
		}

		/// <summary>
		/// The constructor that allows the default formatters
		/// and providers to be overridden
		/// </summary>
        public IpcClientChannel(IDictionary properties, IClientChannelSinkProvider sinkProvider) 
		{
			if (properties != null)
			{
				foreach (DictionaryEntry property in properties)
				{
					switch ((string)property.Key) 
					{
						case "name":
							m_ChannelName = (string)property.Value;
							break;
						case "priority":
							m_ChannelPriority = Convert.ToInt32(property.Value);
							break;
					}
				}
			}

            this.m_ClientProvider = sinkProvider;

			SetupClientChannel();
		}

		/// <summary>
		/// Create a message down the client provider chain
		/// </summary>
		/// <param name="url">Child channel chooses message sink, or throws if it 
		/// doesn't support url</param>
		/// <param name="remoteChannelData">object that contains channel specific 
		/// remote server info</param>
		/// <param name="objectURI">Once the message sink is chosen, the uri that 
		/// the channel uses to deliver the message</param>
		/// <returns>The first message sink of the client channel chain</returns>
		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI) 
		{
			objectURI = null;
			string parsedUrl = null;

			// An explicit URL takes precedence. Otherwise the first URI in the server's published
			// channel data is used, which is the base URL that IpcServerChannel builds.
			if(url != null)
				parsedUrl = Parse(url, out objectURI);
			else if(remoteChannelData != null && remoteChannelData is IChannelDataStore)
			{
				IChannelDataStore cds = (IChannelDataStore)remoteChannelData;
				parsedUrl = Parse(cds.ChannelUris[0], out objectURI);

				// remember the url for future calls to CreateMessageSink()
				if (parsedUrl != null)
				{
				    url = cds.ChannelUris[0];		 
				}
			}

			if (parsedUrl != null)
			{
				// The full URL, not the parsed channel part, is passed to the provider, so the
				// created sink receives the whole target.
				return (IMessageSink) m_ClientProvider.CreateSink(this, url, remoteChannelData);
			}

			// Returning null tells remoting that this channel cannot serve the URL, so another
			// registered channel can be tried.
			objectURI = String.Empty;
            
			return null;
		}

		/// <summary>
		/// Parse the url into an uri that the channel listens on
		/// and another uri that gets sent to the server
		/// </summary>
		/// <param name="url">the original url</param>
		/// <param name="objectURI">the url with the channel convention removed</param>
		/// <returns>the full url with the channel convention removed</returns>
		public string Parse(string url, out string objectURI)
		{
			return IpcChannelHelper.Parse(url, out objectURI);
		}

		/// <summary>
		/// Name property for this sink
		/// </summary>
		public string ChannelName 
		{
			get 
			{ 
				return m_ChannelName; 
			}
		}

		public int ChannelPriority 
		{ 
			get { return m_ChannelPriority; }
		}

		// The SetupClientChannel method creates default providers if no custom 
		// client providers were defined, otherwise the custom client sink providers  
		// are added to the end of the client provider chain.
		private void SetupClientChannel() 
		{
			if (m_ClientProvider == null) 
			{
				IDictionary wfProps = new Hashtable();
				wfProps["typeFilterLevel"] = "Full";
                m_ClientProvider = new BinaryClientFormatterSinkProvider(wfProps, null);
				// The IPC provider must stay last: its Next getter returns null and its setter
				// throws NotSupportedException.
				m_ClientProvider.Next = new IpcClientChannelSinkProvider();
			}
			else // Custom client channel providers 
			{ 
				AddClientProviderToChain(m_ClientProvider, new IpcClientChannelSinkProvider());
			}
		}

		/// <summary>
		/// Follows Next links to the tail of the chain and attaches the provider there. If the
		/// chain already ends with an IpcClientChannelSinkProvider, assigning its Next throws.
		/// </summary>
		private static void AddClientProviderToChain(IClientChannelSinkProvider clientChain, IClientChannelSinkProvider clientProvider) 
		{
			// Move down the current clientChain until we get to 
			// the last provider in the chain. 
			while (clientChain.Next != null) 
			{ 
				clientChain = clientChain.Next; 
			}

			// At this point clientChain.Next is refering to the last 
			// element in the chain so we set it to the argument clientProvider.
			clientChain.Next = clientProvider;
		}
	}// class IpcClientChannel 

    /// <summary>
    /// Terminal provider that creates one IpcClientChannelSink per target URL.
    /// </summary>
    internal class IpcClientChannelSinkProvider : IClientChannelSinkProvider 
	{
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData) 
		{
			return new IpcClientChannelSink(url);
		}

        public IClientChannelSinkProvider Next
        {
			get { return null; }
			set { throw new NotSupportedException(); }
		}
	}
	
	
}
