using System.Threading;
using System;
using System.Collections;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// FTP command consisting of a number of sub-commands.
    /// </summary>
    internal class FtpCommandSequence : BaseFtpCommand
    {
        // Declarations
        private bool m_disposed;
        /// <summary>
        /// Child commands in execution order. Entries before m_commandIndex have already been
        /// started, and by default those have also been disposed.
        /// </summary>
        private ArrayList m_commands = new ArrayList();
        /// <summary>
        /// Index of the next command to start. It is advanced before a child begins, so while that
        /// child runs it points one past it.
        /// </summary>
        private int m_commandIndex;
        /// <summary>
        /// Holds the channel from a completed DataFtpCommand until the next FtpDataConsumerCommand
        /// starts. It is cleared on hand-over, so each channel goes to exactly one consumer.
        /// </summary>
        private FtpDataChannel m_dataChannel;
        /// <summary>
        /// Guards m_dataChannel, which is written from completion callbacks and read when the next
        /// child starts.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Initializes the FtpCommandSequence object.
        /// </summary>
        /// <param name="commands">An arry of the FTP commands.</param>
        public FtpCommandSequence(params BaseFtpCommand[] commands)
        {
            // Check we have valid commands
            if (commands == null)
                throw new ArgumentNullException("commands");
            // Null entries are dropped without error. Only non-null commands count toward the
            // at-least-one rule below.
            foreach (BaseFtpCommand command in commands)
            {
                if (command != null)
                    m_commands.Add(command);
            }
            // For example, new FtpCommandSequence(null, null) throws here, because both entries
            // were skipped.
            if (m_commands.Count == 0)
                throw new ArgumentException("You must provide at least one valid command.", "commands");
        }

        /// <summary>
        /// Initializes this object.
        /// </summary>
        public FtpCommandSequence()
        {
        }

        /// <summary>
        /// Initializes the FtpCommandSequence object.
        /// </summary>
        /// <param name="template">The object to copy from.</param>
        protected FtpCommandSequence(FtpCommandSequence template)
        {
            // Each child is copied through GetCopy rather than shared. The index and data channel
            // of the template are not carried over.
            foreach (BaseFtpCommand command in template.m_commands)
            {
                if (command != null)
                    m_commands.Add(command.GetCopy());
            }
        }

        /// <summary>
        /// Starts an asynchronous request to execute the FTP command.
        /// </summary>
        /// <param name="commandChannel">The FtpCommandChannel object to use to communicate with the server.</param>
        /// <param name="callback">An AsyncCallback object that can be used to receive notificiation when the operation completes.</param>
        /// <param name="state">A user-provided state object.</param>
        /// <returns>
        /// An IAsyncResult object that can be used to poll or
        /// wait for completion of the asynchronous operation.
        /// </returns>
        /// <exception cref="FtpException">If the command execution failed.</exception>
        public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state)
        {
            // Attach must come first: ExecuteNextCommand passes CommandChannel to the first child,
            // and completion is reported through AsyncResult.
            Attach(commandChannel, callback, state);
            try
            {
                m_commandIndex = 0;
                // Captured before any child starts, because children complete asynchronously and
                // this call must return the result it attached.
                IAsyncResult asyncResult = AsyncResult;
                // False means nothing was started. Either the sequence was aborted, or every
                // command was declined by OnCommandStarting, or the list is empty (parameterless
                // constructor).
                if (!ExecuteNextCommand())
                {
                    if (Aborted)
                        throw new FtpAbortException();
                    else
                        throw new FtpInternalException("No commands to execute in sequence.");
                }
                return asyncResult;
            }
            catch
            {
                // If starting fails, the sequence detaches and the exception goes to the caller,
                // not into the async result.
                Detach();
                throw;
            }
        }

        /// <summary>
        ///  Ends an asynchronous request to execute the FTP command.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult object returned by a call to BeginExecute.</param>
        /// <returns>The reply from the FTP command.</returns>
        /// <exception cref="FtpException">If the FTP command execution failed.</exception>
        public override FtpReply EndExecute(IAsyncResult asyncResult)
        {
            // Check the provided object
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");
            FtpCommandAsyncResult cmdaResult = asyncResult as FtpCommandAsyncResult;
            if (cmdaResult == null)
                throw new ArgumentException("An invalid IAsyncResult object was provided.");
            // Only the result created by this object's own BeginExecute is accepted.
            if (cmdaResult != AsyncResult)
                throw new ArgumentException("A different IAsyncResult object was provided.");
            // WaitOne is overridden below to wait through WaitOneIdle. On a timeout the result is
            // completed with an FtpTimeoutException, so the checks below report it.
            try
            {
                // Complete execution
                if (!WaitOne(cmdaResult.AsyncWaitHandle, Timeout))
                    cmdaResult.Complete(new FtpTimeoutException("The FTP command execution timed-out."), null);
                // Abort is checked before the stored error, so an aborted sequence always ends in
                // FtpAbortException, carrying whatever error was recorded.
                if (Aborted)
                    throw new FtpAbortException(cmdaResult.Error);
                if (cmdaResult.Error != null)
                    throw cmdaResult.Error;
                return cmdaResult.FinalReply;
            }
            finally
            {
                // Detaches whether a reply is returned or an exception is thrown.
                Detach();
            }
        }

        /// <summary>
        /// Returns a new instance of this FTP command with the same
        /// configuration as this one but without any of its state.
        /// </summary>
        /// <returns>A new instance of the IFtpCommand.</returns>
        public override BaseFtpCommand GetCopy()
        {
            return new FtpCommandSequence(this);
        }

        /// <summary>
        /// Gets whether the command currently being executed
        /// is the last one in the sequence.
        /// </summary>
        protected bool LastCommand
        {
            // Because the index moves when a child starts, this is already true while the final
            // child runs. For example, with 3 commands and the third running, the index is 3.
            get { return m_commandIndex >= m_commands.Count; }
        }

        /// <summary>
        /// Adds a new command to the end of the sequence.
        /// </summary>
        /// <param name="command">The FTP command to add.</param>
        protected void AddCommand(BaseFtpCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            m_commands.Add(command);
        }

        /// <summary>
        /// Inserts a command before the command that is
        /// currently being executed.
        /// </summary>
        /// <param name="command">The FTP command to add.</param>
        protected void InsertCommand(BaseFtpCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // m_commandIndex already points past the running child, so the inserted command is the
            // next one started.
            m_commands.Insert(m_commandIndex, command);
        }

        /// <summary>
        /// Checks whether a command of the given type
        /// exists in the command sequence.
        /// </summary>
        /// <param name="commandType">The type of command to check for.</param>
        /// <returns>The command, if it exists; otherwise null.</returns>
        protected BaseFtpCommand FindCommand(Type commandType)
        {
            if (commandType == null)
                throw new ArgumentNullException("commandType");
            // When nothing remains to be started, this throws rather than returning null.
            if (m_commandIndex >= m_commands.Count)
                throw new FtpInternalException("Unexpected empty list of FTP commands.");
            // Only commands not yet started are searched; the running child lies behind the index.
            for (int index = m_commandIndex; index < m_commands.Count; index++)
            {
                BaseFtpCommand command = m_commands[index] as BaseFtpCommand;
                if (command != null && command.GetType() == commandType)
                    return command;
            }
            return null;
        }

        /// <summary>
        /// Removes the next command to be executed.
        /// </summary>
        /// <param name="commandType">The type command that is supposed to be removed.</param>
        /// <returns>The removed command.</returns>
        protected BaseFtpCommand RemoveNextCommand(Type commandType)
        {
            if (m_commandIndex >= m_commands.Count)
                throw new FtpInternalException("Unexpected empty list of FTP commands.");
            BaseFtpCommand command = m_commands[m_commandIndex] as BaseFtpCommand;
            // The entry is removed before its type is checked, so a mismatch still drops it from
            // the chain before throwing.
            m_commands.RemoveAt(m_commandIndex);
            // A null commandType skips the check and removes whatever is next.
            if (commandType != null && (command == null || command.GetType() != commandType))
                throw new FtpInternalException("Unexpected FTP command in chain.");
            return command;
        }

        /// <summary>
        /// Called when an FTP command in the sequence is about to be executed.
        /// </summary>
        /// <param name="command">The command about to be executed.</param>
        /// <returns>true if the command was successfully handled; otherwise false.</returns>
        protected virtual bool OnCommandStarting(BaseFtpCommand command)
        {
            // A consumer takes the channel left by the preceding DataFtpCommand. Starting one
            // without such a channel is a sequencing error.
            FtpDataConsumerCommand dataCommand = command as FtpDataConsumerCommand;
            if (dataCommand != null)
            {
                lock (m_lock)
                {
                    if (m_dataChannel == null)
                        throw new FtpInvalidStateException("No data channel was created prior to execting a command that requires a data channel.");
                    dataCommand.SetDataChannel(m_dataChannel);
                    // Cleared so the same channel is never handed to a second consumer.
                    m_dataChannel = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Called when an FTP command in the sequence has completed successfully.
        /// </summary>
        /// <param name="command">The command that has completed.</param>
        /// <param name="reply">The reply that the FTP command produced.</param>
        /// <returns>true if the command was successfully handled; otherwise false.</returns>
        protected virtual bool OnCommandCompleted(BaseFtpCommand command, FtpReply reply)
        {
            // Check if we have a data channel to hold on to
            DataFtpCommand dataCommand = command as DataFtpCommand;
            if (dataCommand != null)
            {
                lock (m_lock)
                {
                    // Replaces any channel that has not yet been consumed.
                    m_dataChannel = dataCommand.DataChannel;
                    if (m_dataChannel == null)
                    {
                        throw new FtpInternalException(
                            "A DataFtpCommand failed to provide an FtpDataChannel.");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Called when an FTP command in the sequence has failed to execute.
        /// </summary>
        /// <param name="command">The command that has failed.</param>
        /// <param name="except">The exception that caused the failure.</param>
        /// <returns>true if the failure was handled; otherwise false.</returns>
        protected virtual bool OnCommandCompleted(BaseFtpCommand command, Exception except)
        {
            // Returning true makes CommandCompleted rethrow. By default, therefore, any child
            // failure ends the whole sequence with that error.
            return true;
        }

        /// <summary>
        /// Called when an FTP command in the sequence is about to be completed due to
        /// command sequence completion or abortion.
        /// </summary>
        /// <param name="command">The command being disposed.</param>
        protected virtual void OnDisposing(BaseFtpCommand command)
        {
            // Unsubscribe to events
            command.IdleUpdated -= new EventHandler(CommandIdleUpdated);
        }

        /// <summary>
        /// Called when an FTP command in the sequence has updated the idle counter.
        /// </summary>
        /// <param name="sender">The command that has updated the idle state.</param>
        /// <param name="e">Not used.</param>
        protected void CommandIdleUpdated(object sender, EventArgs e)
        {
            UpdateIdle();
        }

        /// <summary>
        /// Waits for a wait handle of a command to complete execution while
        /// monitoring the idle status.
        /// </summary>
        /// <param name="waitHandle">The WaitHandle object to wait on.</param>
        /// <param name="timeout">The timeout value specifying how long to wait.</param>
        /// <returns>true if the wait handle was signaled; otherwise false.</returns>
        protected override bool WaitOne(WaitHandle waitHandle, TimeSpan timeout)
        {
            // Routes the wait through WaitOneIdle. Children feed idle updates into it via
            // CommandIdleUpdated.
            return WaitOneIdle(waitHandle, timeout);
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        /// <param name="disposing">true if the method is being called from Dispose;
        /// false if it is being invoked from a destructor.</param>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                try
                {
                    if (disposing)
                    {
                        // If we don't dispose of these commands right after execution,
                        // do it now
                        if (!DisposeChildCommandsRightAfterExecution)
                            m_commandIndex = 0;
                        // When children are disposed right after execution, the ones before the
                        // index are already gone. Otherwise the whole list is walked from zero.
                        for (int index = m_commandIndex; index < m_commands.Count; index++)
                        {
                            BaseFtpCommand command = m_commands[index] as BaseFtpCommand;
                            if (command != null)
                            {
                                OnDisposing(command);
                                command.Dispose();
                            }
                        }
                    }

                    // Dispose of the unmanaged resources
                    m_commands = null;

                    // Make sure Dispose does not get called again
                    m_disposed = true;
                }
                finally
                {
                    // Runs even if a child's Dispose throws.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Gets whether only one command in the sequence is supposed to be executed at
        /// a time and it should be disposed of right after that.
        /// </summary>
        protected virtual bool DisposeChildCommandsRightAfterExecution
        {
            // Returning false keeps every child alive until the sequence is disposed, and Dispose
            // then walks the full list.
            get { return true; }
        }

        /// <summary>
        /// Called when an FTP command in the sequence has completed execution.
        /// </summary>
        /// <param name="asyncResult">The asynchronous operation the result of which should be handled.</param>
        /// <exception cref="FtpException">If an FTP specific error occurred.</exception>
        /// <exception cref="Exception">If an unexpected error occurred.</exception>
        private void CommandCompleted(IAsyncResult asyncResult)
        {
            FtpCommandAsyncResult command = AsyncResult;
            try
            {
                FtpReply reply = null;
                BaseFtpCommand child = asyncResult.AsyncState as BaseFtpCommand;
                // Set when a handler declines a reply or no further command can start. Either way,
                // the sequence then completes with the last reply.
                bool skippedHandling = false;
                try
                {
                    // End asynchronous execution
                    try
                    {
                        reply = child.EndExecute(asyncResult);
                        // A false return stops the chain and completes the sequence with this
                        // reply.
                        if (!OnCommandCompleted(child, reply))
                            skippedHandling = true;
                    }
                    catch (Exception ex)
                    {
                        // True rethrows and fails the sequence. False swallows the error, and the
                        // next command is started.
                        if (OnCommandCompleted(child, ex))
                            throw;
                    }
                }
                finally
                {
                    // "Release the memory" we no longer need
                    if (DisposeChildCommandsRightAfterExecution)
                    {
                        // The child is disposed even when EndExecute or a handler threw.
                        OnDisposing(child);
                        child.Dispose();
                    }
                }

                // Check if there is another command we need to execute
                // (even if we had an error with the previous command, since we might
                // try again or simply ignore it. Only break the chain on fatal errors)
                if (!skippedHandling && !ExecuteNextCommand())
                {
                    // Running out of commands completes normally, unless the sequence was aborted.
                    if (Aborted)
                        throw new FtpAbortException();
                    else
                        skippedHandling = true;
                }
                // Success is signalled only here. While another child runs, the chain continues
                // from that child's callback.
                if (skippedHandling && command != null)
                {
                    // Signal completion
                    command.Complete(null, reply);
                }
            }
            catch (FtpException ex)
            {
                // A null AsyncResult means nothing is attached any more, so the error is not
                // reported anywhere.
                if (command != null)
                    command.Complete(ex, null);
            }
            catch (Exception ex)
            {
                // Non-FTP exceptions are wrapped in FtpInternalException before being reported.
                if (command != null)
                    command.Complete(new FtpInternalException("Unexpected exception while processing an FTP command.", ex), null);
            }
        }

        /// <summary>
        /// Executes the next FTP command in the chain.
        /// </summary>
        /// <returns>true if there is one more commands to execute, false if we are
        /// done with the chain.</returns>
        private bool ExecuteNextCommand()
        {
            while (m_commandIndex < m_commands.Count)
            {
                // Abort is checked before each child, so an abort stops the chain at the next
                // boundary without starting another command.
                if (Aborted)
                {
                    // No time to waste, we're busted
                    return false;
                }
                // Advanced before the child starts, so InsertCommand and FindCommand see the index
                // past the running command.
                BaseFtpCommand command = m_commands[m_commandIndex++] as BaseFtpCommand;
                // Subscribed before starting; OnDisposing removes the handler again.
                command.IdleUpdated += new EventHandler(CommandIdleUpdated);
                if (OnCommandStarting(command))
                {
                    // Execute command
                    command.BeginExecute(CommandChannel, new AsyncCallback(CommandCompleted), command);
                    // Only one child runs at a time. The rest of the chain is driven from
                    // CommandCompleted.
                    return true;
                }
                else
                {
                    // "Release the memory" we no longer need
                    if (DisposeChildCommandsRightAfterExecution)
                    {
                        // A command declined by OnCommandStarting is disposed at once, and the
                        // loop tries the next one.
                        OnDisposing(command);
                        command.Dispose();
                    }
                }
            }
            return false;
        }
    }
}
