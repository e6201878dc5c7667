/*
 * Pipe backed by a MemoryStream whose initial capacity is the expected length.
 */
using System.IO;

namespace WelmeVio.Zip.Pipe
{
	public class RAMPipe : Pipe
	{
		public RAMPipe(ulong maxLengthExpected)
		{
			this.maxLengthExpected= maxLengthExpected;			
			// Only stored here; the stream's capacity comes from maxLengthExpected.
			defaultPipeLength= PipeConstants.DefaultRAMPipeLength;
			stream= new MemoryStream((int)this.maxLengthExpected);
			pipeType= PipeConstants.PipeType.RAMPipe;
		}
	}
}
