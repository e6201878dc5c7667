using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = System.IO.FileInfo;

namespace WelmeVio.Replicator
{
	/// <summary>
	/// Removes a directory with everything in it. Linked folders (junctions, symbolic links) are
	/// removed as links; what they point to is left alone.
	/// </summary>
	public static class DirectoryRemover
	{
		/// <summary>
		/// Removes the directory; throws an IOException naming the first thing that could not be
		/// removed.
		/// </summary>
		public static void RemoveDirectory(Path path)
		{
			List<FileError> errors = RemoveDirectoryWithErrorList(path, true);
			if (errors.Count > 0)
			{
				throw new IOException(string.Format("Could not remove {0}: {1}", errors[0].FilePath, errors[0].ErrorCode));
			}
		}

		public static List<FileError> RemoveDirectoryWithErrorList(Path path)
		{
			return RemoveDirectoryWithErrorList(path, false);
		}

		/// <summary>
		/// Removes what it can and lists what it could not, each with the reason; a directory that
		/// does not exist gives an empty list. With clearReadOnly, read-only files and folders are
		/// made writable first; otherwise they are listed as not removed.
		/// </summary>
		public static List<FileError> RemoveDirectoryWithErrorList(Path path, bool clearReadOnly)
		{
			List<FileError> errors = new List<FileError>();
			DirectoryInfo directory = new DirectoryInfo(path.NormalPath);
			if (directory.Exists)
			{
				Remove(directory, clearReadOnly, errors);
			}
			return errors;
		}

		private static void Remove(DirectoryInfo directory, bool clearReadOnly, List<FileError> errors)
		{
			if ((directory.Attributes & FileAttributes.ReparsePoint) == 0)
			{
				FileInfo[] files;
				DirectoryInfo[] subDirectories;
				try
				{
					files = directory.GetFiles();
					subDirectories = directory.GetDirectories();
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					errors.Add(new FileError(Path.FromString(directory.FullName), e.Message));
					return;
				}
				foreach (FileInfo file in files)
				{
					try
					{
						if (clearReadOnly && file.IsReadOnly)
							file.IsReadOnly = false;
						file.Delete();
					}
					catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
					{
						errors.Add(new FileError(Path.FromString(file.FullName), e.Message));
					}
				}
				foreach (DirectoryInfo subDirectory in subDirectories)
				{
					Remove(subDirectory, clearReadOnly, errors);
				}
			}
			try
			{
				if (clearReadOnly && (directory.Attributes & FileAttributes.ReadOnly) != 0)
					directory.Attributes &= ~FileAttributes.ReadOnly;
				directory.Delete(false);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				errors.Add(new FileError(Path.FromString(directory.FullName), e.Message));
			}
		}
	}
}
