using System;
using System.Threading;
using WelmeVio.Data.Ftp.Engine;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	// ABSTRACT CLASS

	///<summary>This class must be inherited by all FTP command classes.</summary>
	///<remarks>
	///The commands communicate synchronously or asynchronously with the FTP
	///server using the execute method.
	///<para>
	///You must override the SendCommand, ProcessCommandResult and ProcessSuccessReply
	///methods in order to initiate the command execution and process the server
	///replies.
	///</para>
	///</remarks>
	internal abstract class FtpCommand: BaseFtpCommand
	{
		#region Member Variables

		private bool m_disposed;
		private FtpAsyncResult m_commandReplyAsyncResult;
		private RegisteredWaitHandle m_commandReplyTimeoutWaitHandle;

		#endregion

		#region Constructors

		protected FtpCommand()
		{
		}

		protected FtpCommand(FtpCommand template)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// The reply receive and its timeout are registered before SendCommand, so a fast server
		/// reply always has a listener.
		/// </summary>
		public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, Object state)
		{
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			Attach(commandChannel, callback, state);

			try
			{
				// Send the actual command.
				IAsyncResult replyAsyncResult = commandChannel.BeginReceiveReply(new AsyncCallback(ReplyReceived), null);
				CommandReplyAsyncResult = replyAsyncResult as FtpAsyncResult;
				// If no reply arrives within the engine timeout, the reply result completes with
				// FtpTimeoutException.
				RegisterCommandTimeout(replyAsyncResult.AsyncWaitHandle, replyAsyncResult);

				IAsyncResult commandAsyncResult = AsyncResult;
				
				try
				{
					SendCommand(commandChannel);
				}
				catch
				{
					// Cancel the pending receive before rethrowing, so no listener is left behind
					// for a command that was never sent.
					commandChannel.CancelReceiveReply(replyAsyncResult);
					throw;
				}

				return commandAsyncResult;
			}
			catch
			{
				// Any failure here removes the command from the channel queue again, keeping
				// Attach and Detach balanced.
				Detach();
				throw;
			}
		}

		/// <summary>
		/// Blocks for up to Timeout and completes the result with FtpTimeoutException itself if
		/// that expires. It always detaches and unregisters the timeout, even when it throws.
		/// </summary>
		public override FtpReply EndExecute(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			FtpCommandAsyncResult ftpAsyncResult = 
				asyncResult as FtpCommandAsyncResult;
			
			if (ftpAsyncResult == null)
				throw new ArgumentException("An invalid IAsyncResult object was provided.", "asyncResult");

			if (ftpAsyncResult != AsyncResult || ftpAsyncResult.Command != this)
				throw new ArgumentException("An invalid IAsyncResult object was provided.", "asyncResult");

			try
			{
				if (!WaitOne(ftpAsyncResult.AsyncWaitHandle, Timeout))
					ftpAsyncResult.Complete(new FtpTimeoutException("The FTP command execution timed-out."), null);

				// Abort takes precedence over any recorded error, which is wrapped in the
				// FtpAbortException.
				if (Aborted)
					throw new FtpAbortException(ftpAsyncResult.Error);

				if (ftpAsyncResult.Error != null)
					throw ftpAsyncResult.Error;

				return ftpAsyncResult.ReturnValue as FtpReply;
			}
			finally
			{
				Detach();
				UnregisterCommandTimeout();
			}
		}

		#endregion

		#region Properties

		protected FtpAsyncResult CommandReplyAsyncResult
		{
			get
			{
				return m_commandReplyAsyncResult;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("CommandReplyAsyncResult");
				m_commandReplyAsyncResult = value;
			}
		}

		#endregion

		#region Helper Methods

		protected virtual void SendCommand(FtpCommandChannel commandChannel)
		{
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			// Remarks: The default command class sends a simple string (i.e. a FTP string command).
			// There are no parameters to the command.

			// If you need more functionality (i.e. send parameters, special protocols, etc.)
			// then override SendCommand.

			commandChannel.SendString(ToString());
		}

		protected virtual bool ProcessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (commandChannel == null)
				throw new ArgumentNullException("commandChannel");

			if (reply == null)
				throw new ArgumentNullException("reply");

			// A 1xx reply means another reply follows. The next receive is armed before the
			// preliminary reply is processed. Returning false keeps the command open.
			if (reply.Type == FtpReplyType.PositivePreliminary)
			{
				IAsyncResult commandAsyncResult = commandChannel.BeginReceiveReply(new AsyncCallback(ReplyReceived), null);
				CommandReplyAsyncResult = commandAsyncResult as FtpAsyncResult;
				RegisterCommandTimeout(commandAsyncResult.AsyncWaitHandle, commandAsyncResult);

				try
				{
					ProcessPreliminaryReply(commandChannel, reply);
					return false;
				}
				catch
				{
					commandChannel.CancelReceiveReply(commandAsyncResult);
					throw;
				}
			}
			else
			{
				// 3xx replies also go to ProcessSuccessReply. By default that method rejects
				// anything that is not 2xx, so commands that expect 3xx must override it.
				if (reply.Type == FtpReplyType.PositiveCompletion || 
					reply.Type == FtpReplyType.PositiveIntermediate)
				{
					ProcessSuccessReply(commandChannel, reply);
				}
				else
				{
					ProcessErrorReply(commandChannel, reply);
				}

				return true;
			}
		}

		protected virtual void ProcessPreliminaryReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
		}

		protected virtual void ProcessSuccessReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (reply.Type != FtpReplyType.PositiveCompletion)
				throw new FtpReplyException(reply);
		}

		protected virtual void ProcessErrorReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			if (reply.Type == FtpReplyType.Invalid)
				throw new FtpReplyException(reply, "Invalid reply message received from FTP server.");
			else
				throw new FtpReplyException(reply);
		}

		protected void ReplyReceived(IAsyncResult asyncResult)
		{
			// Captured first. It is null after Dispose, in which case completion is skipped.
			FtpCommandAsyncResult commandAsyncResult = AsyncResult;
			try
			{
				FtpCommandChannel commandChannel = CommandChannel;
				// The channel is null after Dispose. A reply that arrives late is then dropped
				// silently.
				if (commandChannel == null)
					return;

				FtpReply commandReply = commandChannel.EndReceiveReply(asyncResult);
				if (ProcessReply(commandChannel, commandReply))
				{
					OnCompleting(true);
					if (commandAsyncResult != null)
						commandAsyncResult.Complete(null, commandReply);
				}
			}
			catch (Exception e)
			{
				// Exceptions from EndReceiveReply or ProcessReply, including reply errors, become
				// the command's error.
				OnCompleting(false);
				if (commandAsyncResult != null)
					commandAsyncResult.Complete(e, null);
			}
		}

		protected virtual void OnCompleting(bool success)
		{
		}

		protected void RegisterCommandTimeout(WaitHandle asyncWaitHandle, object state)
		{
			// Only one timeout registration exists at a time. A new one replaces the old one.
			if (m_commandReplyTimeoutWaitHandle != null)
				UnregisterCommandTimeout();

			// Uses Engine.DefaultTimeout, not the overridable Timeout, and fires at most once. The
			// command must be attached, because CommandChannel.Engine is read here.
			m_commandReplyTimeoutWaitHandle = ThreadPool.RegisterWaitForSingleObject(asyncWaitHandle, new WaitOrTimerCallback(OnCommandTimeout), state, CommandChannel.Engine.DefaultTimeout, true);
		}

		protected bool UnregisterCommandTimeout()
		{
			bool result = false;
			if (m_commandReplyTimeoutWaitHandle == null)
				return result;

			// Unregister(null) does not wait for a callback that is already running.
			result = m_commandReplyTimeoutWaitHandle.Unregister(null);
			m_commandReplyTimeoutWaitHandle = null;
			return result;
		}

		protected virtual void OnCommandTimeout(object state, bool timedOut)
		{
			if (timedOut)
			{
				FtpAsyncResult ftpAsyncResult = state as FtpAsyncResult;
				if (ftpAsyncResult == null)
					throw new FtpInternalException("Invalid IAsyncResult.");

				// Completes the reply result, not the command result. It has no effect if the
				// reply has already arrived.
				ftpAsyncResult.Complete(new FtpTimeoutException("The FTP command execution timed-out."), null);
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
						// Errors are swallowed so that base.Dispose still runs.
						try
						{
							UnregisterCommandTimeout();
						}
						catch (Exception)
						{
						}
					}

					m_disposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		#endregion
	}
}
