/*
 * Extends the replicator options with rsync and ssh settings: executable paths, ssh options,
 * transfer flags, retry limits and the per-job RsyncArgs. Inclusions, exclusions, their VSS
 * counterparts, the inherited selections and the encryption options each have a stack. A caller
 * can save and clear them, run with empty settings, then restore them, and the saves and restores
 * should be paired in last-in, first-out order. Some setters change other settings: KeepPartial
 * and InPlace switch each other off, and a positive MaxRetries turns KeepPartial on.
 * SetPackageVersion and SetupPackagePaths fill in the executable and key paths from an
 * RsyncPackage and a PPKey.
 */
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using System;
using System.Collections.Generic;
namespace WelmeVio.Rsync
{
	[Serializable]
	public class Options : WelmeVio.Replicator.Options
	{
		private Path localRsyncPath = Path.Empty;

		private Path remoteRsyncPath = Path.Empty;

		private Path killPath = Path.Empty;

		private Path sshPath = Path.Empty;

		private Path sshKeygenPath = Path.Empty;

		private Path sshPrivateKeyPath = Path.Empty;

		private Path sshKnownHostsPath = Path.Empty;

		private bool sshStrictHostKeyChecking = true;

		/// <summary>
		/// The default is one minute; the other defaults are a zero timeout, five minutes between
		/// retries and no retries.
		/// </summary>
		private TimeSpan sshServerAliveInterval = TimeSpan.FromMinutes(1.0);

		private string sshExtraOptions = string.Empty;

		private string rsyncExtraOptions = string.Empty;

		/// <summary>
		/// The getter hands out this list object itself, typed as IEnumerable, while the setter
		/// copies the sequence it is given into a new list.
		/// </summary>
		private List<WildcardSelection> exclusions = new List<WildcardSelection>();

		private List<WildcardSelection> vssExclusions = new List<WildcardSelection>();

		/// <summary>
		/// The four list stacks are pushed in pairs (plain with VSS) and popped in pairs, so each
		/// level of saving holds both lists together.
		/// </summary>
		private Stack<List<WildcardSelection>> savedExclusions = new Stack<List<WildcardSelection>>();

		private Stack<List<WildcardSelection>> savedVssExclusions = new Stack<List<WildcardSelection>>();

		private List<WildcardSelection> inclusions = new List<WildcardSelection>();

		private List<WildcardSelection> vssInclusions = new List<WildcardSelection>();

		private Stack<List<WildcardSelection>> savedInclusions = new Stack<List<WildcardSelection>>();

		private Stack<List<WildcardSelection>> savedVssInclusions = new Stack<List<WildcardSelection>>();

		/// <summary>
		/// This holds earlier values of the inherited MaybeSelections, including Nothing, so an
		/// empty selection can be saved and later restored as empty.
		/// </summary>
		private Stack<Maybe<IPathSelections>> savedSelections = new Stack<Maybe<IPathSelections>>();

		private bool showStats = true;

		private bool showItemizeChanges = true;

		private bool keepPartial;

		private bool compress = true;

		private uint bandwidthLimit;

		private bool wholeFile;

		private bool incrementalRecursion = true;

		private bool detailedLogs;

		private bool progress = true;

		private bool allow8BitOutput = true;

		private bool chmodAllReadable = true;

		private bool chmodAllWriteable;

		private bool perms;

		private bool owner;

		private bool group;

		private TimeSpan timeout = TimeSpan.Zero;

		private int maxRetries;

		private TimeSpan retryInterval = TimeSpan.FromMinutes(5.0);

		private ulong maxDataTransfer;

		/// <summary>
		/// The default of 2 is used until a caller sets another count.
		/// </summary>
		private int userMaxLinkDestArgCount = 2;

		private bool noacl;

		private CompareDestType compareDestType = CompareDestType.Link;

		private EncryptionOptions encryptionOptions = new EncryptionOptions();

		/// <summary>
		/// Each entry is a whole EncryptionOptions object set aside by
		/// SaveAndClearEncryptionOptions.
		/// </summary>
		private Stack<EncryptionOptions> savedEncryptionOptions = new Stack<EncryptionOptions>();

		public Options() : this(string.Empty)
		{
		}

		/// <summary>
		/// The parameterless constructor passes an empty job id to this one, so RsyncArgs is always
		/// created.
		/// </summary>
		public Options(string jobId)
		{
			RsyncArgs = new RsyncArgs(jobId);
		}

		/// <summary>
		/// The setter is private, so the constructor is the only place that assigns it.
		/// </summary>
		public RsyncArgs RsyncArgs { get; private set; }

		public Path LocalRsyncPath
		{
			get
			{
				return this.localRsyncPath;
			}
			set
			{
				this.localRsyncPath = value;
			}
		}

