/*
 * A standard logging daemon command that carries no data and whose Execute override does nothing,
 * so running it has no effect of its own.
 */
using System;
using WelmeVio.Daemons;

namespace WelmeVio.Daemons.StandardLogging.Commands
{
	[Serializable]
	public class CheckIsAliveCommand : StandardLoggingDaemonCommand 
	
	{
		#region Constructor

		public CheckIsAliveCommand() 
		{
		}

		#endregion

		#region Protected Instance Method: Execute()

		protected override void Execute() 
		{
		}

		#endregion
	}
}
