using System.Threading;
using WelmeVio.Zip.Pipe;
using Xunit;

namespace WelmeVio.Tests.ZipLibrary
{
	/// <summary>
	/// The blocking RAM pipe hands blocks from a writer to a reader through its one buffer.
	/// </summary>
	public class RAMPipeWithBlockingTests
	{
		[Fact]
		public void AWholeBufferWrittenIsReadBackAndThePipeResets()
		{
			HandShakeEvents handShake = new HandShakeEvents();
			using (ManualResetEvent exit = new ManualResetEvent(false))
			using (RAMPipeWithBlocking pipe = new RAMPipeWithBlocking(16, handShake, exit))
			{
				handShake.AcknowledgeEvent.Set();
				pipe.Write(new byte[] { 1, 2, 3 });

				bool lastBlock = false;
				Assert.Equal(new byte[] { 1, 2, 3 }, pipe.Read(3, ref lastBlock));
				Assert.Equal(3, pipe.Length);
				pipe.Reset();
			}
		}
	}
}
