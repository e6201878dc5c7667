/*
 * Holds the settings for one encryption step: a mode (none, encrypt or decrypt), paths to helper
 * executables and key files, and a set of flags. Every member is plain stored state except
 * UseNtStreams, which is computed from two of the flags. Each Path field starts as Path.Empty
 * rather than null, so a caller can read any path before it has been set. Options creates one
 * instance, keeps it on a stack for save and restore, and copies the two tool paths into it from a
 * package.
 */
using WelmeVio.Replicator;
using WelmeVio.Traverser;
namespace WelmeVio.Rsync
{
	public class EncryptionOptions
	{
		/// <summary>
		/// With no initializer this starts as ModeType.None, because None is the enum's first
		/// member and so its zero value.
		/// </summary>
		private EncryptionOptions.ModeType mode;

		private Path rsyncryptoPath = Path.Empty;

		private Path gzipPath = Path.Empty;

		private Path fileKeyPath = Path.Empty;

		private Path privateKeyPath = Path.Empty;

		private Path fileSizeCacheDirectory = Path.Empty;

		private Path sourceFilterTmpPath = Path.Empty;

		private Path obfuscationFilePath = Path.Empty;

		private bool deobfuscate;

		private bool timesOnly;

		/// <summary>
		/// This is the only flag that defaults to true; all the other bool fields start false.
		/// </summary>
		private bool rsyncryptoRiskyWrites = true;

		private bool backupNtStreams;

		private bool restoreNtStreams;

		private bool excludeNtStreamsDirs;

		public EncryptionOptions.ModeType Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				this.mode = value;
			}
		}

		public Path RsyncryptoPath
		{
			get
			{
				return this.rsyncryptoPath;
			}
			set
			{
				this.rsyncryptoPath = value;
			}
		}

		public Path GzipPath
		{
			get
			{
				return this.gzipPath;
			}
			set
			{
				this.gzipPath = value;
			}
		}

		public Path FileKeyPath
		{
			get
			{
				return this.fileKeyPath;
			}
			set
			{
				this.fileKeyPath = value;
			}
		}

		public Path PrivateKeyPath
		{
			get
			{
				return this.privateKeyPath;
			}
			set
			{
				this.privateKeyPath = value;
			}
		}

		public Path FileSizeCacheDirectory
		{
			get
			{
				return this.fileSizeCacheDirectory;
			}
			set
			{
				this.fileSizeCacheDirectory = value;
			}
		}

		public Path SourceFilterTmpPath
		{
			get
			{
				return this.sourceFilterTmpPath;
			}
			set
			{
				this.sourceFilterTmpPath = value;
			}
		}

		public Path ObfuscationFilePath
		{
			get
			{
				return this.obfuscationFilePath;
			}
			set
			{
				this.obfuscationFilePath = value;
			}
		}

		public bool Deobfuscate
		{
			get
			{
				return this.deobfuscate;
			}
			set
			{
				this.deobfuscate = value;
			}
		}

		public bool TimesOnly
		{
			get
			{
				return this.timesOnly;
			}
			set
			{
				this.timesOnly = value;
			}
		}

		public bool RsyncryptoRiskyWrites
		{
			get
			{
				return this.rsyncryptoRiskyWrites;
			}
			set
			{
				this.rsyncryptoRiskyWrites = value;
			}
		}

		public bool BackupNtStreams
		{
			get
			{
				return this.backupNtStreams;
			}
			set
			{
				this.backupNtStreams = value;
			}
		}

		public bool RestoreNtStreams
		{
			get
			{
				return this.restoreNtStreams;
			}
			set
			{
				this.restoreNtStreams = value;
			}
		}

		public bool ExcludeNtStreamsDirs
		{
			get
			{
				return this.excludeNtStreamsDirs;
			}
			set
			{
				this.excludeNtStreamsDirs = value;
			}
		}

		/// <summary>
		/// True when either the backup or the restore stream flag is set, for example backup false
		/// and restore true gives true. ExcludeNtStreamsDirs plays no part in it. There is no
		/// setter, so set one of the two underlying flags instead.
		/// </summary>
		public bool UseNtStreams
		{
			get
			{
				return this.backupNtStreams || this.restoreNtStreams;
			}
		}

		/// <summary>
		/// None is listed first, so a new EncryptionOptions and default(ModeType) both mean no
		/// encryption.
		/// </summary>
		public enum ModeType
		{
			None,
			Encrypt,
			Decrypt
		}
	}
}
