using System;
using System.Threading;

namespace WelmeVio.Zip.Pipe
{
	/// <summary>
	/// Hands out the pipes a compressor writes an entry into: a RAM pipe for a small entry, a disk
	/// pipe for a large one (or when the RAM pipes are all taken); waits while every pipe of that
	/// kind is in use, so the compressors can not run too far ahead of the output streamer.
	/// </summary>
	public class PipeManager
	{
		private readonly EventWaitHandle exitThreadEvent;
		private readonly int[] pipesInUse = new int[PipeConstants.TotalPipeType];
		private readonly object pipeLock = new object();

		public PipeManager(EventWaitHandle exitThreadEvent, int totalNumberOfCompressorThreads)
		{
			this.exitThreadEvent = exitThreadEvent;
			// Each compressor holds at most one pipe while the output streamer drains others, so
			// the RAM allowance is at least one pipe per thread.
			NumberOfRAMPipes = Math.Max(PipeConstants.MaxRAMPipeAllowed, totalNumberOfCompressorThreads);
		}

		public int NumberOfRAMPipes { get; private set; }

		/// <summary>
		/// A pipe for an entry of about expectedLength bytes; null when the exit event was set
		/// while waiting.
		/// </summary>
		public Pipe GetPipe(ulong expectedLength)
		{
			lock (pipeLock)
			{
				while (true)
				{
					if (expectedLength < (ulong)PipeConstants.DefaultRAMPipeThreshold && pipesInUse[(int)PipeConstants.PipeType.RAMPipe] < NumberOfRAMPipes)
					{
						pipesInUse[(int)PipeConstants.PipeType.RAMPipe]++;
						return new RAMPipe(Math.Max(expectedLength, 1024UL));
					}
					if (pipesInUse[(int)PipeConstants.PipeType.DiskPipe] < PipeConstants.MaxDiskPipeAllowed)
					{
						pipesInUse[(int)PipeConstants.PipeType.DiskPipe]++;
						return new DiskPipe(string.Empty, expectedLength);
					}
					if (exitThreadEvent.WaitOne(0))
						return null;
					Monitor.Wait(pipeLock, 100);
				}
			}
		}

		/// <summary>
		/// The output streamer has copied the pipe out: it is disposed and its place freed.
		/// </summary>
		public void ReleasePipe(Pipe pipe)
		{
			lock (pipeLock)
			{
				pipesInUse[(int)pipe.PipeType]--;
				pipe.Dispose();
				Monitor.PulseAll(pipeLock);
			}
		}
	}
}
