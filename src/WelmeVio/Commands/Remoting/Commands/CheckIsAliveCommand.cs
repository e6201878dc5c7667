/*
 * Executing does nothing, so a completed round trip only shows that the remote side accepted and
 * ran a command.
 */
using System;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.Commands.Remoting.Commands
{
	[Serializable]
	public class CheckIsAliveCommand : RemotableCommand
	{
		public CheckIsAliveCommand()
		{
		}

		protected override void Execute()
		{
			// NOP - yes, do a "tcp ping", i.e. do a connection attempt and serialize a command
		}
	}
}
