/*
 * Sends and receives SSDP text datagrams over UDP using two sockets. The first is bound to a fixed
 * local port and handles unicast sends, multicast sends and unicast receives. The second is bound
 * to the multicast port, joins the group and listens. All state is static, so every instance,
 * including Instance, shares the same sockets, flag and receiver. Start stores the receiver, opens
 * the sockets, sets running and arms one asynchronous receive per socket; each callback passes the
 * ASCII-decoded message to the receiver and re-arms while running is true, until Stop clears the
 * flag and closes both sockets.
 */
namespace WelmeVio.BA.WebServices.SSDP {
	using System;
	using System.Text;
	using System.Net;
	using System.Net.Sockets;
	using WelmeVio.Logging;

	public class SimpleSSDPClient {
		private static bool running;
		private static string multicastIP;
		private static int multicastPort;
		private static int unicastPort;

		private static UdpClient udpMulticastClient = null;
		private static UdpClient udpUnicastClient = null;

		private static MessageReceiverDelegate msgReceiver = null;

		private static readonly SimpleSSDPClient instance = new SimpleSSDPClient();

		/// <summary>The one client the program's SSDP users share.</summary>
		public static SimpleSSDPClient Instance {
			get { return instance; }
		}

		/// <summary>
		/// Because these fields are static, each new instance rewrites the settings for all
		/// instances and clears the running flag.
		/// </summary>
		public SimpleSSDPClient() {
			multicastIP = "239.255.255.250";
			multicastPort = 1900;
			unicastPort = 57377;
			running = false;
		}

		public static void MulticastReceiveCallback(IAsyncResult ar) {
			try {
				UdpClient u = ((UdpState)(ar.AsyncState)).u;
				IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

				if (u.Client != null) {
					Byte[] buffer = u.EndReceive(ar, ref e);
					string msg = Encoding.ASCII.GetString(buffer);
					msgReceiver(DateTime.Now, e.ToString(), ((UdpState)(ar.AsyncState)).e.ToString(), msg);
				}

				// Only one receive is pending per socket, so the next one is armed here after the
				// current datagram is handled.
				if (running) {
					MulticastSetBeginReceive();
				}
			} catch (ObjectDisposedException) {
				// do nothing here, this is normal shutdown condition
			} catch (Exception e) {
				// Other failures, including an exception thrown by the receiver, are logged and
				// the receive is re-armed so listening continues.
				EventLog.AlternateLog("SSDP.ERROR.MulticastRecivedCallback", e.Message + e.StackTrace);
				try {
					if (running) {
						MulticastSetBeginReceive();
					}
				} catch (Exception ex) {
					EventLog.AlternateLog("SSDP.ERROR.MulticastRecivedCallback", ex.Message + ex.StackTrace);
				}
			}
		}

		public static void MulticastSetBeginReceive() {
			IPAddress ipaddress = IPAddress.Parse(multicastIP);
			IPEndPoint endPoint = new IPEndPoint(ipaddress, multicastPort);
			UdpState s = new UdpState();
			s.e = endPoint;
			// The socket is normally built by Start; creating it here only covers a call made
			// without one.
			if (udpMulticastClient == null) {
				udpMulticastClient = new UdpClient( multicastPort );
			}
			s.u = udpMulticastClient;
			udpMulticastClient.BeginReceive(
				new AsyncCallback( MulticastReceiveCallback ), s
			);
		}

		public static void UnicastReceiveCallback(IAsyncResult ar) {
			try {
				UdpClient u = ((UdpState)(ar.AsyncState)).u;
				IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

				if (u.Client != null) {
					Byte[] buffer = u.EndReceive(ar, ref e);
					string msg = Encoding.ASCII.GetString(buffer);
					msgReceiver(DateTime.Now, e.ToString(), ((UdpState)(ar.AsyncState)).e.ToString(), msg);
				}

				if (running) {
					UnicastSetBeginReceive();
				}
			} catch (ObjectDisposedException) {
				// do nothing here, this is normal shutdown condition
			} catch (Exception e) {
				EventLog.AlternateLog("SSDP.ERRROR.UnicastReceiveCallback", e.Message + e.StackTrace);
				try {
					if (running) {
						UnicastSetBeginReceive();
					}
				} catch (Exception ex) {
					EventLog.AlternateLog("SSDP.ERRROR.UnicastReceiveCallback", ex.Message + ex.StackTrace);
				}
			}
		}

