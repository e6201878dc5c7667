using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Net;
using System.Net.Sockets;

using WelmeVio.Preferences;
using WelmeVio.Settings;
using IDesign.Helpers;

namespace WelmeVio.Runtime.Remoting
{
	/// <summary>
	/// A singleton class used to authorize connections to <see cref="TcpChannel"/> s.
	/// </summary>
	[Serializable()]
	[ClassSetting(ClassSectionType.SingleOnly)]
	public class TcpRemotingAuthorizer
		: SettingsBase, IAuthorizeRemotingConnectionWithCredentials
	{
		/// <summary>
		/// The allow list is kept as an untyped ArrayList for the settings layer. Every element
		/// must be an IPAddress, or the cast in AllowedClientAddresses throws InvalidCastException.
		/// </summary>
		[Setting()]
		protected ArrayList allowedClientAddresses;

		/// <summary>
		/// Gets the list of client addresses that are to be allowed connection.
		/// </summary>
		public List<IPAddress> AllowedClientAddresses
		{
			get
			{
				// Returns a new list each time, so adding to or removing from the result does not
				// change the setting. Use AddAllowedClientAddresses or
				// RemoveAllowedClientAddresses instead.
				return new List<IPAddress>((IPAddress[])(allowedClientAddresses.ToArray(typeof(IPAddress))));
			}
		}

		[Setting()]
		protected bool useOverrideAuth = false;
		/// <summary>
		/// Use Override credentials when impersonating authorization checking, or just the BUI credentials.
		/// </summary>
		public bool UseOverrideAuth
		{
			get { return useOverrideAuth; }
			set
			{
				useOverrideAuth = value;
				// Every setter raises MainInstanceChanged. Each authorizer that was populated from
				// this one through LoadFrom then reloads all of its values from it.
				OnMainInstanceChanged();
			}
		}

		[EncryptedSetting()]
		protected string overrideAuthDomain;
		/// <summary>
		/// The Override user account domain.
		/// </summary>
		public string OverrideAuthDomain
		{
			get { return overrideAuthDomain; }
			set
			{
				overrideAuthDomain = value;
				OnMainInstanceChanged();
			}
		}

		[EncryptedSetting()]
		protected string overrideAuthUserName;
		/// <summary>
		/// The Override user account name.
		/// </summary>
		public string OverrideAuthUserName
		{
			get { return overrideAuthUserName; }
			set
			{
				overrideAuthUserName = value;
				OnMainInstanceChanged();
			}
		}

		[EncryptedHiddenSetting()]
		protected string overrideAuthPassword;
		/// <summary>
		/// The Override user account password.
		/// </summary>
		public string OverrideAuthPassword
		{
			get { return overrideAuthPassword; }
			set
			{
				overrideAuthPassword = value;
				OnMainInstanceChanged();
			}
		}
		
		[Setting()]
		protected bool restrictToWhiteListedAddresses = false;
		/// <summary>
		/// Are connecting clients to be restricted to a white list of approved client addresses?
		/// </summary>
		public bool RestrictToWhiteListedAddresses
		{
			get { return restrictToWhiteListedAddresses; }
			set
			{
				restrictToWhiteListedAddresses = value;
				OnMainInstanceChanged();
			}
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// The BUI user account domain.
		/// </summary>
		private string BUIDomain
		{
			get { return BasicPreferences.GetInstance().UserDomain; }
		}
		/// <summary>
		/// The BUI user account name.
		/// </summary>
		private string BUIUserName
		{
			get { return BasicPreferences.GetInstance().UserName; }
		}
		/// <summary>
		/// The BUI user account password.
		/// </summary>
		private string BUIPassword
		{
			get { return BasicPreferences.GetInstance().UserPassword; }
		}

		/// <summary>
		/// Do we have credentials to use?
		/// </summary>
		private bool HaveBUIAuth
		{
			get { return !string.IsNullOrEmpty(BasicPreferences.GetInstance().UserName); }
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Use the override credentials as opposed to the BUI credentials?
		/// </summary>
		public bool ApplyOverrideAuth
		{
			// Override credentials apply only when they are enabled and a user name is set. If
			// override is enabled but the user name is empty, the BUI credentials are used.
			get { return (UseOverrideAuth && !string.IsNullOrEmpty(OverrideAuthUserName)); }		
		}

		/// <summary>
		/// Do we have credentials to use?
		/// </summary>
		public bool HaveAuth
		{
			// When false, IsConnectingIdentityAuthorized rejects every identity.
			get { return (ApplyOverrideAuth || HaveBUIAuth); }
		}

		/// <summary>
		/// The effective user account domain.
		/// </summary>
		public string AuthDomain
		{
			get
			{
				if (!ApplyOverrideAuth)
					return BUIDomain;
				return OverrideAuthDomain;
			}
		}	
		/// <summary>
		/// The effective user account name.
		/// </summary>
		public string AuthUserName
		{
			get
			{
				if (!ApplyOverrideAuth)
					return BUIUserName;
				return OverrideAuthUserName;
			}
		}
		/// <summary>
		/// The effective user account password.
		/// </summary>
		public string AuthPassword
		{
			get
			{
				if (!ApplyOverrideAuth)
					return BUIPassword;
				return OverrideAuthPassword;
			}
		}
		/// <summary>
		/// The effective login name.
		/// </summary>
		public string AuthLoginName
		{
			// For example, domain "CORP" and user "svc" give "CORP\svc", which is compared with
			// WindowsIdentity.Name. A null domain formats as empty, giving "\svc".
			get { return string.Format(@"{0}\{1}", AuthDomain, AuthUserName); }
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// A singleton instance of this class that is used throughout I-Vault and all service plug-ins.
		/// Modifying this instance (if changeable) changes the behavior of this class everywhere.
		/// </summary>
		[NonSetting()]
		static TcpRemotingAuthorizer instance;

		//---------------------------------------------------------------------

		/// <summary>
		/// Gets the singleton instance of this class.
		/// </summary>
		public static TcpRemotingAuthorizer Instance
		{
			get
			{
				// Created with loadSettings true, so the first access reads the saved settings.
				// Later copies are loaded from this instance.
				if (instance == null)
					instance = new TcpRemotingAuthorizer(true);
				return instance;
			}
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// The list of all IP numbers that correspond to IP addresses or host
		/// names that specifies that the local computer.
		/// </summary>
		[NonSetting] protected List<IPAddress> localIPAddresses;

		//---------------------------------------------------------------------

		protected virtual void OnMainInstanceChanged()
		{
			EventsHelper.UnsafeFire(MainInstanceChanged, this, new TcpRemotingAuthorizerEventArgs(this));
		}
		protected event TcpRemotingAuthorizerEventHandler MainInstanceChanged;

		protected virtual void Internal_MainInstanceChanged(object sender, TcpRemotingAuthorizerEventArgs args)
		{
			// Replaces this copy's settings with those of the authorizer that raised the change.
			LoadFrom(args.Authorizer);
		}

		//---------------------------------------------------------------------

		protected virtual void OnEndPointRejected(EndPoint endPointRejected)
		{
			EventsHelper.UnsafeFire(EndPointRejected, this, new EndPointEventArgs(endPointRejected));
		}
		public event EndPointEventHandler EndPointRejected;

		protected virtual void Internal_EndPointRejected(object sender, EndPointEventArgs args)
		{
			// Rejections raised on a copy are forwarded here, so subscribers of the singleton also
			// see rejections from every copy loaded from it.
			OnEndPointRejected(args.EndPoint);
		}

		//---------------------------------------------------------------------

		protected virtual void OnIdentityRejected(IIdentity identityRejected)
		{
			EventsHelper.UnsafeFire(IdentityRejected, this, new IdentityEventArgs(identityRejected));
		}
		public event IdentityEventHandler IdentityRejected;

		protected virtual void Internal_IdentityRejected(object sender, IdentityEventArgs args)
		{
			OnIdentityRejected(args.Identity);
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Contructor.
		/// <p/>
		/// Call this constructor to get a singleton instance of
		/// <see cref="TcpRemotingAuthorizer"/>.  This constructor is compatible
		/// with .NET legacy <see cref="BinaryFormatter"/> deserialization.  If
		/// a TcpRemotingAuthorizer is being deserialized, this constructor is
		/// called, but the static instance is retrieved instead.
		/// </summary>
		public TcpRemotingAuthorizer()
			: this(instance)
		{
		}

		/// <summary>
		/// Used internally to create a new authorizer that derives is settings
		/// from another.
		/// </summary>
		/// <param name="singletonInstance"></param>
		protected TcpRemotingAuthorizer(TcpRemotingAuthorizer singletonInstance)
			: this(false)
		{
			// The chained this(false) runs Init first, so the address list exists before LoadFrom
			// clears it. If the singleton has not been created yet, singletonInstance is null and
			// the defaults stay in place.
			LoadFrom(singletonInstance);
		}

		/// <summary>
		/// Used internally to load or reload our settings from another remoting
		/// authorizer.
		/// </summary>
		/// <param name="singletonInstance"></param>
		private void LoadFrom(TcpRemotingAuthorizer singletonInstance)
		{
			if (singletonInstance == null)
				return;

			// Kept so Cleanup can detach from this instance's MainInstanceChanged event.
			singletonInstanceUsedToPopulateUs = singletonInstance;

			useOverrideAuth = singletonInstance.UseOverrideAuth;
			overrideAuthDomain = singletonInstance.OverrideAuthDomain;
			overrideAuthUserName = singletonInstance.OverrideAuthUserName;
			overrideAuthPassword = singletonInstance.OverrideAuthPassword;
			restrictToWhiteListedAddresses = singletonInstance.RestrictToWhiteListedAddresses;
			// Clear followed by AddRange replaces the list rather than merging into it.
			allowedClientAddresses.Clear();
			allowedClientAddresses.AddRange(singletonInstance.AllowedClientAddresses);

			// Rejection events on this copy are re-raised on the source instance, and changes on
			// the source trigger a reload here.
			this.IdentityRejected -= new IdentityEventHandler(singletonInstance.Internal_IdentityRejected);
			this.IdentityRejected += new IdentityEventHandler(singletonInstance.Internal_IdentityRejected);
			this.EndPointRejected -= new EndPointEventHandler(singletonInstance.Internal_EndPointRejected);
			this.EndPointRejected += new EndPointEventHandler(singletonInstance.Internal_EndPointRejected);
			singletonInstance.MainInstanceChanged -= new TcpRemotingAuthorizerEventHandler(Internal_MainInstanceChanged);
			singletonInstance.MainInstanceChanged += new TcpRemotingAuthorizerEventHandler(Internal_MainInstanceChanged);
		}

		/// <summary>
		/// Contructor.
		/// <p/>
		/// Call this constructor with <paramref name="loadSettings"/> equal to
		/// true to get a singleton instance of <see cref="TcpRemotingAuthorizer"/>.
		/// <p/>
		/// Call this constructor with <paramref name="loadSettings"/> equal to false
		/// to get the singleton instance to use to populate a new instance of
		/// TcpRemotingAuthorizer.
		/// </summary>
		/// <param name="loadSettings"></param>
		protected TcpRemotingAuthorizer(bool loadSettings)
		{
			// Only the singleton path reads stored settings. Copies get their values from
			// LoadFrom.
			if (loadSettings)
				LoadSettings();
			Init();
		}


		/// <summary>
		/// Private init that is used by both constructors.
		/// </summary>
		protected void Init()
		{
			// Deserialization may already have restored the list, so it is only created when
			// missing. The synchronized wrapper protects single calls only, not a Contains
			// followed by an Add.
			if (this.allowedClientAddresses == null)
				this.allowedClientAddresses = ArrayList.Synchronized(new ArrayList());

			// Dns.GetHostAddresses("") returns the local host's addresses. Loopback is added
			// explicitly. This list is not a setting, so it is rebuilt on every construction and
			// deserialization.
			this.localIPAddresses = new List<IPAddress>(Dns.GetHostAddresses(""));
			this.localIPAddresses.Add(IPAddress.Loopback);
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public TcpRemotingAuthorizer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Called by the .NET <see cref="BinaryFormatter"/> as the last step in
		/// deserializing.
		/// </summary>
		/// <param name="sender"></param>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// Runs after the base restores the fields, so Init keeps a restored address list and
			// only rebuilds the local addresses.
			Init();
		}

		/// <summary>
		/// Perform cleanup oepration jsut before we're garbge collector.
		/// </summary>
		protected override void Cleanup()
		{
			// Detaching the handler lets this copy stop reacting to the singleton's changes.
			// Errors while detaching are ignored.
			if (singletonInstanceUsedToPopulateUs != null)
			{
				try
				{
					singletonInstanceUsedToPopulateUs.MainInstanceChanged -= Internal_MainInstanceChanged;
				}
				catch
				{
				}
			}
			base.Cleanup();
		}

		/// <summary>
		/// The singleton instance of TcpRemotingAuthorizer used us to populate our settings.
		/// We must unregister from it's MainInstanceChanged event before we're garbage collected.
		/// </summary>
		[NonSetting()]
		protected TcpRemotingAuthorizer singletonInstanceUsedToPopulateUs;

		//---------------------------------------------------------------------

		/// <summary>
		/// Static constructor that loads the static settings.
		/// </summary>
		static TcpRemotingAuthorizer()
		{
			// Static settings are loaded before any instance exists.
			StaticSettings.Load(typeof(TcpRemotingAuthorizer));
		}

		/// <summary>
		/// Checks to see whether the TCP client attempting to establish a
		/// connection has been authorized.
		/// </summary>
		/// <param name="endPoint">An <see cref="IPEndPoint"/>.</param>
		/// <returns>True if the client is authorized, else false.</returns>
		public bool IsConnectingEndPointAuthorized(EndPoint endPoint)
		{
			// With the white list off, every endpoint is accepted and no rejection event is
			// raised.
			if (!RestrictToWhiteListedAddresses)
				return true;

			// When restricting, only IP endpoints can be checked, so any other endpoint type is
			// rejected.
			if (!(endPoint is IPEndPoint))
			{
				OnEndPointRejected(endPoint);
				return false;
			}

			IPEndPoint ipEndPoint = endPoint as IPEndPoint;

			IPAddress clientAddress = ipEndPoint.Address;
			// The local machine is always accepted, even when the allow list is empty.
			if (localIPAddresses.Contains(clientAddress))
				return true;
			// Restriction with an empty list rejects every remote client.
			if (AllowedClientAddresses.Count == 0)
			{
				OnEndPointRejected(endPoint);
				return false;
			}

			// Matching uses IPAddress.Equals, which also compares the address family. An IPv4
			// address therefore does not match its IPv6-mapped form.
			if (!AllowedClientAddresses.Contains(clientAddress))
			{
				OnEndPointRejected(endPoint);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the identity and credentials provided by the TCP client attempting to establish a connection.
		/// </summary>
		/// <param name="identity">An <see cref="IIdentity"/>.</param>
		/// <returns>True if the client is authenrized, else false.</returns>
		public bool IsConnectingIdentityAuthorized(IIdentity identity)
		{
			// With no usable override or BUI user name configured, every identity is rejected.
			if (!HaveAuth)
			{
				OnIdentityRejected(identity);
				return false;
			}

			if (!(identity is WindowsIdentity))
			{
				OnIdentityRejected(identity);
				return false;
			}

			// Exact comparison apart from case. For example, "corp\SVC" matches "CORP\svc", but
			// "svc" alone does not.
			string sLoginName = ((WindowsIdentity)identity).Name;

			// comparisons are always case insensitive in B@W
			if (string.Compare(sLoginName, AuthLoginName, StringComparison.OrdinalIgnoreCase) != 0)
			{
				OnIdentityRejected(identity);
				return false;
			}

			return true;
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Add some authorized client addresses, ignoring duplicates.
		/// </summary>
		/// <param name="clientAddresses"></param>
		public void AddAllowedClientAddresses(params IPAddress[] clientAddresses)
		{
			// The change event is raised once per call, and only if at least one address was
			// actually added.
			bool changed = false;
			foreach (IPAddress ip in clientAddresses)
			{
				// Contains compares by value, so duplicates already in the list and duplicates
				// within the arguments are both skipped.
				if (!allowedClientAddresses.Contains(ip))
				{
					allowedClientAddresses.Add(ip);
					changed = true;
				}
			}

			if (changed)
				OnMainInstanceChanged();
		}

		/// <summary>
		/// Remove some authorized client addresses, ignoring addresses that aren't in the allowed list.
		/// </summary>
		/// <param name="clientAddresses"></param>
		public void RemoveAllowedClientAddresses(params IPAddress[] clientAddresses)
		{
			// The change event is raised once per call, and only if something was actually
			// removed.
			bool changed = false;
			foreach (IPAddress ip in clientAddresses)
			{
				if (allowedClientAddresses.Contains(ip))
				{
					allowedClientAddresses.Remove(ip);
					changed = true;
				}
			}

			if (changed)
				OnMainInstanceChanged();
		}

		//---------------------------------------------------------------------

		public new void SaveSettings()
		{
			// Declared with new, not override. A call made through a SettingsBase reference
			// reaches the base method directly.
			base.SaveSettings();
		}
	}
}
