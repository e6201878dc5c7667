/*
 * Connects to an FTP server through a proxy. The TCP connection goes to the proxy's address, and a
 * proxy handshake then asks for the real server before the usual greeting is read. It overrides
 * both hooks of the base connect: GetRemoteAddress returns the proxy endpoint, and
 * StartConversation starts the handshake instead of reading replies. HandshakeCompleted finishes
 * the handshake, records the proxy on the command channel, and only then runs the base
 * StartConversation with any bytes the handshake read past its end. Every failure along the way
 * ends the command through OnCompleting(false) and the async result rather than by throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents a connect command with proxy support used to start an FTP session with a host.
  /// </summary>
  internal class ConnectProxyFtpCommand : ConnectFtpCommand
  {
    #region Private Data Members

    /// <summary>
    /// Required by every constructor; copies share the same proxy object.
    /// </summary>
    private ProxyClient m_proxy;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectProxyFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with the data channel of the program on which the system is running.
    /// </param>
    /// <param name="hostName">
    /// A string representing the hostname of the remote host to connect to in the form of "host[:port]"
    /// where 'host' must be a well-formatted hostname or a string representing an IP address.
    /// </param>
    /// <param name="port">A 32-bit number representing the remote port to connect to.</param>
    /// <param name="proxy">
    /// The <see cref="ProxyClient"/> object to use to connect to the host.
    /// </param>
    public ConnectProxyFtpCommand(IPEndPoint localAddress, string hostName, int port, ProxyClient proxy)
      : base(localAddress, hostName, port)
    {
      if (proxy == null)
      {
        throw new ArgumentNullException("proxy");
      }

      this.m_proxy = proxy;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectProxyFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with the data channel of the program on which the system is running.
    /// </param>
    /// <param name="hostName">
    /// A string representing the hostname of the remote host to connect to in the form of "host[:port]"
    /// where 'host' must be a well-formatted hostname or a string representing an IP address.
    /// </param>
    /// <param name="proxy">
    /// The <see cref="ProxyClient"/> object to use to connect to the host.
    /// </param>
    public ConnectProxyFtpCommand(IPEndPoint localAddress, string hostName, ProxyClient proxy)
      : base(localAddress, hostName)
    {
      if (proxy == null)
      {
        throw new ArgumentNullException("proxy");
      }

      this.m_proxy = proxy;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectProxyFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with the data channel of the program on which the system is running.
    /// </param>
    /// <param name="serverAddress">
    /// An <see cref="IPEndPoint"/> object representing the remote server to connect to.
    /// </param>
    /// <param name="proxy">
    /// The <see cref="ProxyClient"/> object to use to connect to the host.
    /// </param>
    public ConnectProxyFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress, ProxyClient proxy)
      : base(localAddress, serverAddress)
    {
      if (proxy == null)
      {
        throw new ArgumentNullException("proxy");
      }

      this.m_proxy = proxy;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectProxyFtpCommand"/> class 
    /// containing the same values as the specified <see cref="ConnectProxyFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="ConnectProxyFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected ConnectProxyFtpCommand(ConnectProxyFtpCommand template)
      : base(template)
    {
      this.m_proxy = template.m_proxy;
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new ConnectProxyFtpCommand(this);
    }

    /// <summary>
    /// This override never sets the base's cached server endpoint. As a result, HostName and Port
    /// keep reporting the real server rather than the proxy, which is what the handshake passes on.
    /// </summary>
    protected override IPEndPoint GetRemoteAddress()
    {
      // Update Proxy Server's IP Address in case it has changed since last connection.
      this.m_proxy.UpdateProxyAddress();

      return this.m_proxy.Address;
    }

    /// <summary>
    /// Called by the base ConnectCompleted once the socket to the proxy is open. Errors are handled
    /// here instead of being rethrown, so the base caller's handlers do not run for them.
    /// </summary>
    protected override void StartConversation(byte[] remainingBuffer)
    {
      // keep a copy of the async result as it might get clean up if
      // the command gets aborted.
      FtpCommandAsyncResult commandAsyncResult = AsyncResult;

      try
      {
        // The handshake runs over the command channel's already connected socket.
        this.m_proxy.BeginHandshake(this.CommandChannel, this.CommandChannel.Socket, this.HostName, this.Port, new AsyncCallback(HandshakeCompleted), null);
      }
      catch (FtpException exception)
      {
        OnCompleting(false);

        if (commandAsyncResult != null)
        {
          commandAsyncResult.Complete(exception, null);
        }
      }
      catch (SocketException exception)
      {
        OnCompleting(false);

        if (commandAsyncResult != null)
        {
          commandAsyncResult.Complete(new FtpIOException("An I/O error occurred while connecting to remote FTP server.", exception), null);
        }
      }
      catch (Exception exception)
      {
        OnCompleting(false);

        if (commandAsyncResult != null)
        {
          commandAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while connecting to remote FTP server.", exception), null);
        }
      }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Completes the proxy handshake. Errors are reported the same way as in StartConversation,
    /// with non-FTP exceptions wrapped as FtpInternalException.
    /// </summary>
    private void HandshakeCompleted(IAsyncResult asyncResult)
    {
      // keep a copy of the async result as it might get clean up if
      // the command gets aborted.
      FtpCommandAsyncResult commandAsyncResult = AsyncResult;

      try
      {
        // EndHandshake returns the bytes received beyond the handshake, which may already contain
        // the server greeting, so they are passed on rather than dropped.
        byte[] remainingBuffer = this.m_proxy.EndHandshake(asyncResult);
        
        // The proxy is set on the channel only after a successful handshake.
        this.CommandChannel.Proxy = this.m_proxy;

        // The base qualifier is required: a plain StartConversation call would dispatch to this
        // override and start another handshake.
        base.StartConversation(remainingBuffer);
      }
      catch (FtpException exception)
      {
        OnCompleting(false);

        if (commandAsyncResult != null)
        {
          commandAsyncResult.Complete(exception, null);
        }
      }
      catch (Exception exception)
      {
        OnCompleting(false);

        if (commandAsyncResult != null)
        {
          commandAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while connecting to remote FTP server.", exception), null);
        }
      }
    }

    #endregion
  }
}
