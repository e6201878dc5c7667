using System;
using System.Collections;
using System.Threading;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Provides a class that represents a command that consists
	/// of one or more commands executed in a sequence.
	/// </summary>
	internal class FtpCommandSequence : BaseFtpCommand
	{
		/// <summary>
		/// Null entries are skipped; if none remain this throws, so a sequence built from this
		/// constructor always has at least one command. The parameterless constructor below allows
		/// an empty sequence.
		/// </summary>
		public FtpCommandSequence(params BaseFtpCommand[] commands)
		{
			if(commands == null)
				throw new ArgumentNullException("commands");

			foreach(BaseFtpCommand command in commands)
			{
				if(command == null)
					continue;

				m_commands.Add(command);
			}

			if(m_commands.Count == 0)
				throw new ArgumentException("You must provide at least one valid command.", "commands");
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Initializes an empty command sequence.
		/// </summary>
		//---------------------------------------------------------------------
		public FtpCommandSequence()
		{
		}
		
		//---------------------------------------------------------------------
		/// <summary>
		/// Initializes an existing instance of a command sequence.
		/// </summary>
		//---------------------------------------------------------------------
		protected FtpCommandSequence(FtpCommandSequence template)
		{
			// Each command is replaced by its GetCopy result rather than shared, because a
			// sequence disposes every command it runs.
			foreach(BaseFtpCommand command in template.m_commands)
			{
				if(command == null)
					continue;

				m_commands.Add(command.GetCopy());
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Begins an asyncronous command execution.
		/// </summary>
		//---------------------------------------------------------------------
		public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state)
		{
			// Any failure after Attach detaches again before rethrowing, so a sequence that never
			// started is not left attached to the channel.
			Attach(commandChannel, callback, state);
			try
			{
				m_commandIndex = 0;
					
				// Read before the first command starts, because the sequence can complete on
				// another thread and be ended before this method returns.
				IAsyncResult result = AsyncResult;
				// False means no command was started, either because the sequence was aborted or
				// because every remaining command was declined.
				if(!ExecuteNextCommand())
				{
					if(Aborted)
						throw new FtpAbortException();

					throw new FtpInternalException("No commands to execute in sequence.");
				}

				return result;
			}
			catch
			{
				Detach();
				throw;
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Waits for the pending asynchronous command to complete.
		/// </summary>
		//---------------------------------------------------------------------
		public override FtpReply EndExecute(IAsyncResult asyncResult)
		{
			if(asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			FtpCommandAsyncResult result = asyncResult as FtpCommandAsyncResult;
			if(result == null)
				throw new ArgumentException("An invalid IAsyncResult object was provided.");

			// Only the result of this sequence's current execution is accepted.
			if(result != AsyncResult)
				throw new ArgumentException("An invalid IAsyncResult object was provided.");
			
			try
			{
				// On timeout the result is completed with a timeout error, which is then thrown
				// below. The finally block detaches on every path.
				if(!WaitOne(result.AsyncWaitHandle, Timeout))
				{
					result.Complete(new FtpTimeoutException("The FTP command execution timed-out."), null);
				}

				// An abort takes precedence over any recorded error, which is wrapped rather than
				// thrown directly.
				if(Aborted)
					throw new FtpAbortException(result.Error);

				if(result.Error != null)
					throw result.Error;

				return result.FinalReply;
			}
			finally
			{
				Detach();
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Executes the command on the given command channel.
		/// </summary>
		//---------------------------------------------------------------------
		public FtpReply Execute(FtpCommandChannel commandChannel)
		{
			IAsyncResult result = BeginExecute(commandChannel, null, null);
			return EndExecute(result);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Gets a copy of the command.
		/// </summary>
		//---------------------------------------------------------------------
		public override BaseFtpCommand GetCopy()
		{
			return new FtpCommandSequence(this);
		}
		#region Protected Members
		/// <summary>
		/// The index moves past a command before it runs, so this is true while the final command
		/// is executing.
		/// </summary>
		protected bool LastCommand
		{
			get { return m_commandIndex >= m_commands.Count; }
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Adds a command to the execution sequence.
		/// </summary>
		//---------------------------------------------------------------------
		protected void AddCommand(BaseFtpCommand command)
		{
			if(command == null)
				throw new ArgumentNullException("command");

			m_commands.Add(command);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Inserts a command to the execution sequence.
		/// </summary>
		//---------------------------------------------------------------------
		protected void InsertCommand(BaseFtpCommand command)
		{
			if(command == null)
				throw new ArgumentNullException("command");

			// m_commandIndex already points past the running command, so the inserted command runs
			// right after it.
			m_commands.Insert(m_commandIndex, command);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Attempts to find the next command in the sequence.
		/// </summary>
		//---------------------------------------------------------------------
		protected BaseFtpCommand FindCommand(System.Type commandType)
		{
			if(commandType == null)
				throw new ArgumentNullException("commandType");

			// Only commands not yet started are searched. The type must match exactly; subclasses
			// do not match.
			if(m_commandIndex >= m_commands.Count)
				throw new FtpInternalException("Unexpected empty list of FTP commands.");
							
			for(int i = m_commandIndex; i < m_commands.Count; i++)
			{
				BaseFtpCommand command = m_commands[i] as BaseFtpCommand;
				if(command != null && command.GetType() == commandType)
					return command;
			}
								
			return null;
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Removes the next command in the sequence.
		/// </summary>
		//---------------------------------------------------------------------
		protected BaseFtpCommand RemoveNextCommand(System.Type commandType)
		{
			// Takes the command right after the running one. A null commandType skips the type
			// check.
			if(m_commandIndex >= m_commands.Count)
				throw new FtpInternalException("Unexpected empty list of FTP commands.");
				
			BaseFtpCommand command = m_commands[m_commandIndex] as BaseFtpCommand;
			m_commands.RemoveAt(m_commandIndex);

			if(commandType != null)
			{
				if(command == null || command.GetType() != commandType)
					throw new FtpInternalException("Unexpected FTP command in chain.");
			}

			return command;
		}
		#endregion
		#region Virtuals
		/// <summary>
		/// Called when an FTP command is about to start.
		/// </summary>
		/// <param name="command">
		/// The FTP command about to be executed.
		/// </param>
		/// <returns>
		/// True if the command should be started, otherwise false.
		/// </returns>
		/// <remarks>
		/// This method is called internally and you can override it to
		/// verify or modify a command before it is sent the FTP command
		/// channel.
		/// </remarks>
		protected virtual bool OnCommandStarting(BaseFtpCommand command)
		{
			// we should check if the current command is a 
			// data command, in which case we should tell it
			// the data channel to use for it.

			FtpDataConsumerCommand dataCommand = command as FtpDataConsumerCommand;
			// A data consumer takes the channel left by the most recent DataFtpCommand. The field
			// is cleared so each channel goes to exactly one consumer. A consumer with no earlier
			// DataFtpCommand throws.
			if(dataCommand != null)
			{
				lock(m_lock)
				{
					if(m_dataChannel == null)
						throw new FtpInvalidStateException("No data channel was created prior to execting a command that requires a data channel.");

					dataCommand.SetDataChannel(m_dataChannel);
					m_dataChannel = null;
				}
			}

			return true;
		}

		/// <summary>
		/// Called when the current command has completed execution.
		/// </summary>
		/// <param name="command">
		/// The current FTP command.
		/// </param>
		/// <param name="reply">
		/// The expected reply from the command execution.
		/// </param>
		/// <returns>
		/// True to indicate that we should advance to the next command, or
		/// otherwise terminate the commands.
		/// </returns>
		/// <remarks>
		/// This method is called internally and you can override it to
		/// verify a command before it is sent to the FTP command
		/// channel.
		/// </remarks>
		protected virtual bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
		{
			// check if we are a data command, in which case we need
			// save the reference to the data channel.

			DataFtpCommand dataCommand = command as DataFtpCommand;
			if(dataCommand != null)
			{
				lock(m_lock)
				{
					// Overwrites any channel that no consumer has claimed yet.
					m_dataChannel = dataCommand.DataChannel;
					if(m_dataChannel == null)
						throw new FtpInternalException("A DataFtpCommand failed to provide an FtpDataChannel.");
				}
			}

			return true;
		}


		/// <summary>
		/// Called when the current command results in an exception.
		/// </summary>
		/// <param name="command">
		/// The current FTP command.
		/// </param>
		/// <param name="except">
		/// The command execution exception.
		/// </param>
		/// <returns>
		/// True if advancing to the next command indicates that we should throw the 
		/// exception, otherwise false.
		/// </returns>
		/// <remarks>
		/// This method is called internally and you can override it to
		/// verify a command before it is sent to the FTP command
		/// channel.
		/// </remarks>
		protected virtual bool OnCommandCompleted(BaseFtpCommand command, Exception except)
		{
			// True rethrows and ends the sequence with this error. False swallows it and continues
			// with the next command.
			return true;
		}

		/// <summary>
		/// Called just before a command is disposed.
		/// </summary>
		/// <param name="command">
		/// The FTP command.
		/// </param>
		protected virtual void OnDisposing(BaseFtpCommand command)
		{
			// Unhooks the handler so a disposed command no longer updates this sequence's idle
			// state.
			command.IdleUpdated -= new EventHandler(CommandIdleUpdated);
		}
		#endregion


		#region Overrides
		//---------------------------------------------------------------------
		/// <summary>
		/// Called to wait for a operation to complete.
		/// </summary>
		//---------------------------------------------------------------------
		protected override bool WaitOne(WaitHandle waitHandle, TimeSpan timeout)
		{
			return WaitOneIdle(waitHandle, timeout);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Releases the resources used by the command sequence.
		/// </summary>
		//---------------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if(!m_disposed)
			{
				try
				{
					// Only commands from m_commandIndex onward are disposed here. Earlier ones
					// were disposed when they completed or were declined.
					if(disposing)
					{
						// dispose of all unused commands.

						for(int i = m_commandIndex; i < m_commands.Count; i++)
						{
							BaseFtpCommand command = m_commands[i] as BaseFtpCommand;
							if(command != null)
							{
								OnDisposing(command);
								command.Dispose();
							}
						}
					}

					m_commands = null;
					m_disposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
		#endregion
		#region Members
		//---------------------------------------------------------------------
		/// <summary>
		/// Called when the last command is completed.
		/// </summary>
		//---------------------------------------------------------------------
		private void CommandCompleted(IAsyncResult asyncResult)
		{
			// Captured once. Null means the sequence is no longer attached, so nothing is
			// completed.
			FtpCommandAsyncResult result = AsyncResult;
			try
			{
				FtpReply reply = null;
				BaseFtpCommand command = asyncResult.AsyncState as BaseFtpCommand;
				bool cancelExecution = false;
					
				try
				{
					reply = command.EndExecute(asyncResult);

					// notify the subclass that we've completed the command
					// successfully.

					if(!OnCommandCompleted(command, reply))
						cancelExecution = true;
				}
				catch(Exception ex)
				{
					// notify the subclass that we've completed the command
					// with an exception, and if it indciates that we
					// should throw the exception, then we rethrow it.

					if(OnCommandCompleted(command, ex))
						throw;
				}
				finally
				{
					// Every started command is disposed here, whether it succeeded or threw.
					OnDisposing(command);
					command.Dispose();
				}

				// advance to next command, if any command hasn't completed
				// the execution. We use the presense of an AsyncResult to
				// determine if the execution is still running.

				if(!cancelExecution && !ExecuteNextCommand())
				{	
					// if there are no more commands, and none of the previous
					// commands advised that we should stop the command execution
					// (by returning false, in which case we already completed
					// the operation), then we should let the sequence know that
					// is has reached it's end.
					
					if(Aborted)
						throw new FtpAbortException();

					// All commands are done, so the sequence completes with the last reply. The
					// reply is null if the last command's error was swallowed.
					cancelExecution = true;
				}

				if(cancelExecution && result != null)
					result.Complete(null, reply);
			}
			catch(FtpException ex)
			{
				if(result != null)
					result.Complete(ex, null);
			}
			catch(Exception ex)
			{
				if(result != null)
					result.Complete(new FtpInternalException("Unexpected exception while processing an FTP command.", ex), null);
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Called to initiate the next command in the sequence.
		/// </summary>
		//---------------------------------------------------------------------
		private bool ExecuteNextCommand()
		{
			// Loops so that declined commands are skipped until one starts or the list runs out.
			while(m_commandIndex < m_commands.Count)
			{
				if(Aborted)
					return false;
				
				BaseFtpCommand command = m_commands[m_commandIndex] as BaseFtpCommand;
				// Incremented before starting, so InsertCommand, FindCommand and LastCommand treat
				// the running command as consumed.
				m_commandIndex++;

				// Hooked before OnCommandStarting, so a declined command must go through
				// OnDisposing to unhook it.
				command.IdleUpdated += new EventHandler(CommandIdleUpdated);

				if(OnCommandStarting(command))
				{
					// The command itself is the async state, and CommandCompleted chains on to the
					// next command.
					command.BeginExecute(CommandChannel, new AsyncCallback(CommandCompleted), command);
					return true;
				}
				else
				{
					OnDisposing(command);
					command.Dispose();
				}
			}

			return false;
		}

		protected void CommandIdleUpdated(object sender, EventArgs e)
		{
			UpdateIdle();
		}
		#endregion
		
		#region Variables
		private bool			m_disposed;
		private int				m_commandIndex;

		private FtpDataChannel	m_dataChannel;

		/// <summary>
		/// contains all commands in the sequence.
		/// </summary>
		private ArrayList		m_commands = new ArrayList();

		/// <summary>
		/// Guards the m_dataChannel handoff, which happens in completion callbacks that may run on
		/// different threads.
		/// </summary>
		private object			m_lock = new object();
		#endregion
	}
}
