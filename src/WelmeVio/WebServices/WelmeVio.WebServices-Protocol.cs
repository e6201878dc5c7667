/*
 * Declares a delegate that maps a port redirection message to an int.
 */
namespace WelmeVio.WebServices
{
    public delegate int PortRedirectionHandler(TcpTunnelImpl.PortRedirectionMessage message);
}
