/*
 * Pipe over Stream.Null: writes are discarded, reads return nothing, and the last block is already
 * done.
 */
namespace WelmeVio.Zip.Pipe
{	
	public class NullPipe : Pipe
	{	
		public NullPipe()
		{
			maxLengthExpected = 0;
			defaultPipeLength= 0;

			stream= System.IO.Stream.Null;
			pipeType= PipeConstants.PipeType.NullPipe;
			lastBlockDone= true;
		}
	}		
}
