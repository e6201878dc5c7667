/*
 * Path helpers that recognise a metadata file by its ".meta" suffix and build the metadata path
 * for a data file by appending that suffix.
 */
using WelmeVio.BackupEncryption.Configuration;
using System;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Extends string instances (file paths) with Encryption AES related logic
	/// </summary>
	internal static class EncryptionAesExtensions {
		/// <summary>
		/// Encrypted files meta extension
		/// </summary>
		public const string META_EXTENSION = ".meta";

		/// <summary>
		/// Encrypted files meta mask
		/// </summary>
		public const string META_MASK = "*" + META_EXTENSION;

		/// <summary>
		/// Determines if a path is an encrypted file Metadata path.
		/// </summary>
		/// <param name="filePath">The path of the metadata file.</param>
		/// <returns>True if the provided path has matching meta extension, false otherwise</returns>
		public static bool IsMetaFile(this string filePath) {
			// The comparison ignores case and uses the current culture because the culture
			// argument is null; null or whitespace paths are never meta files.
			return (!String.IsNullOrWhiteSpace(filePath) && filePath.EndsWith(META_EXTENSION, true, null));
		}

		/// <summary>
		/// Gets encrypted file Metadata path.
		/// </summary>
		/// <param name="filePath">Original file path</param>
		/// <returns>Encrypted file Metadata path.</returns>
		public static string GetMetaFilePath(this string filePath) {
			// Null or whitespace input is returned unchanged; otherwise "data.bin" becomes
			// "data.bin.meta".
			return (String.IsNullOrWhiteSpace(filePath) ? filePath : String.Format("{0}{1}", filePath, META_EXTENSION));
		}
	}
}
