/*
 * Holds the user-adjustable compression options for NTBackup-based backups as a settings object
 * derived from SettingsBase. Each option is a private field marked for persistence and exposed
 * through a plain get/set property with no validation. The parameterless constructor supplies
 * defaults, and the serialization constructor passes restoration to the base class.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines.FileCopy;

namespace WelmeVio.BA.BackupEngines.NTBackup
{
	/// <summary>
	/// Compression settings for NTBackup based backups.
	/// </summary>
	[ClassSetting(ClassSectionType.All), Serializable]
	public class NTBackupCompressionOptions : SettingsBase
	{
		#region Constructors

		/// <summary>
		/// Sets every field except fileFormat, which takes Zip64 from its field initializer
		/// instead.
		/// </summary>
		public NTBackupCompressionOptions() 
		{
			useCompression = false;
			compressionLevel = CompressionLevelEnum.Normal;
			createSFX = false;
			encrypt = false;
			password = string.Empty;
			useWorkingDirectory = false;
			workingDirectory = string.Empty;
			useMultithreading = true;
		}

		/// <summary>
		/// Only field initializers run before the base restores state, so until then fileFormat is
		/// Zip64 and the strings are null rather than empty.
		/// </summary>
		public NTBackupCompressionOptions(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Properties

		[Setting]
		private bool useCompression;
		public bool UseCompression
		{
			get { return useCompression; }
			set { useCompression = value; }
		}

		[Setting]
		private CompressionFileFormatEnum fileFormat = CompressionFileFormatEnum.Zip64;
		public CompressionFileFormatEnum FileFormat
		{
			get { return fileFormat; }
			set { fileFormat = value; }
		}

		[Setting]
		private CompressionLevelEnum compressionLevel;
		public CompressionLevelEnum CompressionLevel
		{
			get { return compressionLevel; }
			set { compressionLevel = value; }
		}

		[Setting]
		private bool createSFX;
		public bool CreateSFX
		{
			get { return createSFX; }
			set { createSFX = value; }
		}

		[Setting]
		private bool encrypt;
		public bool Encrypt
		{
			get { return encrypt; }
			set { encrypt = value; }
		}

		/// <summary>
		/// Marked EncryptedSetting rather than Setting, unlike every other persisted field here.
		/// </summary>
		[EncryptedSetting]
		private string password;
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		[Setting]
		private bool useWorkingDirectory;
		public bool UseWorkingDirectory
		{
			get { return useWorkingDirectory; }
			set { useWorkingDirectory = value; }
		}

		[Setting]
		private string workingDirectory;
		public string WorkingDirectory
		{
			get { return workingDirectory; }
			set { workingDirectory = value; }
		}

		/// <summary>
		/// Among the boolean options, only this one defaults to true in the parameterless
		/// constructor.
		/// </summary>
		[Setting]
		private bool useMultithreading;
		public bool UseMultithreading
		{
			get { return useMultithreading; }
			set { useMultithreading = value; }
		}

		#endregion

	}
}
