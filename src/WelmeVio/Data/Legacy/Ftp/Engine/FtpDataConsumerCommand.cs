using System;
using System.IO;
using System.Threading;
using WelmeVio.Data.Ftp.Engine;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Implements a command of the command channel which copies data coming from
	/// a data stream.
	/// </summary>
	internal abstract class FtpDataConsumerCommand : FtpCommand
	{
		/// <summary>
		/// The two events coordinate three threads: the reply thread, the thread-pool worker
		/// running ProcessData, and the caller of AcquireDataStream.
		/// </summary>
		private bool m_disposed;

		private FtpDataChannel m_dataChannel;
		private IAsyncResult m_socketResult;
		private Stream m_dataStream;
		private Stream m_acquiredDataStream;
		/// <summary>
		/// Signalled once the data stream exists, or once the attempt to get it has failed.
		/// </summary>
		private ManualResetEvent m_dataStreamAvailable = new ManualResetEvent(false);
		/// <summary>
		/// Signalled by TransferEnd when the consumer or the copy is finished; a successful
		/// completion blocks on it.
		/// </summary>
		private ManualResetEvent m_transferComplete = new ManualResetEvent(false);
		private object m_lock = new object();
		/// <summary>
		/// Keep-alives are rate-limited against this timestamp, which starts at construction.
		/// </summary>
		private DateTime m_lastKeepAlive = DateTime.Now;


		/// <summary>
		/// Called when a data channel data stream is available so that the world can
		/// read or write it.
		/// </summary>
		/// <param name="dataStream">Ths stream to read or write.</param>
		protected abstract bool ProcessData(Stream dataStream);


		/// <summary>
		/// Creates a new <see cref="FtpDataConsumerCommand"/> object.
		/// </summary>
		protected FtpDataConsumerCommand() : base()
		{
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected FtpDataConsumerCommand(FtpDataConsumerCommand template) : base(template)
		{
		}
		

		/// <summary>
		/// Acquires the command's data stream so that the world can read from it.
		/// </summary>
		/// <param name="timeout">The number of seconds to wait before a timeout occurs.</param>
		/// <returns>The data stream acquired.</returns>
		/// <exception cref="WelmeVio.Data.Legacy.Ftp.FtpTimeoutException">The connection to the Ftp server has timed-out.</exception>
		/// <exception cref="WelmeVio.Data.Legacy.Ftp.FtpReplyException">The Ftp server returned an unexpected reply.</exception>
		/// <exception cref="WelmeVio.Data.Legacy.Ftp.FtpInvalidStateException">The method was called when the Ftp command was in an invalid state.</exception>
		/// <exception cref="WelmeVio.Data.Legacy.Ftp.FtpIOException">An IO error occurred.</exception>
		/// <exception cref="WelmeVio.Data.Legacy.Ftp.FtpException">A error occurred while trying to reach the Ftp server.</exception>
		public Stream AcquireDataStream(int timeout)
		{
			// Only one caller may hold the stream at a time; a second call is refused while the
			// stream is acquired.
			if (m_acquiredDataStream != null)
			{
				throw new FtpInternalException("AcquireDataStream cannot be called more than once.");
			}
			// An error or abort is seen through AsyncResult.Error; a wait that is not signalled
			// without any recorded error is reported as a timeout.
			bool available = WaitOne(m_dataStreamAvailable, new TimeSpan(0, 0, timeout));
			lock (m_lock)
			{
				if (this.AsyncResult.Error != null)
				{
					throw this.AsyncResult.Error;
				}
				if (!available)
				{
					throw new FtpTimeoutException("The operation timed-out.");
				}
				// Ownership passes to the caller, who must give this same instance back through
				// ReleaseDataStream.
				m_acquiredDataStream = m_dataStream;
				m_dataStream = null;
				return m_acquiredDataStream;
			}
		}
		
		/// <summary>
		/// Releases the command's data stream so that the command knows the world has finished with it.
		/// </summary>
		/// <param name="dataStream">The data stream to release.</param>
		public void ReleaseDataStream(Stream dataStream)
		{
			try
			{
				lock (m_lock)
				{
					// The stream is compared by reference; a stream other than the acquired one is
					// refused.
					if (m_acquiredDataStream != dataStream)
					{
						throw new FtpInternalException("ReleaseDataStream was called with a different data stream.", new ArgumentException("Invalid data stream", "dataStream"));
					}
					m_acquiredDataStream = null;
				}
			}
			finally
			{
				// TransferEnd runs even when the wrong stream is passed, so a completion waiting
				// in OnCompleting is not left blocked forever.
				TransferEnd();
			}
		}


		/// <summary>
		/// Sets the data channel to be used by this command.
		/// </summary>
		/// <param name="dataChannel">The data channel to be used.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="dataChannel" /> is a null reference. </exception>
		/// <exception cref="FtpInvalidStateException">A command's data channel cannot be set more than once. </exception>
		public virtual void SetDataChannel(FtpDataChannel dataChannel)
		{
			if (dataChannel == null)
			{
				throw new ArgumentNullException("dataChannel");
			}
			// Set only once, because SendCommand starts connecting on this channel and a
			// replacement would orphan that attempt.
			if (m_dataChannel != null)
			{
				throw new FtpInvalidStateException("A command's data channel cannot be set more than once.");
			}
			m_dataChannel = dataChannel;
		}


		/// <summary>
		/// Occurs when the command's progress has changed.
		/// </summary>
		public event ProgressionEventHandler Progression;

		/// <summary>
		/// Called when the command's progress has changed.
		/// </summary>
		/// <param name="e">Some cool stuff about the progress.</param>
		protected void OnProgression(ProgressionEventArgs e)
		{
			// The handler is copied first so an unsubscribe on another thread cannot cause a null
			// call.
			ProgressionEventHandler handler = Progression;
			if (handler != null)
			{
				handler(this, e);
			}
		}


		/// <summary>
		/// Sends the command's text to the remote Ftp server.
		/// </summary>
		/// <param name="commandChannel">The Ftp channel in use.</param>
		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			CheckDataChannel();
			// The data connection is started before the command text is sent, so a passive connect
			// or an active accept is already pending when the server reacts.
			m_socketResult = m_dataChannel.BeginConnect(null, null);
			base.SendCommand (commandChannel);
		}


		protected override void ProcessPreliminaryReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// A preliminary reply (1xx) means the server is opening the transfer. The data work is
			// queued to the thread pool so the reply-reading thread is not blocked.
			if (m_socketResult == null)
			{
				throw new FtpInternalException("The data connection process should have been started after sending the command.");
			}
			
			ThreadPool.QueueUserWorkItem(new WaitCallback(QueuedProcessData), commandChannel);
		}


		protected override void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			try
			{
				base.ProcessErrorReply (commandChannel, reply);
			}
			finally
			{
                // Taken and cleared under the lock so the pending connection is cancelled at most
                // once.
                System.IAsyncResult socketResult = null;

                lock (m_lock)
                {
                    socketResult = m_socketResult;
                    m_socketResult = null;
                }

                if (socketResult != null)
                {
                    try
                    {
                        // Cancelling and then ending the connection collects any stream that was
                        // already opened so it can be closed; errors here are ignored because the
                        // reply error is the one reported.
                        m_dataChannel.CancelConnection(socketResult);
                        Stream stream = m_dataChannel.EndConnect(socketResult);
                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }
                    catch
                    {
                    }
                }

				// Releases a caller blocked in AcquireDataStream so it can see the error instead
				// of waiting.
				m_dataStreamAvailable.Set();
			}
		}
		


		/// <summary>
		/// Starts copying the source stream into the destination stream asynchronously,
		/// using <see cref="System.IO.Stream.BeginRead(byte[],int,int,System.AsyncCallback,object)" /> and <see cref="System.IO.Stream.BeginWrite" />.
		/// </summary>
		/// <param name="source">The stream to read from.</param>
		/// <param name="dest">The stream to write to.</param>
		/// <param name="progression">The progress information to update. May be null.</param>
		/// <param name="callback">The callback called when the copy has completed.</param>
		/// <param name="state">The user state.</param>
		/// <returns>The result to be passed to <see cref="EndCopyStream" />.</returns>
		protected IAsyncResult BeginCopyStream(Stream source, Stream dest, ProgressionEventArgs progression, AsyncCallback callback, object state)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (dest == null)
			{
				throw new ArgumentNullException("dest");
			}
			try
			{
				FtpAsyncResult result = null;
				
				try
				{
					CopyStreamState copyState = new CopyStreamState(source, dest, progression);
					
					// BeginWrite (dest) or BeginRead (source)? We read first because we don't know
					// what to do with the stream at the beginning. This match what client users are expecting.
					result = new FtpAsyncResult(copyState, callback, state);
					// Reading starts first; each completed read triggers a write, and each
					// completed write triggers the next read, so only one buffer is ever in
					// flight.
					source.BeginRead(copyState.Buffer, 0, copyState.Buffer.Length, new AsyncCallback(ReadCompleted), result);

					return result;
				}
				catch
				{
					if (result != null)
					{
						result.Dispose();
					}
					throw;
				}
			}
			catch (FtpException)
			{
				throw;
			}
			catch (IOException ex)
			{
				throw new FtpIOException("An error occurred while reading from or writing to the data channel.", ex);
			}
			catch (Exception ex)
			{
				throw new FtpInternalException("An unexpected error occurred while processing the data.", ex);
			}
		}


		private void ReadCompleted(IAsyncResult result)
		{
			// Shared by the read/write chain: an invalid state completes the command with an
			// internal error and calls TransferEnd so OnCompleting does not hang.
			FtpCommandAsyncResult asyncResult = AsyncResult;

			FtpAsyncResult baseResult = result.AsyncState as FtpAsyncResult;
			if ((baseResult == null) || (asyncResult == null))
			{
				if (asyncResult != null)
				{
					asyncResult.Complete(new FtpInternalException("Invalid IAsyncResult."), null);
				}
				TransferEnd();
				return;
			}
			CopyStreamState copyState = baseResult.UserState as CopyStreamState;
			if (copyState == null)
			{
				asyncResult.Complete(new FtpInternalException("Invalid IAsyncResult."), null);
				TransferEnd();
				return;
			}

			FtpException ex = null;
			bool complete = true;
			try
			{
				int read;
	            read = copyState.Source.EndRead(result);
				// After an abort or an earlier error, copying stops and both streams are closed by
				// the finally block.
				if (!Aborted && (asyncResult.Error == null))
				{
					// A zero-byte read marks end of source: progress is set to complete and the
					// copy finishes.
					if (read == 0)
					{
						// End of source.
						if (copyState.Progress != null)
						{
							copyState.Progress.SetCompleted();
							OnProgression(copyState.Progress);
						}
					}
					else
					{
						if (copyState.Progress != null)
						{
							// The event is raised before the count is incremented, so a handler
							// sees the total as it stood before this chunk.
							OnProgression(copyState.Progress);
							copyState.Progress.IncrementTransferred(read);
						}

						copyState.Destination.BeginWrite(copyState.Buffer, 0, read, new AsyncCallback(WriteCompleted), baseResult);
						// A write is now pending, so the streams must stay open; WriteCompleted
						// continues the chain.
						complete = false;
					}
				}
			}
			catch (FtpException fex)
			{
				ex = fex;
			}
			catch (IOException ioex)
			{
				ex = new FtpIOException("An error occurred while reading from or writing to the data channel.", ioex);
			}
			catch (Exception unex)
			{
				ex = new FtpInternalException("An unexpected error occurred while processing the data.", unex);
			}
			finally
			{
				// Closing both streams and completing the copy result happens exactly once, on
				// whichever callback ends the chain.
				if (complete)
				{
					// End of source
					copyState.Source.Close();
					copyState.Destination.Close();
					baseResult.Complete(ex, null);
				}
			}
		}


		private void WriteCompleted(IAsyncResult result)
		{
			FtpCommandAsyncResult asyncResult = AsyncResult;
			FtpAsyncResult baseResult = result.AsyncState as FtpAsyncResult;
			if ((baseResult == null) || (asyncResult == null))
			{
				if (asyncResult != null)
				{
					asyncResult.Complete(new FtpInternalException("Invalid IAsyncResult."), null);
				}
				TransferEnd();
				return;
			}
			CopyStreamState copyState = baseResult.UserState as CopyStreamState;
			if (copyState == null)
			{
				asyncResult.Complete(new FtpInternalException("Invalid IAsyncResult."), null);
				TransferEnd();
				return;
			}

			FtpException ex = null;
			bool complete = true;
			try
			{
				copyState.Destination.EndWrite(result);

				if (!Aborted && (asyncResult.Error == null))
				{
					// Each written buffer counts as activity for the idle timeout and may also
					// send a keep-alive on the command channel.
					UpdateIdle();
					KeepAlive();
					copyState.Source.BeginRead(copyState.Buffer, 0, copyState.Buffer.Length, new AsyncCallback(ReadCompleted), baseResult);
					complete = false;
				}
			}
			catch (FtpException fex)
			{
				ex = fex;
			}
			catch (IOException ioex)
			{
				ex = new FtpIOException("An error occurred while reading from or writing to the data channel.", ioex);
			}
			catch (Exception unex)
			{
				ex = new FtpInternalException("An unexpected error occurred while processing the data.", unex);
			}
			finally
			{
				if (complete)
				{
					// End of source
					copyState.Source.Close();
					copyState.Destination.Close();
					baseResult.Complete(ex, null);
				}
			}
		}


		/// <summary>
		/// Blocks until the copy finishes or the command's idle timeout runs out, rethrows any copy
		/// error, and always disposes the copy result.
		/// </summary>
		protected void EndCopyStream(IAsyncResult result)
		{
			if (result == null)
			{
				throw new ArgumentNullException("result");
			}
			WelmeVio.Data.Ftp.Engine.FtpAsyncResult baseResult = result as WelmeVio.Data.Ftp.Engine.FtpAsyncResult;
			if (baseResult == null)
			{
				throw new ArgumentException("Invalid IAsyncResult.", "result");
			}

			try
			{
				if (!baseResult.IsCompleted && !WaitOne(baseResult.AsyncWaitHandle, this.Timeout))
				{
					throw new FtpTimeoutException("The operation timed-out.");
				}
				if (baseResult.Error != null)
				{
					throw baseResult.Error;
				}
			}
			finally
			{
				baseResult.Dispose();
			}
		}


		private class CopyStreamState
		{
			/// <summary>
			/// A fixed 4096-byte buffer, reused for every read and the write that follows it.
			/// </summary>
			private byte[] m_buffer = new byte[4096];
			private Stream m_source;
			private Stream m_dest;
			private ProgressionEventArgs m_progress;
		
			public CopyStreamState(Stream source, Stream dest, ProgressionEventArgs progress)
			{
				if (source == null)
				{
					throw new ArgumentNullException("source");
				}
				if (dest == null)
				{
					throw new ArgumentNullException("dest");
				}
				m_source = source;
				m_dest = dest;
				m_progress = progress;
			}

			public byte[] Buffer
			{
				get
				{
					return m_buffer;
				}
			}
			
			public Stream Source
			{
				get
				{
					return m_source;
				}
			}
			
			public Stream Destination
			{
				get
				{
					return m_dest;
				}
			}

			public ProgressionEventArgs Progress
			{
				get
				{
					return m_progress;
				}
			}
		}


		/// <summary>
		/// Checks that the data channel was correctly set.
		/// </summary>
		/// <exception cref="WelmeVio.Data.Legacy.Ftp.FtpInvalidStateException">The data channel is not set.</exception>
		protected void CheckDataChannel()
		{
			if (m_dataChannel == null)
			{
				throw new FtpInvalidStateException("The data channel was not set prior to executing the command.");
			}
		}


		/// <summary>
		/// Occurs when the command has completed.
		/// </summary>
		/// <param name="success">Indicates if the command completed normally.</param>
		protected override void OnCompleting(bool success)
		{
			// Only a successful completion waits for the data transfer, with no time limit;
			// failures return at once.
			if (success)
			{
				WaitTransfer(false);
			}
		}
		
		
		/// <summary>
		/// Waits until the given handle is signaled as long as the command is not aborted
		/// or the maximum idle time is exceeded.
		/// </summary>
		/// <param name="waitHandle">The handle to wait one.</param>
		/// <param name="timeout">The maximum idle time allowed.</param>
		/// <returns>True if the object was signaled. False if the command was aborted or the maximum idle time was exceeded.</returns>
		protected override bool WaitOne(WaitHandle waitHandle, TimeSpan timeout)
		{
			// The idle-based wait lets a long transfer go on past Timeout as long as it keeps
			// making progress.
			return WaitOneIdle(waitHandle, timeout);
		}


		private void QueuedProcessData(object state)
		{
			FtpCommandAsyncResult result = AsyncResult;
			FtpCommandChannel commandChannel = state as FtpCommandChannel;
			// The connection result is taken and cleared, so the error path in ProcessErrorReply
			// will not cancel a connection that is already in use here.
			IAsyncResult socketResult = m_socketResult;
			m_socketResult = null;
			
			try
			{
					if (commandChannel == null)
					{
						throw new FtpInternalException("The command channel is null.");
					}

					Stream stream = m_dataChannel.EndConnect(socketResult);
				
					if (stream == null)
					{
						throw new FtpInternalException("No data stream was acquired.");
					}
					
					// True means the subclass took over the stream, for example by copying it
					// itself. False leaves the stream for AcquireDataStream to hand out.
					if (!ProcessData (stream))
					{
						lock (m_lock)
						{
							m_dataStream = stream;
						}
					}
			}
			catch(Exception ex)
			{
				if (result != null)
				{
					result.Complete(ex, null);
				}
			}
			finally
			{
				try
				{
					// Signalled in every case, success or failure, so AcquireDataStream is
					// released. Set may throw after Dispose has closed the event, and that
					// exception is ignored.
					m_dataStreamAvailable.Set();
				}
				catch
				{
				}
			}
		}

		
		/// <summary>
		/// Called by internal commands when they are done writing or reading the data channel.
		/// </summary>
		protected void TransferEnd()
		{
			try
			{
				// Swallows the exception thrown when the event has already been closed by Dispose.
				m_transferComplete.Set();
			}
			catch
			{
			}
		}


		private bool WaitTransfer(bool timeout)
		{
			if (timeout)
			{
				// Waits at most 30000 ms. The shown code only ever calls this with false.
				return GlobalWaitOne(m_transferComplete, 30000);
			}
			return m_transferComplete.WaitOne();
		}


		private void KeepAlive()
		{
			FtpCommandChannel commandChannel = CommandChannel;
			if (commandChannel == null)
			{
				return;
			}
			
			DateTime now = DateTime.Now;
			
			// A zero KeepAliveInterval turns keep-alives off. Otherwise at most one is sent per
			// interval. For example, with a 60 s interval and writes every second, about every
			// 60th write sends one.
			if ((commandChannel.Engine.KeepAliveInterval != TimeSpan.Zero) && ((now.Subtract(m_lastKeepAlive)) >= commandChannel.Engine.KeepAliveInterval))
			{
				m_lastKeepAlive = now;
				commandChannel.KeepAlive();
			}
		}
		

		protected override void Dispose(bool disposing)
		{
            if (!m_disposed)
            {
				try
				{
					if (disposing)
					{
						// The events are closed only when disposing; late callbacks then hit the
						// guarded Set calls.
						m_dataStreamAvailable.Close ();
						m_transferComplete.Close ();
					}
	                m_acquiredDataStream = null;
                    m_dataStream = null;
                    m_socketResult = null;
                    m_disposed = true;
				}
                finally
                {
                    base.Dispose(disposing);
                }
			}
		}
	}
}
