/*
 * Describes an FTP backup destination. Host, port, path, server type, credentials and keep-alive
 * timeout are persisted as settings, while the client, actions object and progress and
 * communication handlers are not serialized. Construction and OnDeserialization both go through
 * Init, which installs the cleanup actions and runs the settings upgrade that moves older settings
 * onto a keep-alive timeout. The Client property creates the transfer client lazily from
 * ServerType, and the nested actions use it to disconnect during cleanup. Scheme lists and
 * destination controls throw here and are supplied by subclasses such as FTPServerForFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Security.Cryptography;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.FTP;

using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable, ClassSetting(ClassSectionType.ClassInstance), SettingContext("Dynamic text used in the area of FTP servers, eg. descriptions, error messages", "FTP_set_test.jpg")]
	public class FTPServer : FixedDestination
	{
		#region Actions
		/// <summary>
		/// Cleanup actions for an FTP destination; it keeps its own typed reference to the
		/// destination so it can reach the Client property.
		/// </summary>
		[Serializable]
		protected class CActions : DestinationActions
		{
            private FTPServer dest;

			internal CActions(FTPServer dest) : base (dest)
			{
				this.dest = dest;
			}

			public override bool SupportsCleanup { get { return true; } }

			public override void CleanupDestination()
			{
				// Any exception is swallowed, including the NotImplementedException the Client
				// getter throws for sftp, so cleanup never fails; the disconnect error message is
				// discarded too.
				try
				{
					string sXError = string.Empty;
					this.dest.Client.Disconnect(ref sXError);
				}
				catch{}
			}

		}
		#endregion
		#region Consts

        /// <summary>
        /// Localized versions must keep six placeholders, matching the six arguments ToString
        /// passes.
        /// </summary>
        [OptionallyLocalizedSetting]
        [LocalizedSettingVerification(6, new string[] { })]
        private static string dsToString =
            @"FTPServer: " +
            "host {0}, port {1}, path {2}, server type {3}, username {4}, password {5}";


		#endregion
		#region Members
		[LocalizedSetting]
		private static string lsDescriptionLong = "Any machine that can act as an FTP server";
		[LocalizedSetting]
		private static string lsDescriptionShort = "FTP";
		[LocalizedSetting]
		private static string lsName = "FTP Server";
		/// <summary>
		/// The constructor writes 21 straight to this field; the Port property setter is the path
		/// that checks the 1 to 65535 range.
		/// </summary>
		[Setting]
        private int port;
        [Setting]
        public FTPServerTypeEnum ServerType;
        [Setting]
		public bool ActiveMode;

        /// <summary>
        /// Seconds, with 0 meaning keep-alive is off; it is exposed read-only and changed only
        /// through KeepAliveEnabled or the settings upgrade.
        /// </summary>
        [Setting]
        private int keepAliveTimeout;
        public int KeepAliveTimeout { get { return this.keepAliveTimeout; } }
        /// <summary>
        /// Enabling sets a fixed timeout of 30 seconds and disabling sets 0; a positive value from
        /// a settings upgrade also counts as enabled.
        /// </summary>
        public bool KeepAliveEnabled { get { return (this.keepAliveTimeout > 0); } set { this.keepAliveTimeout = (value ? 30 : 0); } }
        /// <summary>
        /// Raise this when adding an upgrade step to HandleSettingsUpgrade.
        /// </summary>
        public override int CurrentSettingsVersion { get { return 1; } }

        [Setting]
        public string Host = string.Empty;
        [Setting]
        private string path = string.Empty;
		[EncryptedSetting]
		public string Username = string.Empty;
		[EncryptedHiddenSetting]
		public string Password = string.Empty;

        /// <summary>
        /// Not serialized, so a deserialized instance starts with null here and the Client getter
        /// builds a new client on first access.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private ClientInterface myClient;
        /// <summary>
        /// Created on first use and cached; the type is picked from ServerType at that moment, so
        /// later changes to ServerType do not swap the client. sftp always throws.
        /// </summary>
        public ClientInterface Client
        {
            get
            {
                if (this.myClient == null)
                {
                    if (this.ServerType == FTPServerTypeEnum.sftp)
                    {
                        throw new NotImplementedException("OBSOLETE, REMOVED");
                    }
                    else if (this.ServerType == FTPServerTypeEnum.ftpsExplicit)
                    {
                        // Only explicit FTPS gets the legacy client; any other type apart from
                        // sftp falls through to FTPClientInterface.
                        this.myClient = new LegacyFTPClientInterface(this);
                    }
                    else
                    {
                        this.myClient = new FTPClientInterface(this);
                    }
                }

                return this.myClient;
            }
        }

        /// <summary>
        /// Not serialized, so subscribers attached earlier, such as the progress callback
        /// FTPServerForFile.ReplicateFile adds, are absent on a deserialized instance.
        /// </summary>
        [NonSerialized]
		public FTPProgressHandler FTPProgress;
		[NonSerialized]
		public FTPCommunicationsHandler FTPCommunications;
		#endregion

		#region Localised Errors
		/// <summary>
		/// Thrown by the Port setter.
		/// </summary>
		[LocalizedSetting]
		internal static string lsInvalidPortNumber = "Invalid port number: must be between 1 and 65535";
		[LocalizedSetting]
		internal static string lsUnableToConnect = "Unable to connect to the FTP server";
		[LocalizedSetting]
		internal static string lsUnableToDisconnect = "Unable to disconnect from the FTP server";
		[LocalizedSetting]
		internal static string lsUnableToLogin = "Unable to log in to FTP server";
		[LocalizedSetting]
		internal static string lsUnableToChdir = "Unable to change directory";
		[LocalizedSetting]
		internal static string lsUnableToMkdir = "Unable to make directory";
		[LocalizedSetting]
		internal static string lsUnableToTransfer = "Unable to transfer file";
		[LocalizedSetting]
		internal static string lsUnableToDelete = "Unable to delete file";
		[LocalizedSetting]
		internal static string lsUnableToRename = "Unable to rename file";
		#endregion

        #region Constructors

        /// <summary>
        /// New instances default to plain FTP on port 21; the port is written to the field, not
        /// through the validating setter.
        /// </summary>
        internal FTPServer(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
			this.port = 21;
            this.ServerType = FTPServerTypeEnum.ftp;

            this.Init();
		}

        /// <summary>
        /// Runs once for the type, after the static string defaults above are assigned, and passes
        /// this type to LocalizedSettings.Load.
        /// </summary>
        static FTPServer()
        {
            LocalizedSettings.Load(typeof(FTPServer));
        }
		#endregion
		#region Serialization

		/// <summary>
		/// Does nothing itself; Init is deferred to OnDeserialization, so the actions object is
		/// absent until that callback runs.
		/// </summary>
		public FTPServer(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);

			// Called after the base callback returns, rebuilding the non-serialized actions object
			// and rechecking the settings version.
			this.Init();
		}

        /// <summary>
        /// Shared by construction and deserialization, because the actions object and client are
        /// not serialized and must be rebuilt.
        /// </summary>
        protected void Init()
        {
            // FTPServerForFile replaces this with its own actions after this runs, both in its
            // constructor and in its OnDeserialization.
            this.myActions = new CActions(this);
            this.CheckSettingsUpgrade();
        }

        /// <summary>
        /// Settings older than version 1 take the global keep-alive interval when it is positive,
        /// otherwise keep-alive stays off.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
        {
            /*
            ** handle keep alive timeout
            */
            if ((this.settingsVersion < 1) && (FTPClientInterface.ssFtpClientKeepAliveIntervalInSeconds > 0))
            {
                // Example: a version 0 setting with a global interval of 45 gives keepAliveTimeout
                // 45, so KeepAliveEnabled reads true; switching it off and back on afterwards
                // stores 30.
                this.keepAliveTimeout = FTPClientInterface.ssFtpClientKeepAliveIntervalInSeconds;
            }

            // Returns true whether or not a value was copied.
            return true;
        }
		#endregion

        public int Port
        {
            get
            {
                return this.port;
            }
            set
            {
                // Valid ports are 1 to 65535 (0x10000 is 65536).
                if (value <= 0 || value >= 0x10000)
                {
                    throw new ArgumentException(lsInvalidPortNumber);
                }

                this.port = value;
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                // Backslashes become forward slashes, so a Windows-style "a\b" is stored as "a/b".
                // A null value throws here.
                this.path = value.Replace('\\', '/');
            }
        }

        public string URL
        {
            get
            {
                if (this.ServerType == FTPServerTypeEnum.sftp)
                {
                    return @"sftp://" + this.Username + @"@" + this.Host + @"/" + this.Path;
                }
                else
                {
                    return @"ftp://" + this.Username + @"@" + this.Host + @"/" + this.Path;
                }
            }
        }

		/// <summary>
		/// Keyed on Host alone, so two FTP destinations on the same host return the same value
		/// whatever their port, path or user.
		/// </summary>
		public override string ConcurrencyPath
		{
			get
			{
				return this.Host;
			}
		}

        /// <summary>
        /// Always ends with a slash: empty gives "./", "backups" gives "backups/", "backups/" stays
        /// as is.
        /// </summary>
        internal string NormalisedPath
        {
            get
            {
                if (this.path.Length == 0)
                {
                    return @"./";
                }
                else if (this.path.EndsWith(@"/"))
                {
                    return this.path;
                }
                else
                {
                    return this.path + @"/";
                }
            }
        }
        
        #region Destination Type
        public override DestinationType DestinationType
        {
            get
            {
                return DestinationType.FTP;
            }
        }
        #endregion

        #region ToString
        /// <summary>
        /// User name and password are written encrypted and Base64-encoded, never in plain text.
        /// </summary>
        public override string ToString()
        {
            // Port comes from the field and the path from the raw path field, not NormalisedPath.
            return string.Format(FTPServer.dsToString, this.Host, this.port, this.path, this.ServerType.ToString(), Rijndael.K1.EncryptAndBase64Encode(this.Username), Rijndael.K1.EncryptAndBase64Encode(this.Password));
        }
        #endregion
        #region Show On Screen
        [OptionallyLocalizedSetting]
        private static string dsBasicDetailsHost = "Host";
        [OptionallyLocalizedSetting]
        private static string dsBasicDetailsPort = "Port";
        [OptionallyLocalizedSetting]
        private static string dsBasicDetailsPath = "Path";
        [OptionallyLocalizedSetting]
        private static string dsBasicDetailsServerType = "Server Type";
        [OptionallyLocalizedSetting]
        private static string dsUserName = "User Name";

        /// <summary>
        /// Password is left out of the displayed details.
        /// </summary>
        public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
        {
            yield return KeyValuePair.Create(dsBasicDetailsHost, this.Host);
            yield return KeyValuePair.Create(dsBasicDetailsPort, this.Port.ToString());
            yield return KeyValuePair.Create(dsBasicDetailsPath, this.Path);
            yield return KeyValuePair.Create(dsBasicDetailsServerType, this.ServerType.ToString());
            yield return KeyValuePair.Create(dsUserName, this.Username);
        }
        #endregion
        #region Test Medium
        /// <summary>
        /// The FTPLocation is made with its parameterless constructor and given a null cache before
        /// being returned; no connection is made.
        /// </summary>
        public override GenericMedium CreateTestGenericMedium()
        {
            FTPLocation loc = new FTPLocation();
            loc.SetCache(null);
            return loc;
        }
        #endregion

		#region Schemes
		/// <summary>
		/// Subclasses must override this; the base always throws.
		/// </summary>
		public override BackupScheme[] GetBackupSchemes()
		{
			throw new Exception("Not implemented in base class.");
		}
        #endregion

        #region UI
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            // Like GetBackupSchemes, this must be overridden; FTPServerForFile returns its FTP
            // option and local cache controls instead.
            throw new Exception("Not implemented in base class.");
        }

        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            // Unlike the destination controls, the wizard control is supplied at this level and
            // bound to this instance.
            return new Controls.FTPServerOptionsControl(this);
        }

        #region UI_Name
        public override string UI_Name
		{
			get
			{
				return FTPServer.lsName;
			}
		}
		#endregion
        #region UI_DescriptionLong
        public override string UI_DescriptionLong
		{
			get
			{
				return FTPServer.lsDescriptionLong;
			}
		}
		#endregion
        #region UI_DescriptionShort
        public override string UI_DescriptionShort
		{
			get
			{
				return FTPServer.lsDescriptionShort;
			}
		}
		#endregion
        #region UI_BackupLocation
        public override string UI_BackupLocation
		{
			get
			{
				// Same string as URL, so the location shown to the user leaves out the port.
				return this.URL;
			}
		}
        #endregion
        #endregion

        protected override string MountingPath
        {
            get { return string.Format("{0}://{1}@{2}:{3}", this.ServerType, this.Username, this.Host, this.Port); }
        }
    }
}
