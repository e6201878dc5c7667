using System;
using System.IO;
using System.Threading;

using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command that consumes data from a data channel.
	/// </summary>
	internal abstract class FtpDataConsumerCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// Indicates whether the object has been disposed.
		/// </summary>
		private bool m_disposed = false;
		/// <summary>
		/// The data channel that the command is using to receive the data from the FTP server.
		/// </summary>
		private FtpDataChannel m_dataChannel = null;
		/// <summary>
		/// Synchronization object that triggers when a data stream is available.
		/// </summary>
		private ManualResetEvent m_dataStreamAvailable = new ManualResetEvent(false);
		/// <summary>
		/// Synchronization object that triggers when data transfer has completed.
		/// </summary>
		private ManualResetEvent m_transferComplete = new ManualResetEvent(false);
		/// <summary>
		/// Contains the result of the beginning of the data channel connection process.
		/// </summary>
		private IAsyncResult m_socketResult = null;
		/// <summary>
		/// Contains the data stream that the command should process.
		/// </summary>
		private Stream m_dataStream = null;
		/// <summary>
		/// Contains the data stream acquired by a subclass for processing.
		/// </summary>
		private Stream m_acquiredDataStream = null;
		/// <summary>
		/// Synchronization object to protect the class' members.
		/// </summary>
		private object m_lock = new object();
		/// <summary>
		/// Save the time of the last keep-alive.
		/// </summary>
		private DateTime m_lastKeepAlive = DateTime.Now;

		protected abstract bool ProcessData(Stream dataStream);
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new FtpDataConsumerCommand object.
		/// </summary>
		protected FtpDataConsumerCommand()
		{
		}

		/// <summary>
		/// Initializes a copy of an existing FtpDataConsumerCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected FtpDataConsumerCommand(FtpDataConsumerCommand template) : base(template)
		{
		}
		#endregion

		#region Data stream management
		/// <summary>
		/// Acquires the data stream after processing the command.
		/// </summary>
		/// <param name="timeout">The timeout to wait for the data stream to become available.</param>
		/// <returns>The data stream for the data channel.</returns>
		/// <exception cref="FtpInternalException">AcquireDataStream was called twice. -or- An unexpected internal error has occurred.</exception>
		/// <exception cref="FtpException">The command failed prior to acquiring the data stream.</exception>
		/// <exception cref="TimeoutException">The specified timeout has been reached before receiving the connection and replies from the remote host.</exception>
		/// <exception cref="IOException">An I/O error has occurred.</exception>
		/// <remarks>Subclasses should call this function only once when they need to return results.</remarks>
		public Stream AcquireDataStream(int timeout)
		{
			lock (m_lock)
			{
				// don't allow this more than once
				if (m_acquiredDataStream != null) throw new FtpInternalException("AcquireDataStream cannot be called more than once.");
			}

			// wait for processing of data stream to have started
			if (!WaitOne(m_dataStreamAvailable, new TimeSpan(0, 0, timeout))) throw new FtpTimeoutException("The operation timed-out.");

			lock (m_lock)
			{
				// check for errors
				if (this.AsyncResult != null && this.AsyncResult.Error != null) throw this.AsyncResult.Error;

				// unregister the command timeout
				UnregisterCommandTimeout();

				// save the data stream and clear source pointer
				m_acquiredDataStream = m_dataStream;
				if (m_acquiredDataStream != null)
				{
					m_acquiredDataStream = new NotifyStream(m_acquiredDataStream, this.AsyncResult);
					((NotifyStream)m_acquiredDataStream).ReadingFromStream += new ReadingFromStreamEventHandler(this.OnNotifyDataStreamAccess);
					((NotifyStream)m_acquiredDataStream).WritingToStream += new WritingToStreamEventHandler(this.OnNotifyDataStreamAccess);
				}
				m_dataStream = null;

				return m_acquiredDataStream;
			}
		}

		/// <summary>
		/// Releases a aquired data stream.
		/// </summary>
		/// <param name="dataStream">The data stream to release.</param>
		/// <exception cref="FtpInternalException">ReleaseDataStream was called with a data stream different from that returned by AcquireDataStream.</exception>
		/// <remarks>Subclasses should call this method when performed with data stream processing in order to
		/// let the FTP channel process more replies.</remarks>
		public void ReleaseDataStream(Stream dataStream)
		{
			try
			{
				lock (m_lock)
				{
					// de-register notifications on data stream
					if (m_acquiredDataStream is NotifyStream)
					{
						((NotifyStream)m_acquiredDataStream).ReadingFromStream -= new ReadingFromStreamEventHandler(this.OnNotifyDataStreamAccess);
						((NotifyStream)m_acquiredDataStream).WritingToStream -= new WritingToStreamEventHandler(this.OnNotifyDataStreamAccess);
					}

					// check that the specified stream is the same as that acquired
					if (m_acquiredDataStream != dataStream) throw new FtpInternalException("ReleaseDataStream was called with a different data stream.", new ArgumentException("Invalid data stream", "dataStream"));

					// release data stream
					m_acquiredDataStream = null;
				}
			}
			finally
			{
				// signal transfer completion
				TransferEnd();
			}
		}

		/// <summary>
		/// Sets the data channel to use to execute the command.
		/// </summary>
		/// <param name="dataChannel">The data channel that the command will process.</param>
		/// <exception cref="ArgumentNullException"><paramref name="dataChannel" />: cannot be null.</exception>
		/// <exception cref="FtpInvalidStateException">The data channel has already been set to an existing object.</exception>
		public virtual void SetDataChannel(FtpDataChannel dataChannel)
		{
			if (dataChannel == null) throw new ArgumentNullException("dataChannel");
			if (m_dataChannel != null) throw new FtpInvalidStateException("A command's data channel cannot be set more than once.");

			m_dataChannel = dataChannel;
		}
		#endregion

		#region Events
		/// <summary>
		/// Occurs when a certain quantity of data has been transmitted to the client.
		/// </summary>
		public event ProgressionEventHandler Progression;

		/// <summary>
		/// Called to trigger the Progression event.
		/// </summary>
		/// <param name="e">Contains information about the progression made.</param>
		protected void OnProgression(ProgressionEventArgs e)
		{
			ProgressionEventHandler progression = this.Progression;
			if (progression != null) progression(this, e);
		}
		#endregion

		#region Command processing overrides
		/// <summary>
		/// Completes the command by sending it to the FTP server.
		/// </summary>
		/// <param name="commandChannel">The FTP command channel that will be used to send the command.</param>
		/// <exception cref="TimeoutException">The reponse was not received before the timeout.</exception>
		/// <exception cref="SocketException">An error occurred while sending the command to the remote host.</exception>
		/// <exception cref="FtpIOException">An I/O error occurred while sending the command to the remote host.</exception>
		/// <exception cref="FtpInternalException">An unexpected exception occurred while sending the command to the remote host.</exception>
		/// <exception cref="FtpException">An specific error occurred while connecting to the remote host.</exception>
		/// <remarks>Subclasses may override this method to allow more processing, before or after the command is sent,
		/// especially when they require their own processing mechanisms.</remarks>
		protected override void SendCommand(FtpCommandChannel commandChannel)
		{
			CheckDataChannel();

			lock (m_lock)
			{
				// start the data connection
				m_socketResult = m_dataChannel.BeginConnect(null, null);
			}

			// the base class implementation waits on command reply -- so we send it after
			base.SendCommand(commandChannel);
		}

		/// <summary>
		/// Called when the command reply has a preliminary status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The reply that was received.</param>
		protected override void ProcessPreliminaryReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			lock (m_lock)
			{
				// make sure we have been connected
				if (m_socketResult == null) throw new FtpInternalException("The data connection process should have been started after sending the command.");
			}

			// finish processing the data in a way that will allow to retrieve the data stream
			// from a separate thread, once subclasses start processing the (last listed) data
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.QueuedProcessData), commandChannel);
		}

		/// <summary>
		/// Called when the command reply has an error status code.
		/// </summary>
		/// <param name="commandChannel">The command channel that received the reply.</param>
		/// <param name="reply">The reply that was received.</param>
		/// <exception cref="FtpReplyException">The replie's status code was not recognized.</exception>
		protected override void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			try
			{
				// invoke base implementation -- which will throw an exception
				base.ProcessErrorReply(commandChannel, reply);
			}
			finally
			{
				IAsyncResult socketResult = null;

				lock (m_lock)
				{
					// close the data channel -- we don't need it anymore since the commmand has ended
					socketResult = m_socketResult;
					m_socketResult = null;

					if (socketResult != null)
					{
						try
						{
							m_dataChannel.CancelConnection(socketResult);
							Stream s = m_dataChannel.EndConnect(socketResult);
							if (s != null) s.Close();
						}
						catch
						{
						}
					}
				}

				// trigger the data stream ready event
				m_dataStreamAvailable.Set();
			}
		}
		#endregion

		#region Data transfer
		/// <summary>
		/// Starts copying the specified streams asynchronously.
		/// </summary>
		/// <param name="source">The source stream.</param>
		/// <param name="dest">The destination stream.</param>
		/// <param name="progression">A ProgressionEventArgs object that will be updated as transfer progresses.</param>
		/// <param name="callback">The user callback to call when the copy operation has completed.</param>
		/// <param name="state">The user state object to pass to the callback.</param>
		/// <returns>The IAsyncResult object representing the copy operation.</returns>
		/// <remarks>You must always call EndCopyStream when data transfer has completed.</remarks>
		/// <exception cref="ArgumentException"><paramref name="source" />: cannot be null.</exception>
		/// <exception cref="ArgumentException"><paramref name="dest" />: cannot be null.</exception>
		/// <exception cref="FtpException">An exception occurred while trying to initiate the copy operation.</exception>
		protected IAsyncResult BeginCopyStream(Stream source, Stream dest, ProgressionEventArgs progression, AsyncCallback callback, object state)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (dest == null) throw new ArgumentNullException("dest");

			try
			{
				// initialize the copy state
				CopyStreamState cs = new CopyStreamState(source, dest, progression);

				// queue the work
				FtpAsyncResult ar = new FtpAsyncResult(cs, callback, state);

				// suspend command timeout and queue copy work item
				UnregisterCommandTimeout();
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.QueuedCopyStream), ar);
				return ar;
			}
			catch (FtpException)
			{
				throw;
			}
			catch (IOException e)
			{
				throw new FtpIOException("An error occurred while reading from or writing to the data channel.", e);
			}
			catch (Exception e)
			{
				throw new FtpInternalException("An unexpected error occurred while processing the data.", e);
			}
		}

		/// <summary>
		/// Ends copying a stream asynchronously.
		/// </summary>
		/// <param name="result">The asynchronous result object returned by BeginCopyStream.</param>
		protected void EndCopyStream(IAsyncResult result)
		{
			if (result == null) throw new ArgumentNullException("result");
			FtpAsyncResult ar = result as FtpAsyncResult;
			if (ar == null) throw new ArgumentException("Invalid IAsyncResult.", "result");

			try
			{
				// wait for the transfer to complete
				if (!ar.IsCompleted && !WaitOne(ar.AsyncWaitHandle, this.Timeout)) throw new FtpTimeoutException("The operation timed-out.");

				// check for errors
				if (ar.Error != null) throw ar.Error;
			}
			finally
			{
				ar.Dispose();
			}
		}
		#endregion

		#region Private utilities
		/// <summary>
		/// Checks that the data channel has been set.
		/// </summary>
		/// <exception cref="FtpInvalidStateException">The data channel has not been set yet.</exception>
		protected void CheckDataChannel()
		{
			lock (m_lock)
			{
				// make sure we have a data channel
				if (m_dataChannel == null) throw new FtpInvalidStateException("The data channel was not set prior to executing the command.");
			}
		}
		#endregion

		/// <summary>
		/// Called when the command is about to perform its last action.
		/// </summary>
		/// <param name="success">Indicates whether the command has completed properly.</param>
		/// <remarks>Subclasses must call the base class' implementation first.</remarks>
		protected override void OnCompleting(bool success)
		{
			if (success) WaitTransfer(false);
		}

		/// <summary>
		/// Waits for a synchronization object to be signaled, using an internal algorithm to determine
		/// if a timeout has occurred.
		/// </summary>
		/// <param name="waitHandle">The synchronization object to wait on.</param>
		/// <param name="timeout">The timeout to wait on before simplisticaly assuming a timeout has ocurred.</param>
		/// <returns>Returns true if the synchronization object has been signaled successfully than the <paramref name="timeout" />, otherwise false.</returns>
		protected override bool WaitOne(WaitHandle waitHandle, TimeSpan timeout)
		{
			return WaitOneIdle(waitHandle, timeout);
		}

		#region Asynchronous operations
		/// <summary>
		/// Asynchronously copies the contents of the current stream into the destination one.
		/// </summary>
		/// <param name="state">A FtpAsyncResult object tied to the process.</param>
		private void QueuedCopyStream(object state)
		{
			// get argument
			FtpAsyncResult ar = state as FtpAsyncResult;
			if (ar == null) throw new FtpInternalException("Invalid IAsyncResult.");
			CopyStreamState cs = ar.UserState as CopyStreamState;
			if (cs == null) throw new FtpInternalException("Invalid UserState object.");
			FtpException e = null;

			try
			{
				int bytesRead = 0;
				byte[] buffer = new byte[8192];
				while (!this.Aborted && (bytesRead = cs.Source.Read(buffer, 0, buffer.Length)) > 0)
				{
					// update progression
					if (cs.Progress != null)
					{
						cs.Progress.IncrementTransferred(bytesRead);
						this.OnProgression(cs.Progress);
					}

					// write received data to destination stream
					cs.Destination.Write(buffer, 0, bytesRead);

					// update idle state
					UpdateIdle();

					// keep alive
					KeepAlive();
				}

				// set transfert as succeeded
				if (cs.Progress != null)
				{
					cs.Progress.SetCompleted();
					OnProgression(cs.Progress);
				}
			}
			catch (FtpException exc)
			{
				e = exc;
			}
			catch (IOException exc)
			{
				e = new FtpIOException("An error occurred while reading from or writing to the data channel.", exc);
			}
			catch (Exception exc)
			{
				e = new FtpInternalException("An unexpected error occurred while processing the data.", exc);
			}
			finally
			{
				try
				{
					cs.Source.Close();
				}
				catch (Exception)
				{
				}

				try
				{
					cs.Destination.Close();
				}
				catch (Exception)
				{
				}

				// complete the command
				ar.Complete(e, null);
			}
		}

		/// <summary>
		/// Asynchronously processes data received on the data socket.
		/// </summary>
		/// <param name="state">The user state specified when queuing this work item -- this is the command channel object.</param>
		private void QueuedProcessData(object state)
		{
			FtpCommandAsyncResult asyncResult = this.AsyncResult;
			FtpCommandChannel commandChannel = state as FtpCommandChannel;

			IAsyncResult socketResult = m_socketResult;
			m_socketResult = null;
			try
			{
				if (commandChannel == null) throw new FtpInternalException("The command channel is null.");

				// get the data stream -- this blocks until the data socket is connected
				Stream dataStream = m_dataChannel.EndConnect(socketResult);

				// make sure we got a data channel
				if (dataStream == null) throw new FtpInternalException("No data stream was acquired.");

				// process the incoming data
				if (!ProcessData(dataStream))
				{
					// save the data stream now that we are done
					lock (m_lock)
					{
						m_dataStream = dataStream;
					}
				}
			}
			catch (Exception e)
			{
				if (asyncResult != null) asyncResult.Complete(e);
			}
			finally
			{
				try
				{
					// signal completion of data processing
					m_dataStreamAvailable.Set();
				}
				catch
				{
				}
			}
		}
		#endregion

		#region Private utilities
		/// <summary>
		/// Signals the end of a transfer.
		/// </summary>
		protected void TransferEnd()
		{
			try
			{
				FtpAsyncResult ar = this.CommandReplyAsyncResult;
				if (!ar.IsCompleted) RegisterCommandTimeout(ar.AsyncWaitHandle, ar);
				m_transferComplete.Set();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Waits for all transfer operations to have completed.
		/// </summary>
		/// <param name="timeout">True to allow for this function to return quicker if a timeout occurs.</param>
		/// <returns>True if all transfers were completed, otherwise false.</returns>
		private bool WaitTransfer(bool timeout)
		{
			if (timeout) return GlobalWaitOne(m_transferComplete, this.CommandChannel.Engine.DefaultTimeout.Milliseconds);
			return m_transferComplete.WaitOne();
		}

		/// <summary>
		/// Sends a keep-alive on the command channel, if required.
		/// </summary>
		private void KeepAlive()
		{
			FtpCommandChannel channel = this.CommandChannel;
			if (channel != null)
			{
				DateTime now = DateTime.Now;
				if (channel.Engine.KeepAliveInterval != TimeSpan.Zero && now.Subtract(m_lastKeepAlive) >= channel.Engine.KeepAliveInterval)
				{
					m_lastKeepAlive = now;
					channel.KeepAlive();
				}
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Disposes of the object's members.
		/// </summary>
		/// <param name="disposing">True to dispose managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				try
				{
					lock (m_lock)
					{
						if (disposing)
						{
							m_dataStreamAvailable.Close();
							m_transferComplete.Close();
						}

						// release system resources
						m_acquiredDataStream = null;
						m_dataStream = null;
						m_socketResult = null;
					}

					// we are disposed
					m_disposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
		#endregion

		#region Notifications
		/// <summary>
		/// Called when the data stream is being accessed by a subclass.
		/// </summary>
		/// <param name="sender">The notify stream that has been accessed.</param>
		/// <param name="args">Information about the operation just performed.</param>
		internal void OnNotifyDataStreamAccess(object sender, DataNotifyStreamArgs args)
		{
			UpdateIdle();
		}
		#endregion

		#region CopyStreamState internal classes
		/// <summary>
		/// Represents the state of the copying process between two streams.
		/// </summary>
		private class CopyStreamState
		{
			private Stream m_source, m_dest;
			private ProgressionEventArgs m_progress;

			public CopyStreamState(Stream source, Stream dest, ProgressionEventArgs progress)
			{
				if (source == null) throw new ArgumentNullException("source");
				if (dest == null) throw new ArgumentNullException("dest");

				m_source = source;
				m_dest = dest;
				m_progress = progress;
			}

			public Stream Source
			{
				get { return m_source; }
			}

			public Stream Destination
			{
				get { return m_dest; }
			}

			public ProgressionEventArgs Progress
			{
				get { return m_progress; }
			}
		}
		#endregion
	}
}
