/*
 * Event data for one file going from a source path to a destination path, with its size and a hash
 * that is never null.
 */
namespace WelmeVio.Replicator {
    using WelmeVio.Encryption;
    using WelmeVio.Traverser;
    using System;
    using System.Security.Cryptography;

	public class FileEventArgs : EventArgs
	{
        public FileEventArgs(Path sourcePath, Path destinationPath, ulong size, Hash hash)
		{
			SourcePath = sourcePath;
			DestinationPath = destinationPath;
			Size = size;
			// Null becomes Hash.Empty, so readers of Hash need no null check.
			Hash = hash ?? Hash.Empty;
		}

        public FileEventArgs(Path sourcePath, Path destinationPath, ulong size)
		{
			SourcePath = sourcePath;
			DestinationPath = destinationPath;
			Size = size;
			Hash = Hash.Empty;
		}

		public Path SourcePath { get; }
		public Path DestinationPath { get; }
		public ulong Size { get; }
		public Hash Hash { get; }
	}
}
