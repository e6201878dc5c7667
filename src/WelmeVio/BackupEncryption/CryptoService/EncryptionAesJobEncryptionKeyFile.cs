/*
 * Stores the password-protected job encryption key in a file as an Int32 version followed by the
 * encrypted key bytes, and exposes the decrypted key info. Save generates a key when none is held
 * and writes through a memory stream; Load reads the file once, checks the version and restores
 * the key info with the settings password. JobEncryptionKeyInfo restores lazily, or generates a
 * fresh key when nothing was loaded. ChangePasswordAndSave loads, re-encrypts under the new
 * password and saves. The _IsInitialized and _IsChanged flags decide whether Load still reads the
 * file.
 */
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.KeyManagement;
using WelmeVio.IO;
using System;
using System.IO;
using System.Text;
using WelmeVio.BackupEncryption.StreamManagement;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Job encryption key file information.
	/// </summary>
	/// <remarks>
	/// Key file version 0: IV is generated from UserData string by stream position.
	/// </remarks>
	internal class EncryptionAesJobEncryptionKeyFile: IEncryptionAesJobEncryptionKeyFile {
		/// <summary>
		/// Key file version. Version 0: IV is generated from UserData string by stream position
		/// </summary>
		const int KeyFileVersion = 0;

		/// <summary>
		/// Version - backward-compatibility
		/// </summary>
		int _Version;

		/// <summary>
		/// Gets version - backward-compatibility
		/// </summary>
		public int Version {
			// Stays 0 until Load reads a version from the file; Save writes this field as it is.
			get { return _Version; }
		}

		/// <summary>
		/// Job encryption key binary data
		/// </summary>
		byte[] _JobEncryptionKeyBytes;

		/// <summary>
		/// Job encryption key data
		/// </summary>
		EncryptionAesJobEncryptionKeyInfo _JobEncryptionKeyInfo;

		/// <summary>
		/// Gets job encryption key data
		/// </summary>
		public EncryptionAesJobEncryptionKeyInfo JobEncryptionKeyInfo {
			get {
				// Before Load or Save no bytes are held, so this getter generates a new key rather
				// than reading the file.
				DecryptJobEncryptionKeyIfRequired();
				return _JobEncryptionKeyInfo;
			}
		}

#pragma warning disable S4487 // Unread "private" fields should be removed
		/// <summary>
		/// Encryption key information factory.
		/// </summary>
		readonly IEncryptionAesJobEncryptionKeyInfoFactory jobEncryptionKeyInfoFactory;

		/// <summary>
		/// Job encryption key file settings
		/// </summary>
		readonly EncryptionAesJobEncryptionKeySettings _Settings;

		/// <summary>
		/// Gets job encryption key file settings
		/// </summary>
		public EncryptionAesJobEncryptionKeySettings Settings {
			get { return _Settings; }
		}
#pragma warning restore S4487 // Unread "private" fields should be removed

		/// <summary>
		/// Volatile. Flag. True if Load() or Save() has been already called.
		/// </summary>
		volatile bool _IsInitialized;

		/// <summary>
		/// Volatile. Flag. True if the file has been changed since last Load/Save.
		/// </summary>
		volatile bool _IsChanged;

		/// <summary>
		/// Gets flag. True if the file has been changed since last Load/Save.
		/// </summary>
		public bool IsChanged {
			get { return _IsChanged; }
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="jobEncryptionKeyInfoFactory">Job encryption key information factory.</param>
		/// <param name="settings">Job encryption settings.</param>
		public EncryptionAesJobEncryptionKeyFile(IEncryptionAesJobEncryptionKeyInfoFactory jobEncryptionKeyInfoFactory, EncryptionAesJobEncryptionKeySettings settings) {
			// Settings are checked early because every operation reads the path or the password
			// from them; the factory is not checked.
			if (settings == null)
				throw new ArgumentNullException("settings");

			this.jobEncryptionKeyInfoFactory = jobEncryptionKeyInfoFactory;
			_Settings = settings;
		}

		/// <summary>
		/// Saves job encryption key file to the configured path.
		/// </summary>
		public void Save() {
			// A key is generated only when no bytes are held, so saving after Load writes the same
			// encrypted key back.
			GenerateJobEncryptionKeyIfRequired();

			// The directory must exist before the file is opened with FileMode.Create.
			DirectoryEx.CreateDirectoryWithRetry(_Settings.JobEncryptionKeysDirectory);

			string filePath = _Settings.JobEncryptionKeyFilePath;
			// Save to memory stream first, then quickly copy to file, to minimize the risk of inconsistent file
			using (MemoryStream memoryStream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(memoryStream, Encoding.UTF8, true)) {
					// The layout is a 4-byte version followed by the raw key bytes with no length
					// prefix; Load takes everything after the version as the key.
					writer.Write(_Version);
					writer.Write(_JobEncryptionKeyBytes, 0, _JobEncryptionKeyBytes.Length);
				}
				memoryStream.Position = 0;
				// We need to provide ReadWrite access into the file, otherwise an IOException occurs
				// saying that the file is being used by another process.
				using (FileStreamEx fileStream = new FileStreamEx(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, false)) {
					memoryStream.CopyTo(fileStream);
					fileStream.Flush();
				}
			}

			// Marking the instance as initialized makes later Load calls skip the file, since what
			// was saved is already in memory.
			_IsInitialized = true;
			_IsChanged = false;
		}

		/// <summary>
		/// Loads job encryption key file from the configured path.
		/// </summary>
		public void Load() {
			// Reads at most once per instance, and not at all after a Save or after a Delete that
			// found a file, because both leave one of these flags set.
			if (!_IsInitialized && !_IsChanged) {
				string filePath = _Settings.JobEncryptionKeyFilePath;
				// Copy to memory stream first, then read from memory, to minimize the risk of inconsistent file reading
				using (MemoryStream memoryStream = new MemoryStream()) {
					using (FileStreamEx fileStream = new FileStreamEx(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, false)) {
						fileStream.CopyTo(memoryStream);
					}
					memoryStream.Position = 0;
					// An empty file is reported here; a file of 1 to 3 bytes still fails in
					// ReadInt32 with an end-of-stream error.
					if (memoryStream.Length == 0) {
						throw new InvalidOperationException(String.Format("JobEncryptionKey file '{0}' length is zero.", filePath));
					}
					using (BinaryReader reader = new BinaryReader(memoryStream, Encoding.UTF8, true)) {
						int version = reader.ReadInt32();
						// Only versions above KeyFileVersion are rejected; 0 and lower values are
						// accepted as read.
						if (version > KeyFileVersion) {
							throw new InvalidOperationException(String.Format("JobEncryptionKey file '{0}' version ({1}) is > maximum supported version ({2})", filePath, version, KeyFileVersion));
						}
						_Version = version;
						// The remaining bytes after the version; a file of exactly 4 bytes gives 0
						// and is rejected.
						int length = (int)(memoryStream.Length - memoryStream.Position);
						if (length <= 0) {
							throw new InvalidOperationException(String.Format("JobEncryptionKey file '{0}' length ({1}) is less than expected.", filePath, memoryStream.Length));
						}
						_JobEncryptionKeyBytes = reader.ReadBytes(length);
						// Clearing the old key info forces DecryptJobEncryptionKeyIfRequired to
						// restore from the bytes just read.
						_JobEncryptionKeyInfo = null;
					}
				}

				_IsInitialized = true;

				// Restoring with the settings password happens here, during Load, instead of on
				// first access to JobEncryptionKeyInfo.
				DecryptJobEncryptionKeyIfRequired();
			}
		}

		/// <summary>
		/// Deletes job encryption key file.
		/// </summary>
		/// <returns>Operation error code</returns>
		public int Delete() {
			// Returns 0 when there is no file; _IsChanged becomes true whenever a file was found,
			// even if MoveAndDelete reports an error.
			int error = 0;
			_IsChanged = false;
			string filePath = _Settings.JobEncryptionKeyFilePath;
			if (File.Exists(filePath)) {
				error = FileRoutines.MoveAndDelete(filePath);
				_IsChanged = true;
			}
			return error;
		}

		/// <summary>
		/// Reencrypts Job Encryption Key with new password and saves data to file.
		/// </summary>
		/// <param name="newPassword">New password</param>
		public void ChangePasswordAndSave(string newPassword) {
			// The file is written only after re-encryption succeeds, so a failure there leaves the
			// existing file untouched.
			EncryptWithNewPassword(newPassword);

			Save();
		}

		/// <summary>
		/// Reencrypts Job Encryption Key with new password.
		/// </summary>
		/// <param name="newPassword">New password</param>
		void EncryptWithNewPassword(string newPassword) {
			Load();

			// The key info is cloned under the new password, and the stored bytes are rebuilt from
			// its encrypted key so Save writes the new encryption.
			_JobEncryptionKeyInfo = _JobEncryptionKeyInfo.Clone(newPassword);

			using (MemoryStream stream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true)) {
					_JobEncryptionKeyInfo.EncryptedJobEncryptionKey.WriteToBinary(writer);
				}
				_JobEncryptionKeyBytes = stream.ToArray();
			}
		}

		/// <summary>
		/// Generates job encryption key and encrypts it with password.
		/// </summary>
		void GenerateJobEncryptionKeyIfRequired() {
			// Bytes already held, whether loaded or generated, are never replaced here.
			if (_JobEncryptionKeyBytes != null)
				return;

			// The new key is protected with the password from the settings.
			_JobEncryptionKeyInfo = jobEncryptionKeyInfoFactory.Generate(_Settings.Password);
			using (MemoryStream stream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true)) {
					_JobEncryptionKeyInfo.EncryptedJobEncryptionKey.WriteToBinary(writer);
				}
				_JobEncryptionKeyBytes = stream.ToArray();
			}
		}

		/// <summary>
		/// Decrypts job encryption key.
		/// </summary>
		void DecryptJobEncryptionKeyIfRequired() {
			// Once restored or generated, the key info is reused without touching the bytes again.
			if (_JobEncryptionKeyInfo != null) // Job encryption key is already restored/created.
				return;

			// With no bytes held, a new key is generated; otherwise the held bytes are restored
			// with the settings password.
			if (_JobEncryptionKeyBytes == null) {
				GenerateJobEncryptionKeyIfRequired();
			} else {
				using (MemoryStream stream = new MemoryStream(_JobEncryptionKeyBytes)) {
					using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true)) {
						_JobEncryptionKeyInfo = jobEncryptionKeyInfoFactory.Restore(_Settings.Password, reader);
					}
				}
			}
		}
	}
}
