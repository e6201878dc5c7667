/*
 * Declares the two contracts for running a command out of process. A command implementing
 * IRemotableCommand names its own invoker for a server and manages its serialized byte form.
 * RemoteCommand.BeginInvoke asks for the invoker, calls SetSerializedCommand, then passes the
 * wrapper to IRemotableCommandInvoker.Request. The receiving side rebuilds the command from the
 * bytes, links the copy to the original with SetRemoteBits, and releases the bytes with
 * UnsetSerializedCommand.
 */
using WelmeVio.Commands;

namespace WelmeVio.Commands
{
	#region IRemotableCommand

	/// <summary>
	/// Interface for remotable commands; has methods for getting the correct invoker, serilaizing the command and working with remoted commands.
	/// </summary>
	/// <remarks>
	/// Has two properties:
	/// HasRemoteBits - indicates whether a remoted bit of the command is in existance
	/// SerializedCommand - the serialized version of this command to be remoted and assigned to a RemoteCommand processing this command
	/// 
	/// Has four methods
	/// GetInvoker(string) - gets the invoker used for remote communication with the given server
	/// SetSerializedCommand() - creates the serialized command reference before the command is remoted
	/// SetRemoteBits(IRemotableCommand originalCommand) - called on the deserialized command with the original command it was deserialized from
	/// UnsetSerializedCommand() - Sets the serialized command reference to null
	/// </remarks>
	public interface IRemotableCommand
	{
		/// <summary>
		/// access to remote bit existance
		/// </summary>
		bool 
			HasRemoteBits {get;}
		
		/// <summary>
		/// serialized version of command, for remote content
		/// </summary>
		byte[]
			SerializedCommand {get;}
		
		/// <summary>
		/// should return a valid invoker instance for this remote call, given a server
		/// </summary>
		IRemotableCommandInvoker
			GetInvoker(string server);

		/// <summary>
		/// should encapsulate this to be remoted command as a valid, deep-serialized byte[] - should be able to be deserialized using UnRemoter.BinaryDeserialize
		/// </summary>
		void
			SetSerializedCommand();

		/// <summary>
		/// called on a command deserialized from SerializedCommand, with the original command it was deserialized from
		/// </summary>
		/// <param name="originalCommand"></param>
		void
			SetRemoteBits(IRemotableCommand originalCommand);

		/// <summary>
		/// release unserialized bit
		/// </summary>
		void
			UnsetSerializedCommand();
	}

	#endregion

	/// <summary>
	/// Receives the wrapping RemoteCommand rather than the inner command, so it can read
	/// BlocksAtServerOverride and swap in the deserialized command.
	/// </summary>
	public interface IRemotableCommandInvoker
	{
		/// <summary>
		/// RemoteCommand.EndInvoke casts the returned result to CommandAsyncResult, so
		/// implementations must return one.
		/// </summary>
		ICommandAsyncResult Request(RemoteCommand command, 
						CommandAsyncCallback asyncCallback, object asyncState);
	}
}
