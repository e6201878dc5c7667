using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Runtime.Serialization;
using WelmeVio.Commands;
using WelmeVio.Settings;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Preferences;
using WelmeVio.Runtime.Remoting;
using Microsoft.EssentialBusinessServer.Console.ObjectModel;
using WelmeVio.SupportedApplications;
using WelmeVio.Security.Cryptography;

namespace WelmeVio.BA.EBS
{
	/// <summary>
	/// Client-side registration state, persisted as a user setting and reached through the lazily
	/// created Instance singleton.
	/// </summary>
	[ClassSetting(ClassSectionType.User)]
	[Serializable]
	public class PrineRexEBSAddInClient : SettingsBase
	{
		[NonSetting]
		private static PrineRexEBSAddInClient instance = null;

		[Setting]
		private bool isRegistered = false;

		/// <summary>
		/// Settings are loaded before Init, so a saved isRegistered is already in place on first
		/// access.
		/// </summary>
		protected PrineRexEBSAddInClient()
			:base()
		{
			LoadSettings();
			Init();
		}

		/// <summary>
		/// Init is not called here; it runs from OnDeserialization once the base has restored the
		/// fields.
		/// </summary>
		public PrineRexEBSAddInClient( SerializationInfo info, StreamingContext context )
			:base(info, context)
		{   
		}

		private void Init()
		{
		}

		public override void OnDeserialization( object sender )
		{
			base.OnDeserialization( sender );
			Init();
		}

		public static PrineRexEBSAddInClient Instance
		{
			get
			{
				if( instance == null )
					instance = new PrineRexEBSAddInClient();
				return instance;
			}
		}

		/// <summary>
		/// Does nothing unless registered, and nothing on the management server itself. Elsewhere
		/// the whitelist is switched on before the remoting server is set up, so the listener
		/// starts with the restriction already in force.
		/// </summary>
		public void Initialise()
		{
			if( !IsRegistered )
				return;

			EBS2008 ebs2008 = new WelmeVio.SupportedApplications.EBS2008();

			if( ebs2008.IsManagementServer )
				return;

			EnsureLockedDown();

			EBSRemoteTcpRemotingConfiguration.Instance.SetupRemotingAsServer();
		}

		public bool IsRegistered
		{
			get
			{
				return isRegistered;
			}
		}

		public bool RegisterWithServer()
		{
			return PerformRegisterFunction( true );       
		}

		public bool DeregisterWithServer()
		{
			return PerformRegisterFunction( false );
		}

		public void ReloadSettings()
		{
			LoadSettings();
		}

		/// <summary>
		/// Saves only when the flag actually changes, so repeated starts don't rewrite the
		/// settings.
		/// </summary>
		private void EnsureLockedDown()
		{
			if( EBSRemotingAuthorizer.Instance.RestrictToWhiteListedAddresses )
				return;

			EBSRemotingAuthorizer.Instance.RestrictToWhiteListedAddresses = true;
			EBSRemotingAuthorizer.Instance.SaveSettings();
		}

		/// <summary>
		/// Keeps only InterNetwork (IPv4) entries; the result can be empty if the name resolves to
		/// IPv6 only.
		/// </summary>
		private static IPAddress[] GetIPv4Addresses( string serverName )
		{
			return new List<IPAddress>( Dns.GetHostAddresses( serverName ) ).FindAll
					(
						delegate( IPAddress address )
						{
							return address.AddressFamily == AddressFamily.InterNetwork;
						}
					).ToArray();
		}

