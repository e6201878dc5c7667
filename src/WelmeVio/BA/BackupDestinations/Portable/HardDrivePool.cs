using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.Notifications;
using WelmeVio.Collections;
using WelmeVio.Custom;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;
using DriveType = WelmeVio.IO.DriveType;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// HardDrivePool class for portable disks, like external devices.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Storage)]
	public abstract class HardDrivePool : PortableDestination, IHasNetworkPaths, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues, IHaveChangeableDriveLetter
	{
		#region Constants

		private const string STR_C = @"C:\";

		#endregion

		#region Static settings

		/// <summary>
		/// String description of object.
		/// </summary>
		[OptionallyLocalizedSetting, LocalizedSettingVerification(7)]
		public static string dsToString = @"{0}: path {1}, eject {2}, media check {3}, NTFS compression {4}, NTFS encryption {5}, reassign drive letter {6}";

		/// <summary>
		/// Name of this destination used for display purposes.
		/// </summary>
		[LocalizedSetting]
		static string lsName = "External disk";

		/// <summary>
		/// Reminder description text default.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(2, new string[] { })]
		private static string lsReminderDefaultText = @"Please make sure that the removable hard disk {0} is connected to {1} so your scheduled backup can be performed.";
		/// <summary>
		/// A short description of this destination.
		/// </summary>
		[LocalizedSetting]
		static string lsDescriptionLong = "USB, Firewire, eSata and other external hard disks";

		/// <summary>
		/// A short description of this destination to use in one line. 
		/// </summary>
		[LocalizedSetting]
		static string lsDescriptionShort = "External disk";

		/// <summary>
		/// A short Options name for this destination to use in the wizard
		/// </summary>
		[LocalizedSetting]
		static string lsOptionsName = "Hard drive";

		/// <summary>
		/// Optionally localized name for group box that holds path in destinations options.
		/// </summary>
		[OptionallyLocalizedSetting]

		public static string dsPath = "Path";

		/// <summary>
		/// Optionally localized name for checkbox that holds eject after backup in destinations options.
		/// </summary>
		[OptionallyLocalizedSetting]
		public static string dsEject = "Eject After Backup";

		/// <summary>
		/// Optionally localized name for group box that holds media check options in destinations options.
		/// </summary>
		[OptionallyLocalizedSetting]
		public static string dsMediaCheck = "Media Check Options";

		/// <summary>
		/// Optionally localized name for checkbox that holds NTFS compression in destinations options.
		/// </summary>
		[OptionallyLocalizedSetting]
		public static string dsNTFSCompression = "Use NTFS Compression";

		/// <summary>
		/// Optionally localized name for checkbox that holds NTFS encryption in destinations options.
		/// </summary>
		[OptionallyLocalizedSetting]
		public static string dsNTFSEncryption = "Use NTFS Encryption";

		/// <summary>
		/// Optionally localized name for checkbox that holds reassign actions after backup in destinations options.
		/// </summary>
		[OptionallyLocalizedSetting]
		public static string dsReassignDriveLetter = "Reassign Drive Letter";

		[LocalizedSetting, LocalizedSettingVerification(2, new string[] { })]
		static string lsDestinationCheckDescription = "Hard drive {0} ({1})";

		[LocalizedSetting, LocalizedSettingVerification(1, new string[] { })]
		static string lsNoDriveFound = "No drive could be found with the path {0}.\n\nPlease make sure your removable drive is connected and assigned the correct drive letter.";

		static HardDrivePool()
		{
			StaticSettings.Load(typeof(HardDrivePool));
		}

		#endregion

		#region Variables

		[NonSetting]
		private bool allowNTFSEncryption = true;

		[NonSetting]
		private bool allowNTFSCompression = true;

		private bool destinationPathIsTemporary;
		private string temporaryPath;
		private string temporaryPathWithoutTranslation;

		/// <summary>
		/// Boolean to check if backup drive allows drive letter reassignment.
		/// </summary>
		[Setting] public bool DisallowReassigningDriveLetter;

		/// <summary>
		/// The path of the device.
		/// </summary>
		[Setting]
		string path;

		/// <summary>
		/// Indicates if NTFS compressions should be switch on for the files on this medium.
		/// Only works for file-based backup schemes.
		/// </summary>
		[Setting]
		public bool NTFSCompression;

		/// <summary>
		/// Indicates if NTFS encryption should be switch on for the files on this medium.
		/// Only works for file-based backup schemes.
		/// </summary>
		[Setting]
		public bool NTFSEncryption;

		[Setting]
		public bool ReassignIncorrectDriveLetter;

		[ObsoleteSetting]
		private bool allowSubdirectory;

		/// <summary>
		/// The logon used for network paths.
		/// </summary>
		[Setting]
		public LogonUPD logon;

		[NonSerialized]
		protected bool _allowsSubdirectory = true;

		#endregion

		public bool DriveLetterHasChanged
		{
			get
			{
				return destinationPathIsTemporary;
			}
		}

		public void EnableTemporaryDriveLetter(DriveLetter tempDriveLetter)
		{
			// Builds the substitute path by swapping the root of the translated destination path
			// for the new drive's root, e.g. "E:\Backups\Mon" with drive F becomes
			// "F:\Backups\Mon". The root is read before the flag is set, so it comes from the
			// configured path rather than an earlier temporary one.
			this.temporaryPath = this.DestinationPath.Replace(this.DrivePathRoot, tempDriveLetter.Path);

			// An empty path has no root, so GetPathRoot is not called on it.
			var pathRoot = string.IsNullOrEmpty(path) ? "" : System.IO.Path.GetPathRoot(path);
			// The untranslated copy keeps any variables in place, so the eject, label and prepare
			// code that reads only its first character sees the new drive letter. A path with no
			// root of its own uses the translated temporary path instead.
			temporaryPathWithoutTranslation = string.IsNullOrEmpty(pathRoot) ? this.temporaryPath : path.Replace(pathRoot, tempDriveLetter.Path);

			// Set last so that DestinationPath and DrivePathRoot above still return the configured
			// drive while the temporary paths are being built.
			destinationPathIsTemporary = true;
		}

		public void DisableTemporaryDriveLetter()
		{
			// The temporary paths are left in place and simply ignored until
			// EnableTemporaryDriveLetter overwrites them.
			destinationPathIsTemporary = false;
		}

		public DriveLetter OriginalDriveLetter
		{
			get
			{
				{
					// Clears the temporary flag for a moment so DrivePathRoot gives the configured
					// drive letter, not the substitute one, and then restores it in finally.
					var originalValue = destinationPathIsTemporary;
					destinationPathIsTemporary = false;
					DriveLetter driveLetter = DriveLetter.None;
					try
					{
						// An empty or UNC path yields a root whose first character is not a drive
						// letter, or no character at all. Any exception is swallowed and
						// DriveLetter.None is returned.
						driveLetter = new DriveLetter(this.DrivePathRoot[0]);
					}
					catch { }
					finally
					{
						destinationPathIsTemporary = originalValue;
					}

					return driveLetter;
				}
			}

		}

		/// <summary>
		/// Used by the backup engine to decide which label to check
		/// against before starting the backup.
		/// </summary>
		private string PathWithoutTranslation
		{
			get
			{
				{
					return this.destinationPathIsTemporary ? this.temporaryPathWithoutTranslation : this.path;
				}
			}
		}


		/// <summary>
		/// This is the full path to the backup, with drive letter and all. 
		/// Used by the backup engine to copy to.
		/// </summary>
		public string DestinationPath
		{
			get
			{
				{
					// The path is translated and sanitized on every read. When a temporary drive
					// letter is active that result is thrown away and the stored temporary path is
					// returned instead.
					string destinationPath = path;
					destinationPath = RequestTranslate(destinationPath);

					destinationPath = PathHandler.SanitizePath(destinationPath);

					return this.destinationPathIsTemporary ? this.temporaryPath : destinationPath;
				}
			}

			set
			{
				{
					path = value;
				}
			}
		}

		public override void DoReplaceVariables()
		{
			// Reading and writing back stores the translated, sanitized path in place of the raw
			// setting, so variables are fixed from now on. If a temporary drive letter is active,
			// the temporary path is what gets stored.
			this.DestinationPath = this.DestinationPath;
			base.DoReplaceVariables();
		}

		public string DisplayPath
		{
			get
			{
				{
					return this.DestinationPath;
				}
			}
		}

		public override string ConcurrencyPath
		{
			get
			{
				{
					// Concurrency is keyed on the volume root, so backups to different folders on
					// the same disk count as the same target.
					return WelmeVio.Traverser.Path.FromString(this.DestinationPath).VolumeRoot.LogicalPath;
				}
			}
		}

		/// <summary>
		/// Get the root portion of the drive path
		/// </summary>
		public string DrivePathRoot
		{
			get
			{
				{
					string driveRoot = "";

					// Only return the path root if backup destination path is set

					if (!string.IsNullOrEmpty(this.DestinationPath))
					{
						driveRoot = System.IO.Path.GetPathRoot(this.DestinationPath);
					}

					return driveRoot;
				}
			}
		}

		/// <summary>
		/// Returns if the destination allows subdirectories in the backup path. Implemented
		/// to enable/disable subdirectory checkboxes in wizards.
		/// </summary>
		public virtual bool AllowsSubdirectory
		{
			get { return _allowsSubdirectory; }
			set { _allowsSubdirectory = value; }
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			_allowsSubdirectory = true;
		}

		/// <summary>
		/// Since this disk's connection depends on the engine, this function will return false
		/// if the backup destination is connected with a network share.
		/// </summary>
		public virtual bool AllowsNTFSCompression
		{
			get { return allowNTFSCompression; }
		}

		/// <summary>
		/// Since this disk's connection depends on the engine, this function will return false
		/// if the backup destination is connected with a network share.
		/// </summary>
		public virtual bool AllowsNTFSEncryption
		{
			get { return allowNTFSEncryption; }
		}

		/// <summary>
		/// Returns if the destination allows a network connection for where the files are stored.
		/// </summary>
		public virtual bool AllowsNetworkConnection
		{
			get { return true; }
		}

		public override WelmeVio.BA.BackupDestinations.DestinationType DestinationType
		{
			get { return WelmeVio.BA.BackupDestinations.DestinationType.HardDrivePool; }
		}

		public bool ShouldCheckChangeableDriveLetter
		{
			get
			{
				// Reassigning needs both the user option to be on and the destination not to
				// forbid it.
				return this.ReassignIncorrectDriveLetter && !this.DisallowReassigningDriveLetter;
			}
		}

		/// <summary>
		/// Returns true unless the path is a UNC path.
		/// </summary>
		public bool IsLocal()
		{
			if (string.IsNullOrEmpty(path))
			{
				return true;
			}

			if (PathHandler.IsUNCPath(path))
			{
				return false;
			}

			return true;
		}

		public NetworkPath[] GetNetworkPaths()
		{
			if (this.DestinationPath.StartsWith(@"\\"))
			{
				return new NetworkPath[] { new NetworkPath(this.DestinationPath, string.Empty, logon) };
			}

			return new NetworkPath[0];
		}

		public override string ToString()
		{
			return string.Format(dsToString, this.GetType().Name, this.DestinationPath, this.EjectAfterBackup.ToString(), this.MediaCheckOptions.ToString(),
			                     this.NTFSCompression.ToString(), this.NTFSEncryption.ToString(), this.ReassignIncorrectDriveLetter.ToString());
		}

		public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
		{
			yield return KeyValuePair.Create<string, string>(dsPath, this.DestinationPath);
			yield return KeyValuePair.Create<string, string>(dsMediaCheck, this.MediaCheckOptions.ToString());

			if (IsLocal())
			{
				yield return KeyValuePair.Create<string, string>(dsEject, this.EjectAfterBackup.ToString());
				yield return KeyValuePair.Create<string, string>(dsNTFSCompression, this.NTFSCompression.ToString());
				yield return KeyValuePair.Create<string, string>(dsNTFSEncryption, this.NTFSEncryption.ToString());
				yield return KeyValuePair.Create<string, string>(dsReassignDriveLetter, this.ReassignIncorrectDriveLetter.ToString());
			}
		}

		#region Construction

		public HardDrivePool(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions) :
			base(engineCapabilities, howToTestOptions)
		{
			this.path = string.Empty;

			this.NTFSCompression = false;
			this.NTFSEncryption = false;

			// On a new object DisallowReassigningDriveLetter is still false here, so this branch
			// always runs and reassignment starts enabled.
			if (!DisallowReassigningDriveLetter)
			{
				ReassignIncorrectDriveLetter = true;
			}

			// NTFS compression and encryption are offered only when the engine cannot compress or
			// encrypt by itself.
			if (engineCapabilities.SupportsCompression)
			{
				allowNTFSCompression = false;
			}

			if (engineCapabilities.SupportsEncryption)
			{
				allowNTFSEncryption = false;
			}
		}

		public HardDrivePool(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region BackupDestination Members

		public override NotificationDefault ReminderTextDefault
		{
			get
			{
				{
					return new NotificationDefault(NotificationDefault.DefaultReminderSubject, String.Format(lsReminderDefaultText, "%" + PortableMedium.nMediaLabel + "%", "%" + BackupJob.nComputerName + "%"));
				}
			}
		}
		#endregion

		#region BackupDestination Overrides

		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
			return new HardDrivePoolOptionsControl(this);
		}

		public override string UI_Name { get { return lsName; } }
		public override string UI_DescriptionLong { get { return lsDescriptionLong; } }
		public override string UI_DescriptionShort { get { return lsDescriptionShort; } }
		public virtual string UI_OptionsName { get { return lsOptionsName; } }

		#endregion

		#region Actions

		[Serializable]
		protected new abstract class CActions : DestinationActions
		{
			HardDrivePool dest;
			private bool createdSubdirectory;

			#region Constructors

			public CActions(HardDrivePool dest)
				: base(dest)
			{
				this.dest = dest;
			}
			#endregion

			#region Eject

			public override bool SupportsEject
			{
				get { return true; }
			}

			/// <summary>
			/// This function will attempt to remove the device when the backup ends.
			/// </summary>
			public override bool Eject(GenericMedium medium)
			{
				if (dest.IsLocal())
				{
					bool deviceIsRemovableByDriveLetter = Drive.IsUSBOrFirewire(this.dest.PathWithoutTranslation[0]);

					string instanceId;
					string description;
					string vendorId;

					var deviceIsRemoveableWhenRequested = Drive.GetDeviceInstanceID(this.dest.PathWithoutTranslation[0], out description, out instanceId, out vendorId);

					// Waits before the first removal attempt, then makes up to five attempts 3 s
					// apart, about 18 s at most.
					Thread.Sleep(3000);
					for (int i = 0; i < 5; i++)
					{
						// Removal by drive letter is preferred for USB and Firewire drives.
						// Otherwise the device instance id is removed through Devcon, and if
						// neither method is available, false is returned.
						if (deviceIsRemovableByDriveLetter)
						{
							Drive.RemoveByDriveLetter(this.dest.PathWithoutTranslation[0]);
						}
						else if (deviceIsRemoveableWhenRequested)
						{
							Devcon.Remove("@" + instanceId);
						}
						else
						{
							return false;
						}

						// DrivePathRoot reflects any temporary drive letter, so the check looks at
						// the drive that was actually removed.
						if (Drive.GetDriveType(this.dest.DrivePathRoot) == DriveType.NoRootDir)
						{
							return true;
						}

						//In the event that Windows works a little faster than DEVCON, 
						//the first round of the loop will not see the drive and assume that it was removed by
						//a subsequent call to DEVCON.
						if (!Directory.Exists(this.dest.DrivePathRoot))
						{
							return true;
						}

						Thread.Sleep(3000);
					}
				}
				return false;
			}
			#endregion

			#region DestinationCheck

			public override bool SupportsDestinationCheck
			{
				get { return true; }
			}
			#endregion

			#region Prepare

			public override bool SupportsPrepare
			{
				get { return true; }
			}
			public override bool SupportsPrepareWhenCreatingJob
			{
				get 
				{
					// When creating a job, preparing is offered only in builds that are not
					// end-user builds.
					if (!SupportsPrepare)
					{
						return false;
					}
					else
					{
						bool endUserBuild = CustomBuild.Instance.IsEndUserBuild;
						return !endUserBuild;
					}
				}
			}

			public override bool Prepare(GenericMedium medium)
			{
				// Asks Windows to rescan and waits before failing, so that a drive attached late
				// may be there on the user's next try.
				if (Drive.GetDriveType(this.dest.DrivePathRoot) == DriveType.NoRootDir)
				{
					try
					{
						Devcon.Rescan();
					}
					catch
					{
					}
					Thread.Sleep(3000);

					throw new ApplicationException(string.Format(lsNoDriveFound, this.dest.DrivePathRoot));
				}

				HardDrive drive = (HardDrive)medium;
				// Preparing always gives the medium a new id, which replaces any id it had before.
				// The id file is written at the drive root, not in the backup folder.
				drive.MediumId = MediumId.NewId();

				string destinationDirectory = this.dest.DrivePathRoot;

				drive.MediumId.SaveToDirectory(destinationDirectory);

				if (this.dest.IsLocal())
				{
					// The volume label is written only for local drives, because a UNC path has no
					// drive letter to label.
					Drive.SetDriveLabel(this.dest.PathWithoutTranslation[0], drive.Label);
				}
				return true;
			}
			#endregion

			#region PortableMediumReadyCheck

			public override bool SupportsPortableMediumReadyCheck
			{
				get { return true; }
			}

			private bool CheckAndCreateDirectory()
			{
				// Creates the missing folders one level at a time below the drive root. If the
				// root itself is missing, this returns false and nothing is created.
				if (Directory.Exists(this.dest.DestinationPath)) return true;
				if (!Directory.Exists(this.dest.DrivePathRoot)) return false;

				string dirToCreate = this.dest.DrivePathRoot;

				// Assumes that DestinationPath begins with DrivePathRoot. Any remaining separator
				// gives empty parts, and Path.Combine treats those as no change.
				string difference = this.dest.DestinationPath.Substring(dirToCreate.Length);
				string[] directories = difference.Split(System.IO.Path.DirectorySeparatorChar);
				try
				{
					foreach (string directory in directories)
					{
						dirToCreate = System.IO.Path.Combine(dirToCreate, directory);
						if (!Directory.Exists(dirToCreate))
						{
							Directory.CreateDirectory(dirToCreate);
							createdSubdirectory = true;
						}
					}
					return true;
				}
				catch
				{
					return false;
				}
			}

			// <inheritdoc/>
			// isMediumCorrect returns whether the inserted medium is a correct one
			public override bool PortableMediumReadyCheck(GenericMedium medium, out bool destinationExists, out bool isMediumInserted, out bool isMediumPrepared, out bool isMediumCorrect, out MediumId insertedMediumId, out string insertedMediumLabel)
			{
				HardDrive hardDrive = (HardDrive)medium;

				// Every out value starts as "nothing found", so an early return reports the medium
				// as missing.
				destinationExists = isMediumInserted = isMediumPrepared = isMediumCorrect = false;
				insertedMediumId = MediumId.EmptyId();
				insertedMediumLabel = string.Empty;

				if (PathHandler.IsPathRooted(this.dest.DestinationPath) == false)
				{
					return false;
				}

				if (this.dest.IsLocal())
				{
					// for local destinations, the correctness of device and path will be resolved in CheckAndCreateDirectory()
					// by this point in time, the inserted medium will be checked for correctness for local destinations
					if (this.CheckAndCreateDirectory())
					{
						destinationExists = true;
					}
					else
					{
						// This is a backstop for assurity
						// In case we are very slow in mounting up backup destination hard drives, we might not be able to check for the destination
						// even though it exists -- so a 'rescan' and 'redo check' might prove useful
						Devcon.Rescan();

						// Waits 8 s after the rescan so a slow-mounting disk has time to appear
						// before the second check.
						Thread.Sleep(8000);
						if (this.CheckAndCreateDirectory())
						{
							destinationExists = true;
						}
					}
				}
				else
				{
					// for network destinations, that involve mapping, the
					// inserted medium check will be attempted after an attempted mapping and access of sub-directory
					if (this.CheckAndCreateDirectory())
					{
						destinationExists = true;
					}
				}

				// Check for drive label and medium ID
				if (dest.MediaCheckOptions.ManageMedia && dest.IsLocal())
				{
					if (destinationExists)
					{
						var mountedVolume = MountedVolume.GetMountedVolumeFromMountPoint(dest.DrivePathRoot);

						// A matching medium id is enough. When the medium was never prepared, its
						// id is empty and a case-insensitive label match counts instead.
						if (mountedVolume.MediumId.Equals(hardDrive.MediumId) || 
							( hardDrive.MediumId.IsEmpty() && mountedVolume.Label.Equals(hardDrive.Label, StringComparison.CurrentCultureIgnoreCase)))
						{
							isMediumCorrect = true;
						}
					}

					// The search for another drive letter runs once per temporary assignment, is
					// skipped for manual schemes, and needs reassignment to be enabled.
					if (!isMediumCorrect && !dest.DriveLetterHasChanged && !(dest.BackupScheme is ManualBackupScheme)
                        && dest.ShouldCheckChangeableDriveLetter)
					{
						// look for correct drive letter
						var mountedVolumes = MountedVolume.GetAllMountedVolumes();

						foreach (var mountedVolume in mountedVolumes)
						{
							if (!string.IsNullOrEmpty(mountedVolume.Label) && !shouldExcludeVolume( mountedVolume.VolumeName))
							{
								// Unlike the check above, a volume found under another letter has
								// to match both the id and the label.
								if (mountedVolume.MediumId.Equals(hardDrive.MediumId) && 
										mountedVolume.Label.Equals(hardDrive.Label, StringComparison.CurrentCultureIgnoreCase))
								{
									dest.EnableTemporaryDriveLetter(mountedVolume.DriveLetter);
									
									LogEvent( EventLevel.Warning, string.Format("Hard drive label '{0}' detected at {1} instead of {2}. MediumID = {3}", 
																									mountedVolume.Label, mountedVolume.DriveLetter, this.dest.OriginalDriveLetter, mountedVolume.MediumId) );
									break;
								}
							}
						}
					}

					// the inserted medium will be checked for correctness
					// the newly created check directory does not need to be taken into account
					if (this.CheckAndCreateDirectory())
					{
						destinationExists = true;
					}
				}

				isMediumInserted = destinationExists;

				if (destinationExists)
				{
					if (this.dest.IsLocal())
					{
						insertedMediumLabel = Drive.GetDriveLabelNoCache(this.dest.DrivePathRoot[0]);
					}

					if (MediumId.ContainsMediumIdFile(this.dest.DrivePathRoot))
					{
						isMediumPrepared = true;
						insertedMediumId = MediumId.LoadFromDirectory(this.dest.DrivePathRoot);
						// This check overrides any earlier isMediumCorrect result, so the id file
						// on the drive is what decides.
						if (insertedMediumId.Equals(hardDrive.MediumId) || 
							(hardDrive.MediumId.IsEmpty() && insertedMediumLabel.Equals(hardDrive.Label, StringComparison.CurrentCultureIgnoreCase) ) )
						{
							isMediumCorrect = true;
						}
						else
						{
							isMediumCorrect = false;
						}
					}
					else
					{
						isMediumPrepared = false;
						isMediumCorrect = false;
					}
				}

				// The operators group as (destinationExists & isMediumInserted && !ManageMedia) |
				// isMediumCorrect. With media management off, a found destination is enough. With
				// it on, only a correct medium counts.
				return destinationExists & isMediumInserted && !dest.MediaCheckOptions.ManageMedia | isMediumCorrect;
			}

			#endregion

			#region DestinationCheck

			public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
			{
				if (checkArgs == null) throw new ArgumentNullException("checkArgs");

				UpdateProgressForPAN( 20, lsCheckingDestination, checkArgs.CheckMode );

				// check destination drive
				bool destinationExists, isMediumInserted, isMediumPrepared, isMediumCorrect;
				MediumId insertedMediumId;
				string insertedMediumLabel;

				var ready = PortableMediumReadyCheck(checkArgs.Medium, out destinationExists, out isMediumInserted, out isMediumPrepared, out isMediumCorrect, out insertedMediumId, out insertedMediumLabel);

				DestinationCheckSection section = new DestinationCheckSection();
				section.Status = BackupReportStatus.Success;

				// A missing destination is reported as ultra-critical, whatever the media options
				// are.
				if (!destinationExists || !isMediumInserted) // destination can't be found at all, we are in trouble
				{
					section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.EXT_HARD_DRIVE_CANNOT_FIND_EXT_HARD_DRIVE, string.Empty, string.Empty));
				}
				else if (dest.MediaCheckOptions.ManageMedia && !(dest.BackupScheme is ManualBackupScheme))
				// in case medium id check is on, we check the medium for correctness and raise an appropriate condition
				{
					if (isMediumPrepared)
					{
						// wrong disk inserted
						if (!isMediumCorrect)
						{
							section.AddCondition(new BackupCondition(dest.MediaCheckOptions.SeverityForWrongMedia, BackupConditionEnum.EXT_HARD_DRIVE_WRONG_DISK, string.Empty, this.Category, true));
						}
					}
					else
					{
						// unrecognized disk inserted
						section.AddCondition(new BackupCondition(dest.MediaCheckOptions.SeverityForUnrecognizedMedia, BackupConditionEnum.EXT_HARD_DRIVE_UNRECOGNIZED_DISK, string.Empty, this.Category));
					}
				}

				UpdateProgressForPAN(80, lsCheckingDestination, checkArgs.CheckMode);

				string destinationDescription = string.Format(lsDestinationCheckDescription, dest.DrivePathRoot, insertedMediumLabel);

				// A section counts as unsuccessful once any added condition has raised its status
				// to minor warnings or above.
				if (section.Status >= BackupReportStatus.MinorWarnings)
				{
					section.AddUnsuccessful(destinationDescription);
				}
				else
				{
					section.AddSuccessful(destinationDescription);
				}

				UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);

				return section;
			}

			bool shouldExcludeVolume(string volumeName)
			{
				// Volumes with no drive letter, A:/B:, network drives and CD drives are never
				// taken as a substitute backup disk.
				var dl = Volume.GetDriveLetter(volumeName);

				if( dl == DriveLetter.None )
				{
					return true;
				}

				if ( dl.IsAorB )
				{
					return true;
				}

				var driveType = Drive.GetDriveType( dl.Path );
				
				if( driveType == DriveType.Network || driveType == DriveType.CDRom )
				{
					return true;
				}
				
				return false;


			}

			#endregion

		}

		#endregion



	}
}