		public Path RemoteRsyncPath
		{
			get
			{
				return this.remoteRsyncPath;
			}
			set
			{
				this.remoteRsyncPath = value;
			}
		}

		public Path KillPath
		{
			get
			{
				return this.killPath;
			}
			set
			{
				this.killPath = value;
			}
		}

		public Path SshPath
		{
			get
			{
				return this.sshPath;
			}
			set
			{
				this.sshPath = value;
			}
		}

		public Path SshKeygenPath
		{
			get
			{
				return this.sshKeygenPath;
			}
			set
			{
				this.sshKeygenPath = value;
			}
		}

		public Path SshPrivateKeyPath
		{
			get
			{
				return this.sshPrivateKeyPath;
			}
			set
			{
				this.sshPrivateKeyPath = value;
			}
		}

		public Path SshKnownHostsPath
		{
			get
			{
				return this.sshKnownHostsPath;
			}
			set
			{
				this.sshKnownHostsPath = value;
			}
		}

		public bool SshStrictHostKeyChecking
		{
			get
			{
				return this.sshStrictHostKeyChecking;
			}
			set
			{
				this.sshStrictHostKeyChecking = value;
			}
		}

		public TimeSpan SshServerAliveInterval
		{
			get
			{
				return this.sshServerAliveInterval;
			}
			set
			{
				this.sshServerAliveInterval = value;
			}
		}

		public string SshExtraOptions
		{
			get
			{
				return this.sshExtraOptions;
			}
			set
			{
				this.sshExtraOptions = value;
			}
		}

		public string RsyncExtraOptions
		{
			get
			{
				return this.rsyncExtraOptions;
			}
			set
			{
				this.rsyncExtraOptions = value;
			}
		}

		public void AddFileExclusion(string fileMask, string basePath, bool applyToSubFolders, Applicability applicableTo)
		{
			// Appends without checking for duplicates, so adding the same mask twice stores two
			// entries.
			this.exclusions.Add(new WildcardSelection(fileMask, basePath, applyToSubFolders, applicableTo));
		}

		internal IEnumerable<WildcardSelection> Exclusions
		{
			get
			{
				return this.exclusions;
			}
			set
			{
				// The new list is a copy, so later changes to the caller's collection do not reach
				// it; a null value throws, as the List constructor does.
				this.exclusions = new List<WildcardSelection>(value);
			}
		}

		public void AddVssExclusions(IEnumerable<WildcardSelection> selections)
		{
			this.vssExclusions.AddRange(selections);
		}

		internal IEnumerable<WildcardSelection> VssExclusions
		{
			get
			{
				return this.vssExclusions;
			}
			set
			{
				this.vssExclusions = new List<WildcardSelection>(value);
			}
		}

		/// <summary>
		/// Pushes the current list objects rather than copies, then swaps in fresh lists, so
		/// anything added from now on goes to the new lists and the saved ones stay as they were.
		/// </summary>
		public void SaveAndClearExclusions()
		{
			this.savedExclusions.Push(this.exclusions);
			this.savedVssExclusions.Push(this.vssExclusions);
			this.exclusions = new List<WildcardSelection>();
			this.vssExclusions = new List<WildcardSelection>();
		}

		public void RestoreExclusions()
		{
			// An unmatched restore does not throw: with nothing saved, the lists are simply
			// emptied.
			if (this.savedExclusions.Count > 0)
			{
				this.exclusions = this.savedExclusions.Pop();
			}
			else
			{
				this.exclusions = new List<WildcardSelection>();
			}
			if (this.savedVssExclusions.Count > 0)
			{
				this.vssExclusions = this.savedVssExclusions.Pop();
			}
			else
			{
				this.vssExclusions = new List<WildcardSelection>();
			}
		}

		public void AddFileInclusion(string fileMask, string basePath, bool applyToSubFolders, Applicability applicableTo)
		{
			this.inclusions.Add(new WildcardSelection(fileMask, basePath, applyToSubFolders, applicableTo));
		}

		internal IEnumerable<WildcardSelection> Inclusions
		{
			get
			{
				return this.inclusions;
			}
			set
			{
				this.inclusions = new List<WildcardSelection>(value);
			}
		}

		public void AddVssInclusions(IEnumerable<WildcardSelection> selections)
		{
			this.vssInclusions.AddRange(selections);
		}

		internal IEnumerable<WildcardSelection> VssInclusions
		{
			get
			{
				return this.vssInclusions;
			}
			set
			{
				this.vssInclusions = new List<WildcardSelection>(value);
			}
		}

		/// <summary>
		/// Works the same way as SaveAndClearExclusions, for the inclusion lists.
		/// </summary>
		public void SaveAndClearInclusions()
		{
			this.savedInclusions.Push(this.inclusions);
			this.savedVssInclusions.Push(this.vssInclusions);
			this.inclusions = new List<WildcardSelection>();
			this.vssInclusions = new List<WildcardSelection>();
		}

