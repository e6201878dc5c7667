using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Portable.Tape;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// A tape drive the engine writes to directly (\\.\tapeN), with no media manager between: the
	/// drive chosen by name and device number, whether backups are appended to the tape, and the
	/// actions on the drive (eject, retension, destination check).
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Storage)]
	public class DirectTapeDrive : PortableDestination, IBackupDestinationForFileCatalogues
	{
		/// <summary>
		/// Whether a backup is written after those already on the tape.
		/// </summary>
		public enum TapeAppendMode
		{
			NoAppendToTape,
			AllowAppendToTape
		}

		[LocalizedSetting]
		static string lsName = "Tape drive";

		[LocalizedSetting]
		static string lsDescriptionLong = "Tape drive attached to this computer";

		[LocalizedSetting]
		static string lsDescriptionShort = "Tape drive";

		[LocalizedSetting]
		static string lsOptionsTitle = "Tape drive options";

		[LocalizedSetting, LocalizedSettingVerification(2, new string[] { })]
		static string lsDestinationCheckDescription = "Tape drive {0} ({1})";

		static DirectTapeDrive()
		{
			StaticSettings.Load(typeof(DirectTapeDrive));
		}

		/// <summary> The drive's name as the device list shows it </summary>
		[Setting]
		public string DriveName = string.Empty;

		/// <summary> The drive's device name, e.g. \\.\tape0 </summary>
		[Setting]
		public string SymbolicName = string.Empty;

		/// <summary> True where the drive's own block size is used </summary>
		[Setting]
		public bool AutoDetectBlockSize = true;

		[Setting]
		public TapeAppendMode AppendMode = TapeAppendMode.NoAppendToTape;

		/// <summary> Backups are appended while less than this part of the tape is used </summary>
		[Setting]
		public int AppendResetThresholdInPercentage = 50;

		/// <summary> The next backup in append mode starts from the beginning of the tape </summary>
		[Setting]
		public bool RewindInNextBackupIfAppend = true;

		/// <summary> The tape is retensioned (wound to its end and back) before the backup </summary>
		[Setting]
		public bool Retension = false;

		/// <summary>
		/// Writes the drive's device name and what it reports of the tape in it (size, room left,
		/// block size, partitions, write protection), for the support files.
		/// </summary>
		public void ReportDriveCapabilities(System.IO.TextWriter writer)
		{
			writer.WriteLine("Drive: {0} ({1})", DriveName, SymbolicName);
			using (global::WelmeVio.Tape.Tape tape = new global::WelmeVio.Tape.Tape(SymbolicName))
			{
				tape.Open();
				global::WelmeVio.Tape.TapeParameters parameters = tape.GetMediaParameters();
				writer.WriteLine("Capacity: {0}", parameters.Capacity);
				writer.WriteLine("Remaining: {0}", parameters.Remaining);
				writer.WriteLine("Block size: {0}", parameters.BlockSize);
				writer.WriteLine("Partitions: {0}", parameters.PartitionCount);
				writer.WriteLine("Write protected: {0}", parameters.WriteProtected != 0);
			}
		}

		public DirectTapeDrive(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{
		}

		public DirectTapeDrive(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// True while no drive has been chosen.
		/// </summary>
		public bool IsBlank
		{
			get { return string.IsNullOrEmpty(DriveName) && string.IsNullOrEmpty(SymbolicName); }
		}

		public bool TapeAppendEnabled
		{
			get { return AppendMode > TapeAppendMode.NoAppendToTape; }
		}

		/// <summary>
		/// True where an appending backup starts the tape afresh because the tape in the drive is
		/// used up to the threshold (or its use cannot be read).
		/// </summary>
		public bool TapeWillBeReset
		{
			get
			{
				try
				{
					using (global::WelmeVio.Tape.Tape tape = new global::WelmeVio.Tape.Tape(SymbolicName))
					{
						tape.Open();
						return tape.UsedSpacePercentage >= AppendResetThresholdInPercentage;
					}
				}
				catch (Exception)
				{
					return true;
				}
			}
		}

		public override DestinationType DestinationType
		{
			get { return DestinationType.DirectTapeDrive; }
		}

		public override string UI_Name { get { return lsName; } }
		public override string UI_DescriptionLong { get { return lsDescriptionLong; } }
		public override string UI_DescriptionShort { get { return lsDescriptionShort; } }

		public override string UI_BackupLocation
		{
			get { return DriveName; }
		}

		public override string ConcurrencyPath
		{
			get { return SymbolicName; }
		}

		public override GenericMedium CreateTestGenericMedium()
		{
			return new Tape("TEST");
		}

		public override BackupScheme[] GetBackupSchemes()
		{
			if (engineCapabilities.SupportsIncrementalBackup)
			{
				return new BackupScheme[]
				{
					new TapeBasic(engineCapabilities),
					new TapeIntermediate(engineCapabilities),
					new TapeProfessional(engineCapabilities),
					new TapeGFS(engineCapabilities),
					new TapeNWeekDaily(engineCapabilities),
					new TapeDailyNWeekly(engineCapabilities),
					new TapeDailyBackupWeeklyRotating(engineCapabilities),
					new TapeFileBasedCustomDailyScheme(engineCapabilities),
					new TapeManualScheme(engineCapabilities)
				};
			}
			return new BackupScheme[]
			{
				new TapeBasic(engineCapabilities),
				new TapeIntermediate(engineCapabilities),
				new TapeProfessional(engineCapabilities),
				new TapeGFS(engineCapabilities),
				new TapeNWeekDaily(engineCapabilities),
				new TapeDailyNWeekly(engineCapabilities),
				new TapeDailyBackupWeeklyRotating(engineCapabilities),
				new TapeMonthBasedArchive(engineCapabilities),
				new TapeManualScheme(engineCapabilities)
			};
		}

		protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
			return new ExpandableSettingControl[] { ExpandableSettingControl.Create(new DirectTapeOptionsControl(this), lsOptionsTitle, true, PositionPriority.Normal, null) };
		}

		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
			return new DirectTapeOptionsControl(this);
		}

		protected override void Initialize(bool deserializing)
		{
			base.Initialize(deserializing);
			myActions = new CActions(this);
		}

		/// <summary>
		/// The actions on the tape drive.
		/// </summary>
		[Serializable]
		public class CActions : DestinationActions
		{
			DirectTapeDrive dest;

			public CActions(DirectTapeDrive dest)
				: base(dest)
			{
				this.dest = dest;
			}

			public override bool SupportsEject
			{
				get { return true; }
			}

			/// <summary>
			/// Unloads the tape; false where the drive cannot be reached.
			/// </summary>
			public override bool Eject(GenericMedium medium)
			{
				return Run(tape => tape.Unload());
			}

			/// <summary>
			/// Retensions the tape in the drive; false where that fails.
			/// </summary>
			public bool Retension()
			{
				return Run(tape => tape.Retension());
			}

			/// <summary>
			/// The name a tape gets when a backup starts it afresh: the drive's name and the time.
			/// </summary>
			public string NewTapeName
			{
				get { return string.Format("{0} {1:yyyy-MM-dd HH.mm}", dest.DriveName, DateTimeEx.Now); }
			}

			/// <summary>
			/// Writes the backup's header (tape name, description, drive) as a tape file of its own,
			/// the way the zip engine writes its files and TapeUtil reads them back (data blocks,
			/// descriptor block, filemark): from the start of the tape where rewind is set, else
			/// after the data on it where moveToEndOfData is set, else where the tape stands. A
			/// failure is thrown where throwOnError is set, else logged and false returned.
			/// </summary>
			public bool WriteMTFHeader(bool rewind, bool moveToEndOfData, bool throwOnError, string tapeName, string description)
			{
				try
				{
					using (global::WelmeVio.Tape.Tape tape = new global::WelmeVio.Tape.Tape(dest.SymbolicName))
					{
						tape.Open();
						if (rewind)
							tape.Rewind();
						else if (moveToEndOfData)
							tape.MoveToTheEndOfDataset();
						byte[] header = System.Text.Encoding.UTF8.GetBytes(string.Format("Tape: {0}\r\nDescription: {1}\r\nDrive: {2} ({3})\r\n", tapeName, description, dest.DriveName, dest.SymbolicName));
						using (global::WelmeVio.Tape.TapeStreamWriteAuto stream = new global::WelmeVio.Tape.TapeStreamWriteAuto(tape, new global::WelmeVio.Tape.DBlockTapeFile { FullPath = "MTFHeader.txt" }))
							stream.Write(header, 0, header.Length);
					}
					return true;
				}
				catch (Exception e) when (!throwOnError)
				{
					LogEvent(WelmeVio.Logging.EventLevel.Warning, string.Format("Tape drive {0}: cannot write the tape header: {1}", dest.SymbolicName, e.Message));
					return false;
				}
			}

			public override bool SupportsDestinationCheck
			{
				get { return true; }
			}

			public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
			{
				if (checkArgs == null) throw new ArgumentNullException("checkArgs");

				UpdateProgressForPAN(20, lsCheckingDestination, checkArgs.CheckMode);

				DestinationCheckSection section = new DestinationCheckSection();
				section.Status = BackupReportStatus.Success;
				string description = string.Format(lsDestinationCheckDescription, dest.DriveName, dest.SymbolicName);

				using (global::WelmeVio.Tape.Tape tape = new global::WelmeVio.Tape.Tape(dest.SymbolicName))
				{
					try
					{
						tape.Open();
					}
					catch (Exception e)
					{
						section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TAPE_CANNOT_FIND_DRIVE, e.Message, this.Category));
					}
					if (tape.IsOpen)
					{
						try
						{
							tape.GetMediaParameters();
						}
						catch (Exception e)
						{
							section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TAPE_NO_TAPE_IN_DRIVE, e.Message, this.Category));
						}
					}
				}

				if (section.Status >= BackupReportStatus.MinorWarnings)
				{
					section.AddUnsuccessful(description);
				}
				else
				{
					section.AddSuccessful(description);
				}

				UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
				return section;
			}

			private bool Run(Action<global::WelmeVio.Tape.Tape> action)
			{
				try
				{
					using (global::WelmeVio.Tape.Tape tape = new global::WelmeVio.Tape.Tape(dest.SymbolicName))
					{
						tape.Open();
						action(tape);
						return true;
					}
				}
				catch (Exception e)
				{
					LogEvent(WelmeVio.Logging.EventLevel.Warning, string.Format("Tape drive {0}: {1}", dest.SymbolicName, e.Message));
					return false;
				}
			}
		}
	}
}
