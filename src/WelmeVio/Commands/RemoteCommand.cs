/*
 * Wraps an IRemotableCommand so it runs elsewhere. BeginInvoke gets the inner command's invoker
 * for the named server, serializes the inner command and hands the wrapper to that invoker,
 * turning transport failures into RemotingServerException. EndInvoke waits for the invoker's
 * result, then rebuilds a local copy of the executed inner command from its bytes through
 * GetNonRemoteCommand, which the invoker side also uses. The static Invoke and BeginInvoke
 * overloads build a wrapper, using TriState.Undefined and a null server for any argument left out.
 * The wrapper's own Execute does nothing.
 */
using System;
using System.Net.Sockets;

using WelmeVio.Serialization.UnRemoting;

using WelmeVio.Runtime.Remoting.Channels.Ipc;

using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

namespace WelmeVio.Commands
{
	#region RemoteCommand

	/// <summary>
	/// A remote command: a command that will be run somewhere else ('at the server')
	/// </summary>
	/// <remarks>
	/// Usually constructed on the client end through one of the static factories, eg:
	/// Command command = RemoteCommand.Invoke(commandToBeRunRemotely, "RemoteServer")
	/// 
	/// CommandToBeRunRemotely MUST implement IRemotableCommand. This interface is pretty short and has methods for assisting the
	/// process of remoting a command
	/// </remarks>
	/// <seealso cref="IRemotableCommand"/>
	[Serializable]
	public class RemoteCommand : Command
	{
        /// <summary>
        /// The inner command. DaemonInvoker.Request may replace it with its deserialized copy
        /// through SetCommandToRunRemotely, so after a round trip it need not be the object the
        /// caller passed in.
        /// </summary>
        IRemotableCommand
			commandToRunRemotely;
		/// <summary>
		/// Server name handed to GetInvoker. It is null when a constructor or factory without a
		/// server is used, and the invoker then makes the choice.
		/// </summary>
		private string
			server;
		/// <summary>
		/// Passed on by DaemonInvoker to CommandDaemon.Request. It is TriState.Undefined when not
		/// given.
		/// </summary>
		private TriState
			blocksAtServerOverride;

		/// <summary>
		/// Provides access to the command that is run remotely
		/// </summary>
		public IRemotableCommand
			CommandToRunRemotely
		{
			get{return commandToRunRemotely;}
		}

		/// <summary>
		/// Replaces the command that is run remotely, eg with the command as it was deserialized at the invoker
		/// </summary>
		/// <param name="commandToRunRemotely"></param>
		public void SetCommandToRunRemotely(IRemotableCommand commandToRunRemotely)
		{
			// Called by DaemonInvoker.Request with the deserialized DaemonCommand before the
			// daemon runs it.
			this.commandToRunRemotely = commandToRunRemotely;
		}

		/// <summary>
		/// Provides access to the name of the remote (server) that the command is to be run on
		/// </summary>
		public string 
			Server
		{
			get{return server;}
		}

		/// <summary>
		/// Provides access to the overriden blocking value that the command must be run with on the remote (server) that the call is made to.  It takes precendent over any BlocksAtServer value passed to RemoteCommand.Invoke()
		/// </summary>
		public TriState 
			BlocksAtServerOverride
		{
			get{return blocksAtServerOverride;}
		}

		/// <summary>
		/// Constructor; takes a command to be run remotely
		/// </summary>
		/// <param name="commandToRunRemotely"></param>
		public RemoteCommand(IRemotableCommand commandToRunRemotely)
			: this(commandToRunRemotely, TriState.Undefined, null)
		{
		}

		/// <summary>
		/// Constructor; takes a command to be run remotely and the blocking value to use at the server
		/// </summary>
		/// <param name="commandToRunRemotely"></param>
		/// <param name="blocksAtServerOverride"></param>
		public RemoteCommand(IRemotableCommand commandToRunRemotely, TriState blocksAtServerOverride)
			: this(commandToRunRemotely, blocksAtServerOverride, null)
		{
		}

		/// <summary>
		/// Constructor; takes a command to be run remotely and the server to run it on
		/// </summary>
		/// <param name="commandToRunRemotely"></param>
		/// <param name="server"></param>
		public RemoteCommand(IRemotableCommand commandToRunRemotely, string server)
			: this(commandToRunRemotely, TriState.Undefined, server)
		{
		}

