/*
 * Relays data both ways between two channels on two long-running tasks, one per direction, each
 * reading a MemoryStream from one side and writing it to the other. A failed read or a throwing
 * write calls Close, which runs at most once, raises OnClose and then closes both channels.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using WelmeVio.Logging;

namespace WelmeVio.WebServices
{
	public class Connection<A, B>
		where A : IChannel
		where B : IChannel
	{
		public event Action OnClose;

		protected A ChannelA { get; private set; }
		protected B ChannelB { get; private set; }

		private Task task1;
		private Task task2;

		public Connection(A channelA, B channelB)
		{
			ChannelA = channelA;
			ChannelB = channelB;
		}

		public void Start()
		{
			this.task1 = Task.Factory.StartNew(() => this.Loop(ChannelA, ChannelB), TaskCreationOptions.LongRunning);
			this.task2 = Task.Factory.StartNew(() => this.Loop(ChannelB, ChannelA), TaskCreationOptions.LongRunning);
		}

		private void Loop(IChannel channel1, IChannel channel2)
		{
			try
			{
				while (true)
				{
					MemoryStream ms;
					if (!channel1.Read(out ms))
					{
						this.Close();
						break;
					}
					try
					{
						channel2.Write(ms);
					}
					catch
					{
						this.Close();
						break;
					}
				}
			}
			catch (Exception exception)
			{
				EventLog.LogError(
					this,
					ErrorLevel.TransientError,
					string.Empty,
					"Loop",
					exception);
			}
		}

		private int closing;
		public void Close()
		{
			// Interlocked.Exchange lets only the first caller, whether one of the loops or outside
			// code, raise OnClose and close the channels.
			if (Interlocked.Exchange(ref this.closing, 1) == 0)
			{
				if (this.OnClose != null)
					this.OnClose();

				this.ChannelA.Close();

				this.ChannelB.Close();
			}
		}
	}
}
