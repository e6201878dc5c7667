/*
 * Maps a remotable command to an unserialized IRemotableCommand counterpart.
 */
namespace WelmeVio.Commands.Remoting
{
    public delegate IRemotableCommand GetUnserializedCommandHandler(IRemotableCommand remoteCommand);
}
