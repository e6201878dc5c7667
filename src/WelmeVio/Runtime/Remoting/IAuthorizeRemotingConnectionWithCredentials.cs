using System.Runtime.Remoting.Channels;

namespace WelmeVio.Runtime.Remoting
{
    /// <summary>
    /// Authorizes the connections to a TCP channel and, when it has them, gives the credentials
    /// the channel connects with.
    /// </summary>
    public interface IAuthorizeRemotingConnectionWithCredentials : IAuthorizeRemotingConnection
    {
        bool HaveAuth { get; }
        string AuthDomain { get; }
        string AuthUserName { get; }
        string AuthPassword { get; }
    }
}
