using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.KeyManagement;
using WelmeVio.IO;
using System;
using System.IO;
using System.Text;
using WelmeVio.BackupEncryption.StreamManagement;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Encryption AES Metadata
	/// </summary>
	/// <remarks>
	/// Version 0: IV is generated from UserData string by stream position.
	/// </remarks>
	internal class EncryptionAesMetaFile: IEncryptionAesMetaFile {
		/// <summary>
		/// Meta file version. Version 0: IV is generated from UserData string by stream position
		/// </summary>
		const int MetaFileVersion = 0;
		
		/// <summary>
		/// Version - backward-compatibility
		/// </summary>
		int _Version;
		
		/// <summary>
		/// Gets version - backward-compatibility
		/// </summary>
		public int Version {
			get { return _Version; }
		}
		
		/// <summary>
		/// Metafile content: Length of the original (non-encrypted) file
		/// </summary>
		long _UserDataLengthBytes;
		
		/// <summary>
		/// Gets or sets metafile content: Length of the original (non-encrypted) file
		/// </summary>
		public long UserDataLengthBytes {
			get { return _UserDataLengthBytes; }
			set {
				if (_UserDataLengthBytes != value) {
					_UserDataLengthBytes = value;
					_IsChanged = true;
				}
			}
		}
		
		/// <summary>
		/// Metafile content: password-encrypted master encryption key binary data.
		/// </summary>
		byte[] _MasterEncryptionKeyBytes;

		/// <summary>
		/// Metafile content: master encryption key data.
		/// </summary>
		EncryptionAesMasterEncryptionKeyInfo _MasterEncryptionKeyInfo;
		
		/// <summary>
		/// Gets metafile content: master encryption key data.
		/// </summary>
		public EncryptionAesMasterEncryptionKeyInfo MasterEncryptionKeyInfo {
			get {
				DecryptMasterKeyIfRequired();
				return _MasterEncryptionKeyInfo;
			}
		}

#pragma warning disable S4487 // Unread "private" fields should be removed
		/// <summary>
		/// Encryption key information factory.
		/// </summary>
		readonly IEncryptionAesMasterEncryptionKeyInfoFactory encryptionKeyInfoFactory;

		/// <summary>
		/// Metadata settings
		/// </summary>
		readonly EncryptionAesSettings _Settings;

		/// <summary>
		/// Gets metadata settings
		/// </summary>
		public EncryptionAesSettings Settings {
			get { return _Settings; }
		}
#pragma warning restore S4487 // Unread "private" fields should be removed

		/// <summary>
		/// Volatile. Flag. True if Load() or Save() has been already called.
		/// </summary>
		volatile bool _IsInitialized;
		
		/// <summary>
		/// Volatile. Flag. True if UserDataLength has been changed since last Load/Save.
		/// </summary>
		volatile bool _IsChanged;
		
		/// <summary>
		/// Gets flag. True if UserDataLength has been changed since last Load/Save.
		/// </summary>
		public bool IsChanged {
			get { return _IsChanged; }
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="encryptionKeyInfoFactory">Encryption key information factory.</param>
		/// <param name="settings">Encryption settings.</param>
		public EncryptionAesMetaFile(IEncryptionAesMasterEncryptionKeyInfoFactory encryptionKeyInfoFactory, EncryptionAesSettings settings) {
			if (settings == null)
				throw new ArgumentNullException("settings");

			this.encryptionKeyInfoFactory = encryptionKeyInfoFactory;
			_Settings = settings;
		}

		/// <summary>
		/// Saves metafile to the path provided.
		/// </summary>
		public void Save() {
			GenerateMasterKeyIfRequired();

			string filePath = _Settings.MetaFilePath;
			// Save to memory stream first, then quickly copy to file, to minimize the risk of inconsistent file
			using (MemoryStream memoryStream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(memoryStream, Encoding.UTF8, true)) {
					writer.Write(_Version);
					writer.Write(_UserDataLengthBytes);
					writer.Write(_MasterEncryptionKeyBytes, 0, _MasterEncryptionKeyBytes.Length);
				}
				memoryStream.Position = 0;
				// We need to provide ReadWrite access into the file, otherwise an IOException occurs
				// saying that the file is being used by another process.
				using (FileStreamEx fileStream = new FileStreamEx(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, true)) {
					memoryStream.CopyTo(fileStream);
					fileStream.Flush();
				}
			}

			_IsInitialized = true;
			_IsChanged = false;
		}

		/// <summary>
		/// Loads metafile from the path provided.
		/// </summary>
		public void Load() {
			if (!_IsInitialized && !_IsChanged) {
				string filePath = _Settings.MetaFilePath;
				// Copy to memory stream first, then read from memory, to minimize the risk of inconsistent file reading
				using (MemoryStream memoryStream = new MemoryStream()) {
					using (FileStreamEx fileStream = new FileStreamEx(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, true)) {
						fileStream.CopyTo(memoryStream);
					}
					memoryStream.Position = 0;
					if (memoryStream.Length == 0) {
						throw new InvalidOperationException(String.Format("Meta file '{0}' length is zero.", filePath));
					}
					using (BinaryReader reader = new BinaryReader(memoryStream, Encoding.UTF8, true)) {
						int version = reader.ReadInt32();
						if (version > MetaFileVersion) {
							throw new InvalidOperationException(String.Format("Meta file '{0}' version ({1}) is > maximum supported version ({2})", filePath, version, MetaFileVersion));
						}
						_Version = version;
						_UserDataLengthBytes = reader.ReadInt64();
						int length = (int)(memoryStream.Length - memoryStream.Position);
						if (length <= 0) {
							throw new InvalidOperationException(String.Format("Meta file '{0}' length ({1}) is less than expected.", filePath, memoryStream.Length));
						}
						_MasterEncryptionKeyBytes = reader.ReadBytes(length);
						_MasterEncryptionKeyInfo = null;
					}
				}

				_IsInitialized = true;
			}

			if (_Settings.FullInitialization) {
				DecryptMasterKeyIfRequired();
			}
		}

		/// <summary>
		/// Moves metafile physically to the new encrypted file location.
		/// </summary>
		/// <param name="filePath">New encrypted file location</param>
		public void SaveForFile(string filePath) {
			if (string.IsNullOrWhiteSpace(filePath))
				throw new ArgumentNullException("filePath");

			if (_IsChanged)
				Save();

			string oldFilePath = _Settings.MetaFilePath;
			_Settings.FilePath = filePath;
			string newFilePath = _Settings.MetaFilePath;
			_IsChanged = true;
			if (File.Exists(oldFilePath)) {
				FileRoutines.Move(oldFilePath, newFilePath);
				_IsChanged = false;
			}
		}

		/// <summary>
		/// Deletes metafile.
		/// </summary>
		/// <returns>Operation error code</returns>
		public int Delete() {
			int error = 0;
			_IsChanged = false;
			string filePath = _Settings.MetaFilePath;
			if (File.Exists(filePath)) {
				error = FileRoutines.MoveAndDelete(filePath);
				_IsChanged = true;
			}
			return error;
		}

		/// <summary>
		/// Reencrypts Meta file including Master Encryption Key with new password and saves data to file.
		/// </summary>
		/// <param name="newPassword">New password</param>
		public void ChangePasswordAndSave(string newPassword) {
			EncryptWithNewPassword(newPassword);

			Save();
		}

		/// <summary>
		/// Reencrypts Meta file including Master Encryption Key with new password.
		/// </summary>
		/// <param name="newPassword">New password</param>
		void EncryptWithNewPassword(string newPassword) {
			Load();

			_MasterEncryptionKeyInfo = MasterEncryptionKeyInfo.Clone(newPassword);

			using (MemoryStream stream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true)) {
					_MasterEncryptionKeyInfo.EncryptedMasterEncryptionKey.WriteToBinary(writer);
				}
				_MasterEncryptionKeyBytes = stream.ToArray();
			}
		}

		/// <summary>
		/// Generates master key and encrypts it with password.
		/// </summary>
		void GenerateMasterKeyIfRequired() {
			if (_MasterEncryptionKeyBytes != null) // Master key is already restored/created.
				return;

			_MasterEncryptionKeyInfo = encryptionKeyInfoFactory.Generate(_Settings.Password);
			using (MemoryStream stream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true)) {
					_MasterEncryptionKeyInfo.EncryptedMasterEncryptionKey.WriteToBinary(writer);
				}
				_MasterEncryptionKeyBytes = stream.ToArray();
			}
		}

		/// <summary>
		/// Decrypts master key.
		/// </summary>
		void DecryptMasterKeyIfRequired() {
			if (_MasterEncryptionKeyInfo != null) // Master key is already restored/created.
				return;

			if (_MasterEncryptionKeyBytes == null) {
				GenerateMasterKeyIfRequired();
			} else {
				using (MemoryStream stream = new MemoryStream(_MasterEncryptionKeyBytes)) {
					using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true)) {
						_MasterEncryptionKeyInfo = encryptionKeyInfoFactory.Restore(_Settings.Password, reader);
					}
				}
			}
		}
	}
}
