using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace WelmeVio.Restore
{
	/// <summary>
	/// Reads a tool's output line by line on a thread of its own, so the caller never blocks:
	/// ReadLine hands back the next line read so far, or null while none is waiting. After
	/// SignalCompletion (the tool has exited), ReadLine waits for the rest of the output and hands
	/// it back, then null at its end.
	/// </summary>
	public class SerializingLineBasedStreamReader : TextReader
	{
		private readonly Queue<string> lines = new Queue<string>();
		private readonly Thread readerThread;
		private readonly TextReader source;
		private bool completionSignalled;

		public SerializingLineBasedStreamReader(Encoding encoding, StreamReader source)
		{
			// The reader decodes with the encoding it was opened with; the one given is what the
			// caller opened it with.
			Encoding = encoding;
			this.source = source;
			readerThread = new Thread(ReadAll);
			readerThread.IsBackground = true;
			readerThread.Start();
		}

		public Encoding Encoding { get; private set; }

		public void SignalCompletion()
		{
			completionSignalled = true;
		}

		public override string ReadLine()
		{
			if (completionSignalled)
			{
				readerThread.Join();
			}
			lock (lines)
			{
				return lines.Count > 0 ? lines.Dequeue() : null;
			}
		}

		private void ReadAll()
		{
			try
			{
				string line;
				while ((line = source.ReadLine()) != null)
				{
					lock (lines)
					{
						lines.Enqueue(line);
					}
				}
			}
			catch (IOException)
			{
				// A closed pipe ends the output like its end would.
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
