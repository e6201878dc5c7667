using WelmeVio.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeVio.BA.ForensicData
{
	/// <summary>
	/// Class responsible for cleaning up forensics data that is created during backup execution
	/// </summary>
	public class ForensicDataCleaner
	{
		/// <summary>
		/// The maximum number of days that forensic data should be kept for
		/// </summary>
		private const int MaximumNumberOfDaysToKeep = 60;

		/// <summary>
		/// The maximum number of bytes that forensics data should occupy on the disk
		/// </summary>
		private const int MaximumBytesToKeep = 10 * 1024 * 1024;

		/// <summary>
		/// Delete any forensic data that is older than <see cref="MaximumNumberOfDaysToKeep"/> days, or inducing
		/// the new forensic data to be created will occupy more than <see cref="MaximumBytesToKeep"/> bytes
		/// </summary>
		/// <param name="forensicsPath">The folder where forensics data is saved</param>
		/// <returns>The number of files deleted</returns>
		public static int DeleteOldForensicFilesIfRequired(string forensicsPath)
		{
			int deletedFilesCount = 0;
			if (!Directory.Exists(forensicsPath))
			{
				return deletedFilesCount;
			}

			// Files are ordered oldest first, so both passes delete from the oldest.
			var forensicFiles = GetForensicFiles(forensicsPath);
			if (!forensicFiles.Any())
			{
				return deletedFilesCount;
			}

			var now = DateTime.UtcNow;
			foreach (var forensicFile in forensicFiles)
			{
				// Stops at the first file still within 60 days; every later file is newer.
				if (forensicFile.CreationTimeUtc.AddDays(MaximumNumberOfDaysToKeep) >= now)
				{
					break;
				}

				Delete(forensicFile);
				deletedFilesCount++;
			}

			// Skip assumes each counted file is gone. Delete logs failures without rethrowing, so
			// a file that could not be deleted is still left out of the size total.
			forensicFiles = forensicFiles.Skip(deletedFilesCount).ToList();
			var forensicBytesSize = forensicFiles.Sum(f => f.Length);
			// Deletes the oldest files until the total is at most 10 MiB (10,485,760 bytes). For
			// example, 12 MiB made of 3 MiB files loses one file and keeps 9 MiB.
			foreach (var forensicFile in forensicFiles)
			{
				if (forensicBytesSize <= MaximumBytesToKeep)
				{
					break;
				}

				forensicBytesSize -= forensicFile.Length;
				Delete(forensicFile);
				deletedFilesCount++;
			}

			return deletedFilesCount;
		}

		private static List<FileInfo> GetForensicFiles(string forensicsPath)
		{
			try
			{
				return (new DirectoryInfo(forensicsPath))
					.GetFiles()
					.OrderBy(f => f.CreationTimeUtc)
					.ToList();
			}
			catch(Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, nameof(ForensicDataCleaner), string.Empty, "Unexpected exception listing forensic files", ex);
				return new List<FileInfo>();
			}
		}

		private static void Delete(FileInfo forensicFile)
		{
			string filePath = forensicFile.FullName;
			try
			{
				File.Delete(filePath);
			}
			catch(Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, nameof(ForensicDataCleaner), string.Empty, string.Format("Error deleting forensic file '{0}'", filePath), ex);
			}
		}
	}
}