		public void RestoreInclusions()
		{
			// As with exclusions, a restore with an empty stack leaves both inclusion lists empty.
			if (this.savedInclusions.Count > 0)
			{
				this.inclusions = this.savedInclusions.Pop();
			}
			else
			{
				this.inclusions = new List<WildcardSelection>();
			}
			if (this.savedVssInclusions.Count > 0)
			{
				this.vssInclusions = this.savedVssInclusions.Pop();
			}
			else
			{
				this.vssInclusions = new List<WildcardSelection>();
			}
		}

		public void SaveAndClearSelections()
		{
			// The current base selections are pushed and replaced by Nothing, so the base class
			// sees no selections until RestoreSelections runs.
			this.savedSelections.Push(base.MaybeSelections);
			base.MaybeSelections = Maybe<IPathSelections>.Nothing;
		}

		public void RestoreSelections()
		{
			if (this.savedSelections.Count > 0)
			{
				base.MaybeSelections = this.savedSelections.Pop();
			}
			else
			{
				// A restore with nothing saved also leaves Nothing.
				base.MaybeSelections = Maybe<IPathSelections>.Nothing;
			}
		}

		/// <summary>
		/// Covers exclusions, inclusions and base selections; encryption options have their own
		/// SaveAndClearEncryptionOptions.
		/// </summary>
		public void SaveAndClearAllSelections()
		{
			this.SaveAndClearExclusions();
			this.SaveAndClearInclusions();
			this.SaveAndClearSelections();
		}

		/// <summary>
		/// Each of the three restores pops its own stack, so the order among them does not affect
		/// the result.
		/// </summary>
		public void RestoreAllSelections()
		{
			this.RestoreExclusions();
			this.RestoreInclusions();
			this.RestoreSelections();
		}

		public bool ShowStats
		{
			get
			{
				return this.showStats;
			}
			set
			{
				this.showStats = value;
			}
		}

		public bool KeepPartial
		{
			get
			{
				return this.keepPartial;
			}
			set
			{
				this.keepPartial = value;
				// Only true forces InPlace off; setting false leaves InPlace as it is.
				if (value)
				{
					base.InPlace = false;
				}
			}
		}

		/// <summary>
		/// Writes the inherited InPlace directly, so the exclusion rule holds whichever
		/// property is set last.
		/// </summary>
		public override bool InPlace
		{
			get
			{
				return base.InPlace;
			}
			set
			{
				base.InPlace = value;
				// Setting true clears the keepPartial field rather than the KeepPartial property,
				// so the two setters do not call each other; setting false leaves keepPartial
				// unchanged.
				if (value)
				{
					this.keepPartial = false;
				}
			}
		}

		public uint BandwidthLimit
		{
			get
			{
				return this.bandwidthLimit;
			}
			set
			{
				this.bandwidthLimit = value;
			}
		}

		public bool Compress
		{
			get
			{
				return this.compress;
			}
			set
			{
				this.compress = value;
			}
		}

		public bool WholeFile
		{
			get
			{
				return this.wholeFile;
			}
			set
			{
				this.wholeFile = value;
			}
		}

		/// <summary>
		/// Reads as true only when WholeFile is on and Compress is off. Setting true gives
		/// WholeFile on and Compress off; setting false gives WholeFile off and Compress on, which
		/// overwrites any earlier choice for either one.
		/// </summary>
		public bool OptimizeForLocalNetwork
		{
			get
			{
				return this.WholeFile && !this.Compress;
			}
			set
			{
				this.WholeFile = value;
				this.Compress = !value;
			}
		}

		public bool IncrementalRecursion
		{
			get
			{
				return this.incrementalRecursion;
			}
			set
			{
				this.incrementalRecursion = value;
			}
		}

		public bool DetailedLogs
		{
			get
			{
				return this.detailedLogs;
			}
			set
			{
				this.detailedLogs = value;
			}
		}

		public bool Progress
		{
			get
			{
				return this.progress;
			}
			set
			{
				this.progress = value;
			}
		}

		public bool Allow8BitOutput
		{
			get
			{
				return this.allow8BitOutput;
			}
			set
			{
				this.allow8BitOutput = value;
			}
		}

		public bool ChmodAllReadable
		{
			get
			{
				return this.chmodAllReadable;
			}
			set
			{
				this.chmodAllReadable = value;
			}
		}

		public bool ChmodAllWriteable
		{
			get
			{
				return this.chmodAllWriteable;
			}
			set
			{
				this.chmodAllWriteable = value;
			}
		}

		public bool Perms
		{
			get
			{
				return this.perms;
			}
			set
			{
				this.perms = value;
			}
		}

