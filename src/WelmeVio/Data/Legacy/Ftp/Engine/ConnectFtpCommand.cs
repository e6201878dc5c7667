/*
 * Opens the control connection to an FTP server rather than sending a command, so it produces no
 * command text and SendCommand refuses to run. The target comes from one of three sources: a host
 * name with a separate port, a host name with an embedded port, or a ready IP endpoint.
 * BeginExecute attaches to the command channel, resolves the target through GetRemoteAddress and
 * starts an asynchronous connect; the first resolution is a blocking DNS lookup. ConnectCompleted
 * then calls StartConversation to begin reading the server greeting. GetRemoteAddress and
 * StartConversation are virtual, so a subclass can connect somewhere else first and add its own
 * step before the greeting is read.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents a connect command used to start an FTP session with a host
  /// </summary>
  internal class ConnectFtpCommand : FtpCommand
  {
    #region Private Data Members

    //  The local end point to bind to during connection.
    private IPEndPoint m_localAddress;
    //  The remote end point representing the server.
    private IPEndPoint m_serverAddress;
    //  The name of the remote FTP server.
    private string m_hostName = String.Empty;
    //  The remote port the FTP server is listening on.
    private int m_port = 21;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with a System.Net.Sockets.Socket.
    /// </param>
    /// <param name="hostName">
    /// A string representing the hostname of the remote host to connect to in the form of "host[:port]"
    /// where 'host' must be a well-formatted hostname or a string representing an IP address.
    /// </param>
    /// <param name="port">A 32-bit number representing the remote port to connect to.</param>
    public ConnectFtpCommand(IPEndPoint localAddress, string hostName, int port)
    {
      if (hostName == null)
      {
        throw new ArgumentNullException("hostName");
      }

      if (hostName.Length == 0)
      {
        throw new ArgumentException("The hostname cannot be empty.", "hostName");
      }

      // IPEndPoint.MinPort and MaxPort make the accepted range 0 to 65535 inclusive.
      if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
      {
        ThrowException.ThrowArgumentOutOfRangeException("port", port, "The server port number must be between " + IPEndPoint.MinPort.ToString(CultureInfo.InvariantCulture) + " and " + IPEndPoint.MaxPort.ToString(CultureInfo.InvariantCulture) + " inclusively.");
      }

      this.m_localAddress = localAddress;
      this.m_hostName = hostName;
      this.m_port = port;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with a System.Net.Sockets.Socket.
    /// </param>
    /// <param name="hostName">
    /// A string representing the hostname of the remote host to connect to in the form of "host[:port]"
    /// where 'host' must be a well-formatted hostname or a string representing an IP address.
    /// </param>
    public ConnectFtpCommand(IPEndPoint localAddress, string hostName)
    {
      if (hostName == null)
      {
        throw new ArgumentNullException("hostName");
      }

      if (hostName.Length == 0)
      {
        throw new ArgumentException("The hostname cannot be empty.", "hostName");
      }

      // Without a colon, the port stays 21.
      int port = 21;
      // The last colon splits the host from the port. Example: "server:2121" gives port 2121 and
      // host name "server".
      int colonIndex = hostName.LastIndexOf(':');

      if (colonIndex > -1)
      {
        try
        {
          // NumberStyles.None permits only digits. A sign, spaces or an empty part after the colon
          // fail to parse and go to the catch block.
          port = Int32.Parse(hostName.Substring(colonIndex + 1), NumberStyles.None, NumberFormatInfo.InvariantInfo);

          //  set the hostname to the server without the port
          hostName = hostName.Substring(0, colonIndex);
        }
        catch (Exception exception)
        {
          ThrowException.ThrowArgumentException("Invalid port value embedded in the host name.", "hostName", exception);
        }
      }

      if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
      {
        ThrowException.ThrowArgumentOutOfRangeException("port", port, "The server port number must be between " + IPEndPoint.MinPort.ToString(CultureInfo.InvariantCulture) + " and " + IPEndPoint.MaxPort.ToString(CultureInfo.InvariantCulture) + " inclusively.");
      }

      this.m_localAddress = localAddress;
      this.m_hostName = hostName;
      this.m_port = port;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectFtpCommand"/> class using the values provided.
    /// </summary>
    /// <param name="localAddress">
    /// The local IP address and port associated with a System.Net.Sockets.Socket.
    /// </param>
    /// <param name="serverAddress">
    /// An <see cref="IPEndPoint"/> object representing the remote server to connect to.
    /// </param>
    public ConnectFtpCommand(IPEndPoint localAddress, IPEndPoint serverAddress)
    {
      if (serverAddress == null)
      {
        throw new ArgumentNullException("serverAddress");
      }

      // The host name and port fields keep their defaults, because HostName and Port read from
      // this endpoint instead.
      this.m_localAddress = localAddress;
      this.m_serverAddress = serverAddress;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectFtpCommand"/> class 
    /// containing the same values as the specified 
    /// <see cref="ConnectFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="ConnectFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected ConnectFtpCommand(ConnectFtpCommand template)
      : base(template)
    {
      this.m_localAddress = template.m_localAddress;
      this.m_hostName = template.m_hostName;
      this.m_port = template.m_port;
      this.m_serverAddress = template.m_serverAddress;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the name of the FTP server to connect to if one was specified, otherwise empty.
    /// </summary>
    public string HostName
    {
      get
      {
        // Before any lookup this returns the host name as given. After GetRemoteAddress has cached
        // a resolved endpoint, it returns that address as text instead.
        if (this.m_serverAddress == null || this.m_serverAddress.Address == null)
        {
          if (this.m_hostName == null)
          {
            this.m_hostName = String.Empty;
          }

          return this.m_hostName;
        }
        else
        {
          return this.m_serverAddress.Address.ToString();
        }
      }
    }

    /// <summary>
    /// Gets the local IP address and port associated with the data channel of the program.
    /// </summary>
    public IPEndPoint LocalAddress
    {
      get { return this.m_localAddress; }
    }

    /// <summary>
    /// Gets the port of the FTP server this program is being requested to connect to.
    /// </summary>
    public int Port
    {
      get
      {
        // Once an endpoint is set, its port is used. For a host name, the resolved endpoint was
        // built from m_port, so the value is the same either way.
        if (this.m_serverAddress == null)
        {
          return this.m_port;
        }
        else
        {
          return this.m_serverAddress.Port;
        }
      }
    }

    #endregion

    #region Overriding Base Methods

    public override BaseFtpCommand GetCopy()
    {
      return new ConnectFtpCommand(this);
    }

    public override string ToString()
    {
      // Empty because connecting sends no command line.
      return String.Empty;
    }

    #endregion

    #region Overriding Methods

    /// <summary>
    /// Attach comes first so that AsyncResult and the callback exist before any work starts. If
    /// resolution or BeginConnect throws, the command is detached again and the exception reaches
    /// the caller directly rather than through the async result.
    /// </summary>
    public override IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, object state)
    {
      if (commandChannel == null)
      {
        throw new ArgumentNullException("commandChannel");
      }

      // attach this command to the command channel
      this.Attach(commandChannel, callback, state);

      try
      {
        // Since we relay on the grab the remote address in the begin method
        // as opposed to the end method the server must be resolvable before
        // the call to this method without computing the time needed to resolve it.
        // This means that the dns query is blocking in the begin method.
        IPEndPoint remoteAddress = this.GetRemoteAddress();
        // Read before BeginConnect, because the connect callback may run before BeginConnect
        // returns.
        IAsyncResult asyncResult = this.AsyncResult;

        commandChannel.BeginConnect(this.m_localAddress, remoteAddress, new AsyncCallback(ConnectCompleted), null);

        return asyncResult;
      }
      catch
      {
        // Detach this command from the command channel
        this.Detach();
        throw;
      }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Resolves the host once and caches the endpoint. The copy constructor copies the cached
    /// endpoint too, so a copy made after execution skips the lookup.
    /// </summary>
    protected virtual IPEndPoint GetRemoteAddress()
    {
      // Get the remote IP EndPoint if not already set.
      if (this.m_serverAddress == null)
      {
        IPHostEntry hostEntry = null;

        try
        {
          // Dns.GetHostEntry also accepts an IP address string. Socket errors from the lookup
          // become FtpIOException; any other failure becomes FtpInternalException.
          hostEntry = Dns.GetHostEntry(this.m_hostName);
        }
        catch (SocketException exception)
        {
          throw new FtpIOException("An error occurred while resolving the server hostname to a valid IP address.", exception);
        }
        catch (Exception exception)
        {
          throw new FtpInternalException("An unexpected error occurred while resolving the server hostname.", exception);
        }

        // Can't connect when no adddress like DNS problem (not valid host)
        if (hostEntry.AddressList.Length == 0)
        {
          throw new ArgumentException("Cannot find IP address for the provided host name.");
        }

        // Only the first address from the lookup is used, combined with m_port.
        this.m_serverAddress = new IPEndPoint(hostEntry.AddressList[0], this.m_port);
      }

      return this.m_serverAddress;
    }

    /// <summary>
    /// Sends the command, including its arguments if it has any, to the server using 
    /// the given FTP command channel.
    /// </summary>
    /// <param name="commandChannel">
    /// The FTP channel to use to send the command and read the reply from the server.
    /// </param>
    protected override void SendCommand(FtpCommandChannel commandChannel)
    {
      // The overridden BeginExecute never reaches this method, so any call to it is treated as an
      // internal error.
      throw new FtpInternalException("This method should not get called for a ConnectFtpCommand.");
    }

    /// <summary>
    /// remainingBuffer holds bytes already received before reply reading starts; a direct connect
    /// passes null. The receive is registered before reading starts so the greeting already has a
    /// pending reader.
    /// </summary>
    protected virtual void StartConversation(byte[] remainingBuffer)
    {
      // register a callback to read the greeting.
      IAsyncResult asyncResult = this.CommandChannel.BeginReceiveReply(new AsyncCallback(this.ReplyReceived), null);
      
      //  if reading the replies cannot be started, cancel the pending receive operation
      //  and let the error propagate.
      try
      {
        this.CommandChannel.StartReadingReplies(remainingBuffer);
      }
      catch
      {
        // Cancelling the registered receive ensures no reply wait is left pending when reading
        // fails to start.
        this.CommandChannel.CancelReceiveReply(asyncResult);
        throw;
      }
    }

    /// <summary>
    /// Runs when the socket connect ends. Any failure calls OnCompleting(false) and completes the
    /// async result with an FtpException: FTP errors pass through unchanged, socket errors become
    /// FtpIOException, and all others become FtpInternalException.
    /// </summary>
    private void ConnectCompleted(IAsyncResult asyncResult)
    {
      FtpCommandAsyncResult commandAsyncResult = AsyncResult;

      try
      {
        this.CommandChannel.EndConnect(asyncResult);

        this.StartConversation(null);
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
  }
}
