/*
 * Client-side front end for running daemon commands, either asynchronously or synchronously with a
 * timeout. Every request goes through the IDaemonProxyInvoker given at construction, which decides
 * whether the command runs in this process or on a server. Every request also asks for
 * non-blocking execution at the server (TriState.No). The synchronous path polls the result's wait
 * handle, raising WaitingForReturn or pumping WinForms messages between polls. It then ends the
 * call and rethrows any exception the command recorded.
 */
using System;
using System.Resources;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;

//WelmeVio
using WelmeVio.Commands;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Daemons
{
	/// <summary>
	/// Summary description for DaemonProxy.
	/// </summary>
	[Serializable]
	public abstract class DaemonProxy : LoggingBase, ILoggable
	{
		private IDaemonProxyInvoker
			daemonProxyInvoker;

		protected TimeSpan
			commandTimeout;
	
		/*
		 * How long to wait while blocking waiting for the command before cycling through events (see WaitingForReturn event)
		 */
		[StaticSetting()]
		public static TimeSpan
			WaitingForReturnDelay = TimeSpan.FromMilliseconds(500);

		[StaticSetting()]
		public static TimeSpan
			DefaultCommandTimeout = TimeSpan.FromSeconds(120);

		public IDaemonProxyInvoker
			DaemonProxyInvoker
		{
			get {return daemonProxyInvoker;}
		}

		public TimeSpan
			CommandTimeout
		{
			get {return commandTimeout;}
			set {commandTimeout = value;}
		}

		private static string
			strCommandExceptionExistsButNotFiredInCommandsEndIn = "command exception exists but not fired in command's EndInvoke - and isn't a RemoteCommand";

		/// <summary>
		/// Loads the [StaticSetting] fields before any instance reads them, so configured values
		/// replace the defaults of 500 ms and 120 s.
		/// </summary>
		static DaemonProxy()
		{
            StaticSettings.Load(typeof(DaemonProxy));
		}
		
		protected DaemonProxy(IDaemonProxyInvoker daemonProxyInvoker) : base()
		{
			this.daemonProxyInvoker = daemonProxyInvoker;
			// Each instance copies DefaultCommandTimeout as it stands at construction, so later
			// changes to the static do not affect existing proxies.
			commandTimeout = DefaultCommandTimeout;
		}

		public virtual ICommandAsyncResult ExecuteCommandAsync(DaemonCommand command, CommandAsyncCallback commandAsyncCallback, object asyncState)
		{
			return daemonProxyInvoker.BeginInvoke(command, TriState.No, commandAsyncCallback, asyncState);
		}

		/// <summary>
		/// Not serialized with the proxy, so subscribers stay in the process that added them.
		/// </summary>
		[field: NonSerialized]
		public event WaitingForReturnEventHandler
			WaitingForReturn;

		protected virtual void OnWaitingForReturn()
		{
			// With no subscribers, messages are pumped only when this thread runs a WinForms
			// message loop.
			if (WaitingForReturn==null)
			{
				if (Application.MessageLoop)
				{
					//cycle standard WinForms message queue this Process...
					Application.DoEvents();
				}
				return;
			}

			WaitingForReturnEventHandler
				waitingForReturn = WaitingForReturn;

			object[]
				args = {this, new WaitingForReturnEventArgs()};

            IDesign.Helpers.EventsHelper.UnsafeFire(waitingForReturn, args);
		}

		public virtual DaemonCommand ExecuteCommandSync(DaemonCommand command)
		{
			return ExecuteCommandSync(command, commandTimeout);
		}

		public virtual DaemonCommand ExecuteCommandSync(DaemonCommand command, TimeSpan timeout)
		{
            DateTime
                asyncBeginTime = DateTimeEx.Now; 
            
            ICommandAsyncResult
				ndr = daemonProxyInvoker.BeginInvoke(command, TriState.No, null, null);//blocks until invoked

			if (ndr==null)
			{
				//local request that's to be ignored?  if IDaemonProxyInvoker created correctly, this shouldn't
				//occur.  We therefore return null to indicate we want to be ignored, and proceed.

				return null;
			}
			
			// Polls once every WaitingForReturnDelay. The timeout is checked only after a failed
			// poll and is measured from before BeginInvoke. Example: with the defaults, about 240
			// polls of 500 ms pass before a TimeoutException, which can come up to one delay late.
			while (!ndr.AsyncWaitHandle.WaitOne(WaitingForReturnDelay, false))
			{
				if (DateTimeEx.Now - asyncBeginTime > timeout)
				{
					throw new TimeoutException("Command timed out");
				}

				OnWaitingForReturn();
			}

			return EndInvoke(ndr);//will block as per normal
		}

		public virtual DaemonCommand EndInvoke(ICommandAsyncResult asyncResult)
		{
			// Delegates to the command's own EndInvoke; for a RemoteCommand, that returns the
			// rebuilt inner command.
			DaemonCommand
				dc = (DaemonCommand)asyncResult.AsyncCommand.EndInvoke(asyncResult);//will block as per normal

			if (dc.CommandException!=null)
			{
				// A recorded exception is expected here only on the remote path, so a non-remote
				// command reaching this point is logged as a warning before the throw.
				if (!(asyncResult.AsyncCommand is RemoteCommand))
				{
					LogError(ErrorLevel.Warning, LogCategory.ErrorIncorrectCommandProcess, strCommandExceptionExistsButNotFiredInCommandsEndIn, dc.CommandException);
				}
				throw dc.CommandException;
			}

			return dc;
		}

		ILogCategory ILoggable.LogCategory
		{
			get {return LogCategory;}
		}

		public ServicesLC
			LogCategory
		{
			get {return thisLogCategory;}
		}

		private static ServicesLC
			thisLogCategory
		{
			// Creates a new ServicesLC on every access.
			get {return new ServicesLC();}
		}
	}
}
