using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WelmeVio.Tests
{
	/// <summary>
	/// A server program a test starts on 127.0.0.1 (moto, pyftpdlib, smtpd): started with its
	/// output read, waited for until its port accepts a connection, and stopped with the test.
	/// </summary>
	internal sealed class LocalServerProcess : IDisposable
	{
		private readonly Process m_process;

		public LocalServerProcess(ProcessStartInfo start, int port, string name, int attempts, DataReceivedEventHandler output = null)
		{
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			start.RedirectStandardOutput = true;
			m_process = Process.Start(start);
			m_process.OutputDataReceived += output ?? ((s, e) => { });
			m_process.ErrorDataReceived += (s, e) => { };
			m_process.BeginOutputReadLine();
			m_process.BeginErrorReadLine();

			for (int i = 0; i < attempts; i++)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new InvalidOperationException(name + " did not start.");
		}

		/// <summary>
		/// A port nothing listens on now.
		/// </summary>
		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose()
		{
			if (!m_process.HasExited)
				m_process.Kill();
			m_process.WaitForExit(5000);
			m_process.Dispose();
		}
	}
}
