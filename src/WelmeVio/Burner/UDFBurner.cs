/*
 * Burns a folder, a single file or a list of files to optical media as a UDF image through the
 * SolteLin device and data-disc objects. Burn runs its steps in a fixed order: read disc
 * statistics, choose append or overwrite, erase if needed, build the layout and check its size
 * against free space, pick a write speed, then write through the data disc or through MagicBurner.
 * The image size in bytesToBurn and the writeStarted flag are shared with the status and progress
 * handlers, which turn library events into the base class's notifications.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using SolteLin.Burner;

namespace WelmeVio.Burner
{
	/// <summary>
	/// The component used to produce the UDF file system on writable media
	/// </summary>
	public enum BurnComponentType
	{
		/// <summary>
		/// PrimoBurner (64-bit) component or MagicBurner component (32-bit OS) 
		/// </summary>
		PrimoBurner,

		/// <summary>
		/// MagicBurner component ONLY.
		/// </summary>
		MagicBurner
	}

	[Serializable]
	public class UDFBurner : BurnerBase
	{
		#region fields
		/// <summary>
		/// Decides the writing path together with OS bitness: MagicBurner writes only when this is
		/// MagicBurner and the OS is not 64-bit, and every other case writes through the SolteLin
		/// data disc.
		/// </summary>
		public BurnComponentType BurnComponent = BurnComponentType.PrimoBurner;
		/// <summary>
		/// Burn changes this from Append to Overwrite when the disc has no complete track, and that
		/// change stays in place for later burns with the same instance.
		/// </summary>
		public BurnMode Mode = BurnMode.Overwrite;
		/// <summary>
		/// When set, Burn tries to turn on the library trace log at this path; a failure to enable
		/// it is ignored, and tracing is turned off in Burn's finally block.
		/// </summary>
		public string DebugLogFile = null;
		
	
		[LocalizedSetting]
		static string lsBuildImageHeaderStatusMessage = "Building image header...";
		[LocalizedSetting]
		static string lsWritingImageHeaderStatusMessage = "Writing image header...";
		[LocalizedSetting]
		static string lsCachingNetworkFilesStatusMessage = "Caching network files...";
		[LocalizedSetting]
		static string lsCachingCdromFilesStatusMessage = "Caching CDROM files...";
		[LocalizedSetting]
		static string lsWritingStatusMessage = "Writing...";
		[LocalizedSetting]
		static string lsUnknownStatusMessage = "Unknown status...";
		[LocalizedSetting]
		static string lsWritingLeadOutStatusMessage = "Writing lead-out and flushing cache...";
		[LocalizedSetting]
		static string lsInitializingStatusMessage = "Initializing and writing lead-in...";
		[LocalizedSetting]
		static string lsCachingSmallFilesStatusMessage = "Caching small files...";
		[LocalizedSetting]
		static string lsWritingImageStatusMessage = "Writing image...";

		[LocalizedSetting, LocalizedSettingVerification( 2 )]
		static string lsSupportedSpeedFormat = "{0}kb/s (x{1})  ";
		[LocalizedSetting, LocalizedSettingVerification( 2 )]
		static string lsMediaInserted = "Media inserted in drive: {0} ({1})";
		[LocalizedSetting]
		static string lsMediaBlank = "blank disc";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsMediaData = "contains {0:0.00} Mb of data";
		[LocalizedSetting, LocalizedSettingVerification( 2 )]
		static string lsSpaceOnDisc = "Disc capacity: {0:0.00} Mb / Space free on disc: {1:0.00} Mb";
		[LocalizedSetting]
		static string lsAppendToNothing = "The disc is blank - switching over to overwrite mode.";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsAppending = "Appending to disc - imported existing {0} track(s)";
		[LocalizedSetting]
		static string lsOverwriting = "Overwriting disc.";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsSpaceRequired = "Space required for burn: {0:0.00} Mb.";
		[LocalizedSetting]
		static string lsNotEnoughSpace = "There is not enough space on the disc. Aborting burn.";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsSupportedSpeeds = "Supported write speeds: {0}";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsSetSpeed = "Setting write speed to {0} kb/sec";
		[LocalizedSetting]
		static string lsErasing = "Erasing disc.";
		[LocalizedSetting]
		static string lsEraseSuccessful = "Erase successful.";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]		
		static string lsEraseFailed = "Erase failed  - {0}";
		[LocalizedSetting]
		static string lsBurnResultSuccess = "The burn operation succeeded.";
		[LocalizedSetting]
		static string lsBurnResultFailure = "The burn operation failed.";
		[LocalizedSetting]
		static string lsNoFilesOrDirectories = "No files or directories have been selected to burn.";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsFileDoesNotExist = "The file {0} does not exist.";
		[LocalizedSetting, LocalizedSettingVerification( 1 )]
		static string lsError = "Error: {0}";

		/// <summary>
		/// Image size in bytes, set once the layout is built; progress positions are clamped to it
		/// and it is passed with the write-start event.
		/// </summary>
		long bytesToBurn;
		/// <summary>
		/// True from the first Writing status until the next status that is not Writing; Burn
		/// clears it before each run.
		/// </summary>
		bool writeStarted;
		/// <summary>
		/// Bytes per media block, used to turn the device's block counts into byte counts; every
		/// medium uses 2048.
		/// </summary>
		long blockSize;

		/// <summary>
		/// Content sources for the burn: an empty string or empty array means that source is
		/// unused. Any combination may be set, and the burn fails when all are empty.
		/// </summary>
		public string VolumeLabel = string.Empty;
		public string BurnFile = string.Empty;
		public string BurnDirectory = string.Empty;
		public string[] BurnFileList = new string[] { };

		#endregion

		#region constructor
		static UDFBurner()
		{
			LocalizedSettings.Load( typeof( UDFBurner ) );
		}
		#endregion

		#region overriden methods

		/// <summary>
		/// Reset the contents of the burn - allows the burner to be used again to burn something else.
		/// </summary>
		public void ResetBurnContents()
		{
			// Clears only the content sources; VolumeLabel, Mode and the other settings keep their
			// values.
			BurnDirectory = string.Empty;
			BurnFile = string.Empty;
			BurnFileList = new string[] { };
		}

		/// <summary>
		/// Throws NoDiscInsertedException when no medium is present, otherwise computes free bytes
		/// and logs profile, contents and capacity. Example: 2,295,104 capacity blocks with
		/// 1,000,000 free gives written = 1,295,104 × 2048 = 2,652,372,992 bytes (2652.37 Mb) and
		/// free = 4,700,372,992 − 2,652,372,992 = 2,048,000,000 bytes.
		/// </summary>
		private void CheckAndDisplayCurrentDiscStatistics( SolteLin.Burner.Device device, out long freeSpaceInBytes )
		{
			if( device.MediumReady == SolteLin.Burner.MediumReady.NoMedium )
				throw new NoDiscInsertedException();

			blockSize = device.MediaIsDVD? 2048 : 2048;

			string discContents;
			if( device.MediaIsBlank )
			{
				discContents = lsMediaBlank;
				freeSpaceInBytes = device.MediaCapacity * blockSize;
			}
			else
			{
				long numBytesWritten;
				// For DVD+RW the used space is everything before the address where a new session
				// would start, rather than capacity minus the reported free space.
				if( device.MediaProfile == SolteLin.Burner.MediaProfile.DvdPlusRw ) 
				{
					numBytesWritten = device.NewSessionStartAddress * blockSize;
				}
				else 
				{
					numBytesWritten = ( device.MediaCapacity - device.MediaFreeSpace ) * blockSize;
				}	
				discContents = string.Format( lsMediaData, numBytesWritten / 1e6 );
				freeSpaceInBytes = blockSize * device.MediaCapacity - numBytesWritten;
			}

			LogMessage( lsMediaInserted, device.MediaProfile, discContents );
			LogMessage( lsSpaceOnDisc, ( device.MediaCapacity * blockSize ) / 1e6, freeSpaceInBytes / 1e6 );
		}

		/// <summary>
		/// Sets loadTrackLayout to the last complete track to import when appending, or 0 when
		/// overwriting. freeSpace arrives as computed from the disc and is raised to the whole
		/// capacity when the existing data will not count against the new image.
		/// </summary>
		private void PrepareForOverwriteOrAppend( SolteLin.Burner.Device device, out int loadTrackLayout, 
			ref long freeSpace, out bool eraseRequired )
		{
			loadTrackLayout = 0;
			eraseRequired = false;

			if( Mode == BurnMode.Append )
			{
				int lastTrack = GetLastCompleteTrack( device );

				// A disc with no complete track has nothing to append to, so the mode falls back
				// to Overwrite and the overwrite block below then runs too.
				if( lastTrack <= 0 )
				{
					LogMessage( lsAppendToNothing );
					Mode = BurnMode.Overwrite;
				}
				else
				{
					// Load existing track layout
					LogMessage( lsAppending, lastTrack );
					loadTrackLayout = lastTrack;
				}
			}

			// Runs for an Overwrite request and for an Append that fell back above, because Mode
			// is tested again after it may have changed.
			if( Mode == BurnMode.Overwrite )
			{
				loadTrackLayout = 0;
				LogMessage( lsOverwriting );

				// Determine whether erasure is needed
				bool eraseIsNotNeeded = ( device.MediaProfile == SolteLin.Burner.MediaProfile.DvdPlusR ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.DvdPlusRDL ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.DvdPlusRw );

				// Some media profiles need to be erased before writing  
				bool eraseIsOptional =
					device.MediaIsReWritable ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.CdRw ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.DvdMinusRwRo ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.DvdMinusRwSeq ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.DvdPlusRw ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.DvdRam ||
					device.MediaProfile == SolteLin.Burner.MediaProfile.BdRe;

				// Erase is required for rewritable media other than the DVD+ kinds; DVD+RW is in
				// both lists and so is never erased here. Example: CD-RW gives optional true and
				// not-needed false, so erase is required; DVD+R gives not-needed true, so no
				// erase.
				eraseRequired = ( eraseIsOptional && !eraseIsNotNeeded );

				// When the disc will be erased, or is a DVD+RW being overwritten in place, old
				// data no longer counts, so free space becomes the full capacity in bytes.
				if( eraseRequired ||
					( Mode == BurnMode.Overwrite && device.MediaProfile == SolteLin.Burner.MediaProfile.DvdPlusRw )
					)
				{
					freeSpace = device.MediaCapacity * blockSize;
				}
			}
		}

		/// <summary>
		/// Configures a UDF, non-bootable, non-simulated write that leaves the disc open, builds
		/// the file layout and compares its size with freeSpace. Burn calls it after giving the
		/// data disc its device and track layout.
		/// </summary>
		private void SetupImageAndCheckFreeSpace( SolteLin.Burner.Device device,
			SolteLin.Burner.DataDisc dataDisc, long freeSpace )
		{
			// Now setup up the ISO image...
			dataDisc.SessionStartAddress = device.NewSessionStartAddress;
			dataDisc.ImageType = ImageType.Udf;
			dataDisc.Bootable = false;
			dataDisc.VolumeLabel = VolumeLabel;
			dataDisc.SimulateBurn = false;
			// The write method follows the medium: disc-at-once for DVD, the Blu-ray method for
			// BD, and session-at-once for anything else.
			if( device.MediaIsDVD )
				dataDisc.WriteMethod = WriteMethod.DvdDao;
			else if ( device.MediaIsBD )
				dataDisc.WriteMethod = WriteMethod.BluRay;
			else
				dataDisc.WriteMethod = WriteMethod.Sao;

			dataDisc.CdRomXa = false;
			dataDisc.CloseDisc = false;
			dataDisc.CacheCDROMFiles = true;
			dataDisc.CacheNetworkFiles = true;

			bool setImageLayout = false;
			// Each non-empty source builds its own root and passes it to SetImageLayout, in the
			// order folder, single file, file list.
			if( BurnDirectory != String.Empty )
			{
				SetImageLayoutFromFolder( dataDisc, BurnDirectory, true );
				setImageLayout = true;
			}
			if( BurnFile != String.Empty )
			{
				SetImageLayoutFromFile( dataDisc, BurnFile, true );
				setImageLayout = true;
			}
			if( BurnFileList.Length != 0 )
			{
				SetImageLayoutFromFileList( dataDisc, BurnFileList, true );
				setImageLayout = true;
			}

			if( !setImageLayout )
				throw new BurnFailedException( lsNoFilesOrDirectories );

			// Read only after the layout is set, since the image size comes from it; kept for the
			// progress and write-start events.
			bytesToBurn = dataDisc.ImageSizeInBytes;
			LogMessage( lsSpaceRequired, dataDisc.ImageSizeInBytes / 1e6 );

			// Check there is enough space
			if( bytesToBurn > freeSpace )
			{
				LogMessage( lsNotEnoughSpace );
				throw new NotEnoughSpaceException();
			}
		}

		/// <summary>
		/// Picks the fastest reported speed not above MaxBurnSpeedKB, falling back to the slowest
		/// reported speed when none qualifies, which includes a MaxBurnSpeedKB of 0 or less.
		/// Example: reported 2770, 5540 and 11080 kb/s with a limit of 6000 gives 5540; a limit of
		/// 2000 gives 2770.
		/// </summary>
		private void SetWriteSpeed( SolteLin.Burner.Device device )
		{
			double densityScaler = device.MediaIsDVD? SolteLin.Burner.Speed1xKB.DVD : SolteLin.Burner.Speed1xKB.CD;
			if( MaxBurnSpeedKB > 0 )
			{
				device.WriteSpeedKB = MaxBurnSpeedKB;
			}
			int maxSpeed = 0;
			int minSpeed = int.MaxValue;
			var speeds = device.GetWriteSpeeds();
			string supportedSpeeds = string.Empty;
			for( var i = 0; i < speeds.Count; i++ )
			{
				// The multiplier shown is the rate divided by the 1x rate for DVD or CD, chosen by
				// the medium type.
				supportedSpeeds += string.Format( lsSupportedSpeedFormat,
															 speeds[i].TransferRateKB,
															 speeds[i].TransferRateKB / densityScaler );
				if( speeds[i].TransferRateKB > maxSpeed &&
					speeds[i].TransferRateKB <= MaxBurnSpeedKB )
					maxSpeed = speeds[i].TransferRateKB;
				if( speeds[i].TransferRateKB < minSpeed )
					minSpeed = speeds[i].TransferRateKB;
			}
			if( maxSpeed == 0 )
				maxSpeed = minSpeed;
			LogMessage( lsSupportedSpeeds, supportedSpeeds );
			LogMessage( lsSetSpeed, maxSpeed );
			device.WriteSpeedKB = maxSpeed;
		}

		/// <summary>
		/// Runs a whole burn on the device from GetDevice. Helpers can throw
		/// NoDiscInsertedException, EraseFailedException, NotEnoughSpaceException or
		/// BurnFailedException; the finally block disposes the data disc and device and turns off
		/// tracing in every outcome.
		/// </summary>
		public void Burn()
		{
			if( DebugLogFile != null )
			{
				try
				{
					SolteLin.Burner.Library.EnableTraceLog( DebugLogFile, true );
				}
				catch( Exception )
				{
				}
			}

			var device = GetDevice();
			SolteLin.Burner.DataDisc dataDisc = null;
			writeStarted = false;

			bool burned = false;

			try
			{
				// Determine the amount of space available on the disk
				long freeSpace;
				CheckAndDisplayCurrentDiscStatistics( device, out freeSpace );

				int loadTrackLayout;
				bool eraseRequired;
				PrepareForOverwriteOrAppend( device, out loadTrackLayout, ref freeSpace, out eraseRequired );

				// We've determined above that we're a Burn.Overwrite
				if( eraseRequired && ( BurnComponent == BurnComponentType.PrimoBurner || IsOs64Bit() ) )
					EraseDiscBeforeBurn( device );

				// The data disc gets its device and track layout before
				// SetupImageAndCheckFreeSpace builds the layout and reads the image size.
				dataDisc = SolteLin.Burner.Library.CreateDataDisc();
				dataDisc.Device = device;
				// Load the effects of appending
				dataDisc.LoadTrackLayout = loadTrackLayout;

				SetupImageAndCheckFreeSpace( device, dataDisc, freeSpace );

				// Library events are subscribed only when the base reports a matching handler.
				if( HasBurnerProgressHandler() )
					dataDisc.OnProgress += dataCD_OnProgress;
				if( HasBurnerStatusHandler() )
					dataDisc.OnStatus += dataCD_OnStatus;

				// Sets device.WriteSpeedKB, which BurnUsingMagicBurner also reads as its write
				// speed.
				SetWriteSpeed( device );

				bool is64Bit = IsOs64Bit();

				if( BurnComponent == BurnComponentType.MagicBurner && !is64Bit )
				{
					burned = BurnUsingMagicBurner( device, eraseRequired );
				}
				else
				{
					burned = dataDisc.WriteToDisc( true );
				}

				if( burned )
				{
					LogMessage( lsBurnResultSuccess );
					FireBurnerStatus( lsBurnResultSuccess );
					// Dismount, a two-second pause and refresh run only after success; any
					// exception here is swallowed, so a finished burn still counts as successful.
					try
					{
						// Dismount only on success, so that the user can fetch the last error when the burn has failed 
						device.Dismount();

						System.Threading.Thread.Sleep( 2000 );
						// Refresh device
						device.Refresh();
					}
					catch { }
				}
				else
				{
					LogMessage( lsBurnResultFailure );
					FireBurnerStatus( lsBurnResultFailure );
				}
				// The error text is read from the data disc and device before the finally block
				// disposes them, then thrown as BurnFailedException.
				if( !burned )
				{
					var errorMessage = GetErrorMessage( dataDisc, device );
					LogMessage( lsError, errorMessage );
					throw new BurnFailedException( errorMessage );
				}
			}
			finally
			{
				// realease COM objects
				if( dataDisc != null )
				{
					dataDisc.Dispose();
					dataDisc= null;
				}
				if( device != null )
				{
					device.Dispose();
					device = null;
				}
				SolteLin.Burner.Library.DisableTraceLog();
			}
		}

		/// <summary>
		/// Any failure reading the OS bitness counts as 32-bit, which sends a MagicBurner request
		/// down the MagicBurner path.
		/// </summary>
		private bool IsOs64Bit()
		{
			try
			{
				return WindowsInfo.Instance.Is64Bit;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Uses a format-erase for DVD, a full BD format with no spare areas for Blu-ray, and the
		/// device's Erase call for other media; a false result becomes an EraseFailedException
		/// carrying the device error text.
		/// </summary>
		private void EraseDiscBeforeBurn( SolteLin.Burner.Device device )
		{
			LogMessage( lsErasing );
			bool eraseResult;
			if( device.MediaIsDVD )
			{
				eraseResult = device.Format( SolteLin.Burner.FormatType.Erase );
			}
			else if( device.MediaIsBD )
			{
				eraseResult = device.FormatBD( SolteLin.Burner.BDFormatType.FormatFull, SolteLin.Burner.BDFormatSubType.NoSpare );
			}
			else
			{
				eraseResult = device.Erase( true );
			}

			if( eraseResult )
			{
				LogMessage( lsEraseSuccessful );
			}
			else
			{
				// With no data disc passed, GetErrorMessage reports the device error.
				var errorMessage = GetErrorMessage( null, device );
				LogMessage( lsEraseFailed, errorMessage );
				throw new EraseFailedException( errorMessage );
			}
		}

		/// <summary>
		/// Hands the current content, mode and the write speed chosen by SetWriteSpeed to a
		/// MagicBurner for the drive, reports its progress through burner_OnProgress and returns
		/// its Burn result.
		/// </summary>
		private bool BurnUsingMagicBurner( SolteLin.Burner.Device device, bool eraseRequired )
		{
			var burner = new MagicBurner( DriveLetter );
			burner.ProgressChanged += burner_OnProgress;
			burner.WriteSpeed = device.WriteSpeedKB;
			burner.Mode = Mode;
			burner.BurnFile = BurnFile;
			burner.BurnFileList = BurnFileList;
			burner.BurnDirectory = BurnDirectory;
			burner.VolumeLabel = "";
			burner.SetUpBurner();

			burner.Erase();
			return burner.Burn();
		}

		#endregion

		#region events
		/// <summary>
		/// Maps each library status to a localized message and fires it, then fires the write-start
		/// event on the first Writing status and the write-finish event on the first later status
		/// that is not Writing.
		/// </summary>
		private void dataCD_OnStatus( object sender, SolteLin.Burner.DataDisc_StatusEventArgs e )
		{
			string message;

			switch( e.Status )
			{
				case SolteLin.Burner.DataDiscStatus.BuildingImageHeader:
					message = lsBuildImageHeaderStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.WritingImageHeader:
					message = lsWritingImageHeaderStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.WritingImage:
					message = lsWritingImageStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.CachingSmallFiles:
					message = lsCachingSmallFilesStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.CachingNetworkFiles:
					message = lsCachingNetworkFilesStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.CachingCdromFiles:
					message = lsCachingCdromFilesStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.Initializing:
					message = lsInitializingStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.Writing:
					message = lsWritingStatusMessage;
					break;

				case SolteLin.Burner.DataDiscStatus.WritingLeadOut:
					message = lsWritingLeadOutStatusMessage;
					break;
				default:
					message = lsUnknownStatusMessage;
					break;
			}
			FireBurnerStatus( message );

			// Example: statuses Initializing, Writing, Writing, WritingLeadOut fire start once at
			// the first Writing and finish once at WritingLeadOut.
			if( !writeStarted && e.Status == SolteLin.Burner.DataDiscStatus.Writing )
			{
				writeStarted = true;
				FireDataWriteStart( bytesToBurn );
			}
			// The first non-Writing status after the write starts fires the finish event once.
			if( writeStarted && e.Status != SolteLin.Burner.DataDiscStatus.Writing )
			{
				writeStarted = false;
				FireDataWriteFinish();
			}
		}

		/// <summary>
		/// Example: position 4,700,000,000 with bytesToBurn 4,650,000,000 is reported as
		/// 4,650,000,000, so progress never passes the total.
		/// </summary>
		private void dataCD_OnProgress( object sender, DataDisc_ProgressEventArgs e )
		{
			Int64 position = e.Position;
			if( position > bytesToBurn )
				position = bytesToBurn;
			FireBurnerProgress( position, bytesToBurn );
		}
		#endregion

		#region private methods
		/// <summary>
		/// Walks sCurrentPath recursively, adding subdirectories before files under pCurrentFile;
		/// each directory node is filled with its own children before it is attached to the parent,
		/// and hidden attributes carry over for the image type.
		/// </summary>
		private void ProcessInputTree( ImageType imageType, SolteLin.Burner.DataFile pCurrentFile, string sCurrentPath )
		{
			var inputDir = new ArrayList();
			inputDir.AddRange( Directory.GetDirectories( sCurrentPath + "\\" ) );
			inputDir.AddRange( Directory.GetFiles( sCurrentPath + "\\" ) );
			foreach( string s in inputDir )
			{
				// The combined list holds both kinds, so each entry is tested again to tell
				// directories from files.
				bool bIsDirectory = Directory.Exists( s );
				if( bIsDirectory )
				{
					// Directory
					// Add details

					var dirInfo = new DirectoryInfo( s );
					if( ( "." != dirInfo.Name ) && ( ".." != dirInfo.Name ) )
					{
						SolteLin.Burner.DataFile insertMe = SolteLin.Burner.Library.CreateDataFile();
						insertMe.IsDirectory = true;
						// Directory nodes carry only their name as FilePath, while file nodes from
						// AddFileToLayout carry the full path.
						insertMe.FilePath = dirInfo.Name;
						insertMe.LongFilename = dirInfo.Name;
						var shortName = GetShortLogicalName( dirInfo.FullName );
						// A short name equal to the long name is stored as empty.
						insertMe.ShortFilename = ( shortName == dirInfo.Name ) ? "" : shortName;

						bool fHidden = ( dirInfo.Attributes & FileAttributes.Hidden ) != 0;
						insertMe.SetHiddenAttribute( imageType, fHidden );

						ProcessInputTree( imageType, insertMe, s );
						pCurrentFile.Children.Add( insertMe );
						insertMe.Dispose();
					}
				}
				else
				{
					AddFileToLayout( s, pCurrentFile, imageType );
				}
			}
			inputDir.Clear();
		}

		/// <summary>
		/// Throws BurnFailedException for a missing file, so one bad entry in BurnFileList stops
		/// the whole burn.
		/// </summary>
		private void AddFileToLayout( string filePath, SolteLin.Burner.DataFile parentFile, ImageType imageType )
		{
			var fileInfo = new FileInfo( filePath );
			if( !fileInfo.Exists )
			{
				throw new BurnFailedException( string.Format( lsFileDoesNotExist, filePath ) );
			}
			SolteLin.Burner.DataFile insertMe = SolteLin.Burner.Library.CreateDataFile();
			insertMe.IsDirectory = false;
			insertMe.FilePath = fileInfo.FullName;
			insertMe.LongFilename = fileInfo.Name;
			var shortName = GetShortLogicalName( fileInfo.FullName );
			insertMe.ShortFilename = ( shortName == fileInfo.Name ) ? "" : shortName;

			bool fHidden = ( fileInfo.Attributes & FileAttributes.Hidden ) != 0;
			insertMe.SetHiddenAttribute( imageType, fHidden );

			parentFile.Children.Add( insertMe );
			insertMe.Dispose();
		}

		/// <summary>
		/// Each layout builder creates a root node, fills it, hands it to SetImageLayout, disposes
		/// the root and returns SetImageLayout's result.
		/// </summary>
		private bool SetImageLayoutFromFolder( SolteLin.Burner.DataDisc pDataCD, string fname, bool sortByFilename )
		{
			SolteLin.Burner.DataFile rootDir = SolteLin.Burner.Library.CreateDataFile();
			rootDir.IsDirectory = true;
			rootDir.FilePath = "\\";
			rootDir.LongFilename = "\\";

			ProcessInputTree( pDataCD.ImageType, rootDir, fname );
			var layoutSet = pDataCD.SetImageLayout( rootDir, sortByFilename );
			rootDir.Dispose();
			return layoutSet;
		}

		private bool SetImageLayoutFromFile( SolteLin.Burner.DataDisc pDataCD, string fname, bool sortByFilename )
		{
			SolteLin.Burner.DataFile rootDir = SolteLin.Burner.Library.CreateDataFile();
			rootDir.IsDirectory = true;
			rootDir.FilePath = "\\";
			rootDir.LongFilename = "\\";
			AddFileToLayout( fname, rootDir, pDataCD.ImageType );

			var layoutSet = pDataCD.SetImageLayout( rootDir, sortByFilename );
			rootDir.Dispose();
			return layoutSet;
		}

		private bool SetImageLayoutFromFileList( SolteLin.Burner.DataDisc pDataCD, string[] fileList, bool sortByFilename )
		{
			SolteLin.Burner.DataFile rootDir = SolteLin.Burner.Library.CreateDataFile();
			rootDir.IsDirectory = true;
			rootDir.FilePath = "\\";
			rootDir.LongFilename = "\\";
			foreach( var fileName in fileList )
			{
				AddFileToLayout( fileName, rootDir, pDataCD.ImageType );
			}
			var layoutSet = pDataCD.SetImageLayout( rootDir, sortByFilename );
			rootDir.Dispose();
			return layoutSet;
		}

		/// <summary>
		/// Returns the last element of the Windows short form of sFullName, e.g. C:\Program
		/// Files\Report Final.docx gives REPORT~1.DOC. If nothing is written to the buffer,
		/// LastIndexOf gives −1 and the result is an empty string.
		/// </summary>
		private string GetShortLogicalName( string sFullName )
		{
			var buf = new StringBuilder( 255 );
			Kernel32.GetShortPathName( sFullName, buf, buf.Capacity );
			return buf.ToString().Substring( buf.ToString().LastIndexOf( "\\" ) + 1 );
		}

		/// <summary>
		/// Builds one error string in this order of precedence: a data-disc system error, then the
		/// device error when the data-disc code equals the constant used for a missing data disc,
		/// then any device error, otherwise the data-disc error.
		/// </summary>
		private string GetErrorMessage( SolteLin.Burner.DataDisc dataDisc, SolteLin.Burner.Device device )
		{
			var errorMessage = "";

			var lastError = (DeviceError)device.LastError;

			DataDiscError dataDiscError;
			// Without a data disc the code is set to the same constant tested below, so the device
			// branch is taken.
			if( dataDisc == null )
				dataDiscError = (DataDiscError)50331650;
			else
				dataDiscError = dataDisc.LastError;

			if( dataDiscError == DataDiscError.SystemError )
			{
				var systemError = dataDisc.LastSystemError;
				var systemErrorMessage = GetSystemErrorMessage( systemError );
				errorMessage = $"DataDisc System Error: {systemError} - {systemErrorMessage}";
			}
			else if( (int)dataDiscError == 50331650 && device != null )
			{
				if( lastError == DeviceError.SystemError )
				{
					var systemError = device.LastSystemError;
					var systemErrorMessage = GetSystemErrorMessage( systemError );
					errorMessage = $"Device System Error: {systemError} - {systemErrorMessage}";
				}
				else
				{
					errorMessage = $"Device Error: {lastError}";
				}
			}
			else if( lastError != DeviceError.None )
			{
				errorMessage = $"Device Error: {lastError}";
			}
			else
			{
				errorMessage = $"DataDisc Error: {dataDiscError}";
			}

			return errorMessage;
		}
		#endregion
	}
}
