using System;
using System.IO;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.CryptoService;
using WelmeVio.BackupEncryption.KeyManagement;

namespace WelmeVio.BackupEncryption.StreamManagement
{
	/// <summary>
	/// Creates Encryption AES streams. A new file gets a new master key, encrypted with the
	/// password, in its meta file; an existing one opens only with the password its key was
	/// encrypted with (EncryptionAesInvalidPasswordException otherwise).
	/// </summary>
	public class EncryptionAesStreamFactory : IBackupEncryptionStreamFactory
	{
		readonly IEncryptionAesConfigurationProvider configurationProvider;

		public EncryptionAesStreamFactory(IEncryptionAesConfigurationProvider configurationProvider)
		{
			this.configurationProvider = configurationProvider;
		}

		public Stream CreateEncryptionStream(string filePath, string password, FileMode mode, FileAccess access)
		{
			var settings = new EncryptionAesSettings(filePath, password) { FullInitialization = true };
			IEncryptionAesMetaFile metaFile = new EncryptionAesMetaFileFactory(new EncryptionAesMasterEncryptionKeyInfoFactory()).CreateAesMetaFile(settings);
			bool newFile = mode == FileMode.Create || mode == FileMode.CreateNew || !File.Exists(settings.MetaFilePath);
			if (newFile)
				metaFile.Save();
			else
				metaFile.Load();

			var backendStream = new FileStreamEx(filePath, mode, access, FileShare.Read, false);
			IEncryptionAesCryptoService cryptoService = new EncryptionAesCryptoServiceFactory(configurationProvider).CreateEncryptionAesCryptoService(metaFile);
			var stream = new EncryptionAesStream(() => cryptoService, configurationProvider, new EncryptionAesStreamHelper(configurationProvider), backendStream);
			return new EncryptionAesFileStream(stream, metaFile, cryptoService);
		}

		/// <summary>
		/// The stream handed out: on closing, the meta file takes the length written.
		/// </summary>
		sealed class EncryptionAesFileStream : Stream
		{
			readonly EncryptionAesStream stream;
			readonly IEncryptionAesMetaFile metaFile;
			readonly IEncryptionAesCryptoService cryptoService;

			public EncryptionAesFileStream(EncryptionAesStream stream, IEncryptionAesMetaFile metaFile, IEncryptionAesCryptoService cryptoService)
			{
				this.stream = stream;
				this.metaFile = metaFile;
				this.cryptoService = cryptoService;
			}

			public override bool CanRead { get { return stream.CanRead; } }
			public override bool CanSeek { get { return stream.CanSeek; } }
			public override bool CanWrite { get { return stream.CanWrite; } }
			public override long Length { get { return stream.Length; } }
			public override long Position { get { return stream.Position; } set { stream.Position = value; } }
			public override void Flush() { stream.Flush(); }
			public override long Seek(long offset, SeekOrigin origin) { return stream.Seek(offset, origin); }
			public override void SetLength(long value) { stream.SetLength(value); }
			public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
			public override void Write(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					stream.Dispose();
					if (metaFile.IsChanged)
						metaFile.Save();
					cryptoService.Dispose();
				}
				base.Dispose(disposing);
			}
		}
	}
}
