/*
 * Holds the non-GUI state behind the copy dialog: it turns command-line arguments into options and
 * a source path, builds the directory picker for that path, and hands the picker's file selections
 * plus the options to the progress controller. The parameterless constructor runs first, so
 * setting SourcePath to empty builds a default picker and fills networkDrives before any argument
 * is parsed; that order lets a mapped drive letter be turned into its UNC path.
 */
using System;
using System.Text;
using System.Windows.Forms;

using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Traverser;
using WelmeVio.UserId;

using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.BA.IO.DirectoryPicker;

using CopyAssist.CopyAssistProgress;

namespace CopyAssist
{
	public class CopyAssistMainFormController
	{
		// This class encapsulates all the non-GUI operations done by CopyAssist.
		// It is instanciated when CopyAssist is started either directly from the command line or from PrineRex.
		// This controller also handles the parsing of the command line arguments.

		private DirectoryPickerController dpController = null;

        private Path destinationFolder;
		private bool verboseOutput = false;
		private bool prineRexMode = false;
		/// <summary>
		/// Filled only by CreateDefaultTraverser; while it is null, GetUNCPath finds no mapping.
		/// </summary>
		private NetworkDrivesProvider networkDrives;

		private Path sourcePath = null;

		private OverwritingOptions overwritingOptions;
		private bool takeOwnership = false;

		private bool enableVSS = true;
		private bool warnAboutSkippingReparsePoints = true;

		private string productName = Properties.Resources.AppName;

		private bool showCopyAssistLogo = true;

		public CopyAssistMainFormController()
		{
			// Assigning the property, not the field, builds the default picker, so
			// DirectoryPickerController is set once construction finishes.
			this.SourcePath = Path.Empty;
			this.OverwritingOptions = OverwritingOptions.AddNewFilesOnly;
		}

		public CopyAssistMainFormController(string[] commandLineArgs) : this()
		{
			this.ParseCommandLineArguments(commandLineArgs);
		}

		// Modes
		public bool PrineRexMode
		{
			get
			{
				return this.prineRexMode;
			}
			set
			{
				this.prineRexMode = value;
			}
		}

		public bool EnableVSS
		{
			get { return this.enableVSS; }
			set { this.enableVSS = value; }
		}

		public bool ShowCopyAssistLogo
		{
			get { return this.showCopyAssistLogo; }
			set { this.showCopyAssistLogo = value; }
		}

		public string ProductName
		{
			get { return this.productName; }
			set { this.productName = value; }
		}

		public bool WarnAboutSkippingReparsePoints
		{
			get { return this.warnAboutSkippingReparsePoints; }
			set { this.warnAboutSkippingReparsePoints = value; }
		}
        
		// Take ownership
		public bool TakeOwnership
		{
			get
			{
				return this.takeOwnership;
			}
			set
			{
				this.takeOwnership = value;
			}
		}

		/// <summary>
		/// Returns true if a specific source path (drive or folder) has been supplied from the command line.
		/// </summary>
		public bool IsDriveSpecified
		{
			get
			{
				return !this.sourcePath.Equals(Path.Empty);
			}
		}

		/// <summary>
		/// The destination path specified by the user.
		/// </summary>
		public Path DestinationPath
		{
			get
			{
				return this.destinationFolder;
			}
			set
			{
				this.destinationFolder = value;
			}
		}

		/// <summary>
		/// Type of overwriting option selected.
		/// </summary>
		public OverwritingOptions OverwritingOptions
		{
			get
			{
				return this.overwritingOptions;
			}
			set
			{
				this.overwritingOptions = value;
			}
		}

		public Path SourcePath
		{
			get
			{
				return this.sourcePath;
			}
			set
			{
				this.sourcePath = value;
				// An empty path gives a picker over every logical drive, with mapped network
				// drives supplied through networkDrives.
				if (this.sourcePath.IsEmpty)
				{
					RootFilesystemTraverser traverser = this.CreateDefaultTraverser();

					this.dpController = DirectoryPickerController.ForFilesystem(traverser);
				}
				else
				{
					// Iterates the optional drive letter: a path with one, such as E:\, gets a
					// picker limited to that single drive and no drive info provider.
					foreach (DriveLetter driveLetter in value.DriveLetter)
					{
						this.dpController = DirectoryPickerController.ForFilesystem(new RootFilesystemTraverser(
							new DriveLetter[] { driveLetter },
							Maybe<IDriveInfoProvider>.Nothing));
					}

					// For a UNC path the picker gets no drive letters; its root is the share,
					// served by a new provider that holds just that path.
					foreach (Path.ServerShare serverShare in value.IsUncPath)
					{
						NetworkDrivesProvider uncNetworkDrives = new NetworkDrivesProvider();
						uncNetworkDrives.AddNetworkPath(
							new NetworkPath(
								value.LogicalPath,
								new LogonUPD(true)
								));

						this.dpController = DirectoryPickerController.ForFilesystem(new RootFilesystemTraverser(
							new DriveLetter[0],
							(IDriveInfoProvider)uncNetworkDrives));
					}

					// Fallback for a non-empty path that yielded neither a drive letter nor a
					// share, when no earlier picker exists.
					if (this.dpController == null)
					{
						this.dpController = DirectoryPickerController.ForFilesystem(this.CreateDefaultTraverser());
					}
				}

				// Runs on every branch, so each newly built picker starts with a new
				// SystemSelections.
				this.dpController.SystemSelections = new SystemSelections();
			}
		}

		/// <summary>
		/// Specifies which display controls are enabled.
		/// </summary>
		public DirectoryPickerDisplayProperties DirectoryPickerDisplayProperties
		{
			get
			{
				return new DirectoryPickerDisplayProperties(
					true,
					true,
					true,
					false,
					true,
					false,
					true
					);
			}
		}

