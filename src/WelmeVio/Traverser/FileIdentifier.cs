/*
 * Identifies a file by volume serial number and file index, with value equality and hashing. The
 * pair (0, 0) is the no-value marker used by the extension methods, ToString and GetHashCode, and
 * (0, 1) is exposed as Root. Comparisons with nullable identifiers are blocked at compile time by
 * error-level obsolete overloads.
 */
using System;

namespace WelmeVio.Traverser {
	public static class FileIdentifierExtensions {
		public static bool HasValue (this FileIdentifier fileId)
		{
			return fileId != FileIdentifier.Default;
		}

		public static bool IsDefault (this FileIdentifier fileId)
		{
			return fileId == FileIdentifier.Default;
		}
	}

	public struct FileIdentifier : IEquatable<FileIdentifier> {
		private readonly uint _volumeSerialNumber;
		private readonly ulong _fileIndex;

		public static FileIdentifier Default
		{
			get { return new FileIdentifier(0, 0); }
		}

		public static FileIdentifier Root
		{
			get { return new FileIdentifier(0, 1); }
		}

		public FileIdentifier(uint volumeSerialNumber, ulong fileIndex)
		{
			_volumeSerialNumber = volumeSerialNumber;
			_fileIndex = fileIndex;
		}

		public override int GetHashCode()
		{
			// Only Default hashes to 0; any other pair whose mix comes out 0 is moved to -1.
			// Example: Root gives (17 * 23 + 0) * 23 + 1 = 8994.
			if (this.IsDefault())
				return 0;
			unchecked {
				int hash = 17;
				hash = hash * 23 + VolumeSerialNumber.GetHashCode();
				hash = hash * 23 + FileIndex.GetHashCode();
				return hash == 0 ? -1 : hash;
			}
		}
		public bool Equals(FileIdentifier other)
		{
			if (VolumeSerialNumber != other.VolumeSerialNumber || FileIndex != other.FileIndex) return false;
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is FileIdentifier && Equals((FileIdentifier)obj);
		}

		public static bool operator == (FileIdentifier a, FileIdentifier b)
		{
			return a.Equals(b);
		}

		public static bool operator != (FileIdentifier a, FileIdentifier b)
		{
			return !(a == b);
		}

		/// <summary>
		/// These overloads win over the lifted comparison when an operand is FileIdentifier?, and
		/// the error-level Obsolete stops such comparisons from compiling, so a null can't silently
		/// compare unequal.
		/// </summary>
		[Obsolete("Review the code. Not supported.", true)]
		public static bool operator == (FileIdentifier? l, FileIdentifier r)
		{
			throw new NotImplementedException();
		}

		[Obsolete("Review the code. Not supported.", true)]
		public static bool operator == (FileIdentifier l, FileIdentifier? r)
		{
			throw new NotImplementedException();
		}

		[Obsolete("Review the code. Not supported.", true)]
		public static bool operator == (FileIdentifier? l, FileIdentifier? r)
		{
			throw new NotImplementedException();
		}

		[Obsolete("Review the code. Not supported.", true)]
		public static bool operator != (FileIdentifier? l, FileIdentifier r)
		{
			throw new NotImplementedException();
		}

		[Obsolete("Review the code. Not supported.", true)]
		public static bool operator != (FileIdentifier l, FileIdentifier? r)
		{
			throw new NotImplementedException();
		}

		[Obsolete("Review the code. Not supported.", true)]
		public static bool operator != (FileIdentifier? l, FileIdentifier? r)
		{
			throw new NotImplementedException();
		}

		public override string ToString()
		{
			if (this.IsDefault())
				return "{D}";
			// Example: new FileIdentifier(5, 42) prints "5:42".
			return String.Format("{0}:{1}", _volumeSerialNumber, _fileIndex);
		}

		public uint VolumeSerialNumber
		{
			get { return _volumeSerialNumber; }
		}

		public ulong FileIndex
		{
			get { return _fileIndex; }
		}
	}
}
