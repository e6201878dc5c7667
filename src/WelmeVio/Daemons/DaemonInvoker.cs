/*
 * Receiving side of a remoted daemon command. Request rebuilds the daemon command from the
 * wrapper's bytes, attaches the command daemon supplied by the subclass, and returns an
 * InvokeCommandAsyncResult straight away. InvokeCompleted runs when the daemon finishes, or at
 * once when no execution is needed. It re-serializes the command for the client and fires the
 * caller's callback.
 */
using System;

//WelmeVio
using WelmeVio.Commands;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

namespace WelmeVio.Daemons
{
	/// <summary>
	/// Summary description for DaemonInvoker.
	/// </summary>
	[Serializable]
	public abstract class DaemonInvoker : RemotingRequest, IRemotableCommandInvoker
	{
		/// <summary>
		/// Returns the command daemon that requested commands are run on, or null if there is none
		/// </summary>
		/// <returns></returns>
		public abstract CommandDaemon GetCommandDaemonInstance();
		
		public DaemonInvoker()
		{
		}

		public ICommandAsyncResult Request(RemoteCommand command, 
			CommandAsyncCallback asyncCallback, object asyncState)
		{
			try
			{
				// Swaps the deserialized copy into the wrapper, so the later steps and the
				// client's EndInvoke see it.
				DaemonCommand
					remoteCommand = (DaemonCommand)RemoteCommand.GetNonRemoteCommand(command.CommandToRunRemotely);
				command.SetCommandToRunRemotely(remoteCommand);

				// This registration is paired with the unregistration in InvokeCompleted.
				if (command.CommandToRunRemotely.HasRemoteBits)
				{
					//register the client to keep the remote command alive
					SponsorshipManager.RegisterIfClientCares((DaemonCommand)command.CommandToRunRemotely);
				}

				CommandDaemon
					commandDaemon = GetCommandDaemonInstance();
				if (commandDaemon!=null)
				{
					remoteCommand.CommandDaemon = commandDaemon;
				}
                
				InvokeCommandAsyncResult
					invokeCommandAsyncResult = new InvokeCommandAsyncResult(command, asyncState);

				// Carries the caller's callback and the outer result through the daemon as async
				// state; InvokeCompleted casts it back.
				AsyncIntermediateState
					asyncIS = new AsyncIntermediateState(asyncCallback, invokeCommandAsyncResult);
				
				ICommandAsyncResult
					intermediateAsyncResult = null;

				// With no daemon, or when execution is unnecessary, completion runs on this
				// thread, so the caller's callback fires before Request returns.
				if (commandDaemon==null || !remoteCommand.IsExecuteNecessary)
				{
					intermediateAsyncResult = new CommandAsyncResult(remoteCommand, asyncIS);
					invokeCommandAsyncResult.SetIntermediateResult((CommandAsyncResult)intermediateAsyncResult);

					InvokeCompleted(intermediateAsyncResult);
				}
				else
				{
					intermediateAsyncResult = 
						commandDaemon.Request(remoteCommand, command.BlocksAtServerOverride, new CommandAsyncCallback(this.InvokeCompleted), asyncIS);
					invokeCommandAsyncResult.SetIntermediateResult((CommandAsyncResult)intermediateAsyncResult);
				}
				
				//asyncResult is intermediate & not used
				//instead, the proxy gets an InvokeCommandAsyncResult, returned now
				return invokeCommandAsyncResult;
			}
			catch(Exception ex)
			{
				// Logged and then rethrown unchanged, so RemoteCommand.BeginInvoke can still map
				// it by type.
				EventLog.AlternateLog("DaemonInvoker", ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// callback from CommandDaemon's BeginInvoke - called when the daemon has processed the (de)serialized command
		/// </summary>
		/// <param name="intermediateResult"></param>
		public void InvokeCompleted(ICommandAsyncResult intermediateResult)
		{
			DaemonCommand
				completedCommand = (DaemonCommand)intermediateResult.AsyncCommand;
			if (completedCommand!=null && completedCommand.HasRemoteBits)
			{
				SponsorshipManager.UnregisterIfClientCares(completedCommand);
			}

			((DaemonCommand)intermediateResult.AsyncCommand).SetSerializedCommand();

			//breaks given intermediateResult is faked
			try
			{
				((CommandAsyncResult)intermediateResult).SetCompleted();
			}
			catch
			{
			}

			AsyncIntermediateState
				asyncIS = (AsyncIntermediateState)intermediateResult.AsyncState;
			
			// The callback gets the outer InvokeCommandAsyncResult, the same object Request
			// returned, not the daemon's intermediate result.
			CommandAsyncCallback
				commandAsyncCallback = asyncIS.CommandAsyncCallback;

			object[]
				commandAsyncCallbackArgs = {asyncIS.CommandAsyncResult};

			IDesign.Helpers.EventsHelper.UnsafeFire(commandAsyncCallback, commandAsyncCallbackArgs);
		}
	}
}