		/// <summary>
		/// Constructor; takes a command to be run remotely, the blocking value to use at the server and the server to run it on
		/// </summary>
		/// <param name="commandToRunRemotely"></param>
		/// <param name="blocksAtServerOverride"></param>
		/// <param name="server"></param>
		public RemoteCommand(IRemotableCommand commandToRunRemotely, TriState blocksAtServerOverride, string server)
		{
			this.commandToRunRemotely = commandToRunRemotely;
			this.blocksAtServerOverride = blocksAtServerOverride;
			this.server = server;
		}

		/// <summary>
		/// This should never be called - RemoteCommand simply trampolines each pre-defined command
		/// </summary>
		protected override void Execute()
		{
			//Execute() will never be called as BeginInvoke() doesn't call it - it serializes the remote command and invokes it.
		}

		/// <summary>
		/// Overrides Commands's BeginInvoke (not type-safe). Transmits the command through the invoker of the command to be run remotely
		/// </summary>
		/// <param name="asyncCallback"></param>
		/// <param name="asyncState"></param>
		/// <returns>The type-safe ICommandAsyncResult with which this command should perform EndInvoke</returns>
		public override ICommandAsyncResult BeginInvoke(CommandAsyncCallback asyncCallback, object asyncState)
		{
			// The start time is recorded before the invoker lookup, so even a rejected command has
			// both a start and an end time.
			SetStartTime();

			IRemotableCommandInvoker commandInvoker = commandToRunRemotely.GetInvoker(server);

			// A null invoker ends the timing and rejects the command before anything is
			// serialized.
			if (commandInvoker==null)
			{
				SetEndTime();
				throw new ArgumentException("Cannot remotely execute this command as it doesn't provide a valid Invoker");
			}

			// Must run before Request, because the invoker rebuilds the command from
			// SerializedCommand via GetNonRemoteCommand.
			commandToRunRemotely.SetSerializedCommand();
		
			// Transport failures are rethrown as RemotingServerException, with the diagnosis
			// chosen by exception type. ObjectDisposedException maps to shutting down and
			// RemoteRequestException to starting up or corrupt. Remoting, IPC and socket errors
			// map to a shutdown or communications problem. Any other exception passes through
			// unchanged.
			try
			{
				return commandInvoker.Request(this, asyncCallback, asyncState);
			}
			catch (ObjectDisposedException ode)
            {
                throw new RemotingServerException(RemotingServerDiagnosis.ShuttingDown, ode);
            }
            catch (RemoteRequestException rre)
            {
                throw new RemotingServerException(RemotingServerDiagnosis.StartingUpOrCorrupt, rre);
            }
            catch (System.Runtime.Remoting.RemotingException re)
            {
                throw new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, re);
            }
            catch (IpcRemotingException ire)
            {
                throw new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, ire);
            }
            catch (SocketException se)
            {
                throw new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, se);
            }
		}

		/// <summary>
		/// Overrides Commands's EndInvoke. Blocks until async method responses (and temporarily deserializes the original command) and unserializes the remote command
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		public override Command EndInvoke(ICommandAsyncResult result)
		{
			#region AsyncWaitHandle

			// Blocks with no timeout. DaemonProxy.ExecuteCommandSync polls this same handle with a
			// delay first, so that it can time out.
			result.AsyncWaitHandle.WaitOne();//block until async method responds

			SetEndTime();

			// Closed after the wait, so the handle cannot be waited on again once EndInvoke
			// returns.
			result.AsyncWaitHandle.Close();

			((CommandAsyncResult)result).SetEnded();

			#endregion

			// The result's AsyncCommand must be a RemoteCommand. Its inner command now holds the
			// bytes set by DaemonInvoker.InvokeCompleted after execution, so the returned copy
			// carries the executed state.
			return (Command)GetNonRemoteCommand(((RemoteCommand)result.AsyncCommand).CommandToRunRemotely);
		}

		/// <summary>
		/// Rebuilds a standalone command from another command's serialized bytes. The invoker uses
		/// it to get the command the daemon runs, and EndInvoke uses it to get the caller's result.
		/// In both cases SetSerializedCommand must have been called on the source first.
		/// </summary>
		public static IRemotableCommand
			GetNonRemoteCommand(IRemotableCommand command)
		{
			IRemotableCommand
                nonRemoteCommand = (IRemotableCommand)UnRemoter.BinaryDeserialize(command.SerializedCommand);

			// The source is still intact at this point, so the copy can read from it. For example,
			// DaemonCommandParameter.SetFromRemote reads parameter values by name from a source
			// command.
			nonRemoteCommand.SetRemoteBits(command);

			// Releases the source's bytes only after both the rebuild and the link are done, so
			// each serialization feeds one rebuild.
			command.UnsetSerializedCommand();

			return nonRemoteCommand;
		}

		#region Factories

		/// <summary>
		/// Static factory - runs the command remotely and synchronously
		/// </summary>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static Command 
			Invoke(IRemotableCommand commandToRunRemotely)
		{
			// Each Invoke overload fills omitted arguments with TriState.Undefined and a null
			// server, and all of them end in the four-argument overload.
			return Invoke(commandToRunRemotely, TriState.Undefined, null);
		}
		/// <summary>
		/// Static factory - runs the command remotely and synchronously
		/// </summary>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static Command 
			Invoke(IRemotableCommand commandToRunRemotely, TriState blocksAtServerOverride)
		{
			return Invoke(commandToRunRemotely, blocksAtServerOverride, null);
		}
		/// <summary>
		/// Static factory - runs the command remotely and synchronously
		/// </summary>
		/// <param name="server">The server the remote command is run on - this is a name, or hostname. Must be local to the environment</param>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static Command 
			Invoke(IRemotableCommand commandToRunRemotely, string server)
		{
			return Invoke(commandToRunRemotely, TriState.Undefined, server);
		}
		/// <summary>
		/// Static factory - runs the command remotely and synchronously
		/// </summary>
		/// <param name="server">The server the remote command is run on - this is a name, or hostname. Must be local to the environment</param>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static Command 
			Invoke(IRemotableCommand commandToRunRemotely, TriState blocksAtServerOverride, string server)
		{
			// Builds a new wrapper and runs it through the inherited Invoke.
			return new RemoteCommand(commandToRunRemotely, blocksAtServerOverride, server).Invoke();
		}
		#endregion

		#region Factories

		/// <summary>
		/// Static factory - runs the command remotely and asynchronously
		/// </summary>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static ICommandAsyncResult 
			BeginInvoke(IRemotableCommand commandToRunRemotely, 
			CommandAsyncCallback commandAsyncCallback, 
			object asyncState)
		{
			// Uses the same defaulting as the Invoke overloads and ends in the five-argument
			// BeginInvoke.
			return BeginInvoke(commandToRunRemotely, TriState.Undefined, null, commandAsyncCallback, asyncState);
		}
		/// <summary>
		/// Static factory - runs the command remotely and asynchronously
		/// </summary>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static ICommandAsyncResult 
			BeginInvoke(IRemotableCommand commandToRunRemotely, 
			TriState blocksAtServerOverride, 
			CommandAsyncCallback commandAsyncCallback, 
			object asyncState)
		{
			return BeginInvoke(commandToRunRemotely, blocksAtServerOverride, null, commandAsyncCallback, asyncState);
		}
		/// <summary>
		/// Static factory - runs the command remotely and asynchronously
		/// </summary>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static ICommandAsyncResult 
			BeginInvoke(IRemotableCommand commandToRunRemotely, 
			string server, 
			CommandAsyncCallback commandAsyncCallback,
			object asyncState)
		{
			return BeginInvoke(commandToRunRemotely, TriState.Undefined, server, commandAsyncCallback, asyncState);
		}
		/// <summary>
		/// Static factory - runs the command remotely and asynchronously
		/// </summary>
		/// <see cref="BeginInvoke(IRemotableCommand, string, CommandAsyncCallback, object)"/>
		public static ICommandAsyncResult 
			BeginInvoke(IRemotableCommand commandToRunRemotely, 
			TriState blocksAtServerOverride, 
			string server, 
			CommandAsyncCallback commandAsyncCallback, 
			object asyncState)
		{
			// Returns the invoker's result. Pass it to the wrapper's EndInvoke through
			// result.AsyncCommand, as DaemonProxy.EndInvoke does.
			return new RemoteCommand(commandToRunRemotely, blocksAtServerOverride, server).BeginInvoke(commandAsyncCallback, asyncState);
		}
		#endregion

		public override string ToString()
		{
			// Example: with server S, the text is the base text followed by ('inner command text'
			// -> 'S').
			return String.Format("{0} ('{1}' -> '{2}')", base.ToString(), this.commandToRunRemotely.ToString(), this.server);
		}
	}

	#endregion
}
