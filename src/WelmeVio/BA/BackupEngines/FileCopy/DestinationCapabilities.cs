using System;
using System.IO;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.FileCopy
{
	/// <summary>
	/// What the file system under a file copy target can store, found by looking at the target
	/// directory: whether it exists, whether it is an NTFS/ReFS volume (backup-semantics writes of
	/// directories with their NTFS attributes, hard links for the single instance store), and
	/// whether a file written there keeps the hidden and system attributes (found by writing a probe
	/// file, unless the caller only reads there).
	/// </summary>
	public class DestinationCapabilities
	{
		private DestinationCapabilities()
		{
		}

		public bool DestinationExists { get; private set; }

		public bool BackupWriteDirectory { get; private set; }

		public bool BackupRead { get; private set; }

		public bool SupportsHardLinks { get; private set; }

		public bool SupportsHiddenAttribute { get; private set; }

		public bool SupportsSystemAttribute { get; private set; }

		public static DestinationCapabilities GetCapabilities(Path targetPath)
		{
			return GetCapabilities(targetPath, true);
		}

		public static DestinationCapabilities GetCapabilities(Path targetPath, bool testWrite)
		{
			DestinationCapabilities result = new DestinationCapabilities();
			string directory = targetPath.NormalPath;

			result.DestinationExists = Directory.Exists(directory);
			if (!result.DestinationExists)
			{
				return result;
			}

			bool ntfsLike = IsNtfsLike(directory);
			result.BackupWriteDirectory = ntfsLike;
			result.BackupRead = ntfsLike;
			result.SupportsHardLinks = ntfsLike;
			if (!testWrite)
			{
				return result;
			}

			string probe = System.IO.Path.Combine(directory, "~capabilities" + Guid.NewGuid().ToString("N") + ".tmp");
			try
			{
				File.WriteAllBytes(probe, new byte[0]);
				result.SupportsHiddenAttribute = KeepsAttribute(probe, FileAttributes.Hidden);
				result.SupportsSystemAttribute = KeepsAttribute(probe, FileAttributes.System);
			}
			catch (IOException)
			{
				// A target that refuses the probe file keeps no attributes either.
			}
			catch (UnauthorizedAccessException)
			{
			}
			finally
			{
				if (File.Exists(probe))
				{
					File.SetAttributes(probe, FileAttributes.Normal);
					File.Delete(probe);
				}
			}
			return result;
		}

		private static bool IsNtfsLike(string directory)
		{
			try
			{
				string format = new DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(directory))).DriveFormat;
				return string.Equals(format, "NTFS", StringComparison.OrdinalIgnoreCase) || string.Equals(format, "ReFS", StringComparison.OrdinalIgnoreCase);
			}
			catch (ArgumentException)
			{
				// A share has no drive to ask.
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}

		private static bool KeepsAttribute(string file, FileAttributes attribute)
		{
			File.SetAttributes(file, attribute);
			bool kept = (File.GetAttributes(file) & attribute) == attribute;
			File.SetAttributes(file, FileAttributes.Normal);
			return kept;
		}
	}
}