		// I should really perform an asynchronous call to perform this because it may take some time
		// to connect to the server. However, since only daemons will perform this I can afford to
		// leave it synchronous
		private bool PerformRegisterFunction( bool isRegisterRequest )
		{
			// Returns false on any exception. Outside the remoting appdomain the request is
			// forwarded through FlexibleEBSAddInProxy.Instance. Inside it, this method talks to
			// the management server directly and records the new state.
			try
			{
				string serverName = new ManagementServerDetector.Client().GetManagementServerName();
				IPAddress[] mgtServerIPAddresses = GetIPv4Addresses( serverName );

				if( AppDomain.CurrentDomain.FriendlyName != EBSRemoteTcpRemotingConfiguration.Instance.AppDomainName )
				{
					// This is a bit of a hack. Basically it means that I don't have to spin up a TCP remoting sink
					// in *this* appdomain - I can assume that the sink is already available in the server appdomain

					// These 2 lines of code are a bit of a performance hit - however, it is only done about once every day so
					// it isn't really an issue
					if( EBSRemoteTcpRemotingConfiguration.Instance.IsRemotingAsServerSetup )
						EBSRemoteTcpRemotingConfiguration.Instance.TearDownRemotingAsServer();

					// The management server's addresses are whitelisted and saved before the
					// request is forwarded.
					EBSRemotingAuthorizer.Instance.AddAllowedClientAddresses( mgtServerIPAddresses );
					EBSRemotingAuthorizer.Instance.SaveSettings();
					
					EBS2008 ebs2008 = new WelmeVio.SupportedApplications.EBS2008();

					// The management server sets up no remoting server here. Other servers set one
					// up without the activity service subscription.
					if( !ebs2008.IsManagementServer )
						EBSRemoteTcpRemotingConfiguration.Instance.WithNoActivityServiceSubscriptionProxy.SetupRemotingAsServer();

					// FlexibleEBSAddInProxy.Instance is null until SetInstance has been called;
					// the resulting exception ends in the catch and returns false.
					if( isRegisterRequest )
						return FlexibleEBSAddInProxy.Instance.Client.RegisterWithServer();
							
					else
						return FlexibleEBSAddInProxy.Instance.Client.DeregisterWithServer();
				}
				else
				{
					FlexibleEBSAddInProxy proxy = new FlexibleEBSAddInProxy
							(
								EBSRemoteTcpRemotingConfiguration.Instance.GetPreferredCommandInvoker( serverName ),
								false
							);

					// Because of a bug with remoting, we can't use the name as the address here - we MUST be using IP addresses

					if( isRegisterRequest )
					{
						// new Guid throws if InstallationGuid is not a GUID string, which also
						// ends in false with isRegistered unchanged.
						proxy.Server.Register( new Guid( BasicPreferences.GetInstance().InstallationGuid ), WindowsInfo.Instance.ComputerName, 
							GetIPv4Addresses( "" ) );
					}
					else
						proxy.Server.Deregister( new Guid( BasicPreferences.GetInstance().InstallationGuid ) );

					// Recorded only after the remote call returned, so a failed call keeps the
					// previous state.
					isRegistered = isRegisterRequest;
					SaveSettings();

					return true;
				}
			}
			catch( Exception )
			{
				return false;
			}
			finally
			{
				// Runs on every outcome, including the forwarding path, which never changes
				// isRegistered in this appdomain. Teardown errors are swallowed so they cannot
				// replace the return value.
				if( !IsRegistered )
				{
					try
					{
						EBSRemoteTcpRemotingConfiguration.Instance.TearDownRemotingAsServer();
					}
					catch
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Management-side registry of clients keyed by client guid, held in a synchronized SortedList
	/// that is persisted as a user setting.
	/// </summary>
	[ClassSetting(ClassSectionType.User)]
	[Serializable]
	public class PrineRexEBSAddInServer : SettingsBase
	{
		[NonSetting]
		ManagementServerDetector.Listener listener = null;

		[Setting]
		private SortedList registeredInstances = null;
		
		[NonSetting]
		private static PrineRexEBSAddInServer instance = null;

		/// <summary>
		/// Copies the values under the lock, so callers get a snapshot they can enumerate while
		/// others register.
		/// </summary>
		public EBSServerInstance[] RegisteredInstances
		{
			get
			{
				lock( registeredInstances.SyncRoot )
				{
					return (EBSServerInstance[]) new ArrayList( registeredInstances.Values ).ToArray( typeof( EBSServerInstance ) );
				}
			}
		}

		protected PrineRexEBSAddInServer()
			:base()
		{
			LoadSettings();
			Init();
		}

		public PrineRexEBSAddInServer( SerializationInfo info, StreamingContext context )
			:base(info, context)
		{   
		}

		public override void OnDeserialization( object sender )
		{
			base.OnDeserialization( sender );
			Init();
		}

		/// <summary>
		/// Creates the list only when none was loaded or deserialized, so persisted registrations
		/// survive.
		/// </summary>
		protected virtual void Init()
		{
			if( registeredInstances == null )
			{
				SortedList workRegisteredInstances = new SortedList();
				registeredInstances = SortedList.Synchronized( workRegisteredInstances );
			}
		}

		public static PrineRexEBSAddInServer Instance
		{
			get
			{
				if( instance == null )
					instance = new PrineRexEBSAddInServer();
				return instance;
			}
		}

		public void Initialise()
		{
			// To prevent the listener from being started when installed as a management server,
			// the remote management server detection listener is started on demand
			EBS2008 ebs2008 = new EBS2008();

			if( ebs2008.IsManagementServer )
				return;

			// If we allow our server to automatically listen to management servers
			// the it would also be possible to have multiple registrations from the same source
		}

		/// <summary>
		/// Registering a guid again replaces its entry, so one client never holds two entries. Its
		/// addresses are whitelisted after the list is saved.
		/// </summary>
		public void Register( Guid clientGuid, string clientDescription, IPAddress[] clientAddresses )
		{
			lock( registeredInstances.SyncRoot )
			{
				if( registeredInstances.ContainsKey( clientGuid ) )
					registeredInstances.Remove( clientGuid );

				EBSServerInstance newInstance = new EBSServerInstance( clientGuid, clientDescription, clientAddresses );

				registeredInstances.Add( clientGuid, newInstance );
			}

			SaveSettings();
			EBSRemotingAuthorizer.Instance.AddAllowedClientAddresses( clientAddresses );
			EBSRemotingAuthorizer.Instance.SaveSettings();
		}

		/// <summary>
		/// An unknown guid returns without saving or changing the whitelist.
		/// </summary>
		public void Deregister( Guid clientGuid )
		{
			EBSServerInstance registeredInstance = null;

			lock( registeredInstances.SyncRoot )
			{
				if( !registeredInstances.ContainsKey( clientGuid ) )
					return;

				registeredInstance = (EBSServerInstance) registeredInstances[clientGuid];
				registeredInstances.Remove( clientGuid );
			}

			SaveSettings();

			if( registeredInstance != null )
			{
				// By the time we raise the Remove instance event, the management server may already
				// have decided that it doesn't have that EBS server installed. Therefore we need
				// to remove the IP addresses from the list two seconds later

				// Two seconds seems to be a bit too fast for the management server to update, so we will
				// up it to 20
				EventHandler removeAddressesMethod = delegate( object sender, EventArgs args )
						{
							Thread.Sleep( 20000 );

							EBSRemotingAuthorizer.Instance.RemoveAllowedClientAddresses( registeredInstance.AllTCPAddresses );
							EBSRemotingAuthorizer.Instance.SaveSettings();
						};

				// Runs the delayed removal on a thread-pool thread so Deregister returns at once.
				// The callback must call EndInvoke, and any exception from the removal surfaces
				// there.
				removeAddressesMethod.BeginInvoke( this, null, delegate( IAsyncResult result )
												{
													EventHandler sink = result.AsyncState as EventHandler;
													sink.EndInvoke( result );
												},
												removeAddressesMethod
					);
			}
		}

		public void SetLockDownTo( bool restrictToWhiteListedAddresses )
		{
			EBSRemotingAuthorizer.Instance.RestrictToWhiteListedAddresses = restrictToWhiteListedAddresses;
			EBSRemotingAuthorizer.Instance.SaveSettings();
		}

		/// <summary>
		/// Copies only IsEnabled, only for guids already registered; unknown guids are ignored, and
		/// settings are saved only if something changed.
		/// </summary>
		public void UpdateIsEnabledOnRegisteredInstances( EBSServerInstance[] instances )
		{
			bool requiresSave = false;

			foreach( EBSServerInstance source in instances )
			{
				Guid guid = source.ServerGuid;

				if( registeredInstances.ContainsKey( guid ) )
				{
					EBSServerInstance destination = (EBSServerInstance) registeredInstances[guid];

					if( destination.IsEnabled != source.IsEnabled )
					{
						destination.IsEnabled = source.IsEnabled;
						requiresSave = true;
					}
				}
			}

			if( requiresSave )
				SaveSettings();
		}

		public void ReloadSettings()
		{
			LoadSettings();
		}

		// Remote server support is turned off by default, since it can severely impact on performance
		public void EnableRemoteManagementServerDetection()
		{
			// The listener is created once and reused; disabling before any enable does nothing.
			if( listener == null )
				listener = new ManagementServerDetector.Listener();

			listener.StartListening();
		}

		public void DisableRemoteManagementServerDetection()
		{
			if( listener == null )
				return;

			listener.StopListening();
		}

		public void SaveSettings()
		{
			base.SaveSettings();
		}
	}
}
