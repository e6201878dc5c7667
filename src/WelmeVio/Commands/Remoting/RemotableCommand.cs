/*
 * Base for commands sent as a byte array. SetSerializedCommand binary-serializes the whole command
 * into serializedCommand. On the receiving side, GetUnserializedCommand rebuilds a command from
 * those bytes, lets it copy state from the received object through SetRemoteBits, and then clears
 * that object's bytes.
 */
using System;
using WelmeVio.Commands.Remoting.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Commands;
using WelmeVio.Serialization.UnRemoting;

namespace WelmeVio.Commands.Remoting
{
	[Serializable()]
	public abstract class RemotableCommand : Command, IRemotableCommand
	{
		protected byte[] serializedCommand;

		public RemotableCommand()
		{
		}

		public byte[] SerializedCommand
		{
			get { return serializedCommand; }
		}

		public virtual bool HasRemoteBits
		{
			get { return false; }
		}

		public virtual void SetRemoteBits(IRemotableCommand originalCommand)
		{
		}

		public virtual void UnsponsorParametersOnCompletion()
		{
		}

		public virtual void SponsorParametersBeforeExecution()
		{
		}

		public void SetSerializedCommand()
		{
			serializedCommand = UnRemoter.BinarySerialize(this);
		}

		public void UnsetSerializedCommand()
		{
			serializedCommand = null;
		}

		/// <summary>
		/// Hands out the static GetUnserializedCommand as a delegate, which the invoker then calls
		/// with this same command as its argument.
		/// </summary>
		public GetUnserializedCommandHandler GetUnSerializedCommandHandler_MustBeStaticMethod
		{
			get
			{
				return GetUnserializedCommand;
			}
		}

		public static IRemotableCommand GetUnserializedCommand(IRemotableCommand remoteCommand)
		{
			// SerializedCommand must already hold bytes from SetSerializedCommand, or there is
			// nothing to deserialize.
			IRemotableCommand command = (IRemotableCommand)UnRemoter.BinaryDeserialize(remoteCommand.SerializedCommand);
			command.SetRemoteBits(remoteCommand);
			remoteCommand.UnsetSerializedCommand();
			return command;
		}
	}
}
