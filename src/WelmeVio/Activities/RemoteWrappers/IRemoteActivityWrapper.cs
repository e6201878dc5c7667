
/*
 * Gives read-only access to the Activity that a remote wrapper holds.
 */
namespace WelmeVio.Activities.RemoteWrappers
{
    public interface IRemoteActivityWrapper
    {
        Activity WrappedActivity { get; }
    }
}
