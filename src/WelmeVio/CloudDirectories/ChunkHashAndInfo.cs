using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	/// <summary>
	/// A chunk's hash with its place in the file.
	/// </summary>
	internal struct ChunkHashAndInfo
	{
		public ChunkHash Hash { get; private set; }
		public ChunkInfo ChunkInfo { get; private set; }

		public ChunkHashAndInfo(ChunkHash hash, ChunkInfo chunkInfo)
			: this()
		{
			Hash = hash;
			ChunkInfo = chunkInfo;
		}
	}
}