		public bool Owner
		{
			get
			{
				return this.owner;
			}
			set
			{
				this.owner = value;
			}
		}

		public bool Group
		{
			get
			{
				return this.group;
			}
			set
			{
				this.group = value;
			}
		}

		public TimeSpan Timeout
		{
			get
			{
				return this.timeout;
			}
			set
			{
				this.timeout = value;
			}
		}

		/// <summary>
		/// How far apart two modification times may be and still count as equal (rsync's
		/// --modify-window); zero compares them exactly.
		/// </summary>
		public TimeSpan DateTimeWindow { get; set; }

		public int MaxRetries
		{
			get
			{
				return this.maxRetries;
			}
			set
			{
				this.maxRetries = value;
				// For example, MaxRetries = 3 with InPlace false turns KeepPartial on. With
				// InPlace true, KeepPartial is left alone. Setting MaxRetries back to 0 does not
				// turn KeepPartial off again.
				if (this.maxRetries > 0 && !this.InPlace)
				{
					this.KeepPartial = true;
				}
			}
		}

		public TimeSpan RetryInterval
		{
			get
			{
				return this.retryInterval;
			}
			set
			{
				this.retryInterval = value;
			}
		}

		public ulong MaxDataTransfer
		{
			get
			{
				return this.maxDataTransfer;
			}
			set
			{
				this.maxDataTransfer = value;
			}
		}

		public int UserMaxLinkDestArgCount
		{
			get
			{
				return this.userMaxLinkDestArgCount;
			}
			set
			{
				this.userMaxLinkDestArgCount = value;
			}
		}

		public bool NoAcl
		{
			get
			{
				return this.noacl;
			}
			set
			{
				this.noacl = value;
			}
		}

		/// <summary>
		/// NoAcl is read at the time of the call, so it must be set first. The paths are written
		/// into whichever EncryptionOptions is current at that moment. An EncryptionOptions created
		/// later by SaveAndClearEncryptionOptions starts with empty paths again. RemoteRsyncPath is
		/// not touched.
		/// </summary>
		public RsyncPackage SetPackageVersion(RsyncPackage.AvailableVersions version)
		{
			RsyncPackage rsyncPackage = new RsyncPackage();
			rsyncPackage.RequestVersion(version, this.NoAcl);
			this.LocalRsyncPath = Path.FromString(rsyncPackage.RsyncPath);
			this.KillPath = Path.FromString(rsyncPackage.KillPath);
			this.SshPath = Path.FromString(rsyncPackage.SshPath);
			this.SshKeygenPath = Path.FromString(rsyncPackage.SshKeygenPath);
			this.encryptionOptions.RsyncryptoPath = Path.FromString(rsyncPackage.RsyncryptoPath);
			this.encryptionOptions.GzipPath = Path.FromString(rsyncPackage.GzipPath);
			return rsyncPackage;
		}

		/// <summary>
		/// Builds on SetPackageVersion and also points the ssh key paths at the files PPKey uses.
		/// GetPrivateKeyFilePath returns a path even when no key exists yet, so this succeeds
		/// before any key pair has been generated.
		/// </summary>
		public RsyncPackage SetupPackagePaths(RsyncPackage.AvailableVersions version)
		{
			RsyncPackage rsyncPackage = this.SetPackageVersion(version);
			PPKey pPKey = new PPKey();
			this.SshPrivateKeyPath = Path.FromString(pPKey.GetPrivateKeyFilePath().FullName);
			this.SshKnownHostsPath = Path.FromString(pPKey.GetKnownHostsFilePath());
			return rsyncPackage;
		}

		protected override void ChangeVssSnapshotOptions(VssSnapshotOptions vssOptions)
		{
			// Snapshots made for these options are always exposed, whatever the caller asked for.
			vssOptions.ExposeSnapshots = true;
		}

		public CompareDestType CompareDestType
		{
			get
			{
				return this.compareDestType;
			}
			set
			{
				this.compareDestType = value;
			}
		}

		public EncryptionOptions EncryptionOptions
		{
			get
			{
				return this.encryptionOptions;
			}
			set
			{
				this.encryptionOptions = value;
			}
		}

		public void SaveAndClearEncryptionOptions()
		{
			// The current object is set aside as it is, and a fresh one with default mode, paths
			// and flags takes its place.
			this.savedEncryptionOptions.Push(this.encryptionOptions);
			this.encryptionOptions = new EncryptionOptions();
		}

		public void RestoreEncryptionOptions()
		{
			// Unlike the selection restores, a restore with nothing saved leaves the current
			// encryption options in place instead of resetting them.
			if (this.savedEncryptionOptions.Count > 0)
			{
				this.encryptionOptions = this.savedEncryptionOptions.Pop();
			}
		}
	}
}