		public DirectoryPickerController DirectoryPickerController
		{
			get
			{
				return this.dpController;
			}
		}

		/// <summary>
		/// Reads the picker's file selections at call time, so selections changed afterwards are
		/// not passed on.
		/// </summary>
		public void SetupProgressController(CopyAssistProgressFormController progressController)
		{
			progressController.SetupParameters(
				this.dpController.Selections.FileSelections,
				this.destinationFolder,
				this.verboseOutput,
				OverwritingOptions,
				TakeOwnership,
				WarnAboutSkippingReparsePoints,
				this.enableVSS
				);
		}

		/// <summary>
		/// Shows help message about command line usage.
		/// </summary>
		private void ShowCommandLineParameters()
		{
			string productName = Properties.Resources.AppName;

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(String.Format("Usage:  {0} [-? | <path> | -v  | -novss | -ignore_reparsepoints]", productName));
			sb.AppendLine("-?\tThis help message about command line usage.");
			sb.AppendLine(String.Format("<path>\tOpen up specified path only, e.g. {0} E:", productName));
			sb.AppendLine("-v\tVerbose log of all replication actions.");
			sb.AppendLine("-novss\tDon't create VSS snapshot of the source drives.");
			sb.AppendLine("-ignore_reparsepoints Supress warnings about skipping reparse points.");

			MessageBox.Show(sb.ToString(), productName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void ParseCommandLineArguments(string[] commandLineArgs)
		{
			Path path = Path.Empty;

			int i = 0;

			foreach (string arg in commandLineArgs)
			{
				// The element at index 0 is never examined; i counts every element, including that
				// one.
				if (i++ != 0) // skip first arg
				{
					string s = arg;

					// A bare drive such as E: becomes E:\ so it matches the path test below.
					if (s.EndsWith(":"))
					{
						s += @"\";
					}

					// Parsing normal arguments
					if (s.EndsWith(@":\") || s.StartsWith(@"\\"))
					{
						// Only the first path-like argument is taken; later ones skip this block
						// and go on to the option tests, none of which they match.
						if (path.IsEmpty)
						{
							// A failure in FromString leaves path empty so a later argument may
							// still supply one; a failure in the UNC lookup keeps the drive path
							// already parsed.
							try
							{
								path = Path.FromString(s);
								// A drive mapped to a network share is replaced by that share's
								// UNC path; the lookup relies on networkDrives, filled by the
								// constructor before parsing.
								foreach (Path uncPath in this.GetUNCPath(path))
								{
									path = uncPath;
								}
							}
							catch {
                            }

							continue;
						}
					}

					// Options match by case-insensitive prefix, so -V or -verbose also turn on
					// verbose output, and the -v test is checked before the others.
					if (s.StartsWith("-v", true, System.Globalization.CultureInfo.InvariantCulture))
					{
						this.verboseOutput = true;
					}
					else if (s.StartsWith("-?", true, System.Globalization.CultureInfo.InvariantCulture))
					{
						this.ShowCommandLineParameters();
					}
					else if (s.StartsWith("-novss", true, System.Globalization.CultureInfo.InvariantCulture))
					{
						this.enableVSS = false;
					}
					else if (s.StartsWith("-ba", true, System.Globalization.CultureInfo.InvariantCulture))
					{
						// Program picks MainBAForm when PrineRexMode is set.
						this.ShowCopyAssistLogo = false;
						this.PrineRexMode = true;
					}
					else if (s.StartsWith("-ignore_reparsepoints", true, System.Globalization.CultureInfo.InvariantCulture))
					{
						this.WarnAboutSkippingReparsePoints = false;
					}
				}
			}

			if (path.IsEmpty)
				return;

			// The first selection should be the one to show
				this.SourcePath = path;
		}

		/// <summary>
		/// Converts drives that have been mapped into network drives back to their original Server/Folder structure.
		/// </summary>
		private Maybe<Path> GetUNCPath(Path drive)
		{
			// Checks that the drive letter still exists
			if (this.networkDrives == null)
				return Maybe<Path>.Nothing;

			DriveLetter driveLetter = DriveLetter.None;

			foreach (DriveLetter letter in drive.DriveLetter)
				driveLetter = letter;

			if (driveLetter.Equals(DriveLetter.None))
				return Maybe<Path>.Nothing;

			// Compares by the first character of each network drive's letter string; an entry
			// whose character can't form a DriveLetter is skipped through the empty catch.
			foreach (IDriveInfo networkDriveInfo in this.networkDrives.GetNetworkDriveInfos())
			{
				if (!String.IsNullOrEmpty(networkDriveInfo.DriveLetter))
				{
					// Converts from string type to a driveletter
					DriveLetter networkDriveLetter = DriveLetter.None;

					try
					{
						networkDriveLetter = new DriveLetter(networkDriveInfo.DriveLetter[0]);
					}
					catch
					{
					}


					if (!networkDriveLetter.Equals(DriveLetter.None))
					{
						// On the first match the UNC path string is parsed and returned; no match
						// gives Nothing.
						if (driveLetter.Equals(networkDriveLetter))
							return Path.FromString(networkDriveInfo.UNCPath);
					}
				}
			}
            
			return Maybe<Path>.Nothing;
		}

		/// <summary>
		/// Replaces networkDrives with a fresh provider refreshed from the mapped network drives,
		/// then returns a traverser over the logical drives using that provider.
		/// </summary>
		private RootFilesystemTraverser CreateDefaultTraverser()
		{
			// Intialises the network path information
			this.networkDrives = new NetworkDrivesProvider();
			networkDrives.UpdateMappedNetworkPaths();

			return RootFilesystemTraverser.ForLogicalDrives(
				(IDriveInfoProvider)this.networkDrives);
		}
	}
}
