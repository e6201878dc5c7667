/*
 * Event data for a file that was not copied: its destination, an actual path with a hard-link
 * flag, the file's info and the options used.
 */
namespace WelmeVio.Replicator
{
    using WelmeVio.Traverser;
    using System;

	public class FileNotCopiedEventArgs : EventArgs
	{
		public FileNotCopiedEventArgs(Path destinationPath, Path actualPath, bool actualPathIsHardLink, FileInfo fileInfo, Options usedOptions)
		{
			if (fileInfo == null) {
				throw new ArgumentNullException("fileInfo");
			}
			if (usedOptions == null) {
				throw new ArgumentNullException("usedOptions");
			}
			DestinationPath = destinationPath;
			ActualPathIsHardLink = actualPathIsHardLink;
			ActualPath = actualPath;
			FileInfo = fileInfo;
			UsedOptions = usedOptions;
		}

		public Path DestinationPath { get; }

		public Path ActualPath { get; }

		public bool ActualPathIsHardLink { get; }

		/// <summary>
		/// Size is read through FileInfo, which the constructor requires to be non-null.
		/// </summary>
		public ulong Size => FileInfo.Size;

		public FileInfo FileInfo { get; }

		public Options UsedOptions { get; }
	}
}
