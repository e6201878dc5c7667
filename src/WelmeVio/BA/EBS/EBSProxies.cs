/*
 * Command proxies for the EBS add-in. The base class keeps a redirected flag and a no-sponsorship
 * option that it applies to every command it builds. FlexibleEBSAddInProxy holds a shared
 * instance, which stays null until SetInstance is called, and hands out fresh Client and Server
 * proxies that copy its invoker and redirected flag. It cannot serve commands itself. The client
 * proxy sends calls either back through the shared instance or to the local add-in client, and it
 * reloads settings after register and deregister calls.
 */
using System;

using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;

namespace WelmeVio.BA.EBS
{
	[Serializable]
	public abstract class EBSAddInProxy_Base : FlexibleDaemonProxy
	{
		protected bool redirected;
		protected bool noSponsorship;

		/// <summary>
		/// Sets the flag on this instance and returns it, so every later command built by this
		/// proxy has no sponsorship.
		/// </summary>
		public EBSAddInProxy_Base WithNoSponsorship
		{
			get
			{
				noSponsorship = true;
				return this;
			}
		}
		
		protected EBSAddInProxy_Base( ICommandInvoker commandInvoker, bool redirected )
			:base( commandInvoker )
		{	
			this.redirected = redirected;
		}

		/// <summary>
		/// Copies the invoker and the redirected flag but not noSponsorship, so each copy starts
		/// with sponsorship enabled.
		/// </summary>
		protected EBSAddInProxy_Base( EBSAddInProxy_Base source )
			:base( source.Invoker )
		{
			this.redirected = source.redirected;
		}

		public override CommandDaemon GetDefaultCommandDaemon()
		{
			return null;
		}

		protected override FlexibleParameterizedDaemonCommand BuildCommand( ParameterizedDaemonCommandOptions options, string serviceMethodName, CommandParameter[] parameters )
		{
			FlexibleParameterizedDaemonCommand command = (FlexibleParameterizedDaemonCommand) base.BuildCommand( options, serviceMethodName, parameters );
			
			if( noSponsorship )
				command = command.WithNoSponsorship as FlexibleParameterizedDaemonCommand;
			
			return command;
		}
	}

	[Serializable]
	public class FlexibleEBSAddInProxy : EBSAddInProxy_Base
	{
		private static FlexibleEBSAddInProxy instance = null;

		public static FlexibleEBSAddInProxy Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Replaces any earlier shared instance; a redirected client reads Instance, so this must
		/// be called before such a client is used.
		/// </summary>
		public static FlexibleEBSAddInProxy SetInstance( ICommandInvoker commandInvoker, bool redirected )
		{
			instance = new FlexibleEBSAddInProxy( commandInvoker, redirected );
			return instance;
		}

		public FlexibleEBSAddInProxy( ICommandInvoker commandInvoker, bool redirected )
			:base( commandInvoker, redirected )
		{	
		}

		public FlexibleEBSAddInProxy( FlexibleEBSAddInProxy source )
			:base( source )
		{
		}

		/// <summary>
		/// Commands are meant to go through the Client or Server proxies, which override this.
		/// </summary>
		public override object GetService( IDaemonCommand daemonCommand )
		{
			throw new NotSupportedException( "this proxy should not be called directly" );
		}

		public EBSAddInProxy_Client Client
		{
			get
			{
				// A new proxy is built on every read, so WithNoSponsorship on one does not affect
				// the next.
				return new EBSAddInProxy_Client( this );
			}
		}

		public EBSAddInProxy_Server Server
		{
			get
			{
				return new EBSAddInProxy_Server( this );
			}
		}
	}
	
	[Serializable]
	public class EBSAddInProxy_Client : EBSAddInProxy_Base
	{
		public EBSAddInProxy_Client( EBSAddInProxy_Base source )
			:base( source )
		{
		}

		/// <summary>
		/// When redirected, the call goes to the shared instance's client without sponsorship;
		/// otherwise the local PrineRexEBSAddInClient handles it.
		/// </summary>
		public override object GetService( IDaemonCommand daemonCommand )
		{
			if( redirected )
				return FlexibleEBSAddInProxy.Instance.Client.WithNoSponsorship;
			else
				return PrineRexEBSAddInClient.Instance;
		}

		/// <summary>
		/// The finally block reloads both settings objects whether Invoke returns or throws.
		/// </summary>
		public bool RegisterWithServer()
		{
			try
			{
				return (bool) Invoke( "RegisterWithServer" );       
			}
			finally
			{
				EBSRemotingAuthorizer.Instance.ReloadSettings();
				PrineRexEBSAddInClient.Instance.ReloadSettings();
			}
		}

		public bool DeregisterWithServer()
		{
			try
			{
				return (bool) Invoke( "DeregisterWithServer" );
			}
			finally
			{
				EBSRemotingAuthorizer.Instance.ReloadSettings();
				PrineRexEBSAddInClient.Instance.ReloadSettings();
			}
		}
	}
}
