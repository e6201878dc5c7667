/*
 * Waits one second, allocates a 7,500,000-byte buffer, stamps the daemon's current time and
 * reports total managed memory after a forced collection.
 */
using System;
using System.Web;

using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class PingCommand : RemotableCommand
	{
		public DateTime ProcessDate = DateTime.MinValue;
        public long TotalMemoryUsage = 0;

        /// <summary>
        /// Used to test memory garbage collection
        /// </summary>
        private byte[] space;

		public PingCommand()
		{
		}

		protected override void Execute()
		{
            System.Threading.Thread.Sleep(1000);
            // As an instance field, the buffer is still reachable when memory is measured, and it
            // travels back with the serialized command.
            space = new byte[7500000];
			ProcessDate = DateTimeEx.Now;
            TotalMemoryUsage = GC.GetTotalMemory(true);

		}

	}
}
