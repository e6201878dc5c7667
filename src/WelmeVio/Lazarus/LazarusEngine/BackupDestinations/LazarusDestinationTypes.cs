using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.IO;
using WelmeVio;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Config;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Globalization;

using WelmeVio.Traverser;
using WelmeVio.FileCatalogue;
using WelmeVio.Logging;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.Lazarus;


using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.BackupEncryption;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Destination;
using Ninject;
using WelmeVio.DependencyInjection;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;


namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
   [Serializable]
   [ClassSetting(ClassSectionType.Data)]
   public class LocalDriveForLazarus : LocalDrive, ILazarusBackupDestination
   {
      /// <summary>
      /// Holds the reference of the CBFS connect handler
      /// </summary>
      [NonSerialized]
      [NonSetting]
      private ICBFSConnectHandler _cbfsHandler = null;

      [NonSerialized]
      [NonSetting]
      private string _encryptionBackupDirectory = null;

      [LocalizedSetting]
      static string lsMediaUsageHeaderFormat = "Contents of Local Disk {0}";

      [ObsoleteSetting]
      bool isNonEmptyEncryptionPasswordRequired = false;

      [ObsoleteSetting]
      bool encryptCatalogueAtDestination = false;

      /// <summary>
      /// The encryption password a client of the Web API gave this destination, kept encrypted in its settings.
      /// </summary>
      [EncryptedHiddenSetting]
      private string _encryptionPassword = string.Empty;

      public string EncryptionPassword
      {
         get { return _encryptionPassword; }
         set { _encryptionPassword = value; }
      }

      public LocalDriveForLazarus(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities, WelmeVio.BA.BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions)
      {
      }

		public LocalDriveForLazarus(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

      static LocalDriveForLazarus()
      {
         LocalizedSettings.Load(typeof(LocalDriveForLazarus)) ;
      }

      public override BackupScheme[] GetBackupSchemes()
      {
		    return new BackupScheme[]{new LocalDrivePeriodicFullIncrementalForLazarus(this.engineCapabilities)};
      }

      
      public override string DestinationPath
      {
          get { return base.DestinationPath; }
          set { base.DestinationPath = value; }
      }

      

      public bool SupportsFilesAndFoldersSelections
      {
          // Only whole-disk images are selected; file and folder selection is not offered.
          get { return false; }
      }

      public bool UseAllAvailableSpaceActive
      {
          get { return false; }
          // The setter ignores its value so the property always reads false.
          set { }
      }

      public void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword)
      {            
         // The manager is resolved from the kernel on each call rather than held by the
         // destination.
         IBackupEncryptionManager encryptionMgr = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
         encryptionMgr.ChangeEncryptionPassword(progress, backupBaseDir, oldPassword, newPassword);
      }

      /// <summary>Signals whether the <see cref="ChangeEncryptionPassword"/> must be done by an external executor (admin priv.) or can be done by the current user</summary>
      /// <value>True or false</value>
      public bool RequiresExecutorToChangeEncryptionPassword => true;


      /// <summary>Should do all clean up use at the end of the password process</summary>
      /// <param name="backupBaseDir">The destination folder where the backup resides</param>
      public void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir)
      {
         NinjectKernel.Instance.Get<IBackupEncryptionManager>().CleanUpAfterEncryptionPasswordChanged(backupBaseDir);
      }

      /// <summary>Tests whether if <paramref name="passwordToTest"/> can be used to access the data at <paramref name="machineNameJobKey"/></summary>
      /// <param name="passwordToTest">The password to test</param>
      /// <param name="machineNameJobKey">The machine name and job key</param>
      /// <returns>True or False</returns>         
      public bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey)
      {
         // The test runs against the parent of the job's backup base directory; unlike the network
         // storage version, no connection is made first.
         var path = GetDestinationWithBackupSubFolder(this).GetBackupBaseDirectory(machineNameJobKey).Parent.LogicalPath;
         return EncryptionAesJobEncryptionKeyHelper.TestPasswordAtBackupLocation(path, machineNameJobKey, passwordToTest);
      }

      /// <summary>
      /// Gets the CBFS connect handler instance being used by this destination      
      /// </summary>
      public ICBFSConnectHandler CbfsHandler
      {
         get { return _cbfsHandler; }
         set { _cbfsHandler = value;  }
      }

      /// <summary>
      /// Gets the direcctory that is be used for encryption when "AES" encryption mode is being used
      /// </summary>
      public string EncryptionBackupDirectory
      {
         get
         {
            return _encryptionBackupDirectory;
         }
      }

      /// <summary>
      /// Allows to update the encryption backup directory (this was originally designed because the Lazarus encryption manager updates
      /// the encryption path (actual backup backseDir after determined by job encryption key) see: see either <see cref="LazarusBackupEncryptionManager"/>
      /// or <see cref="LazarusBackupDecryptionManager"/>
      /// </summary>
      /// <param name="path">The new path</param>
      public void UpdateEncryptionBackupDirectory(string path)
      {
         //if no changes do nothing and return
         if (string.Compare(path, _encryptionBackupDirectory, true) == 0) return; 

         //if cbfs is being used, we cannot change this value
         if (_cbfsHandler != null)
            throw new InvalidOperationException($"Unable to set the {nameof(EncryptionBackupDirectory) }." +
                                                $" The CBFS is initialized already." );

         // May become null; a null matched against a null current value counts as no change.
         _encryptionBackupDirectory = path;
      }

      /// <summary>
      /// Gets the virtual direcctory (mount point) that is returned by CBFS when "AES" encryption mode is being used
      /// </summary>
      public string EncryptionVirtualDirectory
      {
         get
         {
            return _cbfsHandler?.VirtualDirectory ?? string.Empty;
         }
      }

      protected override void Initialize(bool deserializing)
      {
          base.Initialize(deserializing);
		    // Replaced after base initialization so the Lazarus mount, unmount and cleanup paths
		    // apply to both new and deserialized destinations.
		    myActions = new LocalDriveForLazarus.CActions(this);
      }


      protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
      {
		    List<ExpandableSettingControl> uiControlList = new List<ExpandableSettingControl>();

          LocalDriveOptionsControl optionsControl = new LocalDriveOptionsControl(this, options.ConnectionTesterInfo);
			 uiControlList.Add(optionsControl.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localSystemProtection)));

			return uiControlList.ToArray();		
      }

		#region Nested Classes

		[Serializable]
		protected class CActions : LocalDrive.CActions
		{
			LocalDriveForLazarus dest;

			public override bool SupportsCleanup
			{
				get { return true; }
			}

			public CActions(LocalDriveForLazarus dest) : base(dest)
			{
				this.dest = dest;
			}

			public override void CleanupDestination()
			{
				 // When the base does not support cleanup, an empty action is passed, so the
				 // helper's own cleanup and unmount still run.
				 var baseCleanup = CLazarusActionsHelper.GetBaseCleanupOrEmpty(base.SupportsCleanup, base.CleanupDestination);
				 CLazarusActionsHelper.CleanupDestination(baseCleanup, base.DoUnmount, dest);
			}

			protected override MountResult DoMount(MountOptions options)
			{
				// The base mount and unmount are passed in so that the helper can wrap the
				// underlying mount and undo it through the base unmount.
				return CLazarusActionsHelper.DoMount(options, base.DoMount, base.DoUnmount, this.dest);
			}

			protected override UnmountResult DoUnmount(UnmountOptions options)
			{
			   return CLazarusActionsHelper.DoUnmount(options, base.DoUnmount, this.dest);
			}

			public override bool SupportsMediaUsage
			{
				get { return true; }
			}

			public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine, BackupEngine engine)
			{
				// Local disk uses its own localized header, while the other destinations use the
				// default header.
				return this.dest.GetMediaUsage(LocalDriveForLazarus.lsMediaUsageHeaderFormat);
			}
		}

		#endregion
   }

    [Serializable]
    [ClassSetting(ClassSectionType.Data)]
    public class NASForLazarus : NAS, ILazarusBackupDestination, INeedFixupForSecurity
    {
        [LocalizedSetting, LocalizedSettingVerification(2, new string[] { })]
        static string lsFailToAccess2 = "Error connecting to {0}. Details: {1}";

       

        /// <summary>
        /// Holds the reference of the CBFS connect handler
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private ICBFSConnectHandler _cbfsHandler = null;

        [NonSerialized]
        [NonSetting]
        private string _encryptionBackupDirectory = null;

        [Setting]
        private bool? _isGrantFullControlToEveryoneEnabled;

        [ObsoleteSetting]
        bool isNonEmptyEncryptionPasswordRequired = false;

        [ObsoleteSetting]
        bool encryptCatalogueAtDestination = false;

        /// <summary>
        /// The encryption password a client of the Web API gave this destination, kept encrypted in its settings.
        /// </summary>
        [EncryptedHiddenSetting]
        private string _encryptionPassword = string.Empty;

        public string EncryptionPassword
        {
            get { return _encryptionPassword; }
            set { _encryptionPassword = value; }
        }

        public NASForLazarus(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities, WelmeVio.BA.BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions)
        {
        }

        public NASForLazarus(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static NASForLazarus()
        {
            LocalizedSettings.Load(typeof(NASForLazarus));
        }
        /// <summary>
        /// Raising this number makes HandleSettingsUpgrade run its steps for settings stored below
        /// the new version.
        /// </summary>
        public override int CurrentSettingsVersion => 1;

        protected override bool HandleSettingsUpgrade()
        {
            bool upgradeWasRequired = base.HandleSettingsUpgrade();

            // rev 1: added option EveryoneFull is set by default : equivalent of BA v6, when every backup job is able to remove backups, based on the permissions...
            if (this.settingsVersion < 1)
            {
                this.IsGrantFullControlToEveryoneEnabled = true;

                upgradeWasRequired = true;
            }

            return upgradeWasRequired;
        }

        /// <summary>
        /// Determines whether the Fixup for Enforced Security behavior is overridden for this destination
        /// True: fixup destinationPath with Everyone Full, see  "EveryoneFullControlOverDestinationPath" configuration
        /// False: no fix up
        /// </summary>
        public bool IsFixupForSecurityRequired => ConfigHelper.Default.GetPropertyAsBool("", "EveryoneFullControlOverDestinationPath", true);
      

        public bool IsGrantFullControlToEveryoneEnabled
        {
            // A setting never stored reads as false; only deserialization and the upgrade fill it
            // with true.
            get => this._isGrantFullControlToEveryoneEnabled ?? false;
            set
            {
                this._isGrantFullControlToEveryoneEnabled = value;
            }
        }

        /// <summary>
        /// Gets the destination path that requires a security fixup (NAS Destination Path')
        /// </summary>
        /// <returns></returns>
        public WelmeVio.Traverser.Path GetPathToFixupSecurity()
        {
            return WelmeVio.Traverser.Path.FromString(GetDestinationWithBackupSubFolder(this).DestinationPath);
        }

        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[] { new NASBasicForLazarus(this.engineCapabilities) };
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            List<ExpandableSettingControl> uiControlList = new List<ExpandableSettingControl>();
            
            NASOptionsControl optionsControl = new NASOptionsControl(this, options.ConnectionTesterInfo, this);
            uiControlList.Add(optionsControl.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork)));

            return uiControlList.ToArray();
        }

        public bool SupportsFilesAndFoldersSelections
        {
            get { return false; }
        }

        public bool UseAllAvailableSpaceActive
        {
            get { return false; }
            set { }
        }

        public void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword)
        {
            string message = string.Empty;
            // The share must be reachable before the password change starts, so an unreachable
            // location fails early with the connection message.
            if (TestConnection(ref message, null, null, null).Status >= BackupReportStatus.Errors)
            {
                throw new ApplicationException(message);
            }

            IBackupEncryptionManager encryptionMgr = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
            encryptionMgr.ChangeEncryptionPassword(progress, backupBaseDir, oldPassword, newPassword);
        }

        /// <summary>Signals whether the <see cref="ChangeEncryptionPassword"/> must be done by an external executor (admin priv.) or can be done by the current user</summary>
        /// <value>True or false</value>
        public bool RequiresExecutorToChangeEncryptionPassword => true;

        /// <summary>Should do all clean up use at the end of the password process</summary>
        /// <param name="backupBaseDir">The destination folder where the backup resides</param>
        public void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir)
        {
            NinjectKernel.Instance.Get<IBackupEncryptionManager>().CleanUpAfterEncryptionPasswordChanged(backupBaseDir);
        }

        /// <summary>Tests whether if <paramref name="passwordToTest"/> can be used to access the data at <paramref name="machineNameJobKey"/></summary>
        /// <param name="passwordToTest">The password to test</param>
        /// <param name="machineNameJobKey">The machine name and job key</param>
        /// <returns>True or False</returns>         
        public bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey)
        {
         // The connector keeps the share connected for the password test and releases it when the
         // using block ends, even if the test throws.
         using (var connector = new BackupDestinationConnector(this, false))
         {
            var mountResult = connector.Connect();
            if (!mountResult.Success)
               throw new ApplicationException(StringHelper.FormatWith(lsFailToAccess2 , DestinationPath, mountResult.ErrorMessage ?? string.Empty));

            // The test runs against the parent of the job's backup base directory.
            var path = GetDestinationWithBackupSubFolder(this).GetBackupBaseDirectory(machineNameJobKey).Parent.LogicalPath;
            return EncryptionAesJobEncryptionKeyHelper.TestPasswordAtBackupLocation(path, machineNameJobKey, passwordToTest);
         }
        }

        /// <summary>
        /// Gets the CBFS connect handler instance being used by this destination      
        /// </summary>
        public ICBFSConnectHandler CbfsHandler
        {
            get { return _cbfsHandler; }
            set { _cbfsHandler = value; }
        }

        /// <summary>
        /// Gets the direcctory that is be used for encryption when "AES" encryption mode is being used
        /// </summary>
        public string EncryptionBackupDirectory
        {
            get
            {
                return _encryptionBackupDirectory;
            }
        }

        /// <summary>
        /// Allows to update the encryption backup directory (this was originally designed because the Lazarus encryption manager updates
        /// the encryption path (actual backup backseDir after determined by job encryption key) see: see either <see cref="LazarusBackupEncryptionManager"/>
        /// or <see cref="LazarusBackupDecryptionManager"/>
        /// </summary>
        /// <param name="path">The new path</param>
        public void UpdateEncryptionBackupDirectory(string path)
        {
            //if no changes do nothing and return
            if (string.Compare(path, _encryptionBackupDirectory, true) == 0) return;

            //if cbfs is being used, we cannot change this value
            if (_cbfsHandler != null)
                throw new InvalidOperationException($"Unable to set the {nameof(EncryptionBackupDirectory) }." +
                                                    $" The CBFS is initialized already.");

            _encryptionBackupDirectory = path;
        }

        /// <summary>
        /// Gets the virtual direcctory (mount point) that is returned by CBFS when "AES" encryption mode is being used
        /// </summary>
        public string EncryptionVirtualDirectory
        {
            get
            {
                return _cbfsHandler?.VirtualDirectory ?? string.Empty;
            }
        }

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);

            // to manage old existing destinations
            if (deserializing && !this._isGrantFullControlToEveryoneEnabled.HasValue)
            {
                this._isGrantFullControlToEveryoneEnabled = true;
            }
            

            // Built last, after the permission default is settled, so the actions see the final
            // destination state.
            myActions = new NASForLazarus.CActions(this);
        }

        public override NAS Clone()
        {
            // The clone is made with the same engine capabilities, and this instance is passed as
            // the second constructor argument.
            return new NASForLazarus(EngineCapabilities, this);
        }
        #region Nested Classes

        [Serializable]
        protected new class CActions : NAS.CActions
        {
            NASForLazarus dest;

            public override bool SupportsCleanup
            {
                get { return true; }
            }

            public CActions(NASForLazarus dest) : base(dest)
            {
                this.dest = dest;
            }

            public override void CleanupDestination()
            {
                 var baseCleanup = CLazarusActionsHelper.GetBaseCleanupOrEmpty(base.SupportsCleanup, base.CleanupDestination);
                 CLazarusActionsHelper.CleanupDestination(baseCleanup, base.DoUnmount, dest);
            }

            protected override MountResult DoMount(MountOptions options)
            {
                return CLazarusActionsHelper.DoMount(options, base.DoMount, base.DoUnmount, this.dest);
            }

            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
               return CLazarusActionsHelper.DoUnmount(options, base.DoUnmount, this.dest);
            }

            public override bool SupportsMediaUsage
            {
                get { return true; }
            }

            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine, BackupEngine engine)
            {
                return this.dest.GetMediaUsage(MediaUsageSection.lsDefaultHeaderFormat);
            }

            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
               // Checked before calling the base so a null argument gives ArgumentNullException
               // rather than a failure inside the base check.
               if (checkArgs == null) throw new ArgumentNullException(nameof(checkArgs));

               var destinationCheckSection = base.DestinationCheck(checkArgs);

               // Adds an error condition on top of the base findings whenever the destination path
               // is on a sparse filesystem.
               if (SparseFilesystem.Instance.IsSparseFilesystem(this.dest.DestinationPath, false))
                  destinationCheckSection.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_BACKUP_VOLUME_TO_SPARSE_FS, dest.DestinationPath, string.Empty));

               return destinationCheckSection;
            }
         }

      #endregion
   }

   [Serializable]
   [ClassSetting(ClassSectionType.Data)]
   public class QuikStorDriveForLazarus : QuikStorDrive, ILazarusBackupDestination, ISupportsEncryptionRemoval
   {
      [Setting]
      bool _encryptionSettingsRemoved = false;


      [ObsoleteSetting]
      bool isNonEmptyEncryptionPasswordRequired = false;

      [ObsoleteSetting]
      bool encryptCatalogueAtDestination = false;

      public QuikStorDriveForLazarus(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities, WelmeVio.BA.BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions)
      {
      }

		public QuikStorDriveForLazarus(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

      static QuikStorDriveForLazarus()
      {
         LocalizedSettings.Load(typeof(QuikStorDriveForLazarus));
      }

      public override int CurrentSettingsVersion => 1;


      protected override bool HandleSettingsUpgrade()
      {
         bool upgradeRequired = base.HandleSettingsUpgrade();

         // Encryption removal runs only when the base upgrade already reported a change. A
         // version-0 object for which the base returns false keeps its encryption settings here,
         // although IsEncryptionEnabled still reads as false for it.
         if (upgradeRequired)
         {
            if (this.IsEncryptionSettingsNeedRemoval)
            {
               // The flag is set only when the base removal succeeds, yet the upgrade is reported
               // either way, so a failed removal still counts as an upgrade.
               if (base.RemoveEncryptionSettings())
                  this._encryptionSettingsRemoved = true;

               upgradeRequired = true;
            }
         }

         return upgradeRequired;
      }

      private bool IsEncryptionSettingsNeedRemoval
      {
         get { return this.settingsVersion < 1; }
      }

      public bool EncryptionSettingsRemoved
      {
         get { return this._encryptionSettingsRemoved; }
      }

      /// <summary>Gets a value that indicates whether allows NTFS compression</summary>
      public override bool AllowsNTFSCompression
      {
         get { return false; }
      }

      /// <summary>Gets a value that indicates whether allows network connection</summary>
      public override bool AllowsNetworkConnection
      {
         get { return false; }
      }

      public override BackupScheme[] GetBackupSchemes()
      {
		return new BackupScheme[] { new DailyRotatingFullForLazarus(this.engineCapabilities), new DailyWeeklyRotatingFullForLazarus(this.engineCapabilities), new DailyWeeklyMonthlyRotatingFullForLazarus(this.engineCapabilities), new DailyBackupWeeklyRotatingForLazarus(this.engineCapabilities), new MonthBasedArchiveForLazarus(this.engineCapabilities) };
      }

      protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
      {
		    List<ExpandableSettingControl> uiControlList = new List<ExpandableSettingControl>();

         // Media check options are added only in a job context; other contexts show the drive
         // options alone.
         uiControlList.Add(ExpandableSettingControl.Create(new RemovableDiskDriveOptionsControl(this), lsOptionsTitle, true, PositionPriority.Middle, WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableSystemProtection)));

         if (options.DestinationUIContextKind == DestinationUIContextKind.Backup)
                    uiControlList.Add(new MediaCheckOptionsControlNew(MediaCheckOptions).ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableSystemProtection)));

			return uiControlList.ToArray();		
      }

      public bool SupportsFilesAndFoldersSelections
      {
          get { return false; }
      }

      public bool UseAllAvailableSpaceActive
      {
          get { return false; }
          set { }
      }

      public override bool IsEncryptionEnabled
      {
         get
         {
            // While the stored settings version is below 1, encryption reads as disabled whatever
            // the base holds, matching what the upgrade strips.
            if (this.IsEncryptionSettingsNeedRemoval)
               return false;

            return base.IsEncryptionEnabled;
         }
      }

      public override bool IsEncryptionPasswordEmpty
      {
         get
         {
            // Reports a non-empty password for pre-version-1 settings, so nothing asks for a
            // password on a destination whose encryption is being removed.
            if (this.IsEncryptionSettingsNeedRemoval)
               return false;

            return base.IsEncryptionPasswordEmpty;
         }
      }

      #region CBFS

      /// <summary>
      /// Holds the reference of the CBFS connect handler
      /// </summary>
      [NonSerialized]
      [NonSetting]
      private ICBFSConnectHandler _cbfsHandler = null;

      [NonSerialized]
      [NonSetting]
      private string _encryptionBackupDirectory = null;

      public void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword)
      {
         NinjectKernel.Instance.Get<IBackupEncryptionManager>().ChangeEncryptionPassword(progress, backupBaseDir, oldPassword, newPassword)      ;
      }

      /// <summary>Signals whether the <see cref="ChangeEncryptionPassword"/> must be done by an external executor (admin priv.) or can be done by the current user</summary>
      public bool RequiresExecutorToChangeEncryptionPassword => true;

      /// <summary>Should do all clean up use at the end of the password process</summary>
      /// <param name="backupBaseDir">The destination folder where the backup resides</param>

      public void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir)
      {
         NinjectKernel.Instance.Get<IBackupEncryptionManager>().CleanUpAfterEncryptionPasswordChanged(backupBaseDir);
      }

      /// <summary>Tests whether if <paramref name="passwordToTest"/> can be used to access the data at <paramref name="machineNameJobKey"/></summary>
      /// <param name="passwordToTest">The password to test</param>
      /// <param name="machineNameJobKey">The machine name and job key</param>
      /// <returns>True or False</returns>      
      public bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey)
      {
         var path = GetDestinationWithBackupSubFolder(this).GetBackupBaseDirectory(machineNameJobKey).Parent.LogicalPath;         
         return EncryptionAesJobEncryptionKeyHelper.TestPasswordAtBackupLocation(path, machineNameJobKey, passwordToTest);
      }

      /// <summary>
      /// Gets the CBFS connect handler instance being used by this destination      
      /// </summary>
      public ICBFSConnectHandler CbfsHandler
      {
         get { return _cbfsHandler; }
         set { _cbfsHandler = value; }
      }

      /// <summary>
      /// Gets the direcctory that is be used for encryption when "AES" encryption mode is being used
      /// </summary>
      public string EncryptionBackupDirectory
      {
         get
         {
            return _encryptionBackupDirectory;
         }
      }

      /// <summary>
      /// Allows to update the encryption backup directory (this was originally designed because the Lazarus encryption manager updates
      /// the encryption path (actual backup backseDir after determined by job encryption key) see: see either <see cref="LazarusBackupEncryptionManager"/>
      /// or <see cref="LazarusBackupDecryptionManager"/>
      /// </summary>
      /// <param name="path">The new path</param>
      public void UpdateEncryptionBackupDirectory(string path)
      {
         //if no changes do nothing and return
         if (string.Compare(path, _encryptionBackupDirectory, true) == 0) return; 

         //if cbfs is being used, we cannot change this value
         if (_cbfsHandler != null)
            throw new InvalidOperationException($"Unable to set the {nameof(EncryptionBackupDirectory) }." +
                                                $" The CBFS is initialized already." );

         _encryptionBackupDirectory = path;
      }

      /// <summary>
      /// Gets the virtual direcctory (mount point) that is returned by CBFS when "AES" encryption mode is being used
      /// </summary>
      public string EncryptionVirtualDirectory
      {
         get
         {
            return _cbfsHandler?.VirtualDirectory ?? string.Empty;
         }
      }
      #endregion

      protected override void Initialize(bool deserializing)
      {
          base.Initialize(deserializing);

          // Set after base initialization so that it holds on both construction and
          // deserialization; this destination never writes into a subdirectory.
          this._allowsSubdirectory = false;          

		    // The action object must be replaced after base initialization, otherwise mount,
		    // unmount, cleanup and media usage fall back to the base behavior without the Lazarus
		    // helper.
		    myActions = new QuikStorDriveForLazarus.CActions(this);
      }

		#region Nested Classes
		[Serializable]
		protected new class CActions : QuikStorDrive.CActions
		{
			QuikStorDriveForLazarus dest;

			public override bool SupportsCleanup
			{
				get { return true; }
			}

			public CActions(QuikStorDriveForLazarus dest) : base(dest)
			{
				this.dest = dest;
			}

			public override void CleanupDestination()
			{
                var baseCleanup = CLazarusActionsHelper.GetBaseCleanupOrEmpty(base.SupportsCleanup, base.CleanupDestination);
                CLazarusActionsHelper.CleanupDestination(baseCleanup, base.DoUnmount, dest);
			}

			protected override MountResult DoMount(MountOptions options)
			{
                return CLazarusActionsHelper.DoMount(options, base.DoMount, base.DoUnmount, this.dest);
			}
			protected override UnmountResult DoUnmount(UnmountOptions options)
			{
			    return CLazarusActionsHelper.DoUnmount(options, base.DoUnmount, this.dest);
			}

			public override bool SupportsMediaUsage
			{
				get { return true; }
			}

			public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine, BackupEngine engine)
			{
                return this.dest.GetMediaUsage(MediaUsageSection.lsDefaultHeaderFormat);
			}
		}
		#endregion
	}
}
