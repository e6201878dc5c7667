/*
 * Multiplexes many local TCP connections over one tunnel client connection, and tags each with an
 * integer connection id. In sender mode, a loopback listener on a free port accepts local clients
 * and wraps each one as a tunnel connection whose replies come back by id. In receiver mode, each
 * new channel id from the tunnel opens a connection to a loopback port. One response thread reads
 * every tunnel message and routes it either to a sender connection or to request handling. When
 * either loop ends, it closes the whole object: the listener, all connections and the tunnel, and
 * OnClose is raised once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.WebServices
{
	public class TcpTunnelSenderReceiver : IDisposable
	{
		private TcpListener listener;
		/// <summary>
		/// Sender-side connections, keyed by the locally allocated id; each entry removes itself
		/// when its connection closes.
		/// </summary>
		private ConcurrentDictionary<int, TcpTunnelConnection> openSenderConnections = new ConcurrentDictionary<int, TcpTunnelConnection>();
		/// <summary>
		/// Receiver-side connections, keyed by the channel id that arrived over the tunnel.
		/// </summary>
		private ConcurrentDictionary<int, TcpTunnelConnection> openReceiverConnections = new ConcurrentDictionary<int, TcpTunnelConnection>();
		/// <summary>
		/// Last id handed out; because Interlocked.Increment runs first, the first id is 1, and the
		/// counter is shared by MessageLoop and StartPortRedirection.
		/// </summary>
		private int nextConnectionId = 0;
		private Thread messageThread;
		private Thread responseThread;
		private TcpTunnelImpl tunnelImpl;
		private TcpClientManager tcpTunnelClientManager;
		private EndPoint remoteEndPoint;
		private Mode mode;
		private Maybe<int> receiverPort;
		private Maybe<PortRedirectionHandler> portRedirectionHandler;

		/// <summary>
		/// Flags, so a test such as mode &amp; Mode.Receiver is true for both Receiver and
		/// SenderReceiver.
		/// </summary>
		[Flags]
		enum Mode
		{
			Sender = 1,
			Receiver = 2,
			SenderReceiver = Sender | Receiver
		}

		/// <summary>
		/// Lets the optional handler choose the local port for a redirection request; the foreach
		/// over Maybe runs at most once, and without a handler the port carried in the message is
		/// used.
		/// </summary>
		private int handlePortRedirection(TcpTunnelImpl.PortRedirectionMessage message)
		{
			foreach (var f in portRedirectionHandler)
				return f(message);
			return message.Port;
		}

		/// <summary>
		/// Only usable when the mode includes Sender; in receiver-only mode listener stays null.
		/// </summary>
		public IPEndPoint LocalEndPoint { get { return (IPEndPoint) listener.LocalEndpoint; } }

		public string Protocol { get { return "http://"; } }

		public static TcpTunnelSenderReceiver CreateAsSender (TcpClientManager tcpClientManager, TunnelOptions options)
		{
			return new TcpTunnelSenderReceiver (tcpClientManager, options, Mode.Sender, Maybe<int>.Nothing, Maybe<PortRedirectionHandler>.Nothing);
		}

		public static TcpTunnelSenderReceiver CreateAsReceiver (TcpClientManager tcpClientManager, TunnelOptions options, int receiverPort, Maybe<PortRedirectionHandler> portRedirectionHandler)
		{
			return new TcpTunnelSenderReceiver (tcpClientManager, options, Mode.Receiver, receiverPort, portRedirectionHandler);
		}

		public static TcpTunnelSenderReceiver CreateAsSenderReceiver (TcpClientManager tcpClientManager, TunnelOptions options, int receiverPort, Maybe<PortRedirectionHandler> portRedirectionHandler)
		{
			return new TcpTunnelSenderReceiver (tcpClientManager, options, Mode.SenderReceiver, receiverPort, portRedirectionHandler);
		}

		private TcpTunnelSenderReceiver (
			TcpClientManager tcpClientManager, TunnelOptions options, 
			Mode mode, Maybe<int> receiverPort, Maybe<PortRedirectionHandler> portRedirectionHandler)
		{
			// Protocol version 0 rejects the bidirectional mode, and any mode with the Receiver
			// bit needs a target port.
			if (options.ProtocolVersion == 0 && mode == Mode.SenderReceiver)
				throw new ArgumentException ("Bidirectional tunnel is not supported for protocol version 0");
			if ((mode & Mode.Receiver) != 0 && !receiverPort.HasValue)
				throw new ArgumentException ("No port given for receiver mode");

			this.mode = mode;
			this.receiverPort = receiverPort;
			this.portRedirectionHandler = portRedirectionHandler;

			tcpTunnelClientManager = tcpClientManager;
			// Captured once so that log messages can still name the remote end after the client is
			// closed.
			remoteEndPoint = tcpTunnelClientManager.Client.Client.RemoteEndPoint;
			tunnelImpl = new TcpTunnelImpl (tcpTunnelClientManager, options);
			if ((mode & Mode.Sender) != 0) {
				// Port 0 lets the OS choose a free port; callers read the chosen port through
				// LocalEndPoint.
				listener = new TcpListener (IPAddress.Loopback, 0);
				listener.Start ();
				EventLog.LogDebug (this,
					"Listening",
					string.Format ("LocalEndPoint: {0}", listener.LocalEndpoint));
				messageThread = new Thread (MessageLoop) { IsBackground = true };
				messageThread.Start ();
			}
			// Started in every mode because all incoming tunnel traffic, both responses and
			// requests, is read here.
			responseThread = new Thread (ResponseLoop) { IsBackground = true };
			responseThread.Start ();
		}

		private void addConnection (int connectionId, TcpTunnelConnection connection)
		{
			openSenderConnections [connectionId] = connection;
			// Uses the explicit IDictionary Remove, which ConcurrentDictionary exposes only
			// through the interface.
			connection.OnClose += () => ((IDictionary<int, TcpTunnelConnection>) openSenderConnections).Remove (connectionId);
		}

		private void MessageLoop ()
		{
			try {			
				while (true) {				
					var tcpSocket = listener.AcceptTcpClient ();
					var connectionId = Interlocked.Increment (ref  nextConnectionId);
					var connection = new TcpTunnelConnection (
						new TcpTunnelChannel (connectionId, tunnelImpl, isResponder: false),
						new TcpChannel (tcpSocket));
					addConnection (connectionId, connection);
					// The connection is registered before Start, so a response that arrives at
					// once finds it in the map.
					connection.Start ();
				}
			} catch(Exception e) {
				EventLog.LogError (this,
					ErrorLevel.Medium,
					string.Empty,
					"MessageLoop", e, 
					string.Format ("Connection error. RemoteEndPoint: {0}", remoteEndPoint));
			} finally {
				Close ();
			}
		}

		/// <summary>
		/// Returns false only for data on an id that was never allocated, which stops ResponseLoop.
		/// Close messages for missing ids and data for old ids are dropped. Example: with
		/// nextConnectionId at 5, data for a missing id 3 logs "Old" and returns true; id 7 logs
		/// "Unknown" and returns false.
		/// </summary>
		private bool handleResponse (int channelId, MemoryStream response, bool isCloseConnection)
		{
			TcpTunnelConnection tcpTunnelConnection;		
			if (openSenderConnections.TryGetValue (channelId, out tcpTunnelConnection)) {			
				if (isCloseConnection)
					tcpTunnelConnection.Close ();
				else
					tcpTunnelConnection.PutTunnelInput (response);
				return true;
			} else {			
				if (!isCloseConnection) {
					if (channelId <= nextConnectionId) {					
						EventLog.LogError (this,
							ErrorLevel.Medium,
							string.Empty,
							"ResponseLoop", 
							string.Format ("Old connection id {0}, RemoteEndPoint: {1}", channelId, remoteEndPoint));
						return true;
					} else {					
						EventLog.LogError (this,
							ErrorLevel.Medium,
							string.Empty,
							"ResponseLoop", 
							string.Format ("Unknown connection id {0}, RemoteEndPoint: {1}", channelId, remoteEndPoint));
						return false;
					}				
				}
			}
			return true;
		}

		/// <summary>
		/// Called only from ResponseLoop. It opens or reuses the connection for the channel id to
		/// loopback:receiverPort, where a redirection message can replace the port.
		/// </summary>
		private void handleRequest (TcpTunnelImpl.Message message, int receiverPort)
		{
			int channelId = 0;
			MemoryStream content = null;
			var hostname = IPAddress.Loopback.ToString ();
			var isCloseConnection = false;
			var normalMessage = message as TcpTunnelImpl.NormalMessage;
			var portRedirectionMessage = message as TcpTunnelImpl.PortRedirectionMessage;
			if (normalMessage != null) {
				channelId = normalMessage.ChannelId;
				content = normalMessage.Content;
				isCloseConnection = normalMessage.IsCloseConnection;
			} else if (portRedirectionMessage != null) {				
				channelId = portRedirectionMessage.ChannelId;
				// A redirection carries no content, so it only opens the connection to the chosen
				// port.
				receiverPort = handlePortRedirection (portRedirectionMessage);
				EventLog.LogDebug (this,
					"Received port redirection request",
					string.Format ("channelId: {0}, Port: {1}, MachineId: {2}", 
						channelId,
						portRedirectionMessage.Port,
						portRedirectionMessage.MachineId));
			} else {			
				throw new ApplicationException (string.Format ("Unknown message type: {0}", message.GetType ()));
			}
			var newConnection = false;
			// newConnection is set only when the factory runs, so Start is called once for each
			// new channel.
			var connection = openReceiverConnections.GetOrAdd (channelId, cid => {	
					var conn = new TcpTunnelConnection (
						new TcpTunnelChannel (cid, tunnelImpl, isResponder: true),
						new TcpChannel (hostname, receiverPort));
					conn.OnClose += () => ((IDictionary<int, TcpTunnelConnection>) openReceiverConnections).Remove (cid);
					newConnection = true;
					return conn;
				});
			// A close for an unseen channel still creates a connection through the factory above,
			// and then closes it without starting it.
			if (isCloseConnection) {
				connection.Close ();
				return;
			}
			if (newConnection)
				connection.Start ();
			if (content != null)
				connection.PutTunnelInput (content);
		}

		private void ResponseLoop ()
		{
			try {
				while (true) {				
					var message = tunnelImpl.ReadBinaryMessage ();
					// An empty message means the tunnel delivered nothing more; breaking out lets
					// finally close everything.
					if (message.IsEmpty) {					
						EventLog.LogDebug (this,
							"ResponseLoop",
							string.Format ("No response received. RemoteEndPoint: {0}", 
                                remoteEndPoint));
						break;
					}
					var outgoingResponse = message as TcpTunnelImpl.NormalMessage;
					// A message is a response if it is a NormalMessage flagged IsResponse; under
					// protocol version 0 in pure sender mode, every message is treated as a
					// response.
					var isOutgoingResponse = outgoingResponse != null && outgoingResponse.IsResponse ||
						tunnelImpl.ProtocolVersion < 1 && mode == Mode.Sender;
					if (isOutgoingResponse) {
						if (!handleResponse (outgoingResponse.ChannelId, outgoingResponse.Content, outgoingResponse.IsCloseConnection))
							break;
					} else {					
						// receiverPort has a value only in the receiver modes, so in pure sender
						// mode requests are dropped.
						foreach (var p in receiverPort) {
							handleRequest (message, p);
						}
					}
				}
			} catch(Exception e) {	
				EventLog.LogError (this,
					ErrorLevel.Medium,
					string.Empty,
					"ResponseLoop", e, 
					string.Format ("Connection error.  RemoteEndPoint: {0}", remoteEndPoint));
			} finally {			
				Close ();
			}
		}

		public event Action OnClose;

		/// <summary>
		/// Set to 1 by the first Close or Dispose through Interlocked.Exchange, so cleanup runs
		/// once.
		/// </summary>
		int closing = 0;


		private void Close ()
		{
			// Both loops call this from finally; only the first caller cleans up and raises
			// OnClose.
			if (Interlocked.Exchange (ref closing, 1) == 0) {			
				Cleanup ();
				if (OnClose != null)
					OnClose ();
			}
		}

		private void Cleanup ()
		{
			if (listener != null)
				listener.Stop ();
			// ToArray takes a snapshot, because each Close removes its own entry during the loop.
			foreach (var connection in openSenderConnections.Values.ToArray ())
				connection.Close ();
			foreach (var connection in openReceiverConnections.Values.ToArray ())
				connection.Close ();
			tunnelImpl.Dispose ();
			tcpTunnelClientManager.Client.Close ();
			// The calling loop thread is not aborted; it ends by itself after its finally block.
			if (messageThread != null && Thread.CurrentThread != messageThread)
				messageThread.Abort ();
			if (responseThread != null && Thread.CurrentThread != responseThread)
				responseThread.Abort ();
		}

		/// <summary>
		/// Runs the same cleanup but does not raise OnClose; after it, the loops' Close calls do
		/// nothing.
		/// </summary>
		public void Dispose ()
		{
			if (Interlocked.Exchange (ref closing, 1) == 0) {			
				Cleanup ();
			}
		}

		public int StartPortRedirection (int port, string machineId, TcpChannel channel)
		{
			// Shares the counter with accepted connections, so ids stay unique across both
			// sources.
			var connectionId = Interlocked.Increment (ref nextConnectionId);
			var connection = new TcpTunnelConnection (
				new TcpTunnelChannel (connectionId, tunnelImpl, isResponder: false), channel);
			addConnection (connectionId, connection);
            // Written before Start: the first message for a channel decides the receiver's target
            // port, and data sent first would open the connection to the default port.
            tunnelImpl.WritePortRedirection (connectionId, port, machineId);
			connection.Start ();
			return connectionId;
		}

		public void Wait ()
		{
			// Blocks until the response thread ends, through an empty read, an unknown id or an
			// exception.
			responseThread.Join ();
		}

		public bool HasReceiverEndPoint (IPEndPoint endpoint)
		{
			return openReceiverConnections.Values.Any (connection => connection.HasEndPoint (endpoint));
		}
	}
}
