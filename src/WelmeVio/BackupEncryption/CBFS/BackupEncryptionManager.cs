using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CBFSConnect;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.CryptoService;
using WelmeVio.BackupEncryption.KeyManagement;
using WelmeVio.BackupEncryption.StreamManagement;

namespace WelmeVio.BackupEncryption.CBFS
{
	/// <summary>
	/// Opens encrypted backup folders through the CBFS driver: each file of the folder is kept
	/// encrypted with its meta file beside it, and the handler's virtual directory shows it clear.
	/// A folder of a destination that stores clear text is shown as it is. Handlers of one folder
	/// are shared (counted) unless one of them asked to be exclusive.
	/// </summary>
	public class BackupEncryptionManager : IBackupEncryptionManager
	{
		/// <summary>
		/// Beside a backup folder whose password is being changed, the meta files as they were,
		/// until the change is cleaned up.
		/// </summary>
		const string OldMetaFilesSuffix = ".oldmeta";

		readonly IBackupEncryptionStreamFactory streamFactory;
		readonly IEncryptionAesConfigurationProvider configurationProvider;
		readonly Dictionary<string, CBFSConnectHandler> handlers = new Dictionary<string, CBFSConnectHandler>(StringComparer.OrdinalIgnoreCase);

		public BackupEncryptionManager(IBackupEncryptionStreamFactory streamFactory, IEncryptionAesConfigurationProvider configurationProvider)
		{
			this.streamFactory = streamFactory;
			this.configurationProvider = configurationProvider;
		}

		public ICBFSConnectHandler AcquireHandler(string backupDirectory, string password, bool readOnly, bool createIfMissing, bool exclusive)
		{
			if (!Directory.Exists(backupDirectory))
			{
				if (!createIfMissing)
					throw new DirectoryNotFoundException(backupDirectory);
				Directory.CreateDirectory(backupDirectory);
			}

			lock (handlers)
			{
				CBFSConnectHandler handler;
				if (handlers.TryGetValue(backupDirectory, out handler))
				{
					if (exclusive || handler.Exclusive)
						throw new IOException(string.Format("The encrypted backup folder '{0}' is in use.", backupDirectory));
					if (handler.Password != password)
						throw new ErrorHandling.EncryptionAesInvalidPasswordException();
					if (!readOnly && handler.Driver != null)
						handler.Driver.ReadOnly = false;
					handler.Uses++;
					return handler;
				}

				handler = new CBFSConnectHandler(backupDirectory, password, exclusive);
				if (configurationProvider.EncryptionKind == EncryptionKind.EncryptedWithCBFS)
				{
					var driver = new CBFSConnect.CBFS(new EncryptedFolder(streamFactory, backupDirectory, password)) { ReadOnly = readOnly };
					driver.StorageFailed += (sender, e) => handler.StorageFailure.Cancel();
					driver.Mount();
					handler.Driver = driver;
				}
				handlers.Add(backupDirectory, handler);
				return handler;
			}
		}

		public void ReleaseHandler(ICBFSConnectHandler handler)
		{
			var connectHandler = (CBFSConnectHandler)handler;
			lock (handlers)
			{
				if (--connectHandler.Uses > 0)
					return;
				handlers.Remove(connectHandler.BackupDirectory);
			}
			if (connectHandler.Driver != null)
				connectHandler.Driver.Unmount();
		}