		public static void UnicastSetBeginReceive() {
			IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, unicastPort); ;
			UdpState s = new UdpState();
			s.e = endPoint;
			if (udpUnicastClient == null) {
				udpUnicastClient = new UdpClient(unicastPort);
			}
			s.u = udpUnicastClient;
			udpUnicastClient.BeginReceive(
				new AsyncCallback(UnicastReceiveCallback), s
			);
		}

		#region Public Methods

		public void Broadcast(string message) {
			try {
				if (udpUnicastClient == null) {
					udpUnicastClient = new UdpClient(unicastPort);
				}
				EventLog.AlternateLog("SSDP", String.Format("Broadcasting: {0}", message));
				Byte[] sendBytes = Encoding.ASCII.GetBytes(message);
				IPAddress ipaddress = IPAddress.Parse(multicastIP);
				IPEndPoint endPoint = new IPEndPoint(ipaddress, multicastPort);
				// The multicast message leaves from the unicast socket, so replies sent back to
				// the sender arrive on port 57377 and reach UnicastReceiveCallback.
				udpUnicastClient.Send(sendBytes, sendBytes.Length, endPoint);
			} catch (Exception e) {
				EventLog.AlternateLog("SSDP.ERROR.Broadcast", e.Message + e.StackTrace);
			}
		}

		public void SendTo(string toIP, string message) {
			try {
				if (udpUnicastClient == null) {
					udpUnicastClient = new UdpClient(unicastPort);
				}
				EventLog.AlternateLog("SSDP", String.Format("Send to {0}: {1}", toIP, message));
				Byte[] sendBytes = Encoding.ASCII.GetBytes(message);
				int portIndex = toIP.IndexOf(':');
				if (portIndex > 0) {
					toIP = toIP.Substring(0, portIndex);
				}
				IPAddress ipaddress = IPAddress.Parse(toIP);
				IPEndPoint endPoint = new IPEndPoint(ipaddress, unicastPort);
				udpUnicastClient.Send(sendBytes, sendBytes.Length, endPoint);
			} catch (Exception e) {
				EventLog.AlternateLog("SSDP.ERROR.SendTo", e.Message + e.StackTrace);
			}
		}

		public bool Start(MessageReceiverDelegate receiver) {
			try {
				msgReceiver = receiver;

				// Set up the unicast and multicast clients
				if (udpUnicastClient == null || udpUnicastClient.Client == null) {
					udpUnicastClient = new UdpClient(unicastPort);
				}
				udpMulticastClient = new UdpClient(multicastPort);
				IPAddress ipaddress = IPAddress.Parse(multicastIP);
				udpMulticastClient.JoinMulticastGroup(ipaddress);

				// Set before arming so the callbacks re-arm after the first datagram.
				running = true;

				// Start receiving
				UnicastSetBeginReceive();
				MulticastSetBeginReceive();
			} catch (Exception e) {
				EventLog.AlternateLog("SSDP.ERROR.Start", e.Message + e.StackTrace);
				return false;
			}
			return true;
		}

		public void Stop() {
			// Cleared before closing so callbacks completing during Close do not re-arm.
			running = false;
			if (udpMulticastClient != null) {
				udpMulticastClient.Close();
			}
			if (udpUnicastClient != null) {
				udpUnicastClient.Close();
			}
		}

		public bool IsRunning {
			get { return running; }
		}
		#endregion
	}

	/// <summary>
	/// Carries the socket and endpoint from BeginReceive to its callback.
	/// </summary>
	public class UdpState {
		public UdpClient u;
		public IPEndPoint e;
	}

	public delegate void MessageReceiverDelegate(DateTime dtReceived, string from, string to, string message);
}
