/*
 * Keeps one TCP connection, optionally wrapped in TLS, to the host and port of an ITunnelInfo. It
 * counts consecutive unresponsive reports so the connection is rebuilt after ten. Callers report
 * each failure with RemoteEndIsUnresponsive and each success with RemoteEndIsReconnected.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.IO;

using WelmeVio.Logging;

namespace WelmeVio.WebServices
{
	public class TcpClientManager : IDisposable
	{
		private const int MaxFailureCount = 10;

		private int FailureCount { get; set; }

		public Stream NetworkStream { get; set; }

		public TcpClient Client { get; set; }

		public ITunnelInfo TcpTunnelInfo { get; set; }

		public TcpClientManager( ITunnelInfo tunnelInfo )
		{
			this.TcpTunnelInfo = tunnelInfo;
			InitializeMembers();
		}

		/// <summary>
		/// Adopts an existing client and stream; with null tunnel info, a later reset keeps them
		/// and only zeroes the count.
		/// </summary>
		public TcpClientManager( TcpClient client, Stream stream, ITunnelInfo tunnelInfo )
		{
			FailureCount = 0;
			Client = client;
			NetworkStream = stream;
			TcpTunnelInfo = tunnelInfo;
		}

		private void InitializeMembers()
		{
			if ( TcpTunnelInfo == null )
			{
				if ( Client != null && NetworkStream != null )
				{
					EventLog.LogDebug( this, "InitializeMembers", "Unable to initialize TcpClientManager" );
					FailureCount = 0;
					return;
				}
				else
				{
					throw new Exception( "Unable to initialize TcpClientManager: TcpTunnelInfo is null and previous state is uninitialized" );
				}
			}

			// TcpClient connects in its constructor, so an unreachable host throws here.
			Client = new TcpClient( TcpTunnelInfo.Hostname, TcpTunnelInfo.Port );
			NetworkStream = Client.GetStream();
			if ( TcpTunnelInfo.UseHttps )
			{
				NetworkStream = GetSslStream();
			}
			FailureCount = 0;
		}

		private Stream GetSslStream()
		{
			// Accepts a certificate with no policy errors, or one whose thumbprint exactly equals
			// the configured ThumbprintToAllow string.
			var certificateValidation = new RemoteCertificateValidationCallback( ( sender, certificate, chain, sslPolicyErrors ) =>
			{
				if ( sslPolicyErrors == SslPolicyErrors.None )
				{
					return true;
				}

				var cert = certificate as X509Certificate2;
				if ( !string.IsNullOrEmpty( TcpTunnelInfo.ThumbprintToAllow )
					&& cert != null
					&& TcpTunnelInfo.ThumbprintToAllow == cert.Thumbprint )
				{
					return true;
				}

				return false;
			} );

			var sslStream = new SslStream( NetworkStream, false, certificateValidation );
			// Uses no client certificates, allows TLS 1.0 to 1.2 and skips the revocation check.
			sslStream.AuthenticateAsClient( TcpTunnelInfo.Hostname, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false );
			return sslStream;
		}

		public void RemoteEndIsUnresponsive()
		{
			// keep on trying until remote end comes back. Only recreate tcp stream for each failuter so that load on client program is not constant.
			var failureCount = FailureCount + 1;
			FailureCount = failureCount;
			// With MaxFailureCount 10, the tenth consecutive report rebuilds the connection and
			// InitializeMembers resets the count to 0. If the rebuild throws, the count stays at
			// 10 or more, the next report retries at once, and the debug line is skipped.
			if ( failureCount >= MaxFailureCount )
			{
				InitializeMembers();
				EventLog.LogDebug( this, "RemoteEndIsUnresponsive", string.Format( "Maximum number of consecutive attempts in contacting host {0} is reached. Resetting TCP Connection. Maximum number of attempts is {1}", TcpTunnelInfo.Hostname, MaxFailureCount ) );
			}
		}

		public void RemoteEndIsReconnected()
		{
			FailureCount = 0;
		}

		public void Dispose()
		{
			try
			{
				if ( Client != null )
				{
					Client.Close();
				}
			} catch { }
		}
	}
}
