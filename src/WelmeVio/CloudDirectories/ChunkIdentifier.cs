/*
 * Immutable value naming a stored chunk by content hash plus original size, size on storage, MD5
 * and optional version id, with binary read and write and value equality. A default hash marks an
 * empty identifier: the constructor then drops every other field, Equals and GetHashCode ignore
 * them, and WriteToBinary writes only the hash unless allContent is set. The comparisons with
 * ChunkIdentifier? are obsolete with error set, so code comparing against a nullable fails to
 * compile instead of using lifted operators.
 */
using System;
using System.IO;
using WelmeVio.Cloud;
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	internal static class ChunkIdentifierExtensions
	{
		public static bool HasValue(this ChunkIdentifier chunkId) { return chunkId != ChunkIdentifier.Default; }
		public static bool IsDefault(this ChunkIdentifier chunkId) { return chunkId == ChunkIdentifier.Default; }
	}

	internal struct ChunkIdentifier: IEquatable<ChunkIdentifier>
	{
		public static ChunkIdentifier Default { get { return new ChunkIdentifier(ChunkHash.Default); } }

		public ChunkIdentifier(ChunkHash hash): this(hash, 0) {}
		public ChunkIdentifier(ChunkHash hash, int originalSize)
			: this(hash, originalSize, 0, HashMD5.Default, null)
		{}
		/// <summary>
		/// The other fields are stored only when the hash has a value, so any identifier with a
		/// default hash equals Default whatever else is passed, and a negative originalSize throws
		/// only then. An empty versionId is stored as null.
		/// </summary>
		public ChunkIdentifier(ChunkHash hash, int originalSize, int sizeOnStorage, HashMD5 hashMD5, string versionId): this() {
			_hash = hash;
			_hashMD5 = HashMD5.Default;
			if (hash.HasValue()) {
				if (originalSize < 0) throw new ArgumentOutOfRangeException("originalSize");
				_originalSize = originalSize;
				_sizeOnStorage = sizeOnStorage;
				_hashMD5 = hashMD5;
				if (!String.IsNullOrEmpty(versionId))
					_versionId = versionId;
			}
		}

		/// <summary>
		/// Must read in the same order WriteToBinary writes: the hash, then the two sizes, MD5 and
		/// version id only if allContent is set or the hash has a value; both sides need the same
		/// allContent or the stream falls out of step. An empty string read back becomes null,
		/// matching VersionIdOrEmpty on write.
		/// </summary>
		public static ChunkIdentifier ReadFromBinary(BinaryReader br, bool allContent = false) {
			ChunkHash hash = ChunkHash.ReadFromBinary(br);
			if (allContent || hash.HasValue()) {
				int originalSize = br.ReadInt32();
				int sizeOnStorage = br.ReadInt32();
				HashMD5 hashMD5 = HashMD5.ReadFromBinary(br);
				string versionId = br.ReadString();
				if (String.IsNullOrEmpty(versionId)) versionId = null;
				return new ChunkIdentifier(hash, originalSize, sizeOnStorage, hashMD5, versionId);
			} else {
				return new ChunkIdentifier(hash);
			}
		}

		public void WriteToBinary(BinaryWriter bw, bool allContent = false) {
			Hash.WriteToBinary(bw);
			if (allContent || Hash.HasValue()) {
				bw.Write(OriginalSize);
				bw.Write(SizeOnStorage);
				HashMD5.WriteToBinary(bw);
				bw.Write(VersionIdOrEmpty);
			}
		}

		/// <summary>
		/// A default hash gives 0, in line with Equals treating all such values as equal; a
		/// computed 0 for any other value becomes -1, so 0 stays unique to default.
		/// </summary>
		public override int GetHashCode() {
			if (Hash.IsDefault()) return 0;
			int hash = 17;
			hash = hash * 23 + Hash.GetHashCode();
			hash = hash * 23 + OriginalSize.GetHashCode();
			hash = hash * 23 + SizeOnStorage.GetHashCode();
			hash = hash * 23 + HashMD5.GetHashCode();
			hash = hash * 23 + CloudProperties.GetVersionIdHashCode(VersionId);
			if (hash == 0) hash = -1;
			return hash;
		}

		/// <summary>
		/// Ordinal and case-insensitive; null equals only null, which holds because the constructor
		/// turns empty ids into null.
		/// </summary>
		public bool CompareVersionId(string versionId) {
			return String.Equals(VersionId, versionId, StringComparison.OrdinalIgnoreCase);
		}

		public bool Equals(ChunkIdentifier other) {
			if (Hash != other.Hash) return false;
			if (Hash.IsDefault()) return true;
			if (OriginalSize != other.OriginalSize || SizeOnStorage != other.SizeOnStorage) return false;
			if (HashMD5 != other.HashMD5) return false;
			return CompareVersionId(other.VersionId);
		}

		public override bool Equals(object obj) {
			return (obj is ChunkIdentifier) && Equals((ChunkIdentifier)obj);
		}

		public static bool operator ==(ChunkIdentifier l, ChunkIdentifier r) { return l.Equals(r); }
		public static bool operator !=(ChunkIdentifier l, ChunkIdentifier r) { return !(l == r); }
		/// <summary>
		/// Obsolete with error set, so any use is a compile error rather than a call that throws.
		/// </summary>
		[Obsolete("Review the code. Not supported.", true)] public static bool operator ==(ChunkIdentifier? l, ChunkIdentifier r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator ==(ChunkIdentifier l, ChunkIdentifier? r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator ==(ChunkIdentifier? l, ChunkIdentifier? r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator !=(ChunkIdentifier? l, ChunkIdentifier r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator !=(ChunkIdentifier l, ChunkIdentifier? r) { throw new NotImplementedException(); }
		[Obsolete("Review the code. Not supported.", true)] public static bool operator !=(ChunkIdentifier? l, ChunkIdentifier? r) { throw new NotImplementedException(); }


		public override string ToString() {
			return ToStringEx(false);
		}

		/// <summary>
		/// Default prints {D}; otherwise the fields joined by colons, with the version id passed
		/// through CloudProperties.VersionIdToString unless fullVersionId is true.
		/// </summary>
		public string ToStringEx(bool fullVersionId) {
			if (this.IsDefault()) return "{D}";
			string vid = VersionIdOrEmpty;
			if (!fullVersionId) vid = CloudProperties.VersionIdToString(vid);
			return String.Format("{0}:{1}:{2}:{3}:{4}",
				Hash, OriginalSize, SizeOnStorage, HashMD5, vid);
		}

		/// <summary>
		/// Only the hash and version id carry over; sizes and MD5 are dropped.
		/// </summary>
		public static implicit operator CloudObjectName(ChunkIdentifier chunkId)
		{ return new CloudObjectName(chunkId.Hash, chunkId.VersionId); }


		public ChunkHash Hash { get { return _hash; } }
		public int OriginalSize { get { return _originalSize; } }
		public int SizeOnStorage { get { return _sizeOnStorage; } }
		public HashMD5 HashMD5 { get { return _hashMD5; } }
		public string VersionId { get { return _versionId; } }
		public string VersionIdOrEmpty { get { return _versionId ?? String.Empty; } }


		private readonly ChunkHash _hash;
		private readonly int _originalSize;
		private readonly int _sizeOnStorage;
		private readonly HashMD5 _hashMD5;
		private readonly string _versionId;
	}
}
