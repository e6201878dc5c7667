/*
 * Wraps an existing async result in a MarshalByRefObject, so callers in another application domain
 * reach it by reference. Every member forwards to the wrapped result. The constructor prepares a
 * finished remotable command to be sent back by value.
 */
using System;

namespace WelmeVio.Commands.Remoting
{
	public class RemoteRemotableCommandAsyncResult : MarshalByRefObject, ICommandAsyncResult
	{
		ICommandAsyncResult inner;

		public RemoteRemotableCommandAsyncResult(ICommandAsyncResult inner)
		{
			this.inner = inner;
			PrepareRemoteCommandForReturningLocally();
		}

		private void PrepareRemoteCommandForReturningLocally()
		{
			// Only the result present at construction is prepared; when it is null or not
			// remotable, nothing happens.
			var remoteCmd = inner.Result as IRemotableCommand;
			if (remoteCmd == null)
				return;

			// Parameter sponsorship is released only for a command with remote bits; the
			// serialized form is set for any remotable command.
			if (remoteCmd.HasRemoteBits)
				remoteCmd.UnsponsorParametersOnCompletion();
			remoteCmd.SetSerializedCommand();
		}

		public bool Complete(ICommand result, bool completedSynchronously)
		{
			return inner.Complete(result, completedSynchronously);
		}

		public bool Complete(Exception e, bool completedSynchronously)
		{
			return inner.Complete(e, completedSynchronously);
		}

		public ICommand EndInvoke()
		{
			return inner.EndInvoke();
		}

		public Guid Id
		{
			get { return inner.Id; }
		}

		public ICommand Result
		{
			get { return inner.Result; }
		}

		public object AsyncState
		{
			get { return inner.AsyncState; }
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return inner.AsyncWaitHandle; }
		}

		public bool CompletedSynchronously
		{
			get { return inner.CompletedSynchronously; }
		}

		public bool IsCompleted
		{
			get { return inner.IsCompleted; }
		}
	}
}
