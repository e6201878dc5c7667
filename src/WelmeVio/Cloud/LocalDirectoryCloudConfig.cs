/*
 * Describes a local-directory target: a fixed path and backup mode, plus a timeout that can be
 * changed.
 */
using System;
using WelmeVio.Traverser;

namespace WelmeVio.Cloud
{
	public class LocalDirectoryCloudConfig
	{
		readonly Path _path;
		readonly LocalDirectoryBackupMode _backupMode;

		public Path Path
		{
			get
			{
				return _path;
			}
		}

		public LocalDirectoryBackupMode BackupMode
		{
			get
			{
				return _backupMode;
			}
		}

		/// <summary>
		/// Stays TimeSpan.Zero when the two-argument constructor is used and nothing sets it
		/// afterwards.
		/// </summary>
		public TimeSpan TimeoutValue { get; set; }

		public LocalDirectoryCloudConfig(Path path, LocalDirectoryBackupMode backupMode)
		{
			this._path = path;
			this._backupMode = backupMode;
		}

		public LocalDirectoryCloudConfig(Path path, LocalDirectoryBackupMode backupMode, TimeSpan timeoutValue) :
			this(path, backupMode)
		{
			this.TimeoutValue = timeoutValue;
		}

		/// <summary>
		/// Copies the backup mode and current timeout onto a new path, leaving this instance
		/// unchanged.
		/// </summary>
		public LocalDirectoryCloudConfig NewConfig(Path newPath)
		{
			return new LocalDirectoryCloudConfig(newPath, this._backupMode, this.TimeoutValue);
		}
	}
}
