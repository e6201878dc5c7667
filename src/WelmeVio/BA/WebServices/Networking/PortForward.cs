/*
 * Forwards one TCP connection. Start blocks until a client connects to the listening port on any
 * IPv4 interface. It then connects to the target host and port and copies bytes both ways on two
 * threads, returning once both have ended. Reader and Writer share inSock and outSock. Whichever
 * direction finishes first closes both sockets, which ends the other thread's blocking Receive.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace WelmeVio.BA.WebServices.Networking
{
	public class PortForward
	{
		private int listeningPort;

		private int forwardingPort;

		private string target;

		private Socket inSock;

		private Socket outSock;

		/// <summary>
		/// Each direction has its own 64 KiB buffer. A Receive returns at most this many bytes, and
		/// exactly that count is sent on.
		/// </summary>
		private const int BufferLength = 65536;

		public PortForward(int listeningPort, string targetMarchine, int forwardingPort)
		{
			this.listeningPort = listeningPort;
			this.target = targetMarchine;
			this.forwardingPort = forwardingPort;
		}

		public void Start()
		{
			Socket acceptingSoc = new Socket(AddressFamily.InterNetwork,
			                                 SocketType.Stream,
			                                 ProtocolType.Tcp);

			IPEndPoint acceptingEndPoint = new IPEndPoint(IPAddress.Any, this.listeningPort);
			acceptingSoc.Bind(acceptingEndPoint);
			// Backlog of 5, but Accept is called only once, so only the first connection is
			// served.
			acceptingSoc.Listen(5);

			Socket incoming;
			Thread reader = null;
			incoming = acceptingSoc.Accept();

			Socket outgoing = this.ConnectSocket(this.target, this.forwardingPort);
			this.inSock = incoming;
			this.outSock = outgoing;

			reader = new Thread (new ThreadStart (Reader));
			Thread writer = new Thread (new ThreadStart (Writer));

			reader.Start();
			writer.Start();

			// Joining both threads makes Start block until both directions have ended; only then
			// is the listener closed.
			reader.Join();
			writer.Join();
			acceptingSoc.Close();
		}

		private void Reader()
		{
			byte[] buffer = new byte[BufferLength];

			try
			{
				int readBytes;
				// A Receive that returns 0 means the peer closed its side. An exception, including
				// one caused by the other thread closing a socket, is printed and ends the loop.
				while ((readBytes = this.inSock.Receive(buffer, BufferLength, SocketFlags.None)) > 0)
				{
					outSock.Send(buffer,readBytes, SocketFlags.None);
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			if(inSock != null)
			{
				this.inSock.Close();
			}
			if(outSock != null)
			{
				outSock.Close();
			}
		}

		private void Writer()
		{
			byte[] buffer = new byte[BufferLength];

			try
			{
				int readBytes;
				while ((readBytes = outSock.Receive(buffer ,BufferLength,SocketFlags.None)) > 0)
				{
					this.inSock.Send(buffer,readBytes ,SocketFlags.None);
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			if(inSock != null)
			{
				this.inSock.Close();
			}
			if(outSock != null)
			{
				outSock.Close();
			}
		}

		/// <summary>
		/// Resolves the server through DNS and tries each address in order, returning the first
		/// socket that connects, set to blocking. Returns null when no address connects.
		/// </summary>
		private Socket ConnectSocket(string server, int port)
		{
			Socket connectedSocket = null;
			IPHostEntry hostEntry = Dns.GetHostEntry(server);

			foreach (IPAddress address in hostEntry.AddressList)
			{
				IPEndPoint ipe = new IPEndPoint(address, port);
				Socket tempSocket = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

				try
				{
					tempSocket.Connect(ipe);
				}
				catch
				{
					// simply just want to blatently ignore
					continue;
				}

				if(tempSocket.Connected)
				{
					tempSocket.Blocking = true;
					connectedSocket = tempSocket;
					break;
				}
				else
				{
					continue;
				}
			}

			return connectedSocket;
		}
	}
}
