using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Collections;
using WelmeVio.VSSInterop;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.Serialization;
using WelmeVio.SupportedApplications;
using WelmeVio.Data.FileSystem;
using Enumerable = System.Linq.Enumerable;
using WelmeVio.Data.Zip;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue.BackupManagement
{
	/// <summary>
	/// Class that encapsulates summary information about a backup catalogue
	/// The summary information means the items that are not covered by the <see cref="FileCatalogueMetaData"/> class.
	/// </summary>
	[ClassSetting(ClassSectionType.None)]
	[Serializable()]
	public class BackupSummary : SettingsBase, IMachineNameJobKey
	{
		#region Private Fields

		[Setting]
		string _label = string.Empty;

		[Setting]
		bool preV7Catalogue;

		[Setting]
		bool embedded;

		[Setting]
		bool populated;

		[Setting]
		VssApplicationBackedUp[] vssApps;

		[Setting]
		VolumeBackedUp[] volumes;

		[Setting]
		BackupContentType[] backupTypes;

		[Setting]
		BackupEngineType backupEngineType;

		[Setting]
		string jobKey;

		[Setting]
		string jobName;

		[Setting]
		string computerName;

		[Setting]
		string machineName;

		[Setting]
		DateTime startTime;

		[Setting]
		string executionKey;

		/// <summary>
		/// The backup destination of the catalogue
		/// </summary>
		[Setting]
		IBackupDestinationForFileCatalogues backupDestination;

		[Setting]
		ServerInfo[] exchangeServers;

		[ObsoleteSetting]
		VssComponentBackedUp[] vssComponents;

		[Setting]
		ExchangeVssComponent[] exchangeVssComponents;

		[Setting]
		HyperVGuest[] hyperVGuests;

		[Setting]
		int backupMethod;

		/// <summary>
		/// UniqueIdentifier for this catalogue summary.
		/// This field should only be accessed via the
		/// CatalogueUId property defined later on.
		/// </summary>
		[Setting]
		Guid _catalogueUId;

		/// <summary>
		/// UniqueIdentifier for this catalogue summary when loaded in classic.
		/// This field should only be accessed via the
		/// CatalogueUId property defined later on.
		/// </summary>
		[Setting]
		Guid _catalogueClassicUId;

		[Setting]
		Guid _dependentCatalogueUId;

		[Setting]
		string _dependentJobKey;

		/// <summary>
		/// Used to hold password to open password protected catalogues.
		/// Can be a null object if the catalogue is not password protected
		/// </summary>
		IPasswordPrompter<CatalogueID> passwordPrompter = new NullPasswordPrompter<CatalogueID>();

		List<BackupContentType> backupTypeList = new List<BackupContentType>();

		Dictionary<Guid, VssApplicationBackedUp> vssAppsDict = new Dictionary<Guid, VssApplicationBackedUp>();

		Dictionary<Path, VolumeBackedUp> volumesDict = new Dictionary<Path, VolumeBackedUp>();

		List<ServerInfo> exchangeServerList = new List<ServerInfo>();

		List<ExchangeVssComponent> exchangeVssList = new List<ExchangeVssComponent>();

		List<VssComponentBackedUp> vssComponentList = new List<VssComponentBackedUp>();

		List<HyperVGuest> hyperVGuestList = new List<HyperVGuest>();

		FileCatalogue fileCatalogue;

		/// <summary>
		/// Flag indicates whether the catalogue is encrypted, set from <see cref="FileCatalogue"/> class.
		/// This flag should be true if the catalogue is encrypted.
		/// </summary>
		/// <remarks>
		/// Note this value only indicates whether a catalogue is encrypted. If the destination has encryption disabled, this flag is ignored
		/// </remarks>
		[Setting()]
		bool isCatalogueEncrypted;

		[Setting()]
		string forensicsZipFilePath;

		#endregion Private Fields

		#region ClassMethods

		/// <summary>
		/// Private construction of summary without a catalogue file
		/// </summary>
		private BackupSummary()
		{
		}

		/// <summary>
		/// Constructs a summary object from catalogue file
		/// </summary>
		/// <remarks>
		/// The catalogue must be opened so that a summary object can be
		/// constructed from it.
		/// </remarks>
		/// <param name="fc"></param>
		public BackupSummary(FileCatalogue fc)
		{
			fileCatalogue = fc;

			// Only an open catalogue is accepted. The field is assigned before the check, so a
			// null fc throws NullReferenceException here instead.
			if (!fileCatalogue.IsOpen)
			{
				throw new InvalidOperationException("unexpected FC IsOpen");
			}

			// The summary takes its path from the catalogue it was built from. CatalogueId is
			// derived from it later.
			CataloguePath = fileCatalogue.BACFilePath;
		}

		/// <summary>
		/// Deserialisation constructor.
		/// </summary>
		public BackupSummary(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion ClassMethods

		#region Properties

		/// <summary>
		/// Allows the UI (or caller) to describe a catalogue file as the backup it represents.
		/// This field is intended to be quite general and so may have little use to the core functionality.
		/// 
		/// Used by CC.
		/// </summary>
		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		/// <summary>
		/// Whethter this is an embedded catalogue summary (only for this job)
		/// Used by Classic Only
		/// </summary>
		public bool Embedded
		{
			get { return embedded; }
			set { embedded = value; }
		}

		/// <summary>
		/// The selected paths by user using the GUI
		/// The attribute is not xml serialisbale hence should not be
		/// accessed out side using this property. It will be empty after saving.
		/// This property should only be used when loading a catalogue that
		/// is selected by user using traverse catalogue.
		/// </summary>
		public IEnumerable<Path> SelectedPaths { get; set; }

		/// <summary>
		/// Used by GUI only
		/// See <see cref="Populate"/> method.
		/// </summary>
		public bool Populated
		{
			get { return populated; }
		}

		/// <summary>
		/// The catalogue file path.
		/// This property is initialised when the catalogue is embedded into the topmost zip file,
		///  to reflect the path where the selected catalogue is stored.
		/// The property was initialised by client from c:\temp to the actual path where the selected catalogue is stored.
		/// </summary>
		public Path CataloguePath
		{
			get;
			set;
		}

		/// <summary>
		/// The original catalogue file name/path.
		/// This property is optional and it's only used at backup time to filename collisions in a container. It should not be used to actually open catalogues.
		/// Used by GUI only
		/// </summary>
		public string OriginalCataloguePath { get; set; }

		/// <summary>
		/// Enumerable to be iterated through to get the backup types backed up by this
		/// summary
		/// </summary>
		public IEnumerable<BackupContentType> BackupTypes
		{
			get { return backupTypeList; }
		}

		/// <summary>
		/// This catalogue contains backup for SystemState if this property is set to true
		/// </summary>
		public bool HasSystemStateBackup
		{
			get { return HasBackupType(BackupContentType.SystemState); }
			set { SetBackupType(BackupContentType.SystemState, value); }
		}

		/// <summary>
		/// This catalogue contains backup for Bare Metal if this property is set to true
		/// </summary>
		public bool HasBareMetalBackup
		{
			get { return HasBackupType(BackupContentType.BareMetal); }
			set { SetBackupType(BackupContentType.BareMetal, value); }
		}

		/// <summary>
		/// This catalogue contains backup for Mail Box if this property is set to true
		/// </summary>
		public bool HasMailBoxBackup
		{
			get { return HasBackupType(BackupContentType.Mailbox); }
			set { SetBackupType(BackupContentType.Mailbox, value); }
		}

		/// <summary>
		/// This catalogue contains backup for CSV if this property is set to true
		/// </summary>
		public bool HasCSVBackup
		{
			get { return HasBackupType(BackupContentType.CSV); }
			set { SetBackupType(BackupContentType.CSV, value); }
		}

		/// <summary>
		/// The Engine Type used to take backup for this catalogue.
		/// </summary>
		public BackupEngineType BackupEngineType
		{
			get { return backupEngineType; }
			set { backupEngineType = value; }
		}

		/// <summary>
		/// The backup destination of this catalogue.
		/// This property is set from the information given in the BAC
		/// </summary>
		public IBackupDestinationForFileCatalogues BackupDestination
		{
			get { return backupDestination; }
		}

		/// <summary>
		/// Sets the destination for file catalogues
		/// </summary>
		/// <param name="destination"></param>
		public void SetBackupDestination(IBackupDestinationForFileCatalogues destination)
		{
			//  if we set the same destination, we don't need to take any action
			if (backupDestination != destination)
			{
				backupDestination = destination;

				// set all the values we need from the backup destination
				backupDestination?.DoReplaceVariables();
			}
		}

		/// <summary>
		/// States if the destination of the catalogue is a container one
		/// </summary>
		public bool IsContainerDestination
		{
			get { return BackupDestination is IContainerDestination; }
		}

		/// <summary>
		/// Indicates if the summary represents a catalogue on an encrypted destination
		/// </summary>
		public bool IsEncryptedDestination
		{
			// backupDestination is null until SetBackupDestination or deserialisation supplies it.
			// A summary without a destination, such as one from Empty, reports no encryption.
			get { return backupDestination != null && backupDestination.IsEncryptionEnabled(); }
		}

		/// <summary>
		/// Enumearble of VSS Applications backed up by this catalogue.
		/// VSS Application is the application like Sql and Exchnage, that registers vss writer with windoes to backup their
		/// databases and other related data files.
		/// </summary>
		public IEnumerable<VssApplicationBackedUp> VSSApplications
		{
			get { return vssAppsDict.Values; }
		}

		/// <summary>
		/// Enumearble of VSS Components backed up by this catalogue.
		/// VSS Components are Databases within a Vss Application that is backed up.
		/// Look at <see cref="VssComponentBackedUp"/> class for more info.
		/// </summary>
		public IEnumerable<VssComponentBackedUp> VSSComponents
		{
			get { return vssComponentList; }
		}

		/// <summary>
		/// Enumerable of volume paths that were backed up by this catalogue.
		/// Each Volume Back Up also has a flag to describe the complete volume backup.
		/// Mainly used by imaging.
		/// </summary>
		public IEnumerable<VolumeBackedUp> Volumes
		{
			get { return volumesDict.Values; }
		}

		/// <summary>
		/// Enumerable of Exchange Servers whose component were backed up by this catalogue
		/// </summary>
		/// <remarks>
		/// This property was required because VSS APpplication was not giving information of species. Hence in 4.8,
		/// we added this property to determine whether a catalogue contains backup for Exchange server and what are the exchange
		/// servers backed up.
		/// 
		/// Later this fuctionlity has been replaced by VssAplicationInfo and results of GetSupportedApplicationsStatus call
		/// on backup jobs.
		/// </remarks>
		public IEnumerable<ServerInfo> ExchangeServers
		{
			get { return exchangeServerList; }
		}

		/// <summary>
		/// Enumerable of Exchange VSS components backed upby this catalogue
		/// </summary>
		public IEnumerable<ExchangeVssComponent> ExchangeVssComponents
		{
			get { return exchangeVssList; }
		}


		/// <summary>
		/// Enumrable of <see cref="HyperVGuest"/> class that conians information about guest backed up.
		/// </summary>
		public IEnumerable<HyperVGuest> HyperVGuest
		{
			get { return hyperVGuestList; }
		}

		/// <summary>
		/// Gets all EDBs backed up
		/// </summary>
		public IEnumerable<string> AllEDBFiles
		{
			get
			{
				// Host components come first, then each guest's components in guest order. The
				// same file listed twice is yielded twice.
				foreach (ExchangeVssComponent host in ExchangeVssComponents)
				{
					foreach (string file in host.Files)
					{
						yield return file;
					}
				}

				foreach (HyperVGuest guest in HyperVGuest)
				{
					foreach (ExchangeVssComponent vmGuest in guest.ExchangeComponents)
					{
						foreach (string file in vmGuest.Files)
						{
							yield return file;
						}
					}
				}
			}
		}

		/// <summary>
		/// Enumerable of all the exchange component back ups
		/// VssComponents of host are listed first, then guests.
        /// </summary>
        public IEnumerable<ExchangeVssComponent> AllExchangeVssComponents
		{
			get
			{
				IEnumerable<IEnumerable<ExchangeVssComponent>> guestExchangeComponents = from guest in HyperVGuest
																						 select guest.ExchangeComponents;
				foreach (var component in ExchangeVssComponents)
				{
					yield return component;
				}

				foreach (var components in guestExchangeComponents)
				{
					foreach (var component in components)
					{
						yield return component;
					}
				}
			}
		}

		/// <summary>
		/// Job Key of the job
		/// </summary>
		public string JobKey
		{
			get { return jobKey; }
			set { jobKey = value; }
		}
		/// <summary>
		/// Name of the job.
		/// This field could be null
		/// </summary>
		public string JobName
		{
			get { return jobName; }
			set { jobName = value; }
		}
		/// <summary>
		/// Name of computer where this catalogue was created.
		/// </summary>
		public string ComputerName
		{
			get { return computerName ?? String.Empty; }
			set { computerName = value; }
		}
		/// <summary>
		/// Name of the Machine Group where this catalogue was created.
		/// </summary>
		public string MachineName
		{
			get { return machineName ?? String.Empty; }
			set { machineName = value; }
		}
		/// <summary>
		/// Starting time of the job this catalogue belongs to
		/// </summary>
		public DateTime StartTime
		{
			get { return startTime; }
			set { startTime = value; }
		}
		/// <summary>
		/// A text blob containg the execution key in xml format. SetExecutionKey method
		/// should be called to set its value. The ExecutionKey object can be obtained back
		/// by calling the GetExecutionKey method
		/// </summary>
		public string ExecutionKey
		{
			get { return executionKey; }
			set { executionKey = value; }
		}

		/// <summary>
		/// The catalogue id for the Catalogue, which is contained within this summary file
		/// </summary>
		public CatalogueID CatalogueId
		{
			// The id is derived from CataloguePath each time and is not stored. It changes
			// whenever CataloguePath is reassigned.
			get { return CatalogueID.GetCatalogueIDFromFullPath(CataloguePath); }
		}

		/// <summary>
		/// A prompter object that can prompt and return password for backing catalogue
		/// </summary>
		public IPasswordPrompter<CatalogueID> CataloguePasswordPrompter
		{
			get { return passwordPrompter; }
			set { passwordPrompter = value; }
		}

		/// <summary>
		/// Indicates whether the backup was taken by pre-V7 backup engine
		/// This property is not saved in the summary and is only intedned for internal use
		/// to the FC DLL because we want to run system state or VSS methods on pre-V7 backups.
		/// The property is initialised while loading from catalogue.
		/// </summary>
		public bool PreV7Catalogue
		{
			get { return preV7Catalogue; }
			set { preV7Catalogue = value; }
		}

		/// <summary>
		/// The method to take backups.
		/// Currntly used by IT Calling only. The backup method to carry out
		/// backups. 0 for normal backup, 1 for full backup, 2 for incremental.
		/// The catalogue summary for Exchange backup reads this value from the
		/// catalogue and determines whether the backup file should be marked as
		/// incremental in the backup header. It will be weird if the catalogue
		/// summary for SqlCatalogueSummary derives from BackupSummary. However,. our
		/// hands are tied because, client call the SummaryFactory method to discover which
		/// derived class is appropriate for the catalogue, and the factory method from
		/// pre-V7 code requires FC DLL version 7. Since the SqlCatalogueSummary requires
		/// functionality from ICatalogueSummary interface, this interface needs to be moved
		/// in 4.8. A minor version update could be made then to the FC DLL.
		/// </summary>
		public int BackupMethod
		{
			get { return backupMethod; }
			set { backupMethod = value; }
		}


		/// <summary>
		/// Indicates whether the start time property of catalogue summary is actual.
		/// Catalogue summaries that are of pre-V7 catalogues made used the start time from the file name,
		/// which could be wrong because the server could reject the request from the client for starting the job very later
		/// after its scheduled.
		/// </summary>
		public bool IsStartTimeActual
		{
			// settingsVersion is 0 for summaries written before versioning. Those took their start
			// time from the file name, so only a version of 1 or more counts as an actual start
			// time.
			get { return (settingsVersion > 0); }
		}

		/// <summary>
		/// UniqueIdentifier for this catalogue.
		/// Different depending on whether we are in Classic or Kamino.
		/// </summary>
		public Guid CatalogueUId
		{
			get
			{
				// Kamino and Classic keep separate identifiers. A summary saved by one mode and
				// read by the other sees a different id, and that id is Guid.Empty if the other
				// mode never set it.
				if (Software.Software.Instance.IsKamino)
				{
					return _catalogueUId;
				}
				return _catalogueClassicUId;
			}
			set
			{
				if (Software.Software.Instance.IsKamino)
				{
					_catalogueUId = value;
				}
				else
				{
					_catalogueClassicUId = value;
				}
			}
		}

		/// <summary>
		/// UniqueIdentifier for the dependent catalogue of this catalogue.
		/// </summary>
		public Guid DependentCatalogueUId
		{
			get { return _dependentCatalogueUId; }
			set { _dependentCatalogueUId = value; }
		}

		/// <summary>
		/// JobKey of the dependent job (Full Catalogue) if this catalogue is incremental (or has dependency).
		/// </summary>
		public string DependentJobKey
		{
			get { return _dependentJobKey; }
			set { _dependentJobKey = value; }
		}

		/// <summary>
		/// Flag indicates whether the catalogue is encrypted, set from <see cref="FileCatalogue"/> class.
		/// This flag should be true if the catalogue is encrypted.
		/// </summary>
		public bool IsCatalogueEncrypted
		{
			get
			{
				//  we only ever flag catalogues as encrypted if the destination is also encrypted
				return isCatalogueEncrypted && IsEncryptedDestination;
			}
		}

		public void SetCatalogueEncrypted(bool value)
		{
			isCatalogueEncrypted = value;
		}

		/// <summary>
		/// Determines whether this is an encrypted kamino container
		/// </summary>
		public bool IsContainerEncrypted
		{
			get
			{
				return IsCatalogueEncrypted && Software.Software.Instance.IsKamino;
			}
		}

		public string ForensicsZipFilePath
		{
			get { return forensicsZipFilePath; }
			set { forensicsZipFilePath = value; }
		}

		/// <summary>
		/// Queries the catalogue and returns back when a password will be required for it.
		/// </summary>
		public PasswordRequiredStep WhenPasswordRequired
		{
			get 
			{
				// The order matters. Cloud catalogues need the password at discovery, before any
				// per-catalogue encryption flag is consulted. Otherwise an encrypted catalogue
				// needs it to traverse, and an unencrypted one on an encrypted destination needs
				// it only to recover.
				if (IsEncryptedDestination)
				{
					if (this.BackupEngineType == BackupEngineType.Cloud)
					{
						//  cloud catalogues are always encrypted as soon as they are seen, @see WelmeVio.Crypto.CatalogueBlockEncryptor
						return PasswordRequiredStep.Discover;
					}
					if (IsCatalogueEncrypted)
					{
						return PasswordRequiredStep.Traverse;
					}
					//  else
					return PasswordRequiredStep.Recover;
				}
				//  else
				return PasswordRequiredStep.None;
			}
		}

		#endregion Properties

		#region Private Methods

		/// <summary>
		/// Helper method to determine whether a particular content type has been added 
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private bool HasBackupType(BackupContentType type)
		{
			return backupTypeList.Contains(type);
		}

		/// <summary>
		/// Generic set method to add or remove a backupContentType
		/// </summary>
		/// <param name="type"></param>
		/// <param name="add"></param>
		void SetBackupType(BackupContentType type, bool add)
		{
			if (add)
			{
				AddBackupType(type);
			}
			else 
			{
				RemoveBackupType(type);
			}
		}

		/// <summary>
		/// Adds a backup type to the list
		/// </summary>
		/// <param name="type">one of the values of <c>BackupContentType</c></param>
		void AddBackupType(BackupContentType type)
		{
			// The list is kept free of duplicates, so RemoveBackupType needs only one Remove.
			if (!backupTypeList.Contains(type))
			{
				backupTypeList.Add(type);
			}
		}

		/// <summary>
		/// Removes a backup type from the list
		/// </summary>
		/// <param name="type">one of the values of <c>BackupContentType</c></param>
		void RemoveBackupType(BackupContentType type)
		{
			if (backupTypeList.Contains(type))
			{
				backupTypeList.Remove(type);
			}
		}

		/// <summary>
		/// Method to specify engine type based on the information available in the
		/// catalogue
		/// </summary>
		private void DetermineEngineType()
		{
			// Summaries loaded from XML have no catalogue, so they keep whatever engine type was
			// saved with them.
			if (fileCatalogue == null)
				return;

			// picking the medium from the catalogue metadata
			// This assumes that Metadata has been loaded already.
			switch (this.fileCatalogue.catalogueMetadata.Medium)
			{
				case FileCatalogue.MediumType.Exmerge:
					BackupEngineType = BackupEngineType.Mailbox;
					break;
				case FileCatalogue.MediumType.RSync:
					BackupEngineType = BackupEngineType.Rsync;
					break;
				case FileCatalogue.MediumType.ZIP:
				case FileCatalogue.MediumType.Tape:
					BackupEngineType = BackupEngineType.Zip;
					break;
				case FileCatalogue.MediumType.WinImage:
					BackupEngineType = BackupEngineType.Imaging;
					break;
				case FileCatalogue.MediumType.Local:
				case FileCatalogue.MediumType.USB_HDD:
					BackupEngineType = BackupEngineType.FileCopy;
					break;
				case FileCatalogue.MediumType.Lazarus:
					BackupEngineType = BackupEngineType.Lazarus;
					break;
				case FileCatalogue.MediumType.CloudCity:
					BackupEngineType = BackupEngineType.Cloud;
					break;
				default:
					BackupEngineType = BackupEngineType.Unknown;
					break;
			}
		}

		/// <summary>
		/// Some backup sets show that a volume was backed up (e.g. files on the backup)
		/// but do not include a Volume root as a path of backed up content
		/// In this case, we may have to check whether the volume receives backup
		/// completely. And we do so for WebReboot
		/// </summary>
		void UpdateVolumesBackedUp(IEnumerable<Path> selectedPaths)
		{
			if (selectedPaths == null)
				return;

			// only relevant to WebReboot engine and Imaging
			if (BackupEngineType == BackupEngineType.Imaging || backupEngineType == BackupEngineType.Lazarus)
			{
				// for each volume that previously has been backed up
				foreach (var volume in Volumes.Where(volume => selectedPaths.Contains(volume.FullPath)))
				{
					// flag that complete volume has been backed up
					volume.CompleteVolumeBackup = true;
					SetBackupType(BackupContentType.Volume, true);
				}
			}

			// A single path that is not a volume root is enough to flag file content. The types
			// are only ever added here and never removed.
			foreach (var path in selectedPaths)
			{
				if (!path.IsVolumeRoot)
				{
					SetBackupType(BackupContentType.File, true);
					break;
				}
			}

			return;
		}
		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Indicates if the summary represents the proivded baseline within it.
		/// </summary>
		/// <param name="type">one of the values of <c>BackupContentType</c></param>
		/// <returns>true if contnet is available else false</returns>
		public bool HasBackupContent(BackupContentType type)
		{
			return backupTypeList.Contains(type);
		}

		/// <summary>
		/// Main method to update all the internal values computed from the catalogue.
		/// This method should be called whenever some element of the summary information
		/// is set.
		/// </summary>
		public void Update()
		{
			// determines the backup engine type used to take this catalogue 
			DetermineEngineType();

			// determine all the volumes backed up 
			UpdateVolumesBackedUp(SelectedPaths);

			// Update only adds this type from current content. Removing the apps later leaves the
			// flag set until it is turned off explicitly.
			if (!vssAppsDict.IsEmpty())
			{
				SetBackupType(BackupContentType.VSSApplication, true);
			}

			// there is no reason to add more flags for these engine types
			// because those fields are in the catalogue to save summary time
			// files.
			HasSystemStateBackup = fileCatalogue.HasSystemStateBackup;

			// we don't support emebdded mailbox backup, we only support embedded exchange backup
			// V2 embedded exchange backup will backup as mailbox type, so we need to check for both 
			HasMailBoxBackup = !exchangeServerList.IsEmpty() | fileCatalogue.HasEmbeddedExchangeEngine | fileCatalogue.catalogueMetadata.Medium == FileCatalogue.MediumType.Exmerge;

			// The loop only tests whether CSVPaths has any element. The |= keeps that result when
			// the embedded flag is false.
			foreach (Path path in fileCatalogue.CSVPaths)
			{
				HasCSVBackup = true;
			}
			HasCSVBackup |= fileCatalogue.HasEmbeddedCSVBackup;

			// set the destination for the catalogue
			SetBackupDestination(fileCatalogue.BackupDestination);

			//	set other information	
			jobName = fileCatalogue.JobName;
			jobKey = fileCatalogue.JobID;
			computerName = fileCatalogue.ComputerName;
			machineName = fileCatalogue.MachineName;
			startTime = fileCatalogue.JobRunTime;
			
			// required to be of the same label in the catalogue and summary.
			_label = fileCatalogue.Label;

			// flag as being populated
			populated = true;

		}

		/// <summary>
		/// Used to merge the details of 2 catalogues.
		/// If there is a common volume it is NOT replaced in the current summary
		/// This is because it is multiplexed.
		/// We want to keep a COMPLETE summary for multiplexed catalogues.
		/// </summary>
		/// <param name="summary"></param>
		public void Merge(BackupSummary summary)
		{
			// Existing entries win when both summaries hold the same path or writer. The incoming
			// duplicate is dropped, not merged.
			foreach (VolumeBackedUp volume in summary.Volumes.Where(x => !volumesDict.ContainsKey(x.FullPath)))
				volumesDict[volume.FullPath] = volume;

			foreach (VssApplicationBackedUp vssApp in summary.VSSApplications.Where(x => !vssAppsDict.ContainsKey(x.WriterId)))
			{
				vssAppsDict[vssApp.WriterId] = vssApp;
			}

			// Contains relies on VssComponentBackedUp equality. With reference equality, equal
			// components from separate summaries are all added.
			foreach (VssComponentBackedUp vssComp in summary.VSSComponents.Where(x => !vssComponentList.Contains(x)))
			{
				vssComponentList.Add(vssComp);
			}

			// Union removes duplicates from both sides as well, using the element types' equality.
			this.exchangeServerList = exchangeServerList.Union(summary.ExchangeServers).ToList();
			this.exchangeVssList = exchangeVssList.Union(summary.ExchangeVssComponents).ToList();
			this.hyperVGuestList = hyperVGuestList.Union(summary.HyperVGuest).ToList();
			// Update dereferences fileCatalogue, so the target summary of a merge must be attached
			// to a catalogue.
			this.Update();
		}

		/// <summary>
		/// Internal and child method to add a new VSS application to the list.
		/// It is automatically flagged as being backed up.
		/// </summary>
		/// <param name="writerId"></param>
		/// <param name="name"></param>
		/// <param name="isSystemStateWriter"></param>
		public void AddVssApp(Guid writerId, string name, bool isSystemStateWriter)
		{
			// A repeated writerId replaces the earlier application instead of adding a second one.
			vssAppsDict[writerId] = new VssApplicationBackedUp(writerId, name, isSystemStateWriter);
			SetBackupType(BackupContentType.VSSApplication, true);
		}

		/// <summary>
		/// Internal and child method to add a new VSS Component to the list.
		/// </summary>
		/// <param name="writerId"></param>
		/// <param name="name"></param>
		/// <param name="instanceId"></param>
		/// <param name="logicalPath"></param>
		/// <param name="caption"></param>
		public void AddVssComponent(Guid writerId, string name, Guid instanceId, string logicalPath, string caption)
		{
			// Unlike AddVssApp, this does not flag any backup type, and duplicates are kept.
			vssComponentList.Add(new VssComponentBackedUp(writerId, name, instanceId, logicalPath, caption));
		}

		/// <summary>
		/// Add a backup volume to the list.
		/// Note that if this is called it is automatically noted that we have backed up
		/// a volume
		/// </summary>
		/// <param name="path">Logical path</param>
		/// <param name="completeVolumeBackup">Is the volume completely backed up</param>
		public void AddVolume(string path, bool completeVolumeBackup)
		{
			Traverser.Path volumePath = Path.FromString(path);

			// The key is the parsed Path, while the entry keeps its FullPath. A second call for
			// the same path replaces the earlier entry.
			volumesDict[volumePath] = new VolumeBackedUp(volumePath.FullPath, completeVolumeBackup);
		}

		/// <summary>
		/// Adds an Exchange component to the catalogue
		/// </summary>
		/// <param name="name"></param>
		/// <param name="files"></param>
		public void AddExchangeVssComponent(string name, IEnumerable<string> files)
		{
			ExchangeVssComponent component = new ExchangeVssComponent();

			component.Name = name;

			foreach (string file in files)
			{
				//  If exchange componets backup is zero size, then embedded exchange engine try to backup as "cannot backup ..."
				//  this is due to which when you view files in catalogue, it shows a NullPathNode or of this sort. Because zero file backup does not
				//  have correct header.

				component.AddFile(file);
			}

			exchangeVssList.Add(component);
		}

		/// <summary>
		/// Method to clear all exchange components backed up
		/// </summary>
		public void ClearExchangeVssComponents()
		{
			// A new list is assigned instead of clearing the old one, so any enumerable handed out
			// earlier by ExchangeVssComponents still shows the old components.
			exchangeVssList = new List<ExchangeVssComponent>();
		}

		/// <summary>
		/// Method to add a hyper-v guest machine
		/// </summary>
		/// <param name="guest"></param>
		public void AddHyperVGuest(HyperVGuest guest)
		{
			hyperVGuestList.Add(guest);
		}

		/// <summary>
		/// Adds an exchange guest to the catalogue
		/// This method will merge the exchange guest if its already a guest.
		/// </summary>
		/// <param name="exchangeGuest"></param>
		public void AddExchangeGuest(HyperVGuest exchangeGuest)
		{
			// Maybe is enumerated to run the body only when a guest with the same GuestID already
			// exists. In that case its exchange details are replaced and no second guest is added.
			foreach (var existingGuest in new Maybe<HyperVGuest>(hyperVGuestList.FirstOrDefault(existingGuest => exchangeGuest.GuestID == existingGuest.GuestID)))
			{
				existingGuest.SetExchangeDetails(exchangeGuest.ExchangeServerName, exchangeGuest.ExchangeComponents);
				return;
			}

			AddHyperVGuest(exchangeGuest);
		}

		/// <summary>
		/// Clears All Guests (Used by WebReboot when deleting individual volumes backed up)
		/// </summary>
		public void ClearHyperVGuest()
		{
			hyperVGuestList.Clear();
		}

		/// <summary>
		/// Method that returns all the turtal disks that belongs to EDB whose full path is specifed by edbFullPath ARGUEMENT
		/// </summary>
		/// <param name="edbFullPath"></param>
		/// <returns></returns>
		public List<string> GetPossibleVirtualDisksForEDB(string edbFullPath)
		{
			List<string> possibleVirtualDisks = new List<string>();

			foreach (HyperVGuest guest in this.HyperVGuest)
			{
				foreach (ExchangeVssComponent exchangeComponent in guest.ExchangeComponents)
				{
					foreach (string file in exchangeComponent.Files)
					{
						// The comparison ignores case using the current culture's rules.
						if (file.Equals(edbFullPath, StringComparison.CurrentCultureIgnoreCase))
						{
							// When several guests list the same EDB, the last match wins. An empty
							// list is returned if none match.
							possibleVirtualDisks = guest.VirtualDisksNotOrdered.ToList();
						}
					}
				}
			}

			return possibleVirtualDisks;
		}

		/// <summary>
		/// Method to add an exchange server (used to maintain backward compatibility only)
		/// </summary>
		/// <param name="server"></param>
		public void AddExchangeServer(ServerInfo server)
		{
			exchangeServerList.Add(server);

			// Adding a server always flags Mailbox content, just as Update does for a non-empty
			// list.
			SetBackupType(BackupContentType.Mailbox, true);
		}

		/// <summary>
		/// Initialies a summary object and returns from the 
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static BackupSummary LoadFromXml(string xml)
		{
			BackupSummary summary = new BackupSummary();
			string sectionName = SettingsSerializer.GetLoadSectionName(summary, FieldSetType.All);
			Hashtable xmlHash = new Hashtable();
			xmlHash.Add(sectionName, xml);

			// The XML is handed to the settings loader in a hashtable keyed by this type's section
			// name, as if it were the only section of a settings file. Here false means nothing is
			// loaded, and the method returns null instead of throwing.
			if (LoadSettings(summary, FieldSetType.SettingsFile, default(string[]), false, xmlHash))
			{
				// Runs the version upgrade so that summaries saved before version 2 get
				// MachineName filled in from ComputerName.
				summary.HandleSettingsUpgrade();
				return summary;
			}

			return null;
		}

		/// <summary>
		/// Saves the summary as XML and returns that
		/// </summary>
		/// <param name="numberOfBytes"></param>
		/// <returns></returns>
		public string SaveToXml(out int numberOfBytes)
		{
			return SaveToXml(out numberOfBytes, true, false);
		}

		/// <summary>
		/// Saves the summary as XML and returns that
		/// </summary>
		/// <param name="numberOfBytes"></param>
		/// <param name="updateValuesFromCatalogue"></param>
		/// <param name="obfuscatePassword"></param>
		/// <returns></returns>
		public string SaveToXml(out int numberOfBytes, bool updateValuesFromCatalogue, bool obfuscatePassword)
		{
			// save values
			Save(updateValuesFromCatalogue);

			// if this needs obfuscating, get the  file password and replace with a stub block.
			// restore after the files have been saved off
			WelmeVio.BA.BackupDestinations.ISupportsEncryption supportsEncryption = this.BackupDestination as WelmeVio.BA.BackupDestinations.ISupportsEncryption;
			bool needsReplacement = obfuscatePassword && supportsEncryption != null;

			string encryptionPassword = null;

			if (needsReplacement)
			{
				encryptionPassword = supportsEncryption.EncryptionPassword;

				// The password is cleared on the live destination object while it is serialised.
				// The finally block restores it even if SaveInstance throws, so the caller's
				// destination is never left without its password.
				supportsEncryption.SetEncryptionPassword(null);
			}

			// now save
			try
			{
				Hashtable xmlHash = new Hashtable();
				string sectionName = SettingsSerializer.SaveInstance(this, FieldSetType.SettingsFile, default(string[]), xmlHash);
				var xml = (string)xmlHash[sectionName];
				
				// The count uses Encoding.Default, the system ANSI code page. It is the same
				// figure that CorrectLengthInCatalogue later writes as the ZIP comment length.
				numberOfBytes = Encoding.Default.GetByteCount(xml);
				return xml;
			}
			finally 
			{
				// restore encryption password 
				if (needsReplacement)
				{
					supportsEncryption.SetEncryptionPassword(encryptionPassword);
				}
			}
		}

		/// <summary>
		/// Deserialisation time initialisations
		/// </summary>
		/// <param name="sender"></param>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			if (vssApps != null)
				vssAppsDict = vssApps.ToDictionary(app => app.WriterId);
			else
				vssAppsDict = new Dictionary<Guid, VssApplicationBackedUp>();

			if (volumes != null)
				volumesDict = volumes.Distinct().ToDictionary(vol => vol.FullPath);
			else
				volumesDict = new Dictionary<Path, VolumeBackedUp>();

			if (backupTypes != null)
				backupTypeList = new List<BackupContentType>(backupTypes);
			else
				backupTypeList = new List<BackupContentType>();

			if (exchangeServers != null)
				exchangeServerList = new List<ServerInfo>(exchangeServers);
			else
				exchangeServerList = new List<ServerInfo>();

			// The obsolete field is still read so that older summaries keep their components. Save
			// always writes it back as null, so a summary that is loaded and saved again loses
			// them from the XML.
			if (vssComponents != null)
				vssComponentList = new List<VssComponentBackedUp>(vssComponents);
			else
				vssComponentList = new List<VssComponentBackedUp>();

			if (exchangeVssComponents != null)
				exchangeVssList = new List<ExchangeVssComponent>(exchangeVssComponents);
			else
				exchangeVssList = new List<ExchangeVssComponent>();

			if (hyperVGuests != null)
				hyperVGuestList = new List<HyperVGuest>(hyperVGuests);
			else
				hyperVGuestList = new List<HyperVGuest>();

			// Even after the upgrade step, an empty MachineName is always defaulted to
			// ComputerName on deserialisation. Because both getters turn null into an empty
			// string, MachineName ends up as an empty string at worst.
			if (String.IsNullOrEmpty(MachineName))
			{
				// default machine name to the computer name
				MachineName = ComputerName;
			}
		}

		/// <summary>
		/// Method called by save summary to file and in XML methods.
		/// Uses Setting attribute to save before saving.
		/// </summary>
		/// <param name="updateValueFromCatalogue"></param>
		private void Save(bool updateValueFromCatalogue)
		{
			if (updateValueFromCatalogue)
			{
				// when used from the client we need to update.
				Update();
			}
			else
			{
				// used when saving to a catalogue - the backup engine will have handle this.
				populated = true;
			}
			// set serializable filed from dictionaries
			vssApps = Enumerable.ToArray(vssAppsDict.Values);

			volumes = Enumerable.ToArray(volumesDict.Values);

			// conver out arraylist to array
			backupTypes = backupTypeList.ToArray();

			// set serializale field from lists
			exchangeServers = exchangeServerList.ToArray();
			// clear deprecated value
			vssComponents = null;

			// set serializale field from list
			exchangeVssComponents = exchangeVssList.ToArray();

			hyperVGuests = hyperVGuestList.ToArray();
			SaveSettings();
		}
		#endregion Public Methods

		#region IPersistence support

		public override int CurrentSettingsVersion
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// Provide any custom settings upgrading. 
		/// </summary>
		/// <returns></returns>
		protected override bool HandleSettingsUpgrade()
		{
			bool retVal = base.HandleSettingsUpgrade();
			if (settingsVersion < 2 && string.IsNullOrEmpty(MachineName))
			{
				//  upgrade from v1 -> v2, copy the computer name to the machine name
				MachineName = ComputerName;
			}
			return retVal;
		}
		#endregion IPersistence support

		#region Static methods

		/// <summary>
		/// Should be used as the only way to create a default initialised summary
		/// except through LoadFromXML
		/// </summary>
		public static BackupSummary Empty
		{
			// Each call returns a new instance with no catalogue and no destination.
			get { return new BackupSummary(); }
		}

		/// <summary>
		/// Embeds the catalogue summary into the catalogue file passed in.
		/// The file is converted to a zip with a struct at the end where archive comment size is specified.
		/// </summary>
		/// <param name="summary"></param>
		/// <param name="cataloguePath"></param>
		/// <param name="obfuscatePassword"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1404:CallGetLastErrorImmediatelyAfterPInvoke")]
		public static void SaveToCatalogue(BackupSummary summary, Path cataloguePath, bool obfuscatePassword)
		{
			// First update zip comment
			ZipArchive zip = new ZipArchive(new DiskFile(cataloguePath.LogicalPath));

			int commentLength;
			// Passes false for updateValuesFromCatalogue. At this point the summary is embedded
			// as-is and is not refreshed from a FileCatalogue, which this static path may not have
			// open.
			string comment = summary.SaveToXml(out commentLength, false, obfuscatePassword);
			// Note comment must not be null here

			zip.BeginUpdate();
			zip.Comment = comment;
			zip.EndUpdate();

			try
			{
				// The length written by the zip library is replaced with the byte count measured
				// by SaveToXml using Encoding.Default. The two figures can differ when the XML
				// holds characters outside the single-byte range. A failure here is only logged,
				// so the comment itself stays saved even if its length is left uncorrected.
				CorrectLengthInCatalogue(commentLength, cataloguePath);
			}
			catch (Exception ex)
			{
				EventLog.LogError(WelmeVio.Logging.ErrorLevel.Warning, "FileCatalogue", "", "Error correcting zip comment length", ex);
			}
		}

		/// <summary>
		/// Maybe monad that contains a backup summary object if its able to read from a
		/// catalogue
		/// </summary>
		/// <param name="cataloguePath"></param>
		/// <returns>Maybe monad that ontains BackupSummary</returns>
		public static Maybe<BackupSummary> FromFileCatalogue(Path cataloguePath)
		{
			AbstractFile file = new DiskFile(cataloguePath.LogicalPath);
			ZipArchive archive = null;
			try
			{
				archive = new ZipArchive(file);
			}
			catch (Exception ex)
			{
				// Any failure to open the file as a ZIP archive is reported as Nothing, not as an
				// exception.
				WelmeVio.Logging.LoggingHelper.LogError(ex, String.Format("Failed to open backup catalogue '{0}'.", cataloguePath.FullPath), ErrorLevel.Error, "FromFileCatalogue", "C:\\TeamCity\\buildAgent\\work\\8893660679e20fa0\\releaseT\\WelmeVio\\WelmeVio.FileCatalogue\\BackupManagement\\BackupSummary.cs", 867);
				return Maybe<BackupSummary>.Nothing;
			}
			return FromFileCatalogue(cataloguePath, archive.Comment);
		}

		/// <summary>
		/// Maybe monad that contains a backup summary object if its able to read from a string, obtained by reading the
		/// catalogue comment.
		/// </summary>
		/// <param name="cataloguePath"></param>
		/// <param name="archiveComment"></param>
		/// <returns></returns>
		public static Maybe<BackupSummary> FromFileCatalogue(Path cataloguePath, string archiveComment)
		{
			// A catalogue with no comment is treated as having no summary, and this is logged only
			// at debug level.
			if (String.IsNullOrWhiteSpace(archiveComment))
			{
				WelmeVio.Logging.LoggingHelper.LogDebug(null, String.Format("Archive comment is null or white space for '{0}'.", cataloguePath.LogicalPath), "FromFileCatalogue", 878);
				return Maybe<BackupSummary>.Nothing;
			}

			BackupSummary summary;
			try
			{
				//  don't care about the archive comment here, as this has already been closed
				summary = BackupSummary.LoadFromXml(archiveComment);
				// A null result is turned into an exception so it takes the same logged Nothing
				// path as a parse failure.
				if (summary == null)
					throw new InvalidOperationException("LoadFromXml unable to load from Comment");
			}
			catch (Exception ex)
			{
				WelmeVio.Logging.LoggingHelper.LogError(ex, String.Format("Failed to load BackupSummary from the comment of '{0}'.", cataloguePath.FullPath), ErrorLevel.Error, "FromFileCatalogue", "C:\\TeamCity\\buildAgent\\work\\8893660679e20fa0\\releaseT\\WelmeVio\\WelmeVio.FileCatalogue\\BackupManagement\\BackupSummary.cs", 891);
				return Maybe<BackupSummary>.Nothing;
			}

			// The path the file was actually read from replaces anything carried in the XML.
			summary.CataloguePath = cataloguePath;

			return Maybe<BackupSummary>.Just(summary);
		}
		/// <summary>
		/// Maybe monad that contains a BAS if its able to read from a filecatalogue
		/// </summary>
		/// <param name="fileCatalogue"></param>
		/// <returns></returns>
		public static Maybe<BackupSummary> FromFileCatalogue(FileCatalogue fileCatalogue)
		{
			Maybe<BackupSummary> bas = Maybe<BackupSummary>.Nothing;

			if ((fileCatalogue?.CatalogueFullPath != null) && File.Exists(fileCatalogue.CatalogueFullPath.LogicalPath))
			{
				bas = BackupSummary.FromFileCatalogue(fileCatalogue.CatalogueFullPath);
			}

			// The result always holds a value. When the file is missing or unreadable, an empty
			// summary stands in, so callers cannot tell "no summary" from "empty summary".
			if (!bas.HasValue)
			{
				// it no BAS could be read from the file, an empty BAS is returned instead
				bas = BackupSummary.Empty;
			}

			foreach (BackupSummary theBackupSummary in bas)
			{
				// set the file catalogue for use in the LowLevel methods
				theBackupSummary.fileCatalogue = fileCatalogue;
			}

			return bas;
		}


		

		/// <summary>
		/// Update the decompressedLength byte in the comment else Winzip would not be able to open the file
		/// </summary>
		/// <param name="correctCommentLength"></param>
		/// <param name="bacFullPath"></param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1404:CallGetLastErrorImmediatelyAfterPInvoke")]
		public static void CorrectLengthInCatalogue(int correctCommentLength, Path bacFullPath)
		{
			// If file does not exist return
			if (!File.Exists(bacFullPath.LogicalPath))
				return;

			using (FileStream fs = new FileStream(bacFullPath.LogicalPath, FileMode.Open, FileAccess.ReadWrite))
			{
				do
				{
					// Scans forward for the ZIP end-of-central-directory signature (50 4B 05 06)
					// followed by a zero "number of this disk" field. Because of the && chain, a
					// byte that breaks the match is consumed, so each pass advances by one to six
					// bytes instead of always one. A signature that starts inside the bytes
					// already consumed by a failed partial match can therefore be skipped.
					if (fs.ReadByte() == 0x50
						&& fs.ReadByte() == 0x4B
						&& fs.ReadByte() == 0x05
						&& fs.ReadByte() == 0x06
						&& fs.ReadByte() == 0
						&& fs.ReadByte() == 0)
						// found it !
						break;

					// Stops once seven or fewer bytes remain. The search never reads past the end
					// of the stream, and a file with no record is logged as a warning instead of
					// looping forever on ReadByte returning -1.
					if (fs.Length - fs.Position <= 7)
					{
						EventLog.LogError(ErrorLevel.Warning, "FileCatalogue", "", String.Format("No central directory record entry found for file '{0}'", bacFullPath.LogicalPath));
						return;
					}
				}
				while (true);

				// Skip a few fields until you get to archive comment length
				int currentCommentLength = 0;
				// After the six matched bytes the record continues with the start disk (2),
				// entries on this disk (2), total entries (2), central directory size (4) and
				// central directory offset (4). Skipping those 14 bytes lands on the two-byte
				// comment length. The record therefore begins 6 bytes before this point and the
				// length sits at offset 20 of it.
				if (fs.Seek(14, SeekOrigin.Current) > 0)
				{
					int low = fs.ReadByte();
					int high = fs.ReadByte();
					// The length is little-endian. For example, low = 0x34 and high = 0x12 give
					// 0x1234, which is 4660.
					currentCommentLength = low | (high << 8);
				}
				else
				{
					// Something went wrong
					EventLog.LogError(ErrorLevel.Warning, "FileCatalogue", "", String.Format("Unable to get comment length for file '{0}'", bacFullPath.LogicalPath));
					return;
				}

				// No correction required if the comment length were already correct
				if (currentCommentLength == correctCommentLength)
					return;

				// return 2 bytes and point to beginning of comment length
				fs.Seek(-2, SeekOrigin.Current);

				// Write low byte first followed by high byte.
				fs.WriteByte(Convert.ToByte(correctCommentLength & 0x00FF));
				// Only the low 16 bits are written, because the field holds at most 65535. Any
				// higher bits of correctCommentLength are masked off, so a longer comment gets a
				// wrapped length.
				fs.WriteByte(Convert.ToByte((correctCommentLength & 0xFF00) >> 8));
			}
		}
		#endregion Static methods
	}
}
