/*
 * Async result that turns a returned remotable command back into its local handler as it
 * completes.
 */
using System;

namespace WelmeVio.Commands.Remoting
{
	public class LocalRemotableCommandAsyncResult : AsyncResult<ICommand>, ICommandAsyncResult
	{
		public LocalRemotableCommandAsyncResult(AsyncCallback asyncCallback, object asyncState)
			: base(asyncCallback, asyncState)
		{
		}

		public override bool Complete(ICommand command, bool completedSynchronously)
		{
			// The cast throws InvalidCastException for a command that does not implement
			// IRemotableCommand.
			var cmd = ((IRemotableCommand)command).GetUnSerializedCommandHandler_MustBeStaticMethod((command as IRemotableCommand));
			return base.Complete((ICommand)cmd, completedSynchronously);
		}
	}
}
