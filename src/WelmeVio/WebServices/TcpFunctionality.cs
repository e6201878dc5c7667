/*
 * Moves bytes over plain TCP sockets and over a tunnel that multiplexes many logical channels on
 * one TCP connection. TcpChannel wraps a socket whose connection may still be pending on a task.
 * TcpTunnelImpl frames each message with a header carrying a message type, a channel id and a
 * length, in a 13-byte version 1 layout or an 8-byte version 2 layout. TcpTunnelChannel sends
 * through that framing, and its inbound data is queued by PutInput and drained by Read.
 * TcpTunnelConnection pairs a tunnel channel with a real TCP channel. A timer sends pings, and a
 * missing pong marks the remote end unresponsive and disposes the tunnel.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Functional;
using WelmeVio.Functional.Async;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Text;

namespace WelmeVio.WebServices
{
  /// <summary>
  /// Reads and writes go straight to the TCP stream; once Close runs or the peer ends the stream,
  /// Read returns false with an empty stream.
  /// </summary>
  public class TcpChannel : IChannel
  {
    /// <summary>
    /// Holds the connection; every access to Client or Stream goes through task.Result, so a
    /// pending connect blocks the caller and a failed connect throws.
    /// </summary>
    Task<TcpChannelImpl> task;

    /// <summary>
    /// Blocks until the connection task finishes, which matters only for the host-and-port
    /// constructor.
    /// </summary>
    private TcpClient Client { get { return task.Result.Client; } }
    private Stream Stream { get { return task.Result.Stream; } }

    private class TcpChannelImpl
    {
      public TcpClient Client { get; private set; }
      public Stream Stream { get; private set; }

      public TcpChannelImpl(TcpClient client)
      {
        Client = client;
        Stream = client.GetStream();
      }

      public TcpChannelImpl(TcpClient client, Stream stream)
      {
        Client = client;
        Stream = stream;
      }
    }

    bool isClosed;
    
    /// <summary>
    /// The client already exists, so the task is created completed and accessors never wait.
    /// </summary>
    public TcpChannel(TcpClient client)
    {
      task = Functional.Async.Async.ToTask(new TcpChannelImpl(client));
    }

    public TcpChannel(TcpClient client, Stream stream)
    {
      task = Functional.Async.Async.ToTask(new TcpChannelImpl(client, stream));
    }

    /// <summary>
    /// Connecting runs in the background so the constructor returns at once; a connect failure
    /// surfaces at the first use of Client or Stream.
    /// </summary>
    public TcpChannel(string hostname, int port)
    {
      task = Task.Factory.StartNew
      (() => new TcpChannelImpl(new TcpClient(hostname, port))
      );
    }

    /// <summary>
    /// Yields Nothing instead of throwing when the socket is unavailable, for example after a
    /// failed connect or once it is closed.
    /// </summary>
    public Maybe<EndPoint> LocalEndPoint
    {
      get { return MaybeExtensions.ExceptionToMaybe((Func<EndPoint>)(() => Client.Client.LocalEndPoint)); }
    }

    public Maybe<EndPoint> RemoteEndPoint
    {
      get { return MaybeExtensions.ExceptionToMaybe((Func<EndPoint>)(() => Client.Client.RemoteEndPoint)); }
    }
    
    /// <summary>
    /// Returns one chunk of at most 65495 bytes as received; a single call may return fewer bytes
    /// than the sender wrote in one message.
    /// </summary>
    public bool Read(out MemoryStream memStream)
    {
      try
      {
        if (isClosed)
        {
          memStream = new MemoryStream(0);
          return false;
        }
      }
      catch
      {
        Close();
        memStream = new MemoryStream(0);
        return false;
      }
      
      var buffer = new byte[65495];
      int bytesRead = 0;
      try
      {
        // A read error is treated like end of stream so the channel closes instead of propagating
        // the exception.
        bytesRead = Stream.Read(buffer, 0, buffer.Length);
      }
      catch
      {
        bytesRead = 0;
      }

      if (bytesRead == 0)
      {
        Close();
        memStream = new MemoryStream(0);
        return false;
      }
      
      // The memory stream is a read-only view over the buffer, without a copy of the bytes.
      memStream = new MemoryStream(buffer, 0, bytesRead, false);
      return true;
    }

    /// <summary>
    /// Availability is polled on the raw network stream while bytes are read from Stream, so
    /// buffered data in a wrapping stream is read only while the socket itself reports data
    /// available.
    /// </summary>
    bool ReadUtf8String(out string str)
    {
      var ns = Client.GetStream();
      // Collects whatever is available now, which can be part of a line, several lines, or
      // nothing.
      using (var memStream = Stream.ReadAllAvailable(() => ns.DataAvailable))
      {
        str = Encoding.UTF8.GetString(memStream.ToArray());
      }
      return !str.IsNullOrEmpty();
    }

    const int MAX_HEADERS_LENGTH = 1024 * 1024;

    /// <summary>
    /// Returns false when nothing at all was read.
    /// </summary>
    public bool ReadHttpHeaderLines(out string result)
    {
      string headers = string.Empty;
      // Appends chunks until the text ends with the blank line that terminates HTTP headers, until
      // more than 1 MiB has been gathered, or until a read returns nothing.
      do
      {
        string lines;
        if (!ReadUtf8String(out lines))
        {
          break;
        }

        headers += lines;
      } while (!headers.EndsWith("\r\n\r\n") && headers.Length <= MAX_HEADERS_LENGTH);

      result = headers;

      return !result.IsNullOrEmpty();
    }
    
    /// <summary>
    /// Waits for the connection first and rethrows its failure unwrapped, so a failed connect
    /// appears as the socket error itself.
    /// </summary>
    public void Write(MemoryStream memStream)
    {
      try
      {
        task.Wait();
      }
      catch (AggregateException e)
      {
        throw e.Flatten().InnerException;
      }

      memStream.WriteTo(Stream);
    }

    public void WriteUtf8String(string str)
    {
      using (var memStream = new MemoryStream(Encoding.UTF8.GetBytes(str), false))
      {
        Write(memStream);
      }

      // Flushes after each string so a whole protocol line leaves at once.
      Stream.Flush();
    }

    /// <summary>
    /// Close channel
    /// </summary>
    public void Close()
    {
      // Set before anything else so a concurrent or later Read returns false immediately.
      isClosed = true;
      try
      {
        // Runs with an already cancelled token, and any exception is ignored; the following steps
        // still run.
        task.Wait(new CancellationToken(true));
      }
      catch
      {
      }

      // Each release is in its own try so a failure, including a failed connect surfacing through
      // task.Result, doesn't skip closing the client.
      try
      {
        if (Stream != null)
        {
          Stream.Close();
        }
      }
      catch
      {
      }

      try
      {
        if (Client != null)
        {
          Client.Close();
        }
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// One logical connection inside a TcpTunnelImpl, identified by channelId; outbound data is
  /// framed by the tunnel, and inbound data is pushed in by whoever reads the tunnel.
  /// </summary>
  public class TcpTunnelChannel : IChannel
  {
    int channelId;
    TcpTunnelImpl tunnelImpl;
    /// <summary>
    /// Decides whether writes go out as Response or Normal messages on protocol version 1 and
    /// later.
    /// </summary>
    bool isResponder;
    /// <summary>
    /// Unbounded queue between the tunnel reader calling PutInput and consumers calling Read; Close
    /// completes it so blocked readers wake up.
    /// </summary>
    BlockingCollection<MemoryStream> inputChannel = new BlockingCollection<MemoryStream>();

    public TcpTunnelChannel(int channelId, TcpTunnelImpl tunnelImpl, bool isResponder)
    {
      this.channelId = channelId;
      this.tunnelImpl = tunnelImpl;
      this.isResponder = isResponder;
    }

    /// <summary>
    /// An Add after Close throws because adding is complete; the error is logged and the data
    /// dropped.
    /// </summary>
    public void PutInput(MemoryStream memStream)
    {
      try
      {
        inputChannel.Add(memStream);
      }
      catch (Exception e)
      {
        EventLog.LogError
         (sender: this,
          level: ErrorLevel.Error,
          errorNumber: string.Empty,
          title: "PutInput",
          exception: e);
      }
    }

    /// <summary>
    /// Blocks until input arrives; returns false with an empty stream once the queue is completed
    /// and drained.
    /// </summary>
    public bool Read(out MemoryStream memStream)
    {
      if (inputChannel.IsCompleted)
      {
        memStream = new MemoryStream(0);
        return false;
      }

      try
      {
        memStream = inputChannel.Take();
      }
      catch (Exception e)
      {
        // Take throws InvalidOperationException when adding completes while it waits, which is the
        // normal end of the channel, so only other errors are logged.
        if (!(e is InvalidOperationException))
        {
          EventLog.LogError
           (sender: this,
            level: ErrorLevel.Error,
            errorNumber: string.Empty,
            title: "Read",
            exception: e);
        }

        memStream = new MemoryStream(0);
        return false;
      }

      return true;
    }

    public void Write(MemoryStream memStream)
    {
      tunnelImpl.WriteBinaryMessage(channelId, memStream, isResponder);
    }

    /// <summary>
    /// Sends a zero-length message, which the peer reads as IsCloseConnection, and then ends local
    /// reads.
    /// </summary>
    public void Close()
    {
      tunnelImpl.CloseConnection(channelId, isResponder);
      inputChannel.CompleteAdding();
    }
  }

  /// <summary>
  /// Pairs a tunnel channel with a real TCP channel.
  /// </summary>
  public class TcpTunnelConnection : Connection<TcpTunnelChannel, TcpChannel>
  {
    public TcpTunnelConnection(TcpTunnelChannel channelA, TcpChannel channelB)
      : base(channelA, channelB)
    {

    }

    /// <summary>
    /// Matches on the TCP side's local endpoint; if that endpoint is unavailable, the answer is
    /// false.
    /// </summary>
    public bool HasEndPoint(IPEndPoint endPoint)
    {
      return ChannelB.LocalEndPoint.Select(l => endPoint.Equals(l)).FromMaybe(false);
    }

    /// <summary>
    /// Forwards tunnel data to the tunnel-side channel's input queue.
    /// </summary>
    public void PutTunnelInput(MemoryStream memStream)
    {
      ChannelA.PutInput(memStream);
    }
  }

  /// <summary>
  /// The TunnelOptions class for <code>TcpTunnelImpl</code>
  /// </summary>
  public class TunnelOptions
  {
    /// <summary>
    /// TunnelOption Constructor
    /// </summary>
    public TunnelOptions()
        : this(TcpTunnelImpl.LatestProtocolVersion)
    {
    }

    /// <summary>
    /// TunnelOption Constructor
    /// </summary>
    public TunnelOptions(int protocolVersion)
    {
      // Pinging is on by default, with a 30-second interval and a 30-second timeout.
      ProtocolVersion = protocolVersion;
      SendPings = true;
      PingInterval = PingTimeout = TimeSpan.FromSeconds(30);
    }

    /// <summary>
    /// The version of the Tunnel Protocol
    /// </summary>
    public int ProtocolVersion { get; set; }
    /// <summary>
    /// Send pings on the tunnel to detect half open TCP connections etc.
    /// </summary>
    public bool SendPings { get; set; }
    /// <summary>
    /// The timer period is the larger of PingInterval and PingTimeout.
    /// </summary>
    public TimeSpan PingInterval { get; set; }
    public TimeSpan PingTimeout { get; set; }
  }

  /// <summary>
  /// TCP Tunnel Implementation
  /// </summary>
  public class TcpTunnelImpl : IDisposable
  {
    public static readonly int LatestProtocolVersion = 2;  // protocol version for channel ids

    #region Message classes
    /// <summary>
    /// Base class for a message
    /// </summary>
    public abstract class Message
    {
      public abstract bool IsEmpty { get; }
    }

    /// <summary>
    /// Identifies an empty message
    /// </summary>
    public class EmptyMessage : Message
    {
      public override bool IsEmpty { get { return true; } }
    }

    /// <summary>
    /// Base class for all non empty messages
    /// </summary>
    public abstract class NonEmptyMessage : Message
    {
      public override bool IsEmpty { get { return false; } }

      public int ChannelId { get; private set; }

      public NonEmptyMessage(int channelId)
      {
        ChannelId = channelId;
      }
    }

    /// <summary>
    /// Identifies normal messages
    /// </summary>
    public class NormalMessage : NonEmptyMessage
    {
      public MemoryStream Content { get; private set; }
      public bool IsResponse { get; private set; }

      /// <summary>
      /// An empty body marks the end of the logical connection; CloseConnection sends exactly this.
      /// </summary>
      public bool IsCloseConnection { get { return Content.Length == 0; } }

      internal NormalMessage(int channelId, MemoryStream content, bool isResponse)
        : base(channelId)
      {
        this.Content = content;
        this.IsResponse = isResponse;
      }
    }

    /// <summary>
    /// A port redirection message
    /// </summary>
    public class PortRedirectionMessage : NonEmptyMessage
    {
      public int Port { get; private set; } // the port to redirect to
      public string MachineId { get; private set; } // the machine requesting a redirect

      internal PortRedirectionMessage(int channelId, int port, string machineId)
        : base(channelId)
      {
        Port = port;
        MachineId = machineId;
      }
    }
    #endregion

    /// <summary>
    /// Owns the underlying network stream, gets notified about ping outcomes, and is disposed with
    /// the tunnel.
    /// </summary>
    TcpClientManager tcpTunnelClientManager;
    TunnelOptions options;

    /// <summary>
    /// Values are fixed on the wire; Response takes the implicit value 4.
    /// </summary>
    private enum MessageType : byte
    {
      // a normal message -- no packing, a plain MemoryStream
      Normal = 0,

      // ping messages
      Ping = 1,

      // pong messages (reply to ping)
      Pong = 2,

      // a port redirection message
      PortRedirection = 3,

      // a normal message that is a response
      Response
    }

    /// <summary>
    /// Version 1 headers start with this byte; version 2 headers put the 0xBA marker in the top
    /// byte of the first int32.
    /// </summary>
    const byte oldMessageStartByte = 0xff;
    const byte messageStartByte = 0xba;

    /// <summary>
    /// TcpTunnel Constructor
    /// </summary>
    /// <param name="tcpClientManager">TCP Client</param>
    public TcpTunnelImpl(TcpClientManager tcpClientManager)
        : this(tcpClientManager, LatestProtocolVersion)
    {
    }

    /// <summary>
    /// TcpTunnel Constructor
    /// </summary>
    /// <param name="tcpClientManager">TCP Client</param>
    /// <param name="protocolVersion">Protocol Version</param>
    public TcpTunnelImpl(TcpClientManager tcpClientManager, int protocolVersion)
        : this(tcpClientManager, new TunnelOptions(protocolVersion))
    {
    }

    /// <summary>
    /// TcpTunnel Constructor
    /// </summary>
    /// <param name="tcpClientManager">TCP Client</param>
    /// <param name="options">Tunnel Options</param>
    public TcpTunnelImpl(TcpClientManager tcpClientManager, TunnelOptions options)
    {
      this.tcpTunnelClientManager = tcpClientManager;
      this.options = options;
      if (this.options.SendPings)
      {
        // Using the larger value leaves each tick long enough to wait the full PingTimeout for its
        // pong. With a 10-second interval and a 30-second timeout, the period is 30 seconds.
        var interval = this.options.PingInterval < this.options.PingTimeout ? this.options.PingTimeout : this.options.PingInterval;
        // The first ping comes after a random delay between zero and one period; a factor of 0.4
        // on 30 seconds gives 12 seconds.
        var randomizedDelay = TimeSpan.FromSeconds(new Random().NextDouble() * interval.TotalSeconds);
        pingTimer = new Timer(_ => PingPong(), null, randomizedDelay, interval);
      }
    }

    /// <summary>
    /// Dispose the tunnel
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~TcpTunnelImpl()
    {
      Dispose(false);
    }

    /// <summary>
    /// TcpTunnel Dispose
    /// </summary>
    /// <param name="disposing">True to Dispose otherwise False</param>
    private void Dispose(bool disposing)
    {
      // Managed resources are released only on explicit Dispose; the finalizer path does nothing.
      if (disposing)
      {
        // get rid of managed resources
        if (pingTimer != null)
        {
          pingTimer.Dispose();
        }

        if (tcpTunnelClientManager != null)
        {
          tcpTunnelClientManager.Dispose();
        }
      }
    }

    /// <summary>
    /// Writes are serialized so a header and its body are never interleaved with another message;
    /// reads are serialized so one reader consumes a header and its body together.
    /// </summary>
    private object writeSync = new object();
    private object readSync = new object();

    #region Read & Write

    private const int ReadChunkSize = 64 * 1024;

    /// <summary>
    /// Blocks until exactly length bytes arrive, and throws if the stream ends first; a negative
    /// length throws at once.
    /// </summary>
    private byte[] ReadBytes(int length)
    {
      if (length < 0)
      {
        throw new ApplicationException(string.Format("TcpTunnelImpl.ReadBytes: invalid message length {0}", length));
      }

      int bytesRead;
      int n = length;

      // Bodies up to 64 KiB, which covers every version 2 message since its length field is 16
      // bits, get one exact-size buffer filled by repeated reads.
      if (length <= ReadChunkSize)
      {
        byte[] buffer = new byte[length];
        while (n > 0)
        {
          bytesRead = tcpTunnelClientManager.NetworkStream.Read(buffer, length - n, n);
          if (bytesRead == 0)
          {
            throw new ApplicationException(string.Format("TcpTunnelImpl.ReadBytes: stream closed, tried to read {0} bytes but could only read {1} bytes", length, length - n));
          }

          n -= bytesRead;
        }
        return buffer;
      }

      // larger messages grow as data actually arrives instead of being allocated up front
      var chunk = new byte[ReadChunkSize];
      // Version 1 lengths are full int32 values, so large declared lengths are gathered 64 KiB at
      // a time and use only as much memory as actually arrives.
      using (var result = new MemoryStream(ReadChunkSize))
      {
        while (n > 0)
        {
          bytesRead = tcpTunnelClientManager.NetworkStream.Read(chunk, 0, Math.Min(n, chunk.Length));
          if (bytesRead == 0)
          {
            throw new ApplicationException(string.Format("TcpTunnelImpl.ReadBytes: stream closed, tried to read {0} bytes but could only read {1} bytes", length, length - n));
          }

          result.Write(chunk, 0, bytesRead);
          n -= bytesRead;
        }
        return result.ToArray();
      }
    }

    /// <summary>
    /// Reads four bytes and converts them from big-endian network order.
    /// </summary>
    private int ReadInt32()
    {
      return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ReadBytes(4), 0));
    }

    private void WriteInt32(int n)
    {
      var bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(n));
      tcpTunnelClientManager.NetworkStream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Version 2 writes 8 header bytes, and version 1 writes 13; callers hold writeSync so the body
    /// can follow directly.
    /// </summary>
    private void WriteBinaryHeader(MessageType messageType, int connectionId, int length)
    {
      if (ProtocolVersion >= 2)
      {
        // V2 protocol: an int32 of format
        // Marker:8|MessageType:8|ContentLength:16
        // followed by an int32 holding the connection id

        // try to catch accidental limits
        if (length > ushort.MaxValue)
        {
          throw new ApplicationException(string.Format("TcpTunnelImpl: message too large ({0} bytes)", length));
        }

        // For a Response (4) with a 300-byte body, this gives 0xBA04012C, sent as bytes BA 04 01
        // 2C, followed by the four-byte connection id.
        int firstByte = unchecked((int)0xBA000000) // marker
          | ((byte) messageType << 16)    // Message type
          | (length & 0xffff);            // Length so far (16 bits)
        WriteInt32(firstByte);
        WriteInt32(connectionId);
      }
      else
      {
        // V1 Protocol: start byte, then message type, connection id and length
        tcpTunnelClientManager.NetworkStream.WriteByte(oldMessageStartByte);
        // In version 1 the type takes a full int32 even though its values fit in a byte.
        WriteInt32((byte)messageType);
        WriteInt32(connectionId);
        WriteInt32(length);
      }
    }

    /// <summary>
    /// Method to Write a Message on the Tunnel
    /// </summary>
    /// <param name="connectionId">Tunnel Connection Id</param>
    /// <param name="memStream">Message Stream</param> 
    /// <param name="isResponse">Is Response</param>
    public void WriteBinaryMessage(int connectionId, MemoryStream memStream, bool isResponse)
    {
      lock (writeSync)
      {
        // Version 0 peers get Normal even for responses.
        var messageType = isResponse && options.ProtocolVersion >= 1 ? MessageType.Response : MessageType.Normal;
        WriteBinaryHeader(messageType, connectionId, (int) memStream.Length);
        memStream.WriteTo(tcpTunnelClientManager.NetworkStream);
        tcpTunnelClientManager.NetworkStream.Flush();
      }
    }

    /// <summary>
    /// Method to Close a Connection on the Tunnel
    /// </summary>
    /// <param name="connectionId">Tunnel Connection Id</param>
    /// <param name="isResponse">Is Response</param>
    public void CloseConnection(int connectionId, bool isResponse)
    {
      // Send failures during close are logged at debug level only, so closing a channel on a
      // broken tunnel doesn't throw.
      try
      {
        WriteBinaryMessage(connectionId, new MemoryStream(0), isResponse);
      }
      catch (Exception e)
      {
        EventLog.LogDebug(this, "CloseConnection", e.Message);
      }
    }

    /// <summary>
    /// Returns false with zeroed outputs on end of stream or any read error, which
    /// ReadBinaryMessage turns into an EmptyMessage.
    /// </summary>
    private bool ReadBinaryHeader(out MessageType messageType, out int connectionId, out int messageLength)
    {
      try
      {
        if (ProtocolVersion >= 2)
        {
          int flagByte;
          int streamFlag = unchecked((int)0xBA000000);
          // Discards whole four-byte words until one has every bit of the 0xBA marker set in its
          // top byte; the low 16 bits are the body length.
          do
          {
            flagByte = ReadInt32();
          } while ((flagByte & streamFlag) != streamFlag); // Loop until the marker bits match
          messageType = (MessageType) ((flagByte >> 16) & 0xff);
          messageLength = flagByte & 0xffff;
          connectionId = ReadInt32();
        }
        else
        {
          // Old version of message
          int messageStart;
          // Version 1 scans byte by byte for 0xFF; end of stream yields false.
          do
          {
            messageStart = tcpTunnelClientManager.NetworkStream.ReadByte();
            if (messageStart == -1)
            {
              EventLog.LogError(this, ErrorLevel.Error, string.Empty, "ReadBinaryHeader", "Unexpected end of stream");

              connectionId = messageLength = 0;
              messageType = MessageType.Normal;
              return false;
            }
          } while (messageStart != oldMessageStartByte);

          messageType = (MessageType) ReadInt32();
          connectionId = ReadInt32();
          messageLength = ReadInt32();
        }
        return true;
      }
      catch (Exception e)
      {
        EventLog.LogError(this, ErrorLevel.Error, string.Empty, "ReadBinaryHeader", e);
        connectionId = messageLength = 0;
        messageType = MessageType.Normal;
        return false;
      }
    }

    /// <summary>
    /// Method to Read a Binary Message
    /// </summary>
    /// <returns>TCP Tunnel Message</returns>
    public Message ReadBinaryMessage()
    {
      // Loops over headers until it can return a data message or an EmptyMessage; an EmptyMessage
      // signals that the tunnel can't be read further.
      int messageLength, connectionId;
      MessageType messageType;
      Message message;

      while (true)
      {
        lock (readSync)
        {
          if (!ReadBinaryHeader(out messageType, out connectionId, out messageLength))
          {
            message = new EmptyMessage();
            break;
          }

          // read or skip message
          switch (messageType)
          {
            default:
              break;

            case MessageType.Ping:
              // The pong echoes the ping's id in the connection id field so PingPong can match it.
              SendPong(connectionId);
              break;

            case MessageType.Pong:
              // Hands the pong id to the waiting PingPong; if TryPut reports false, reading stops
              // with an EmptyMessage.
              if (!pingResponse.TryPut(connectionId))
              {
                EventLog.LogError(this, ErrorLevel.Error, String.Empty, "ReadBinaryMessage", "ping response error");
                message = new EmptyMessage();
                return message;
              }
              break;

            case MessageType.Normal:
            case MessageType.PortRedirection:
            case MessageType.Response:

              try
              {
                byte[] messageContent = ReadBytes(messageLength);

                switch (messageType)
                {
                  case MessageType.Normal:
                    message = new NormalMessage(connectionId, new MemoryStream(messageContent, false), false);
                    return message;

                  case MessageType.Response:
                    message = new NormalMessage(connectionId, new MemoryStream(messageContent, false), true);
                    return message;

                  case MessageType.PortRedirection:
                    // The first 4 bytes hold the port; any bytes after them are the machine id.
                    if (messageLength < 4) // must be big enough to hold at least the port
                    {
                      EventLog.LogError(this, ErrorLevel.Error, String.Empty, "ReadBinaryMessage", "port redirection message too short");
                      message = new EmptyMessage();
                      return message;
                    }

                    int port;
                    string machineId;
                    ParsePortRedirection(messageContent, out port, out machineId);

                    message = new PortRedirectionMessage(connectionId, port, machineId);
                    return message;

                  default:
                    throw new CustomAssertion(String.Format("unknown message type {0}", messageType));
                }

              }
              catch (Exception e)
              {
                EventLog.LogError(this, ErrorLevel.Error, string.Empty, "ReadBinaryMessage", e, "could not read message data");
                message = new EmptyMessage();
                return message;
              }
          }
        }
      }
      return message;
    }

    #endregion

    #region Ping

    Timer pingTimer;
    int nextPingMessageId;

    /// <summary>
    /// Passes pong ids from the reader thread to the timer thread running PingPong.
    /// </summary>
    MVar<int> pingResponse = new MVar<int>();

    /// <summary>
    /// Each tick sends a ping with a new id and waits up to PingTimeout for one pong. A matching id
    /// reports the remote end as reachable and ends the tick. A timeout, a mismatched id or an
    /// exception marks it unresponsive or logs the error, and then disposes the whole tunnel, which
    /// also stops the timer.
    /// </summary>
    void PingPong()
    {
      try
      {
        int messageId = nextPingMessageId++;

        SendPing(messageId);

        foreach (var response in pingResponse.TryTake(options.PingTimeout))
        {
          if (response == messageId)
          {
            tcpTunnelClientManager.RemoteEndIsReconnected();
            return;
          }
        }
        EventLog.LogError(this, ErrorLevel.Error, string.Empty, "PingPong", "Expected ping response not received");
        tcpTunnelClientManager.RemoteEndIsUnresponsive();
      }
      catch (Exception e)
      {
        EventLog.LogError(this, ErrorLevel.Error, string.Empty, "PingPong", e);
      }

      try
      {
        Dispose();
      }
      catch (Exception e)
      {
        EventLog.LogError(this, ErrorLevel.Error, string.Empty, "PingPong", e, "Dispose");
      }
    }

    /// <summary>
    /// Pings and pongs are header-only messages with zero length, written under writeSync so they
    /// never split a data message.
    /// </summary>
    void SendPing(int connectionId)
    {
      lock (writeSync)
      {
        WriteBinaryHeader(MessageType.Ping, connectionId, 0);
      }
    }

    void SendPong(int connectionId)
    {
      lock (writeSync)
      {
        WriteBinaryHeader(MessageType.Pong, connectionId, 0);
      }
    }

    #endregion

    /// <summary>
    /// Body layout is a 4-byte big-endian port followed by the UTF-8 machine id; port 8080 is sent
    /// as 00 00 1F 90.
    /// </summary>
    public void WritePortRedirection(int connectionId, int port, string machineId)
    {
      var portBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(port));

      var machineIdBytes = Encoding.UTF8.GetBytes(machineId.ToString());

      MemoryStream memStream = new MemoryStream();
      memStream.Write(portBytes, 0, portBytes.Length);
      memStream.Write(machineIdBytes, 0, machineIdBytes.Length);
      var bytes = memStream.ToArray();

      lock (writeSync)
      {
        WriteBinaryHeader(MessageType.PortRedirection, connectionId, bytes.Length);
        tcpTunnelClientManager.NetworkStream.Write(bytes, 0, bytes.Length);
        tcpTunnelClientManager.NetworkStream.Flush();
      }
    }

    /// <summary>
    /// Inverse of WritePortRedirection; the caller ensures the buffer holds at least 4 bytes, and
    /// all remaining bytes are decoded as the machine id.
    /// </summary>
    private void ParsePortRedirection(byte[] buffer, out int port, out string machineId)
    {
      MemoryStream memStream = new MemoryStream(buffer);

      var portBytes = new byte[4];
      memStream.Read(portBytes, 0, portBytes.Length);
      port = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(portBytes, 0));

      var machineIdBytes = new byte[buffer.Length - 4];
      memStream.Read(machineIdBytes, 0, machineIdBytes.Length);
      machineId = Encoding.UTF8.GetString(machineIdBytes);
    }

    /// <summary>
    /// Method to get the Protocol Version
    /// </summary>
    public int ProtocolVersion { get { return options.ProtocolVersion; } }
  }
}
