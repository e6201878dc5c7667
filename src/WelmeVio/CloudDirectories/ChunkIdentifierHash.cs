/*
 * Compact cache value for one chunk: storage size, the hash code of the version id in place of the
 * string, retain-until date and MD5. The sign of the size field is the synchronized flag: negative
 * means synchronized, while SizeOnStorage returns the absolute value. Values are immutable, and
 * WithSynchronized and WithMaxRetainUntilDate return new ones. The int extensions apply the same
 * sign rule to bare sizes, so the int-valued cache can use it.
 */
using System;
using WelmeVio.Cloud;
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	internal static class ChunkIdentifierHashExtensions
	{
		public static bool IsDefault(this ChunkIdentifierHash chunkIdHash) { return chunkIdHash == ChunkIdentifierHash.Default; }
		public static bool HasValue(this ChunkIdentifierHash chunkIdHash) { return chunkIdHash != ChunkIdentifierHash.Default; }
		/// <summary>
		/// Negative means synchronized. WithSynchronized negates a positive value, e.g. 4096
		/// becomes -4096, and leaves a negative as it is; 0 stays 0 and so never reads as
		/// synchronized.
		/// </summary>
		public static bool IsSynchronized(this int val) { return val < 0; }
		public static int WithSynchronized(this int val) {
			return (val.IsSynchronized() ? val : -val);
		}
	}

	internal struct ChunkIdentifierHash: IEquatable<ChunkIdentifierHash>
	{
		/// <summary>
		/// All fields zero or default; IsDefault and HasValue compare against this.
		/// </summary>
		public static ChunkIdentifierHash Default { get { return new ChunkIdentifierHash(0); } }

		private ChunkIdentifierHash(int sizeOnStorage, int versionIdHashCode, DateTime retainUntilDate, HashMD5 hashMD5) {
			_sizeOnStorage = sizeOnStorage;
			_versionIdHashCode = versionIdHashCode;
			_retainUntilDate = retainUntilDate;
			_hashMD5 = hashMD5;
		}

		private ChunkIdentifierHash(int sizeOnStorage, string versionId, DateTime retainUntilDate, HashMD5 hashMD5)
			: this(sizeOnStorage, CloudProperties.GetVersionIdHashCode(versionId), retainUntilDate, hashMD5)
		{}


		public ChunkIdentifierHash(int sizeOnStorage):
			this(sizeOnStorage, 0, default(DateTime), HashMD5.Default) {}

		/// <summary>
		/// Takes the metadata size, version id hash, retain date and MD5; when synchronized is set
		/// the size is negated after the chained constructor runs.
		/// </summary>
		public ChunkIdentifierHash(CloudObjectMetadata metadata, bool synchronized = false)
			: this(metadata.Size.Get(), metadata.VersionId, metadata.RetainUntilDate, metadata.HashMD5)
		{
			if (synchronized) _sizeOnStorage = _sizeOnStorage.WithSynchronized();
		}

		public ChunkIdentifierHash(ChunkIdentifier chunkId, DateTime retainUntilDate)
			: this(chunkId, retainUntilDate, false) {}

		/// <summary>
		/// A negative SizeOnStorage throws, since the sign is kept for the flag; the check runs
		/// after the fields are set. ignoreMD5 stores HashMD5.Default instead of the identifier's
		/// MD5.
		/// </summary>
		public ChunkIdentifierHash(ChunkIdentifier chunkId, DateTime retainUntilDate, bool ignoreMD5)
			: this(chunkId.SizeOnStorage, chunkId.VersionId, retainUntilDate, ignoreMD5 ? HashMD5.Default : chunkId.HashMD5)
		{ if (chunkId.SizeOnStorage < 0) throw new ArgumentOutOfRangeException("SizeOnStorage"); }


		public bool IsSynchronized { get { return _sizeOnStorage.IsSynchronized(); } }

		/// <summary>
		/// Returns this when already synchronized, so calling twice gives equal values.
		/// </summary>
		public ChunkIdentifierHash WithSynchronized() {
			if (IsSynchronized) return this;
			return new ChunkIdentifierHash(
				_sizeOnStorage.WithSynchronized(),
				_versionIdHashCode, _retainUntilDate, _hashMD5);
		}

		/// <summary>
		/// Keeps the later of the two dates: an argument equal to or earlier than the stored date
		/// returns this unchanged, a later one returns a copy with only the date replaced.
		/// </summary>
		public ChunkIdentifierHash WithMaxRetainUntilDate(DateTime retainUntilDate) {
			if (_retainUntilDate >= retainUntilDate)
				return this;
			return new ChunkIdentifierHash(_sizeOnStorage, _versionIdHashCode, retainUntilDate, _hashMD5);
		}


		/// <summary>
		/// 0 is kept for Default, and any other value that computes to 0 becomes -1.
		/// </summary>
		public override int GetHashCode() {
			if (this.IsDefault()) return 0;
			int hash = 17;
			hash = hash * 23 + _sizeOnStorage.GetHashCode();
			hash = hash * 23 + _versionIdHashCode;
			hash = hash * 23 + _retainUntilDate.GetHashCode();
			hash = hash * 23 + _hashMD5.GetHashCode();
			if (hash == 0) hash = -1;
			return hash;
		}

		/// <summary>
		/// Compares the signed size, so synchronized and unsynchronized copies of the same chunk
		/// are not equal; version ids are compared only through their hash codes.
		/// </summary>
		public bool Equals(ChunkIdentifierHash other) {
			if (_sizeOnStorage != other._sizeOnStorage
				|| _versionIdHashCode != other._versionIdHashCode)
				return false;

			if (_retainUntilDate != other._retainUntilDate)
				return false;

			if (_hashMD5 != other._hashMD5)
				return false;

			return true;
		}

		public override bool Equals(object obj) {
			return (obj is ChunkIdentifierHash) && Equals((ChunkIdentifierHash)obj);
		}

		public static bool operator ==(ChunkIdentifierHash a, ChunkIdentifierHash b)
		{ return a.Equals(b); }
		public static bool operator !=(ChunkIdentifierHash a, ChunkIdentifierHash b)
		{ return !(a == b); }

		[Obsolete("Review the code. Not supported.", true)] public static bool operator ==(ChunkIdentifierHash? l, ChunkIdentifierHash r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator ==(ChunkIdentifierHash l, ChunkIdentifierHash? r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator ==(ChunkIdentifierHash? l, ChunkIdentifierHash? r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator !=(ChunkIdentifierHash? l, ChunkIdentifierHash r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator !=(ChunkIdentifierHash l, ChunkIdentifierHash? r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator !=(ChunkIdentifierHash? l, ChunkIdentifierHash? r) { throw new NotImplementedException(); }


		public override string ToString() {
			if (this.IsDefault()) return "{D}";
			return String.Format("{0}:{1}:{2}:{3}",
				SizeOnStorage, VersionIdHashCode, CloudProperties.RetainUntilDateToString(RetainUntilDate), HashMD5);
		}

		/// <summary>
		/// The absolute value hides the sign flag; read the flag through IsSynchronized.
		/// </summary>
		public int SizeOnStorage { get { return Math.Abs(_sizeOnStorage); } }
		public int VersionIdHashCode { get { return _versionIdHashCode; } }
		public DateTime RetainUntilDate { get { return _retainUntilDate; } }
		public HashMD5 HashMD5 { get { return _hashMD5; } }


		private readonly int _sizeOnStorage;
		private readonly int _versionIdHashCode;
		private readonly DateTime _retainUntilDate;
		private readonly HashMD5 _hashMD5;
	}
}
