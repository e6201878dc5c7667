/*
 * Bundles what a downloaded-chunk handler needs: the chunk just received, a shared map keyed by a
 * long for chunks that arrived out of sequence, semaphores and a reset event for queueing and
 * writing, the output stream and a cancellation token. CloneWithNewChunkAndInfo makes per-chunk
 * copies that share every other member.
 */
using WelmeVio.Async;
using WelmeVio.Chunking;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace WelmeVio.CloudDirectories
{
	class DownloadedChunkHandlerArgs
	{
		public ChunkAndInfo                         ChunkAndInfo                { get; set; }
		public ConcurrentDictionary<long, ChunkAndInfo> OutOfSequenceChunks         { get; set; }
		public SemaphoreSlim                        ChunksDownloadQueueSemaphore{ get; set; }
		public AsyncManualResetEvent				ChunksDownloadControlEvent  { get; set; }
		public Stream                               FileStream                  { get; set; }
		public SemaphoreSlim                        ChunkWriteSemaphore         { get; set; }
		public CancellationToken                    CancellationToken           { get; set; }

		/// <summary>
		/// The token defaults to None, so handlers can pass it on even when no caller sets one.
		/// </summary>
		public DownloadedChunkHandlerArgs()
		{
			this.CancellationToken = CancellationToken.None;
		}

		/// <summary>
		/// Every member except the chunk is copied by reference, so clones coordinate through the
		/// same dictionary, semaphores, stream and shadow.
		/// </summary>
		public DownloadedChunkHandlerArgs CloneWithNewChunkAndInfo(ChunkAndInfo newChunkAndInfo)
		{
			// ChunksDownloadControlEvent is copied, so a clone shares the same event.
			return new DownloadedChunkHandlerArgs 
			{ 
				ChunkAndInfo				= newChunkAndInfo, 
				OutOfSequenceChunks			= this.OutOfSequenceChunks, 
				ChunksDownloadQueueSemaphore= this.ChunksDownloadQueueSemaphore,
				ChunksDownloadControlEvent	= this.ChunksDownloadControlEvent,
				FileStream					= this.FileStream, 
				ChunkWriteSemaphore			= this.ChunkWriteSemaphore,
				CancellationToken			= this.CancellationToken,
				CloudFileShadow				= this.CloudFileShadow
			};
		}

		internal ICloudFileShadow CloudFileShadow{ get; set; }
	}
}
