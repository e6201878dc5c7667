/*
 * Wraps another backup destination so that its volume is encrypted with BitLocker, unlocked before
 * use and checked before each backup. The nested actions class does the work. Preparation first
 * has the wrapped actions write a medium identity, then starts encryption and polls it to
 * completion. Readiness checks unlock the volume with the stored passphrase or, failing that, with
 * a .BEK key file from a folder on a separate key drive. They record the outcome in three
 * properties, which DestinationCheck turns into report conditions. The outer class holds the
 * settings: the key drive path and the passphrase, stored only as RSA-encrypted text. Path and
 * imaging queries are answered by the wrapped destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Security;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Core;
using WelmeVio.Security.Cryptography;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;
using WelmeVio.Threading;
using WelmeVio.Traverser;
using WelmeVio.Win32;
using WelmeVio.Windows.Forms.Components;
using BackupDestinations = WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BitLocker
{
	/// <summary>
	/// Serialized as an engine setting. The path, concurrency path and imaging options come from
	/// the wrapped destination, and InitializeWrapped builds the actions object.
	/// </summary>
	[Serializable]
	[Settings.ClassSetting(Settings.ClassSectionType.Engine)]
	public class BitLockerDestination : BackupDestinations.DecoratedDestination, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues, IBackupDestinationForImaging, IBackupDestinationWithPassword, ISupportsEncryption, IAssignable<ISupportsEncryption>
	{
		/// <summary>
		/// Each operation reaches the wrapped destination's actions through base, with unlock,
		/// encryption and checks added around it. PortableMediumReadyCheckSeverity, Condition and
		/// AdditionalInfo are shared state: readiness checks write them, and DestinationCheck reads
		/// them right after calling PortableMediumReadyCheck.
		/// </summary>
		private new class CActions : BackupDestinations.DecoratedDestination.CActions, IWinImageDestinationActions, IHasCustomPortableMediumReadyCheckResult, ICanReportPrepareMediumProgress
		{
			private BitLockerDestination dest;
			/// <summary>
			/// Set only through the BackupVersions setter and passed to the imaging media usage
			/// content. The empty default lets MediaUsage run when nothing was set.
			/// </summary>
			private string[] _backupVersions = new string[0];
			/// <summary>
			/// Overwritten by each DestinationCheck. EncryptDriveSynchronous reads it to decide
			/// whether progress is also saved through DestinationAnalyser.
			/// </summary>
			private BackupDestinations.DestinationCheckMode destinationCheckModeCached = BackupDestinations.DestinationCheckMode.FullCheckOnMirror;

			public CActions(BitLockerDestination destination) : base(destination)
			{
				dest = destination;

				// Until a readiness check runs, the result is informational with no extra detail.
				PortableMediumReadyCheckSeverity = BackupConditionSeverity.Information;
				PortableMediumReadyCheckAdditionalInfo = string.Empty;
			}

			static CActions()
			{
				LocalizedSettings.Load(typeof(CActions));
			}

			public override bool SupportsDestinationCheck
			{
				get { return true; }
			}

			public override bool SupportsCleanup
			{
				get { return true; }
			}

			public override bool SupportsPrepare
			{
				get { return true; }
			}

			public override bool SupportsPortableMediumReadyCheck
			{
				get { return true; }
			}

			public override bool SupportsEject
			{
				// Ejecting is decided by the wrapped destination's actions.
				get { return dest.wrappedDestination.Actions.SupportsEject; }
			}

			public BackupConditionSeverity PortableMediumReadyCheckSeverity { get; private set; }
			public BackupConditionEnum PortableMediumReadyCheckCondition { get; private set; }
			public string PortableMediumReadyCheckAdditionalInfo { get; private set; }

			#region ICanReportPrepareMediumProgress Members

			public bool IsPaused
			{
				get
				{
					// The live conversion status is queried on every read. The value is true only
					// while encryption is paused, for example after EncryptDriveSynchronous paused
					// it on cancel.
					BitLockerVolume bitLockerVolume = new BitLockerVolume(Path.FromString(dest.DestinationPath));
					uint percentComplete;
					ConversionStatus conversionStatus = bitLockerVolume.GetConversionStatus(out percentComplete);
					return conversionStatus == ConversionStatus.EncryptionPaused;
				}
			}

			#endregion

			/// <summary>
			/// First half of preparation. It has the wrapped actions prepare the medium, which
			/// creates its ID, unless encryption is paused on a medium the base check reports as
			/// prepared, so resuming keeps the existing ID. A missing BitLocker feature or key
			/// drive throws instead of returning false.
			/// </summary>
			public bool QuickPrepare_CreateIDOnly(GenericMedium medium)
			{
				if (!BitLockerVolume.IsBitLockerInstalled)
				{
					throw new BitLockerNotAvailableException();
				}

				// Only the key drive's root must exist here; the key folder below it is handed to
				// StartEncryptAsynchronous later.
				if (System.IO.Directory.Exists(dest.ExternalKeyFolderFullPath.VolumeRoot.LogicalPath) == false)
				{
					throw new Exception(LocalizedEnums.ToString(BackupConditionEnum.BITLOCKER_USB_KEY_NOT_FOUND)); //Fall back for PAN mode
				}

				var volume = new BitLockerVolume(Path.FromString(dest.DestinationPath));
				var friendlyName = GenerateFriendlyName(medium);

				uint eventualPercentage = 0;
				var conversionStatus = volume.GetConversionStatus(out eventualPercentage);

				var mediumIdMatches = false;
				// Only a paused encryption counts as resumable; any other status falls through to
				// base.Prepare. Calling base skips this class's override, so no unlock is
				// attempted.
				if (conversionStatus == ConversionStatus.EncryptionPaused && base.SupportsPortableMediumReadyCheck)
				{
					bool mediumHasBeenPrepared, isMediumInserted, mediumIsCorrect, destinationExists;
					MediumId mediumId;
					string insertedMediumLabel;
					base.PortableMediumReadyCheck(medium, out destinationExists, out isMediumInserted, out mediumHasBeenPrepared, out mediumIsCorrect, out mediumId, out insertedMediumLabel);

					mediumIdMatches = mediumHasBeenPrepared;
				}

				if (!mediumIdMatches)
				{
					if (!base.Prepare(medium))
					{
						EventLog.LogError(ErrorLevel.Error, "BitLockerDestination",
						                  "P03",
						                  string.Format("Error preparing wrapped destination labelled '{0}'",
						                                medium is PortableMedium ? ((PortableMedium) medium).Label : ""));
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Second half of preparation. It encrypts only if the base check reports the
			/// destination existing and the medium inserted, prepared and correct. When the wrapped
			/// actions offer no readiness check, the medium is taken as matching. It returns false
			/// on a mismatch, or when encryption does not end fully encrypted, which includes a
			/// cancel.
			/// </summary>
			public bool CompletePrepareWithExistingID(GenericMedium medium, ProgressState progressState)
			{
				if (!BitLockerVolume.IsBitLockerInstalled)
				{
					throw new BitLockerNotAvailableException();
				}


				if (System.IO.Directory.Exists(dest.ExternalKeyFolderFullPath.VolumeRoot.LogicalPath) == false)
				{
					throw new Exception(LocalizedEnums.ToString(BackupConditionEnum.BITLOCKER_USB_KEY_NOT_FOUND)); //Fall back for PAN mode
				}

				var volume = new BitLockerVolume(Path.FromString(dest.DestinationPath));
				var friendlyName = GenerateFriendlyName(medium);


				uint eventualPercentage = 0;
				volume.GetConversionStatus(out eventualPercentage);

				var mediumIdMatches = true;
				if (base.SupportsPortableMediumReadyCheck)
				{
					bool mediumHasBeenPrepared, isMediumInserted, mediumIsCorrect, destinationExists;
					MediumId mediumId;
					string insertedMediumLabel;
					base.PortableMediumReadyCheck(medium, out destinationExists, out isMediumInserted, out mediumHasBeenPrepared, out mediumIsCorrect, out mediumId, out insertedMediumLabel);
					mediumIdMatches = destinationExists && isMediumInserted && mediumHasBeenPrepared && mediumIsCorrect;
				}

				if (mediumIdMatches)
				{
					// Blocks until encryption finishes, stops, or is paused by a cancel.
					if (!EncryptDriveSynchronous(volume, friendlyName, progressState))
					{
						return false;
					}
				}
				else
				{
					EventLog.LogError(ErrorLevel.Error, "BitLockerDestination",
					                  "P03",
					                  string.Format("Error preparing wrapped destination labelled '{0}'. MediumId doesn't match",
					                                medium is PortableMedium ? ((PortableMedium) medium).Label : ""));
					return false;
				}

				return true;
			}

			/// <summary>
			/// Resets every output and the three result properties to success first, so results
			/// from an earlier call cannot leak. It then unlocks the volume, and only if that works
			/// returns what the wrapped check reports.
			/// </summary>
			public override bool PortableMediumReadyCheck(GenericMedium medium, out bool destinationExists, out bool isMediumInserted, out bool isMediumPrepared, out bool isMediumCorrect, out MediumId insertedMediumId, out string insertedMediumLabel)
			{
				bool wrappedDestinationExists;
				bool wrappedIsMediumInserted;
				bool wrappedMediumIsCorrect;
				bool wrappedMediumHasBeenPrepared;
				MediumId wrappedMediumId;
				string wrappedAdditionalInformation;
				base.PortableMediumReadyCheck(medium, out wrappedDestinationExists, out wrappedIsMediumInserted, out wrappedMediumHasBeenPrepared, out wrappedMediumIsCorrect, out wrappedMediumId, out wrappedAdditionalInformation);

				destinationExists = false;
				isMediumInserted = false;
				insertedMediumLabel = string.Empty;
				isMediumCorrect = false;
				isMediumPrepared = false;
				insertedMediumId = new MediumId("");
				PortableMediumReadyCheckSeverity = BackupConditionSeverity.Information;
				PortableMediumReadyCheckCondition = BackupConditionEnum.SUCCESSFUL;
				PortableMediumReadyCheckAdditionalInfo = dest.ExternalUSBKeyDrivePath.LogicalPath;

				var mediumLabel = "";
				var portableMedium = medium as PortableMedium;
				if (portableMedium != null)
				{
					mediumLabel = portableMedium.Label;
				}

				var isVolumeAccessible = true;
				try
				{
					// The label is used only in log text.
					isVolumeAccessible = EnsureBitLockerVolumeIsAccessible(mediumLabel);
				}
				catch (BitLockerDriveNotFoundException)
				{
					destinationExists = false;
					PortableMediumReadyCheckSeverity = BackupConditionSeverity.Critical;
					PortableMediumReadyCheckCondition = BackupConditionEnum.BITLOCKER_COULD_NOT_ACCESS_OR_UNLOCK;
					PortableMediumReadyCheckAdditionalInfo = dest.DestinationPath;
					return false;
				}
				catch(Exception ex)
				{
					destinationExists = false;
					PortableMediumReadyCheckSeverity = BackupConditionSeverity.Critical;
					PortableMediumReadyCheckCondition = BackupConditionEnum.BITLOCKER_COULD_NOT_ACCESS_OR_UNLOCK;
					PortableMediumReadyCheckAdditionalInfo = string.Format("Drive {0} - {1}", dest.DestinationPath, ex.Message);
					return false;
				}


				// EnsureBitLockerVolumeIsAccessible has already set the severity, condition and
				// detail before returning false.
				if (isVolumeAccessible == false)
				{
					return false;
				}

				
				// With the volume unlocked, the wrapped check can read the medium's content.
				return base.PortableMediumReadyCheck(medium, out destinationExists, out isMediumInserted, out isMediumPrepared, out isMediumCorrect, out insertedMediumId, out insertedMediumLabel);
			}

			public override bool Prepare(GenericMedium medium)
			{
				// A null progress state makes EncryptDriveSynchronous skip progress reporting, so
				// the encryption cannot be cancelled.
				return Prepare(medium, null);
			}

			/// <summary>
			/// The order matters: CompletePrepareWithExistingID needs the medium to already report
			/// as prepared. Exceptions from the first half propagate to the caller.
			/// </summary>
			public bool Prepare(GenericMedium medium, ProgressState progressState)
			{
				if (QuickPrepare_CreateIDOnly(medium))
				{
					return CompletePrepareWithExistingID(medium, progressState);
				}

				return false;
			}

			/// <summary>
			/// Two paths. In Medium or PrepareAndUse mode, the wrapped check runs, and a quick
			/// encryption is tried on a nearly empty volume. Otherwise the readiness check unlocks
			/// the volume, and a failure is returned as the only condition. Protection status and
			/// key placement are checked next, and the wrapped check and a write mount run only
			/// while no errors have been raised.
			/// </summary>
			public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
			{
				if (checkArgs == null)
				{
					throw new ArgumentNullException("checkArgs");
				}

				// Cached before TryToQuickEncrypt can run EncryptDriveSynchronous below, which
				// reads it.
				destinationCheckModeCached = checkArgs.CheckMode;

				DestinationCheckSection retVal;

				// Progress steps 1, 30 and 100 mark the start, the end of the wrapped check and
				// completion.
				UpdateProgressForPAN(1, lsUnlocking, checkArgs.CheckMode);


				// The test is bitwise: any mode with either flag set, such as Medium combined with
				// other flags, takes this path.
				if ((checkArgs.CheckMode & (DestinationCheckMode.Medium | DestinationCheckMode.PrepareAndUse)) > 0)
				{
					if (base.SupportsDestinationCheck)
					{
						retVal = base.DestinationCheck(checkArgs);
					}
					else
					{
						retVal = new DestinationCheckSection();
					}

					UpdateProgressForPAN(30, lsUnlocking, checkArgs.CheckMode);


					// Succeeds only on a nearly empty drive (see CanEncryptDriveQuickly). A skip
					// or failure adds no condition.
					if (TryToQuickEncrypt(checkArgs.Medium))
					{
						retVal.AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.BITLOCKER_QUICK_ENCRYPTION_SUCCESS, dest.DestinationPath, ""));
					}

					// Having the key on the same volume as the backup is UltraCritical in both
					// paths, because the key would travel with the data it unlocks.
					if (dest.IsExternalKeyStoredOnBackupDestination)
					{
						retVal.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BITLOCKER_CANNOT_STORE_KEY_ON_SAME_DESTINATION_AS_BACKUP, dest.ExternalUSBKeyDrivePath.LogicalPath, ""));
					}

					UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);

					return retVal;
				}

				bool mediumHasBeenPrepared, isMediumInserted, mediumIsCorrect, destinationExists;
				MediumId mediumId;
				string insertedMediumLabel;
				PortableMediumReadyCheck(checkArgs.Medium, out destinationExists, out isMediumInserted, out mediumHasBeenPrepared, out mediumIsCorrect, out mediumId, out insertedMediumLabel);

				retVal = new DestinationCheckSection();

				// Any non-SUCCESSFUL result ends the check before ProtectionStatus is read from a
				// volume that may still be locked.
				if (PortableMediumReadyCheckCondition != BackupConditionEnum.SUCCESSFUL)
				{
					retVal.AddCondition(new BackupCondition(PortableMediumReadyCheckSeverity, PortableMediumReadyCheckCondition, PortableMediumReadyCheckAdditionalInfo));
					return retVal;
				}

				var destinationPath = Path.FromString(dest.DestinationPath);
				var vol = new BitLockerVolume(destinationPath);

				// Every status other than ProtectionOn is reported as not fully encrypted.
				if (vol.ProtectionStatus != ProtectionStatus.ProtectionOn)
				{
					retVal.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BITLOCKER_NOT_FULLY_ENCRYPTED, destinationPath.LogicalPath, ""));
				}

				if (dest.IsExternalKeyStoredOnBackupDestination)
				{
					retVal.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BITLOCKER_CANNOT_STORE_KEY_ON_SAME_DESTINATION_AS_BACKUP, dest.ExternalUSBKeyDrivePath.LogicalPath, ""));
				}

				// Depends on the BackupReportStatus ordering, in which Errors and everything above
				// it count as failing.
				if (retVal.Status >= BackupReportStatus.Errors)
				{
					UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
					return retVal;
				}


				if (base.SupportsDestinationCheck)
				{
					// Reached only when the BitLocker checks raised no errors; from here the
					// wrapped result is the section that gets returned.
					retVal = base.DestinationCheck(checkArgs);
					if (retVal.Status == BackupReportStatus.Errors)
					{
						UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
						return retVal;
					}
				}
				else
				{
					// With no wrapped check, the status is set to None so the mount below still
					// runs.
					retVal.Status = BackupReportStatus.None;
				}

				if (retVal.Status < BackupReportStatus.Errors)
				{
					// The mount is for writing, and on failure DoMount adds its condition to this
					// section.
					var mountOptions = new MountOptions
					{
						WriteRequired = true,
						Report = retVal,
					};
					DoMount(mountOptions);
				}


				UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
				return retVal;
			}

			/// <summary>
			/// Returns at once when already mounted. The volume is unlocked before the wrapped
			/// mount, and an unlock failure returns an errored result without touching the reports.
			/// A failed wrapped mount adds COULD_NOT_MOUNT to each report. IsMounted records only
			/// success.
			/// </summary>
			protected override MountResult DoMount(MountOptions options)
			{
				if (IsMounted)
				{
					return MountResult.GetSuccessfulResult();
				}

				if (EnsureBitLockerVolumeIsAccessible("") == false)
				{
					EventLog.LogError(ErrorLevel.Error, "BitLockerDestination.DoMount", "D01", "Fail to ensure BitLocker drive is accessible.");
					return MountResult.GetErroredResult("Fail to ensure BitLocker drive is accessible.");
				}

				var retVal = base.DoMount(options);
				if (retVal.Success == false)
				{
					foreach (var report in options.Report)
					{
						report.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BITLOCKER_COULD_NOT_MOUNT, dest.DestinationPath, ""));
					}
				}

				IsMounted = retVal.Success;
				return retVal;
			}

			protected override UnmountResult DoUnmount(UnmountOptions options)
			{
				return base.DoUnmount(options);
			}

			public override void CleanupDestination()
			{
				// Unmounts, with deauthentication required, before any wrapped cleanup.
				var unmountOptions = new UnmountOptions { RequiresDeauthentication = true };
				DoUnmount(unmountOptions);
				if (base.SupportsCleanup)
				{
					base.CleanupDestination();
				}
			}

			/// <summary>
			/// Get mediaUsage under a wrapped destination
			/// </summary>
			/// <returns>MediaUsageSection</returns>
			public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
			{
				// Remembered so the finally block unmounts only what this call mounted; a caller
				// that had the volume mounted keeps it mounted.
				var initiallyMounted = IsMounted;

				var retVal = Destination.EngineCapabilities.InstantiateReportingMediaUsageSection();

				try
				{
					if (!IsMounted)
					{
						Mount();
					}

					// The section type depends on the engine's capabilities; imaging engines get
					// the WinImage form.
					if (retVal is WinImageMediaUsageSection)
					{
						var winImageMediaUsage = (WinImageMediaUsageSection)retVal;

						winImageMediaUsage.HasCompression = false; //Not allowed to compress because encrypted volume is specified.

						winImageMediaUsage.UseAllAvailableSpaceActive = dest.UseAllAvailableSpaceActive;
						// The machine name selects this machine's backup on the medium.
						winImageMediaUsage.ThisBackupSizeOnMedium = Helper_WinImage_GetBackupSizeOnMedium(dest.DestinationPath, System.Environment.MachineName);

						// With compression off, the backed-up volume size is taken as equal to the
						// size on the medium.
						winImageMediaUsage.VolumesBackedUpSize = winImageMediaUsage.ThisBackupSizeOnMedium;
						winImageMediaUsage.SetOldBackupsUsageFromVSS(dest.DestinationPath);
						Helper_AddMediaUsageContentForImaging(winImageMediaUsage, _backupVersions);
						Helper_WinImage_AddMediaAlmostFullConditionIfRequired(winImageMediaUsage);

						UpdateCommonMediaUsageData(winImageMediaUsage);

						retVal = winImageMediaUsage;
					}
					else
					{
						UpdateCommonMediaUsageData(retVal);

						// Outside imaging, a single content entry uses the medium's total usage
						// for both size arguments.
						retVal.AddContent(dest.DestinationPath, medium.DestinationUsage.Total, medium.DestinationUsage.Total);
					}
				}
				catch (Exception e)
				{
					// Errors are logged as minor, and the partly filled section is still returned.
					dest.LogError(ErrorLevel.Minor, "MU01", e.Message, e);
				}
				finally
				{
					try
					{
						if (!initiallyMounted)
						{
							Unmount();
						}
					}
					catch (Exception exception)
					{
						dest.LogError(ErrorLevel.Minor, "MU02", exception.Message, exception);
					}
				}

				return retVal;
			}

			/// <summary>
			/// Uses a fresh ProgressState, so no outside caller can cancel it or see its progress.
			/// It returns false without starting encryption when the drive is not nearly empty or
			/// the OS is older.
			/// </summary>
			private bool TryToQuickEncrypt(GenericMedium medium)
			{
				bool retVal = false;

				var destPath = Path.FromString(dest.DestinationPath);
				var vol = new BitLockerVolume(destPath);

				if (CanEncryptDriveQuickly(destPath))
				{
					retVal = EncryptDriveSynchronous(vol, GenerateFriendlyName(medium), new ProgressState());
				}

				return retVal;
			}


			/// <summary>
			/// The label and medium ID go in square brackets after a fixed prefix; for example,
			/// label "Mon" and ID "42" end the name with "[Mon] [42]".
			/// </summary>
			private string GenerateFriendlyName(string label, string mediumIDString)
			{
				string friendlyName = string.Format("PrineRex [{0}] [{1}]", label, mediumIDString);
				return friendlyName;
			}

			private string GenerateFriendlyName(GenericMedium medium)
			{
				// Media that are not portable get an empty friendly name.
				if (medium is PortableMedium == false)
				{
					return string.Empty;
				}

				var portableMedium = (PortableMedium)medium;
				return GenerateFriendlyName(portableMedium.Label, portableMedium.MediumId.ToString());
			}

			/// <summary>
			/// Extrapolates linearly from the ticks spent per percent. For example, 25% done after
			/// 10 minutes gives 24 seconds per percent; with 75% left, that is 30 minutes.
			/// </summary>
			private string EstimateCompletionTime(int percentage, DateTime startTime)
			{
				// Returning here avoids a division by zero.
				if (percentage == 0)
				{
					return lsAwaitingUpdate;
				}

				var elapsedTimeUntilNow = DateTimeEx.Now.Subtract(startTime);

				if (elapsedTimeUntilNow.Ticks < 1)
				{
					return lsAwaitingUpdate;
				}

				var averageTimeSpentPerOnePercent = elapsedTimeUntilNow.Ticks / percentage;

				// Integer division gives 0 when fewer ticks have passed than the percentage, which
				// would make the estimate zero.
				if (averageTimeSpentPerOnePercent == 0)
				{
					return lsAwaitingUpdate;
				}

				return WelmeVio.Text.TimeSpanFormatter.FormatTimeSpan(new TimeSpan((100 - percentage) * averageTimeSpentPerOnePercent));
			}

			/// <summary>
			/// Used in place of each key-drive condition when the stored passphrase cannot be
			/// decrypted, so the report names the password problem rather than the missing key.
			/// </summary>
			void SetPasswordUnableToBeReadError()
			{
				EventLog.LogError(ErrorLevel.Error, "BitLockerDestination", "E04", LocalizedEnums.ToString(BackupConditionEnum.NO_VALID_PASSWORD_CONFIGURATION_FOR_JOB));
				PortableMediumReadyCheckSeverity = BackupConditionSeverity.UltraCritical;
				PortableMediumReadyCheckCondition = BackupConditionEnum.NO_VALID_PASSWORD_CONFIGURATION_FOR_JOB;
				PortableMediumReadyCheckAdditionalInfo = string.Empty;
			}

			/// <summary>
			/// Tries the passphrase first and then the external key files. Returns true when the
			/// volume is unlocked or ends up unlocked; otherwise it returns false after setting the
			/// three result properties. Each failure logs its own code: E01, E02, E03 or P02.
			/// </summary>
			private bool EnsureBitLockerVolumeIsAccessible(string label)
			{
				var bitLockerVolume = new BitLockerVolume(Path.FromString(dest.DestinationPath));
				var isEncryptionPasswordUnableToBeRead = false;

				if (bitLockerVolume.LockStatus == LockStatus.Locked)
				{
					// Passphrase failures are logged and swallowed so the key-file route can still
					// be tried.
					try
					{
						isEncryptionPasswordUnableToBeRead = dest.IsEncryptionPasswordUnableToBeRead;
						if (isEncryptionPasswordUnableToBeRead == false)
						{
							bitLockerVolume.UnlockWithPassphrase(dest.EncryptionPassword);
						}
					}	
					catch (Exception ex)
					{
						EventLog.LogError(ErrorLevel.Error, "BitLockerDestination", "E00", "Failure to unlock volume '{0}' with BitLocker passphrase.".FormatWith(dest.ExternalUSBKeyDrivePath.LogicalPath), ex);
					}
				}

				// Re-read because the passphrase attempt may have unlocked the volume.
				if (bitLockerVolume.LockStatus == LockStatus.Locked)
				{
					if (System.IO.Directory.Exists(dest.ExternalUSBKeyDrivePath.LogicalPath) == false)
					{
						EventLog.LogError(ErrorLevel.Error, "BitLockerDestination", "E01", "BitLocker key drive not found - " + dest.ExternalUSBKeyDrivePath.LogicalPath);
					
						if (isEncryptionPasswordUnableToBeRead)
						{
							SetPasswordUnableToBeReadError();
							return false;
						}
					
						PortableMediumReadyCheckSeverity = BackupConditionSeverity.UltraCritical;
						PortableMediumReadyCheckCondition = BackupConditionEnum.BITLOCKER_USB_KEY_NOT_FOUND;
						PortableMediumReadyCheckAdditionalInfo = dest.ExternalUSBKeyDrivePath.LogicalPath;
						return false;
					}

					// Here the key drive exists but the key folder on it does not.
					if (System.IO.Directory.Exists(dest.ExternalKeyFolderFullPath.LogicalPath) == false)
					{
						EventLog.LogError(ErrorLevel.Error, "BitLockerDestination", "E02", "BitLocker key folder not found - " + dest.ExternalKeyFolderFullPath.LogicalPath);
					
						if (isEncryptionPasswordUnableToBeRead)
						{
							SetPasswordUnableToBeReadError();
							return false;
						}
					
						PortableMediumReadyCheckSeverity = BackupConditionSeverity.UltraCritical;
						PortableMediumReadyCheckCondition = BackupConditionEnum.BITLOCKER_USB_KEY_FOLDER_NOT_FOUND;
						PortableMediumReadyCheckAdditionalInfo = dest.ExternalUSBKeyDrivePath.LogicalPath;
						return false;
					}


					Path externalKeyPath = Path.Empty;
					try
					{
						// Passing true leaves the volume unlocked once a working key is found.
						externalKeyPath = LookForExternalKey(dest.ExternalKeyFolderFullPath, bitLockerVolume, true);
					}
					catch (Exception ex)
					{
						EventLog.LogError(ErrorLevel.Error, "BitLockerDestination", "E03", "Error unlocking BitLocker drive", ex);
					
						if (isEncryptionPasswordUnableToBeRead)
						{
							SetPasswordUnableToBeReadError();
							return false;
						}

						PortableMediumReadyCheckSeverity = BackupConditionSeverity.UltraCritical;
						PortableMediumReadyCheckCondition = BackupConditionEnum.BITLOCKER_UNLOCK_ERROR;
						PortableMediumReadyCheckAdditionalInfo = ex.Message;
						return false;
					}

					// An empty result means the folder held no .BEK files, since a file that fails
					// to unlock makes LookForExternalKey throw.
					if (externalKeyPath.IsEmpty)
					{
						EventLog.LogError(ErrorLevel.Error, "BitLockerDestination",
						                  "P02",
						                  string.Format("Unable to locate any external key to unlock medium labelled '{0}'",
						                                string.IsNullOrWhiteSpace(label) ? "Not available" : label));
						if (isEncryptionPasswordUnableToBeRead)
						{
							SetPasswordUnableToBeReadError();
							return false;
						}
						

						PortableMediumReadyCheckSeverity = BackupConditionSeverity.UltraCritical;
						PortableMediumReadyCheckCondition = BackupConditionEnum.BITLOCKER_KEY_NOT_FOUND;
						PortableMediumReadyCheckAdditionalInfo = dest.ExternalUSBKeyDrivePath.LogicalPath;
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Tries each *.BEK file under the folder as an external key and returns the first that
			/// unlocks. With tryToUnlock false, the volume is locked again and lock errors are
			/// ignored, so only the key is tested. If every file fails, the last exception is
			/// logged and rethrown; with no files, Path.Empty is returned.
			/// </summary>
			private Path LookForExternalKey(Path directoryToLookForKey, BitLockerVolume vol, bool tryToUnlock)
			{
				var filter = new FilePathFilterWildcard("*.BEK");
				WelmeVio.Traverser.Traverser traverser = new FilesystemTraverser(directoryToLookForKey);
				traverser = new FilterTraverser(filter, traverser);


				Exception possibleException = null;
				foreach (var externalKeyFilePath in traverser.GetAllFiles())
				{
					try
					{
						vol.UnlockWithExternalKeyFile(externalKeyFilePath);
						try
						{
							if (!tryToUnlock)
							{
								vol.Lock(true);
							}
						}
						catch(Exception)
						{
						}
						return externalKeyFilePath;
					}
					catch (Exception possibleException2)
					{
						possibleException = possibleException2;
					}
				}

				if (possibleException != null)
				{
					EventLog.LogError(ErrorLevel.Error, "BitLockerDestination", "L02", "Error unlocking BitLocker volume - " + possibleException.Message);
					throw possibleException;
				}

				return Path.Empty;
			}

			/// <summary>
			/// Only newer server OS versions qualify, and only when used space is under 0.05% of
			/// capacity, or under 1% and under 500 MiB. For example, 400 MB used on 1 TB gives
			/// 0.0004 and qualifies. 600 MB on 100 GB gives 0.006 but exceeds 500 MiB, so it does
			/// not. When the disk statistics cannot be read, the result is false and nothing is
			/// logged.
			/// </summary>
			private bool CanEncryptDriveQuickly(Path destPath)
			{
				if (WindowsInfo.Instance.IsServerPost2008R2 == false) return false; //Windows server 2008R2 (6.1)) unsupported;

				var retVal = false;

				ulong freeBytesAvailable, totalNumberOfBytes, usedSpace;
				if (Drive.GetDiskStatistics(destPath.LogicalPath, out totalNumberOfBytes, out freeBytesAvailable, out usedSpace))
				{

					if (totalNumberOfBytes > 0)
					{
						var fraction = (double)usedSpace / (double)totalNumberOfBytes;
						if (fraction < 0.0005 || (fraction < 0.01 && usedSpace < 500 * 1024 * 1024))
						{
							retVal = true;
						}

					}
					EventLog.LogDebug("BitLockerDestination", $"Can quickly encrypt BitLocker = {retVal}, total = {totalNumberOfBytes}, free = {freeBytesAvailable}, used space = {usedSpace}");
				}

				return retVal;
			}

			/// <summary>
			/// Starts encryption with the passphrase and key folder, then polls the status once a
			/// second. The result is true only when the status reaches FullyEncrypted. If the first
			/// status read is neither in progress nor fully encrypted, the loop ends after one pass
			/// and returns false.
			/// </summary>
			private bool EncryptDriveSynchronous(BitLockerVolume bitLockerVolume, string friendlyName, ProgressState progressState)
			{
				if (progressState != null)
				{
					progressState.MaxProgress = 100;
				}

				uint percentComplete = 0;
				ConversionStatus currentStatus = ConversionStatus.Unknown;

				var startTime = DateTimeEx.Now;

				

				bitLockerVolume.StartEncryptAsynchronous(dest.EncryptionPassword, dest.ExternalKeyFolderFullPath, friendlyName);

				int previousPercentage = 0;
				var eta = BitLockerDestination.lsAwaitingUpdate;
				do
				{
					currentStatus = bitLockerVolume.GetConversionStatus(out percentComplete);

					if (progressState != null)
					{
						// A cancel pauses encryption and is acknowledged only if the status reads
						// paused a second later; otherwise polling continues and the pause is
						// requested again on the next pass.
						if (progressState.Cancelled)
						{
							bitLockerVolume.PauseEncryption();
							System.Threading.Thread.Sleep(1000);
							
							if (bitLockerVolume.GetConversionStatus(out percentComplete) == ConversionStatus.EncryptionPaused)
							{
								progressState.CancelAcknowledged = true;
								break;
							}
						}
						progressState.Progress = (int)percentComplete;

						// The estimate is recomputed only when the percentage changes, so the
						// message stays steady between updates.
						if (progressState.Progress != previousPercentage)
						{
							eta = EstimateCompletionTime(progressState.Progress, startTime);
						}

						var message = string.Format(lsProgressMessage, progressState.Progress, eta);
						progressState.Message = message;

						// In PrepareAndUse mode, every poll also saves the progress through
						// DestinationAnalyser.
						if ((destinationCheckModeCached & DestinationCheckMode.PrepareAndUse) > 0)
						{
							var analyser = DestinationAnalyser.CreateFromSettings();
							analyser.Progress = progressState;
							analyser.SaveToFile();
						}
					}
					previousPercentage = (int)percentComplete;

					if (currentStatus == ConversionStatus.FullyEncrypted)
					{
						break;
					}
					
					System.Threading.Thread.Sleep(1000);
				} while (currentStatus == ConversionStatus.EncryptionInProgress);

				return currentStatus == ConversionStatus.FullyEncrypted;
			}

			/// <summary>
			/// Capacity and used space are read from the drive at the destination path, and the
			/// status is reset to None.
			/// </summary>
			private void UpdateCommonMediaUsageData(MediaUsageSection report)
			{
				report.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
				report.Header = string.Format(lsMediaUsageTitleFormat, dest.DestinationPath);
				report.Capacity = Drive.GetDiskTotalSpace(dest.DestinationPath);
				report.Used = Drive.GetDiskUsedSpace(dest.DestinationPath);

				report.Status = BackupReportStatus.None;
			}

			public string[] BackupVersions
			{
				// Write-only; MediaUsage reads the stored array.
				set { _backupVersions = value; }
			}
		}

		/// <summary>
		/// Localized strings are loaded by the static constructor below and used by the actions
		/// class for progress, messages and report headers.
		/// </summary>
		[Globalization.LocalizedSetting] protected static string lsUnlocking = "Unlocking BitLocker drive...";
		[Globalization.LocalizedSetting] protected static string lsEncrypting = "Encrypting BitLocker drive...";

		[Globalization.LocalizedSetting] static string lsName = "BitLocker volume";
		[Globalization.LocalizedSetting] static string lsDescriptionLong = "BitLocker volume with external key and password";
		[Globalization.LocalizedSetting] static string lsDescriptionShort = "BitLocker volume";


		[Globalization.LocalizedSetting]
		[Globalization.LocalizedSettingVerification(1)]
		static string lsMediaUsageTitleFormat = "Contents of the BitLocker volume on {0}";
		/// <summary>
		/// {0} is the percent done and {1} the estimate from EstimateCompletionTime.
		/// </summary>
		[Globalization.LocalizedSetting]
		[Globalization.LocalizedSettingVerification(2)]
		static string lsProgressMessage = "{0}% encrypted. Estimated time to completion: {1}";
		[Globalization.LocalizedSetting] static string lsAwaitingUpdate = "awaiting update (this may take several minutes)";

		static BitLockerDestination()
		{
			LocalizedSettings.Load(typeof(BitLockerDestination));
		}
		
		[Setting]
		string externalUSBKeyDrivePath = string.Empty;
		[Setting]
		bool ejectExternalUSBKey = true;

		/// <summary>
		/// The name of the key folder; ExternalKeyFolderFullPath adds it to the key drive path.
		/// </summary>
		readonly string BitLockerKeyFolder = "BABitLockerKeys";

		/// <summary>
		/// Throws ArgumentNullException when howToTestOptions is null.
		/// </summary>
		public BitLockerDestination(BackupDestination wrappedDestination, IHowExecuteOptions howToTestOptions)
			: base(wrappedDestination)
		{
			HowToTestOptions = howToTestOptions;
			if (HowToTestOptions == null) throw new ArgumentNullException("howToTestOptions");
		}

		/// <summary>
		/// After deserialization, InitializeWrapped migrates the legacy settings and creates the
		/// actions.
		/// </summary>
		public BitLockerDestination(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}


		/// <summary>
		/// A legacy container name; InitializeWrapped copies it into _rsaKeyContainerName when
		/// present.
		/// </summary>
		[ObsoleteEncryptedHiddenSetting] string _rsaPasswordContainerName;

		/// <summary>
		/// Obsolete password fields, cleared on deserialization.
		/// </summary>
		[ObsoleteSetting] private string password;
		[ObsoleteSetting] private byte[] passwordHash;
		[ObsoleteSetting] private byte[] hashSalt;

		/// <summary>
		/// The key container whose RSA key encrypts the stored password.
		/// </summary>
		[Setting] string _rsaKeyContainerName = RSACryptoServiceHelper.GetNewContainerName();
		/// <summary>
		/// The passphrase as RSA ciphertext; an empty string means no password is set.
		/// </summary>
		[EncryptedHiddenSetting] string _encryptedPassword = string.Empty;
		/// <summary>
		/// Not persisted; rebuilt from _rsaKeyContainerName on first use.
		/// </summary>
		[NonSetting] [NonSerialized] System.Security.Cryptography.RSACryptoServiceProvider _rsaKeyContainer;

		System.Security.Cryptography.RSACryptoServiceProvider RsaKeyContainer
		{
			// Created once per instance and shared by encryption, decryption and the readability
			// check.
			get { return _rsaKeyContainer ?? (_rsaKeyContainer = RSACryptoServiceHelper.CreateServiceProvider(_rsaKeyContainerName)); }
		}

		#region ISupportsEncryption Members

		/// <summary>
		/// The BitLocker passphrase, held only as RSA-encrypted text.
		/// </summary>
		public string EncryptionPassword
		{
			// Decrypts on every read; an empty store yields an empty string.
			get { return IsEncryptionPasswordEmpty ? string.Empty : RSACryptoServiceHelper.Decrypt(RsaKeyContainer, _encryptedPassword); }
		}

		public string EncryptionPasswordOrEmpty
		{
			// Returns an empty string instead of trying to decrypt a password this container's key
			// cannot read.
			get { return IsEncryptionPasswordUnableToBeRead ? string.Empty : EncryptionPassword; }
		}

		public void SetEncryptionPassword(string password)
		{
			// A null or empty password clears the stored value.
			_encryptedPassword = string.IsNullOrEmpty(password) ? string.Empty : RSACryptoServiceHelper.Encrypt(RsaKeyContainer, password);
		}

		public bool IsEncryptionPasswordEmpty
		{
			get { return string.IsNullOrEmpty(_encryptedPassword); }
		}

		/// <summary>
		/// A stored password this machine's key cannot decrypt (the settings came from elsewhere).
		/// </summary>
		public bool IsEncryptionPasswordUnableToBeRead
		{
			// An empty store never counts as unreadable.
			get { return !IsEncryptionPasswordEmpty && RSACryptoServiceHelper.IsTextUnableToBeDecrypted(RsaKeyContainer, _encryptedPassword); }
		}

		string IBackupDestinationWithPassword.Password
		{
			get { return EncryptionPassword; }
			set { SetEncryptionPassword(value); }
		}

		public void Assign(ISupportsEncryption other)
		{
			// The other destination's password is decrypted and then encrypted again with this
			// instance's key container.
			SetEncryptionPassword(other.EncryptionPassword);
		}

		#endregion ISupportsEncryption Members

		/// <summary>
		/// On deserialization, clears the obsolete password fields and adopts the legacy container
		/// name, so passwords encrypted under it can still be decrypted. A new actions object is
		/// created in every case.
		/// </summary>
		protected override void InitializeWrapped(bool deserializing)
		{
			if (deserializing)
			{
				password = "";
				passwordHash = null;
				hashSalt = null;

				if (_rsaPasswordContainerName != null)
				{
					_rsaKeyContainerName = _rsaPasswordContainerName;
				}
			}
			myActions = new CActions(this);
		}


		/// <summary>
		/// Adds the BitLocker options control, created with false, to the wizard frame. A base
		/// frame that is not a flow container is wrapped, with the options control, in a new
		/// auto-sizing one.
		/// </summary>
		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
			var frame = base.UIGetWizardControl(options);
			var hiddenFrame = new BitLockerOptionsControl(this, false);


			if (frame is FlowSettingContainer)
			{
				((FlowSettingContainer)frame).Add(hiddenFrame);
				return frame;
			}
			else
			{
				var newFrame = new FlowSettingContainer();
				newFrame.Add(frame, hiddenFrame);
				newFrame.AllowAutoResize = true;
				newFrame.AutoSize = true;
				return newFrame;
			}
		}

		/// <summary>
		/// Returns the base controls plus the BitLocker options control, created with true, shown
		/// expandable with help hidden and at lower priority.
		/// </summary>
		protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
			var controls = new List<ExpandableSettingControl>();

			controls.AddRange(base.UIGetDestinationControls(options));

			var hiddenFrame = new BitLockerOptionsControl(this, true);

			var sc = hiddenFrame.ToExpandableControl("");
			sc.HelpVisible = false;
			sc.PositionPriority = PositionPriority.Lower;

			controls.Add(sc);

			return controls.ToArray();
		}

		public BackupDestinations.IBootableDestination BootableDestination
		{
			get { return null; }
		}

		public override string UI_Name
		{
			// For example, a base name of "USB drive" gives "BitLocker volume (USB drive)".
			get { return decorateString(lsName, base.UI_Name); }
		}

		public override string UI_DescriptionLong
		{
			get { return decorateString(lsDescriptionLong, base.UI_DescriptionLong); }
		}

		public override string UI_DescriptionShort
		{
			get { return decorateString(lsDescriptionShort, base.UI_DescriptionShort); }
		}

		/// <summary>
		/// Throws ApplicationException when the inner destination is not a BackupDestination. Only
		/// the inner destination and the test options carry over; the key drive and password start
		/// from their defaults.
		/// </summary>
		public override IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination)
		{
			var backupDestination = innerDestination as BackupDestinations.BackupDestination;
			if (!(innerDestination is BackupDestinations.BackupDestination))
			{
				throw new ApplicationException("BitLockerDestination.WithInnerDestination: innerDestination is not a BackupDestination");
			}

			var newInstance = new BitLockerDestination(backupDestination, base.HowToTestOptions);
			newInstance.myActions = new CActions(newInstance);
			return newInstance;
		}

		#region Properties

		/// <summary>
		/// Get the path to the volume containing the external USB key
		/// </summary>
		public Path ExternalUSBKeyDrivePath
		{
			// Stored as the logical path string, so an empty setting gives a path built from an
			// empty string.
			get { return Path.FromString(externalUSBKeyDrivePath); }
			set { externalUSBKeyDrivePath = value.LogicalPath; }
		}

		public bool EjectExternalUSBKey
		{
			get { return ejectExternalUSBKey; }
			set { ejectExternalUSBKey = value; }
		}

		public Path ExternalKeyFolderFullPath
		{
			// For example, key drive "F:\" gives "F:\BABitLockerKeys".
			get { return ExternalUSBKeyDrivePath.Construct(new Path.Component(BitLockerKeyFolder)); }
		}

		public bool IsExternalKeyStoredOnBackupDestination
		{
			// Compares volume roots; for example, destination "E:\Backups" and key drive "E:\"
			// match.
			get { return Path.FromString(DestinationPath).VolumeRoot == ExternalUSBKeyDrivePath.VolumeRoot; }
		}

		#endregion

		private static string decorateString(string name, string baseName)
		{
			return name + " (" + baseName + ")";
		}

		public override string ConcurrencyPath
		{
			get { return wrappedDestination.ConcurrencyPath; }
		}

		public bool IsEncryptionEnabled
		{
			get { return true; }
		}


		#region IBackupDestinationWithDestinationPath and IBackupDestinationForFileCatalogues Members

		/// <summary>
		/// The setter does nothing because the wrapped destination owns the path. When the wrapped
		/// destination has no path, every BitLockerVolume here is built from an empty string.
		/// </summary>
		public string DestinationPath
		{
			get
			{
				var wrapped = wrappedDestination as IBackupDestinationWithDestinationPath;
				     if (wrapped != null) return wrapped.DestinationPath;
				     return string.Empty;
			}

			set
			{
			}
		}

		public string DisplayPath
		{
			get
			{
				var wrapped = wrappedDestination as IBackupDestinationWithDestinationPath;
				     if (wrapped != null) return wrapped.DisplayPath;
				     return string.Empty;
			}
		}

		public bool SupportsFilesAndFoldersSelections
		{
			get { return true; }
		}

		#endregion

		#region IBackupDestinationForImaging

		/// <summary>
		/// Reports false, and ignores writes, when the wrapped destination does not support
		/// imaging.
		/// </summary>
		public bool UseAllAvailableSpaceActive
		{
			get
			{
				var wrapped = wrappedDestination as IBackupDestinationForImaging;
				     if (wrapped != null) return wrapped.UseAllAvailableSpaceActive;
				     return false;
			}

			set
			{
				var wrapped = wrappedDestination as IBackupDestinationForImaging;
				     if (wrapped != null) wrapped.UseAllAvailableSpaceActive = value;
			}
		}


		#endregion
	}
}
