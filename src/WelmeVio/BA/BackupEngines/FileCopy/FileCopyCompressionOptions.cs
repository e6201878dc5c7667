/*
 * Holds the compression choices for the File Copy engine as plain field-backed properties: whether
 * to compress, the level and archive format, self-extracting output, encryption with a password,
 * an optional working directory and multithreading. The public constructor sets the defaults. The
 * deserialization constructor leaves every field to the SettingsBase restore, so none of these
 * defaults are applied there.
 */
using System;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// Compression options for the File Copy engine.
	/// </summary>
	[Serializable, ClassSetting( ClassSectionType.Computer )]
	public class FileCopyCompressionOptions : SettingsBase {
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public FileCopyCompressionOptions() {
			// Compression, self-extracting output, encryption and the working directory start off,
			// password and directory start empty, level is Normal and only multithreading starts
			// on; fileFormat is not assigned, so it keeps its enum's default value.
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
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The SerializationInfo from the serialized stream.</param>
		/// <param name="context">The StreamingContext for the serialized stream.</param>
		public FileCopyCompressionOptions( System.Runtime.Serialization.SerializationInfo info,
											System.Runtime.Serialization.StreamingContext context )
			: base( info, context ) {
		}

		#endregion Constructors

		#region Private properties

		[Setting]
		private bool useCompression;

		[Setting]
		private CompressionLevelEnum compressionLevel;

		[Setting]
		private CompressionFileFormatEnum fileFormat;

		[Setting]
		private bool createSFX;

		[Setting]
		private bool encrypt;

		/// <summary>
		/// The password alone uses EncryptedHiddenSetting rather than Setting, so it is tagged
		/// differently from every other option.
		/// </summary>
		[EncryptedHiddenSetting]
		private string password;

		[Setting]
		private bool useWorkingDirectory;

		[Setting]
		private string workingDirectory;
		
		[Setting]
		private bool useMultithreading;

		#endregion Private properties

		#region Properties

		public bool UseCompression {
			get { return useCompression; }
			set { useCompression = value; }
		}

		public CompressionFileFormatEnum FileFormat {
			get { return fileFormat; }
			set { fileFormat = value; }
		}

		public CompressionLevelEnum CompressionLevel {
			get { return compressionLevel; }
			set { compressionLevel = value; }
		}

		public bool CreateSFX {
			get { return createSFX; }
			set { createSFX = value; }
		}

		public bool Encrypt {
			get { return encrypt; }
			set { encrypt = value; }
		}

		public string Password {
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// The flag and the path are independent: the path is kept while the flag is off, and
		/// neither setter checks its value.
		/// </summary>
		public bool UseWorkingDirectory {
			get { return useWorkingDirectory; }
			set { useWorkingDirectory = value; }
		}

		public string WorkingDirectory {
			get { return workingDirectory; }
			set { workingDirectory = value; }
		}

		public bool UseMultithreading {
			get { return useMultithreading; }
			set { useMultithreading = value; }
		}

		#endregion Properties
	}
}
