/*
 * Connects to a command invoker over .NET Remoting TCP using a stored server and port, and uses
 * the base class connection when these are unusable.
 */
using System;
using System.Runtime.Remoting;
using System.Net;

namespace WelmeVio.Commands.Remoting
{
	[Serializable]
	public class TcpConnectionSpecification : ActivatorInstanceConnectionSpecification
	{
		public string Server
		{
			get
			{
				return server;
			}
		}

		public int Port
		{
			get
			{
				return port;
			}
		}

		public TcpConnectionSpecification(string server, int port)
		{
			this.server = server;
			this.port = port;
		}

		public override IRemotableCommandInvoker CreateRemoteInstance(Type type, string serviceUri)
		{
			// A null server or a port of zero or less hands creation to the base class.
			if (server == null || port <= 0)
			{
				return base.CreateRemoteInstance(type, serviceUri);
			}

			if (server.Trim().Length == 0)
			{
				// This overwrites the field, so later calls also use loopback.
				server = IPAddress.Loopback.ToString();
			}

			string remoteUrl = string.Format(ssRemoteUrlFormatString, server, port, serviceUri);
			return (IRemotableCommandInvoker)RemotingServices.Connect(type, remoteUrl);
		}
		public static string ssRemoteUrlFormatString = "tcp://{0}:{1}/{2}";
		private string server;
		private int port;
	}
}
