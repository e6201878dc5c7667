/*
 * Extends ICommand with a serialized byte form that can be set and unset, remote bits copied from
 * an original command, and parameter sponsorship calls placed before execution and on completion.
 */
namespace WelmeVio.Commands.Remoting
{
    public interface IRemotableCommand : ICommand
    {
        bool HasRemoteBits { get; }
        byte[] SerializedCommand { get; }

        void SetRemoteBits(IRemotableCommand originalCommand);
        void UnsponsorParametersOnCompletion();
        void SponsorParametersBeforeExecution();

        void SetSerializedCommand();
        void UnsetSerializedCommand();

        GetUnserializedCommandHandler GetUnSerializedCommandHandler_MustBeStaticMethod { get; }
    }
}
