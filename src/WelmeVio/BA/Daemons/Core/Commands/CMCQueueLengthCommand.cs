/*
 * Reads the central monitoring queue length inside the daemon. GetQueueLength runs the command
 * remotely and returns 0 when no command comes back.
 */
using System;
using System.ServiceProcess;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.SupportedApplications.CentralMonitoring;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Win32;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.Daemons.Core.Commands
{
	[Serializable]
	public class CMCQueueLengthCommand : BADaemonCommand
	{
		/// <summary>
		/// Filled in on the daemon side and returned to the caller inside the serialized command.
		/// </summary>
		protected int _queueLength = 0;

		public CMCQueueLengthCommand() : base()
		{

		}

		protected override void Execute()
		{
			_queueLength = CMServices.QueueLength;
		}

		public static int GetQueueLength()
		{
			CMCQueueLengthCommand instance = Run<CMCQueueLengthCommand>();

			if (instance != null)
			{
				return instance._queueLength;
			}

			return 0;
		}
	}
}
