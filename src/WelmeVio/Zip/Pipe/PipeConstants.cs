/*
 * Holds the pipe limits and sizes shared by the pipe code, plus the enum that names the four pipe
 * kinds.
 */
namespace WelmeVio.Zip.Pipe
{
	public class PipeConstants
	{
		public static readonly int TotalPipeType= 4; // excluding the Network Pipe
		public static readonly int MaxRAMPipeAllowed= 60;
		public static readonly int MaxDiskPipeAllowed= 10;
		public static readonly int MaxRAMPipeWithBlockingAllowed= 2;
		public static readonly int MaxNullPipe= 0x3fffffff;
		public static readonly int RAMPipeWithBlockingBufferSize= WelmeVio.Zip.DefaultConstants.DeflateDestBlockSize;
		
		public static readonly int DefaultRAMPipeSmallThreshold= 500 * 1024; // 500kb
		public static readonly int DefaultRAMPipeLength= 5 * 1024 * 1024; // 5 mb
		/// <summary>
		/// The RAM threshold equals the default RAM pipe length of 5 MB.
		/// </summary>
		public static readonly int DefaultRAMPipeThreshold= DefaultRAMPipeLength;
		
		public static readonly int MaxDiskPipeSizeAllowed = 200 * 1024 * 1024; // 200mb

		/// <summary>
		/// Indexed by (int)PipeType, so its order must match the enum: RAMPipe 0, DiskPipe 1,
		/// RAMPipeWithBlocking 2, NullPipe 3.
		/// </summary>
		public static int[] NumberOfPipesAllowed= new int[] { MaxRAMPipeAllowed, MaxDiskPipeAllowed, MaxRAMPipeWithBlockingAllowed, MaxNullPipe };

		public enum PipeType
		{
			RAMPipe= 0,
			DiskPipe,
			RAMPipeWithBlocking,
			NullPipe,
		}
	}
}
