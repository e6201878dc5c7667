using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.IO;


namespace WelmeVio.ServiceProcess
{
	[Serializable]
	public class ConsoleOutputStream
	{
		private Process process;
		private StreamWriter writer = null;
		private MemoryStream stream = null;

		/// <summary>
		/// Only Read creates instances, so the buffer is always drained through the returned reader
		/// and never handed out for writing.
		/// </summary>
		private ConsoleOutputStream(Process process)
		{
			this.process = process;
			this.stream = new MemoryStream();
			this.writer = new StreamWriter(stream, Encoding.UTF8);
		}

		/// <summary>
		/// Read the redirected output streams of a process into a StreamReader.
		/// </summary>
		public static StreamReader Read(Process process)
		{
			ConsoleOutputStream wrapper = new ConsoleOutputStream(process);
			// return reader instead of this.stream to prevent writing to stream
			return wrapper.Read();
		}

		private StreamReader Read()
		{
			bool readStandardError = process.StartInfo.RedirectStandardError;
			bool readStandardOutput = process.StartInfo.RedirectStandardOutput;

			// Read error buffer in a separate thread because it will fill up much quicker.
			Thread error = null;
			if (readStandardError)
			{
				// One reader thread per redirected stream; reading both from one thread could
				// block when the other pipe's buffer fills and the child stalls.
				SingleOutputReader errorOutput = new SingleOutputReader(this, process.StandardError);
				error = new Thread(new ThreadStart(errorOutput.ReadOutput));
				error.IsBackground = true;
				error.Start();
			}

			// Read the stdout buffer in a separate thread to not block reading of stderr messages.
			Thread std = null;
			if (readStandardOutput)
			{
				SingleOutputReader stdOutput = new SingleOutputReader(this, process.StandardOutput);
				std = new Thread(new ThreadStart(stdOutput.ReadOutput));
				std.IsBackground = true;
				std.Start();
			}

			// wait for both threads to exit before flushing the writer
			if (readStandardError)
				error.Join();

			if (readStandardOutput)
				std.Join();

			// Flush only after both joins, so no reader thread is still writing when the buffered
			// UTF-8 bytes reach the memory stream.
			this.writer.Flush();

			// move to beginning to allow StreamReader to read stream
			stream.Position = 0;
			// The reader detects encoding itself; lines from stdout and stderr are interleaved in
			// arrival order, not grouped by source.
			return new StreamReader(stream);
		}

		/// <summary>
		/// Write a line to the underlying StreamWriter synchronously.
		/// </summary>
		public void WriteLine(String line)
		{
			// Both reader threads call this concurrently; the lock keeps each line whole and keeps
			// the shared writer consistent.
			lock (stream)
			{
				writer.WriteLine(line);
			}
		}

		private class SingleOutputReader
		{
			private ConsoleOutputStream outputStream = null;
			private StreamReader inputStream = null;

			public SingleOutputReader(ConsoleOutputStream writer, StreamReader inputStream)
			{
				outputStream = writer;
				this.inputStream = inputStream;
			}

			/// <summary>
			/// Runs until the child closes the stream; on failure it logs and appends an empty line
			/// instead of rethrowing, so Join still returns.
			/// </summary>
			public void ReadOutput()
			{
				try
				{
					while (!inputStream.EndOfStream)
					{
						string line = inputStream.ReadLine();
						outputStream.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					Logging.EventLog.AlternateLog("SingleOutputReader", "Unhandled exception in ReadOutput: " + ex.ToString());

					try
					{
						// Add a blank line to the output to notify any processes that no more data will come.
						outputStream.WriteLine("");
					}
					catch
					{
						// The output may already be closed by then; nothing more can be written to it.
					}
				}
			}
		}
	}
}
