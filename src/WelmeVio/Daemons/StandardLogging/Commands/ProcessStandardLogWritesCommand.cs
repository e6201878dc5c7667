namespace WelmeVio.Daemons.StandardLogging.Commands
{
	using System;
	using WelmeVio.Core.InterProcessCommunications;
	
	/// <summary>
	/// Serializable so it can be sent to the logging daemon like any other command.
	/// </summary>
	[Serializable()]
	public class ProcessStandardLogWritesCommand : StandardLoggingDaemonCommand
	{

		/// <summary>
		/// Designated constructor.
		/// </summary>
		public ProcessStandardLogWritesCommand() 
		{
		}

		/// <summary>
		/// Process the queued logging commands.
		/// </summary>
		protected override void Execute()
		{
            // Drains the commands queued while no logger was available; it adds no event itself.
            LoggingServiceQueue.ProcessCommandQueue();
		}
	}
}