		/// <summary>
		/// Re-encrypts the master key of every encrypted file under the folder with the new
		/// password. The old password is tried on all of them before any is changed; the meta files
		/// as they were are kept beside the folder, and put back if the change fails half way.
		/// </summary>
		public void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword)
		{
			var metaFileFactory = new EncryptionAesMetaFileFactory(new EncryptionAesMasterEncryptionKeyInfoFactory());
			List<IEncryptionAesMetaFile> metaFiles = Directory.GetFiles(backupBaseDir, EncryptionAesExtensions.META_MASK, SearchOption.AllDirectories)
				.Select(meta => metaFileFactory.CreateAesMetaFile(new EncryptionAesSettings(meta.Substring(0, meta.Length - EncryptionAesExtensions.META_EXTENSION.Length), oldPassword) { FullInitialization = true }))
				.ToList();
			foreach (var metaFile in metaFiles)
				metaFile.Load();

			string oldMetaFiles = GetOldMetaFilesDirectory(backupBaseDir);
			var kept = new List<KeyValuePair<string, string>>();
			try
			{
				for (int ix = 0; ix < metaFiles.Count; ix++)
				{
					string meta = metaFiles[ix].Settings.MetaFilePath;
					string copy = Path.Combine(oldMetaFiles, meta.Substring(backupBaseDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
					Directory.CreateDirectory(Path.GetDirectoryName(copy));
					File.Copy(meta, copy, true);
					kept.Add(new KeyValuePair<string, string>(copy, meta));

					metaFiles[ix].ChangePasswordAndSave(newPassword);
					progress?.Report((ix + 1) * 100 / metaFiles.Count);
				}
			}
			catch
			{
				foreach (var copy in kept)
					File.Copy(copy.Key, copy.Value, true);
				throw;
			}
			progress?.Report(100);
		}

		public void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir)
		{
			string oldMetaFiles = GetOldMetaFilesDirectory(backupBaseDir);
			if (Directory.Exists(oldMetaFiles))
				Directory.Delete(oldMetaFiles, true);
		}

		static string GetOldMetaFilesDirectory(string backupBaseDir)
		{
			return backupBaseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + OldMetaFilesSuffix;
		}

		/// <summary>
		/// The files of a backup folder as the driver reaches them: each through an encryption
		/// stream with the password, a file without its meta file (stored clear) as it is; meta
		/// files are not shown.
		/// </summary>
		sealed class EncryptedFolder : ICBFSStorage
		{
			readonly IBackupEncryptionStreamFactory streamFactory;
			readonly string directory;
			readonly string password;

			public EncryptedFolder(IBackupEncryptionStreamFactory streamFactory, string directory, string password)
			{
				this.streamFactory = streamFactory;
				this.directory = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				this.password = password;
			}

			public IEnumerable<string> ListFiles()
			{
				return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
					.Where(file => !file.IsMetaFile())
					.Select(file => file.Substring(directory.Length + 1));
			}

			public Stream OpenFile(string name, bool write)
			{
				string file = Path.Combine(directory, name);
				if (write)
					Directory.CreateDirectory(Path.GetDirectoryName(file));
				else if (!File.Exists(file.GetMetaFilePath()))
					return File.OpenRead(file);
				return streamFactory.CreateEncryptionStream(file, password, write ? FileMode.Create : FileMode.Open, write ? FileAccess.ReadWrite : FileAccess.Read);
			}

			public void DeleteFile(string name)
			{
				string file = Path.Combine(directory, name);
				File.Delete(file);
				File.Delete(file.GetMetaFilePath());
			}
		}

		sealed class CBFSConnectHandler : ICBFSConnectHandler
		{
			public CBFSConnectHandler(string backupDirectory, string password, bool exclusive)
			{
				BackupDirectory = backupDirectory;
				Password = password;
				Exclusive = exclusive;
				Uses = 1;
			}

			public string BackupDirectory { get; }
			public string Password { get; }
			public bool Exclusive { get; }
			public int Uses { get; set; }
			public CBFSConnect.CBFS Driver { get; set; }
			public CancellationTokenSource StorageFailure { get; } = new CancellationTokenSource();

			public string VirtualDirectory
			{
				get { return Driver != null ? Driver.MountPoint : BackupDirectory; }
			}

			public CancellationToken StorageFailureToken
			{
				get { return StorageFailure.Token; }
			}

			public string EncryptedDirectory
			{
				get { return BackupDirectory; }
			}

			/// <summary>
			/// A file of the folder is stored encrypted when its meta file is beside it.
			/// </summary>
			public bool IsEncryptionSupported(string path)
			{
				return File.Exists(path.GetMetaFilePath());
			}
		}
	}
}
