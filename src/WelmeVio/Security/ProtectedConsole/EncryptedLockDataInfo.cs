using System;
using System.IO;
using System.Text;

namespace WelmeVio.Security.ProtectedConsole
{
	/// <summary>
	/// Defines how the lock data will be encrypted.
	/// </summary>
	public class EncryptedLockDataInfo
	{
		internal const int CurrentVersion = 1;

		/// <summary>
		/// Defines how the lock data was encrypted and must be decrypted.
		/// </summary>
		/// <param name="version">Encryption routine version.</param>
		/// <param name="iv">Initialization vector. Defines additional randomization details.</param>
		/// <param name="encryptedLockData">Encrypted lock data.</param>
		public EncryptedLockDataInfo(int version, byte[] iv, byte[] encryptedLockData)
		{
			Version = version;
			IV = iv;
			EncryptedLockData = encryptedLockData;
		}

		/// <summary>
		/// Defines how the lock data was encrypted and must be decrypted using the current encryption routine.
		/// </summary>
		/// <param name="iv">Initialization vector. Defines additional randomization details.</param>
		/// <param name="encryptedLockDatalockData">Encrypted lock data.</param>
		public EncryptedLockDataInfo(byte[] iv, byte[] encryptedLockDatalockData)
			: this(CurrentVersion, iv, encryptedLockDatalockData)
		{
		}

		/// <summary>
		/// Encryption routine version.
		/// </summary>
		public int Version { get; }

		/// <summary>
		/// Initialization vector. Defines additional randomization details.
		/// </summary>
		public byte[] IV { get; }

		/// <summary>
		/// Encrypted lock data.
		/// </summary>
		public byte[] EncryptedLockData { get; }

		/// <summary>
		/// Layout: Int32 version, Int32 IV length, IV bytes, Int32 data length, data bytes, with
		/// little-endian integers. For a 16-byte IV and 32 bytes of data this gives 4+4+16+4+32 =
		/// 60 bytes. The fields must be written in the order FromArray reads them.
		/// </summary>
		public byte[] ToArray()
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				// Version
				writer.Write(Version);
				// IV length
				writer.Write(IV.Length);
				// IV
				writer.Write(IV);
				// Encrypted lock data
				writer.Write(EncryptedLockData.Length);
				writer.Write(EncryptedLockData);

				return stream.ToArray();
			};
		}

		/// <summary>
		/// Throws ArgumentException for versions newer than CurrentVersion; older and negative
		/// versions are accepted. ReadBytes returns fewer bytes than asked at the end of the
		/// stream, so truncated input can yield short arrays instead of an error. A short header
		/// throws EndOfStreamException.
		/// </summary>
		public static EncryptedLockDataInfo FromArray(byte[] data)
		{
			using (var stream = new MemoryStream(data))
			using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
			{
				// Version
				var version = reader.ReadInt32();
				if (version > CurrentVersion)
					throw new ArgumentException(String.Format("Failed to deserialize {0}, version {1} is not supported.", nameof(EncryptedLockDataInfo), version));

				// IV
				var ivLength = reader.ReadInt32();
				var iv = reader.ReadBytes(ivLength);

				// Encrypted Lock Data
				var encDataLength = reader.ReadInt32();
				var encData = reader.ReadBytes(encDataLength);

				return new EncryptedLockDataInfo(version, iv, encData);
			}
		}
	}
}
