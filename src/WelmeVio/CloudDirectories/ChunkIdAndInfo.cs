/*
 * Pairs a ChunkIdentifier with the chunk's position, its chunk number and byte offset, and builds
 * ChunkInfo and ChunkHashAndInfo afresh on each read, always taking the size from the identifier's
 * OriginalSize.
 */
using System;
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	internal struct ChunkIdAndInfo: ICanGetChunkInfo
	{
		public ChunkIdentifier ChunkId { get; private set; }
		public int ChunkNumber { get; private set; }
		public long Offset { get; private set; }

		public int OriginalSize { get { return ChunkId.OriginalSize; } }
		public ChunkInfo ChunkInfo
		{ get { return new ChunkInfo(ChunkNumber, Offset, OriginalSize); } }
		public ChunkHashAndInfo ChunkHashAndInfo
		{ get { return new ChunkHashAndInfo(ChunkId.Hash, ChunkInfo); } }

		public ChunkIdAndInfo(ChunkIdentifier chunkId)
			: this(0, 0, chunkId) {}
		/// <summary>
		/// Throws when the given size differs from the identifier's, so ChunkInfo read back matches
		/// the ChunkInfo passed in.
		/// </summary>
		public ChunkIdAndInfo(ChunkInfo chunkInfo, ChunkIdentifier chunkId)
			: this(chunkInfo.ChunkNumber, chunkInfo.Offset, chunkId) {
			if (chunkInfo.ChunkSize != chunkId.OriginalSize) throw new InvalidOperationException("UNEXPECTED SIZE");
		}
		public ChunkIdAndInfo(int chunkNumber, long offset, ChunkIdentifier chunkId): this() {
			ChunkNumber = chunkNumber;
			Offset = offset;
			ChunkId = chunkId;
		}
	}
}
