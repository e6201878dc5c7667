/*
 * Describes an rsync backup destination that is reached over SSH, through an rsync daemon, through
 * a daemon behind an SSH tunnel, or as a local directory, and turns its settings into the path
 * objects the rsync layer uses. GetRemotePath and RemotePath combine the server type, host, user,
 * port, password and tunnel settings into an ICygwinPath, which UI_BackupLocation and the
 * media-usage report then read. The replicator, seed path and output handler are set through
 * write-only properties and are kept out of serialization and settings. While a seed path yields a
 * value, ServerType reports localDirectory and DestinationPath returns the seed path. The nested
 * CActions reads the replicator and output handler from its owning destination, so they must be
 * assigned before media usage is requested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web.UI;

using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Help;
using WelmeVio.DB;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Net;
using WelmeVio.Preferences;
using WelmeVio.Rsync;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSources.RepositoryServer;
using WelmeVio.RecoverAssist;
using Newtonsoft.Json.Linq;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
	/// <summary>
	/// Implements IRsyncOptionsSetter explicitly, so rsync option setup always goes through the
	/// overridable SetDestinationSpecificOptions hook.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.ByObjectState)]
	public class RsyncServer : FixedDestination, IBackupDestinationWithRemotePath, IBackupDestinationForFileCatalogues, IRsyncOptionsSetter
	{
		#region Member Variables
		[Setting]
		private RsyncServerTypeEnum serverType = RsyncServerTypeEnum.ssh;

		[LocalizedSetting]
		private static string lsDescriptionLong = "Any machine that can act as an Rsync server";
		[LocalizedSetting]
		private static string lsDescriptionShort = "Rsync";
		[LocalizedSetting]
		private static string lsName = "Rsync server";

		[Setting]
		private string path = null;
		[Setting]
		private string hostName = null;
		[Setting]
		private string userName = null;
		[EncryptedHiddenSetting]
		private string password = null;
		/// <summary>
		/// If the stored port is 0, OnDeserialization replaces it with the server type's default
		/// port.
		/// </summary>
		[Setting]
		private uint port = 22;

		[Setting]
		private string tunnelHostName = null;
		[Setting]
		private string tunnelSshUserName = null;
		[Setting]
		private uint tunnelLocalPort = 0;
		[Setting]
		private uint tunnelSshPort = 22;
		/// <summary>
		/// These are runtime-only collaborators, excluded from serialization and settings, and they
		/// stay empty until assigned through the write-only properties below.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private Maybe<RsyncReplicator> mReplicator = Maybe<RsyncReplicator>.Nothing;
		[NonSerialized]
		[NonSetting]
		private Maybe<string> seedPath = Maybe<string>.Nothing;
		[NonSerialized]
		[NonSetting]
		private Maybe<RsyncWrapper.OutputTextHandler> mOutputTextHandler = Maybe<RsyncWrapper.OutputTextHandler>.Nothing;

		[EncryptedSetting]
		private string cc;

		#endregion //Member Variables


		/// <summary>
		/// CActions.getMediaUsage reads this value, and while it yields nothing the media-usage
		/// report gets no content.
		/// </summary>
		public RsyncReplicator Replicator
		{ set { mReplicator = value; } }

		/// <summary>
		/// While this yields a value, ServerType returns localDirectory and DestinationPath returns
		/// the value. ConfiguredPath and SeedLocalPath keep using the stored path.
		/// </summary>
		public Maybe<string> SeedPath
		{ set { seedPath = value; } }

		public RsyncWrapper.OutputTextHandler OutputTextHandler
		{ set { mOutputTextHandler = value; } }

		public RsyncServer( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{ myActions = new CActions( this ); }

		/// <summary>
		/// Copies only the persisted connection settings. The replicator, seed path and output
		/// handler start empty in the copy, and a new CActions is bound to the copy instead of
		/// being shared with other.
		/// </summary>
		public RsyncServer( RsyncServer other )
			: base( other )
		{
			this.serverType = other.serverType;
			this.path = other.path;
			this.hostName = other.hostName;
			this.userName = other.userName;
			this.password = other.password;
			this.port = other.port;
			this.tunnelHostName = other.tunnelHostName;
			this.tunnelSshUserName = other.TunnelSshUserName;
			this.tunnelLocalPort = other.tunnelLocalPort;
			this.tunnelSshPort = other.tunnelSshPort;
			this.myActions = new CActions( this );
		}

		/// <summary>
		/// Creates a blank destination that shares only the engine capabilities. Unlike the copy
		/// constructor, it carries over no settings.
		/// </summary>
		public virtual RsyncServer New()
		{
			return new RsyncServer( this.EngineCapabilities );
		}

		/// <summary>
		/// Repairs state after deserialization: a zero port falls back to the server type's
		/// default, and the actions object is rebuilt for this instance.
		/// </summary>
		public override void OnDeserialization( object sender )
		{
			base.OnDeserialization( sender );
			if (this.port == 0)
			this.port = new RsyncServerType( this.serverType ).DefaultPort;
			myActions = new CActions( this );
		}
		
		/// <summary>
		/// Returns ten newly built rsync schemes on each call, all built with this destination's
		/// engine capabilities.
		/// </summary>
		public override BackupSchemes.BackupScheme[] GetBackupSchemes()
		{
			return new BackupSchemes.BackupScheme[] { new BackupSchemes.Fixed.Rsync.RsyncMirror(this.engineCapabilities), new BackupSchemes.Fixed.Rsync.RsyncBasic(this.engineCapabilities), new BackupSchemes.Fixed.Rsync.RsyncIntermediate(this.engineCapabilities), 
			new BackupSchemes.Fixed.Rsync.RsyncProfessional(this.engineCapabilities), new BackupSchemes.Fixed.Rsync.RsyncGFS(this.engineCapabilities),new BackupSchemes.Fixed.Rsync.RsyncDailyNWeekly(this.engineCapabilities),new BackupSchemes.Fixed.Rsync.RsyncNWeekDaily(this.engineCapabilities),new BackupSchemes.Fixed.Rsync.RsyncMonthBasedArchive(this.engineCapabilities),
			new BackupSchemes.Fixed.Rsync.RsyncDirectoryBasedCustomDailyScheme(this.engineCapabilities), new BackupSchemes.Fixed.Rsync.RsyncManualScheme(this.engineCapabilities)};
		}

		#region Localized Settings
		[OptionallyLocalizedSetting]
		private static string dsToString = "Rsync: server name {0}, server type {1}, path {2}, user name {3}, port {4}";
		[OptionallyLocalizedSetting]
		private static string dsTunnelToString = ", tunnel server name {0}, tunnel user name {1}, tunnel local port {2}, tunnel ssh port {3}";
		[OptionallyLocalizedSetting]
		private static string dsServerName = "Server Name";
		[OptionallyLocalizedSetting]
		private static string dsServerType = "Server Type";
		[OptionallyLocalizedSetting]
		private static string dsPath = "Path";
		[OptionallyLocalizedSetting]
		private static string dsUserName = "User Name";
		[OptionallyLocalizedSetting]
		private static string dsPort = "Port";
		[OptionallyLocalizedSetting]
		private static string dsTunnelServerName = "Tunnel Server Name";
		[OptionallyLocalizedSetting]
		private static string dsTunnelUserName = "Tunnel User Name";
		[OptionallyLocalizedSetting]
		private static string dsTunnelLocalPort = "Tunnel Local Port";
		[OptionallyLocalizedSetting]
		private static string dsTunnelSshPort = "Tunnel SSH Port";
		#endregion //Localized Settings
		
		/// <summary>
		/// Loads the localized static strings once, before the type is first used.
		/// </summary>
		static RsyncServer()
		{ LocalizedSettings.Load(typeof(WelmeVio.BA.BackupDestinations.Fixed.RsyncServer)); }
		
		#region ISerializable Implementation
		public RsyncServer( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }
		#endregion

		/// <summary>
		/// Builds a throwaway rsync location whose cache is limited by size, with the size set to
		/// 200000000.
		/// </summary>
		public override GenericMedium CreateTestGenericMedium()
		{
			RSyncLocation medium = new RSyncLocation();
			medium.SetCache( new BackupCache() );
			medium.Cache.Type = BackupCacheType.MaxCacheSize;
			medium.Cache.SizeOfCache = 200000000L;

			return medium;
		}

		#region Accessors / Mutators
		public RsyncServerTypeEnum ServerType
		{ 
			get
			{
				// A foreach with an immediate return works as a presence check: if the seed path
				// yields a value, the type reads as localDirectory.
				foreach (string _seedPath in seedPath)
				return RsyncServerTypeEnum.localDirectory;
				return serverType;
			}
			set { serverType = value; } 
		}

		public virtual string DestinationPath
		{
			get
			{
				// This uses the same presence check. A seed path, when set, replaces the
				// configured path for everything that reads DestinationPath, including RemotePath
				// and ConcurrencyPath.
				foreach (string _seedPath in seedPath)
				return _seedPath;
				return path;
			}
			set { path = value; }
		}

		public override string ConcurrencyPath
		{ get { return DestinationPath; } }

		/// <summary>
		/// Returns the stored path and ignores any seed path. ToString, the details display and
		/// SeedLocalPath use it.
		/// </summary>
		public string ConfiguredPath
		{ get { return path; } }

		public string HostName
		{ 
			get { return hostName; } 
			set { hostName = value; } 
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public uint Port
		{
			get { return port; }
			set { port = value; }
		}

		public override DestinationType DestinationType
		{
			get { return DestinationType.RSync; }
		}

		/// <summary>
		/// These checks go through ServerType, so while a seed path is set they treat the
		/// destination as local, and UseSshTunnel, IsDestinationSsh and IsDestinationDaemon are all
		/// false.
		/// </summary>
		public bool UseSshTunnel
		{ get { return this.ServerType == RsyncServerTypeEnum.daemonTunnel; } }

		public bool IsDestinationSsh
		{ get { return this.ServerType == RsyncServerTypeEnum.ssh; } }

		public bool IsDestinationDaemon
		{ get { return this.ServerType == RsyncServerTypeEnum.daemonTunnel || this.ServerType == RsyncServerTypeEnum.daemon; } }

		public bool IsDestinationLocal
		{ get { return this.ServerType == RsyncServerTypeEnum.localDirectory; } }

		public string TunnelHostName
		{
			get { return tunnelHostName; }
			set { tunnelHostName = value; }
		}

		/// <summary>
		/// Returns empty here. A subclass that overrides it makes TunnelServerSetting add or strip
		/// this suffix.
		/// </summary>
		public virtual string MandatoryTunnelDomainName
		{ get { return string.Empty; } }

		public virtual string DefaultTunnelHostName
		{ get { return this.HostName; } }

		/// <summary>
		/// Shows the tunnel host without the mandatory suffix and stores it with the suffix. With
		/// the suffix ".t", a stored "h.t" reads as "h", setting "h" stores "h.t", and a value that
		/// already ends in ".t" is stored unchanged.
		/// </summary>
		public string TunnelServerSetting
		{
			get
			{
				if (!string.IsNullOrEmpty(this.MandatoryTunnelDomainName) && this.TunnelHostName.EndsWith(this.MandatoryTunnelDomainName))
				return this.TunnelHostName.Substring(0, this.TunnelHostName.Length - this.MandatoryTunnelDomainName.Length);
				else
				return this.TunnelHostName;
			}
			set
			{
				if (!string.IsNullOrEmpty(this.MandatoryTunnelDomainName) && !value.EndsWith(this.MandatoryTunnelDomainName))
				this.TunnelHostName = value + this.MandatoryTunnelDomainName;
				else
				this.TunnelHostName = value;
			}
		}

		public virtual bool TunnelServerIsPool
		{ get { return false; } }

		public string TunnelSshUserName
		{
			get { return tunnelSshUserName; }
			set { tunnelSshUserName = value; }
		}

		public uint TunnelLocalPort
		{
			get { return tunnelLocalPort; }
			set { tunnelLocalPort = value; }
		}

		public uint TunnelSshPort
		{
			get { return tunnelSshPort; }
			set { tunnelSshPort = value; }
		}

		/// <summary>
		/// Local destinations use the path as given. SSH builds an rsh path without the password,
		/// while both daemon types build a daemon path that carries the password. Only daemonTunnel
		/// then wraps that path in a TunnelPath, which adds the local forwarded port and the tunnel
		/// host's SSH login.
		/// </summary>
		public virtual ICygwinPath GetRemotePath(Path path)
		{
			if (this.IsDestinationLocal)
				return path;

			Rsync.RemotePath _remotePath = this.IsDestinationSsh
			  ? Rsync.RemotePath.Rsh(this.UserName, this.HostName, this.Port, path)
			  : Rsync.RemotePath.Daemon(this.UserName, this.HostName, this.Port, this.Password, path);

			if (!this.UseSshTunnel)
				return _remotePath;
			else
				return new TunnelPath(_remotePath, this.TunnelLocalPort, this.TunnelHostName, this.TunnelSshPort, this.TunnelSshUserName);
		}

		/// <summary>
		/// Recomputed from DestinationPath on every read, so it follows the seed path whenever one
		/// is set.
		/// </summary>
		public ICygwinPath RemotePath
		{
			get
			{
				Path _path = Path.FromCygwinPath(DestinationPath);
				return this.GetRemotePath(_path);
			}
		}

		/// <summary>
		/// Sends the key to the tunnel host with the tunnel SSH user and port, passing an empty
		/// string as the remaining argument. The result and the message come straight from the
		/// wrapper.
		/// </summary>
		public virtual bool SendKeyToTunnelHost(PPKey key, RsyncSSHWrapper wrapper, out string message)
		{ return wrapper.SendKey(key, this.TunnelHostName, this.TunnelSshUserName, this.TunnelSshPort, string.Empty, out message); }

		/// <summary>
		/// Built from ConfiguredPath, not from the seed path.
		/// </summary>
		public ICygwinPath SeedLocalPath
		{ 
			get 
			{
				if (this.IsDestinationDaemon)
					return Rsync.RemotePath.Daemon(this.UserName, "127.0.0.1", this.Port, this.Password, Path.FromCygwinPath(this.ConfiguredPath));

				string _seedLocalPath = Path.FromCygwinPath(this.ConfiguredPath).CygwinPath;
				// Relative paths are anchored at $HOME: "~/bk" and "bk" both become "$HOME/bk",
				// while "/srv/bk" is left unchanged.
				if (!_seedLocalPath.StartsWith("/"))
				{
					if (_seedLocalPath.StartsWith("~/"))
					_seedLocalPath = _seedLocalPath.Remove(0, 2);
					_seedLocalPath = "$HOME/" + _seedLocalPath;
				}
				return Path.FromCygwinPath(_seedLocalPath);
			}
		}

		/// <summary>
		/// localDirectory is offered only when the caller allows it. The other three types are
		/// always listed.
		/// </summary>
		public virtual RsyncServerType[] GetSupportedServerTypes(bool allowLocalDirectory)
		{
			if (allowLocalDirectory)
			return new RsyncServerType[] 
			{ 
				new RsyncServerType(RsyncServerTypeEnum.ssh), 
				new RsyncServerType(RsyncServerTypeEnum.daemon), 
				new RsyncServerType(RsyncServerTypeEnum.daemonTunnel), 
				new RsyncServerType(RsyncServerTypeEnum.localDirectory) 
			};
			else
			return new RsyncServerType[] 
			{ 
				new RsyncServerType(RsyncServerTypeEnum.ssh), 
				new RsyncServerType(RsyncServerTypeEnum.daemon), 
				new RsyncServerType(RsyncServerTypeEnum.daemonTunnel) 
			};
		}

		public virtual bool SupportsPrepareDestination
		{ get { return true; } }

		public virtual bool SupportsBackupCatalogue
		{ get { return true; } }

		/// <summary>
		/// Adds no options here. IRsyncOptionsSetter.SetOptions forwards to this virtual hook so
		/// subclasses can add their own rsync options.
		/// </summary>
		public virtual void SetDestinationSpecificOptions( Rsync.Options options )
		{}

		void IRsyncOptionsSetter.SetOptions( Rsync.Options options )
		{ this.SetDestinationSpecificOptions( options ); }

		/// <summary>
		/// True only when the stored value is non-empty and equals the current TunnelHostName, so
		/// changing the tunnel host turns it false again. Setting true records the current host,
		/// and setting false stores an empty string.
		/// </summary>
		public bool HasBeenRegisteredWithTunnelServer
		{
			get { return !string.IsNullOrEmpty(this.cc) && this.cc == this.TunnelHostName; }
			set { this.cc = value ? this.TunnelHostName : string.Empty; }
		}

		#endregion

		#region Display
		/// <summary>
		/// Uses ConfiguredPath, so the text does not change while a seed path is set.
		/// </summary>
		public override string ToString()
		{ return string.Format("RSync - {0} ({1}: {2})", this.HostName, dsPath, this.ConfiguredPath); }

		/// <summary>
		/// Lazily yields five label/value pairs, plus four tunnel pairs only for daemonTunnel. The
		/// server type shown is the effective one, which reads localDirectory during seeding.
		/// </summary>
		public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
		{
		  yield return KeyValuePair.Create(dsServerName, this.HostName);
		  yield return KeyValuePair.Create(dsServerType, ServerType.ToString());
		  yield return KeyValuePair.Create(dsPath, this.ConfiguredPath);
		  yield return KeyValuePair.Create(dsUserName, this.UserName);
		  yield return KeyValuePair.Create(dsPort, this.Port.ToString());
		  if (this.UseSshTunnel)
		  {
			yield return KeyValuePair.Create(dsTunnelServerName, this.TunnelHostName);
			yield return KeyValuePair.Create(dsTunnelUserName, this.TunnelSshUserName);
			yield return KeyValuePair.Create(dsTunnelLocalPort, this.TunnelLocalPort.ToString());
			yield return KeyValuePair.Create(dsTunnelSshPort, this.TunnelSshPort.ToString());
		  }
		}

		/// <summary>
		/// The manage view enables the seeding button and the wizard control below disables it.
		/// Both controls edit this instance directly.
		/// </summary>
		protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
			BackupDestinations.Fixed.Controls.RsyncServerOptionsControl _control = new WelmeVio.BA.BackupDestinations.Fixed.Controls.RsyncServerOptionsControl(this);
			_control.EnableSeedingButton = true;
			ExpandableSettingControl _expandable = _control.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.remoteHost));
			_expandable.AutoSize = true;
			return new ExpandableSettingControl[] { _expandable };
		}

		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
			BackupDestinations.Fixed.Controls.RsyncServerOptionsControl _control = new WelmeVio.BA.BackupDestinations.Fixed.Controls.RsyncServerOptionsControl(this);
			_control.EnableSeedingButton = false;
			return _control;
		}

		public override string UI_DescriptionLong
		{ get { return lsDescriptionLong; } }

		public override string UI_DescriptionShort
		{ get { return lsDescriptionShort; } }

		public override string UI_Name
		{ get { return lsName; } }

		/// <summary>
		/// Native form of RemotePath, so for daemon or tunnelled destinations it includes the
		/// remote addressing built by GetRemotePath.
		/// </summary>
		public override string UI_BackupLocation
		{ get { return this.RemotePath.NativePath; } }



		public override bool UI_RequiresAddonPurchase
		{
			get { return true; }
		}
		#endregion
		
		#region CActions
		[Serializable]
		public class CActions : DestinationActions
		{
			private RsyncServer dest;
			/// <summary>
			/// Passed to the replicator's media-usage call. It stays false until set through
			/// IsMirror.
			/// </summary>
			private bool isMirror;

			internal CActions( RsyncServer dest ) : base( dest )
			{ 
				this.dest = dest;
			}

			/// <summary>
			/// Only SSH destinations report media usage. Because ServerType honours the seed path,
			/// this is false while seeding.
			/// </summary>
			public override bool SupportsMediaUsage
			{ get { return this.dest.IsDestinationSsh; } }

			public bool IsMirror
			{ set { this.isMirror = value; } }

			/// <summary>
			/// Directory-based schemes that use hard links get a single-instance-store section, and
			/// any other scheme gets a plain section. Status is set to Success only after
			/// getMediaUsage returns, so an exception from it propagates before any status is set.
			/// </summary>
			public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
			{
				BackupSchemes.IDirectoryBasedScheme _dirBasedScheme = (dest.BackupScheme as BackupSchemes.IDirectoryBasedScheme); 
				MediaUsageSection _report = _dirBasedScheme != null && _dirBasedScheme.UseHardLinks
				  ? new SingleInstanceStoreMediaUsageSection() : new MediaUsageSection();
				_report.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
				_report.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath);
				getMediaUsage(_report);
				_report.Status = BackupReportStatus.Success;
				Helper_AddMediaUsageWarning(_report, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
				return _report;
			}

			/// <summary>
			/// Adds one content entry for each path component the replicator reports, with its
			/// total and compressed sizes. With no replicator assigned, the report stays empty. A
			/// replicator MediaUsageException is rethrown as the section's
			/// CannotCompileMediaUsageException.
			/// </summary>
			private void getMediaUsage(MediaUsageSection report)
			{
				try
				{
					foreach (RsyncReplicator _replicator in this.dest.mReplicator)
					foreach (KeyValuePair<Path.Component, DiskUsage.Result> _diskUsage in _replicator.GetMediaUsage(this.dest.RemotePath, this.dest.mOutputTextHandler, this.isMirror))
					report.AddContent(_diskUsage.Key.Name, _diskUsage.Value.Total, _diskUsage.Value.Compressed);
				} catch (RsyncReplicator.MediaUsageException) { throw new MediaUsageSection.CannotCompileMediaUsageException(); }
			}
		} 
		#endregion //CActions
	}
}
