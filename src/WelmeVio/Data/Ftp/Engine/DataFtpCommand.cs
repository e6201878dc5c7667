/*
 * Abstract base for commands that need a data channel. It stores the local endpoint to bind that
 * channel to, and each subclass supplies the channel through DataChannel. The endpoint can be
 * replaced through LocalAddress after construction.
 */
using System.Net;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command that requires a data channel to be processed.
	/// </summary>
	internal abstract class DataFtpCommand : FtpCommand
	{
		#region Fields
		/// <summary>
		/// The local IP endpoint to bind to the data channel once connecting to remote server.
		/// </summary>
		private IPEndPoint m_localAddress;
		#endregion

		/// <summary>
		/// Gets a data channel that can be used to send this command.
		/// </summary>
		public abstract FtpDataChannel DataChannel { get; }

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the DataFtpCommand class with the given IP endpoint address as the local (client-side) IP endpoint.
		/// </summary>
		/// <param name="localAddress">The IP endpoint to bind to the data channel once connecting.</param>
		protected DataFtpCommand(IPEndPoint localAddress)
		{
			// There is no null check, so a null endpoint is stored as it is.
			m_localAddress = localAddress;
		}

		/// <summary>
		/// Initializes a copy of an existing DataFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected DataFtpCommand(DataFtpCommand template) : base(template)
		{
			// The copy refers to the same IPEndPoint object as the template.
			m_localAddress = template.m_localAddress;
		}
		#endregion

		/// <summary>
		/// Gets or sets the local IP endpoint to bind to the data channel once connecting.
		/// </summary>
		public IPEndPoint LocalAddress
		{
			get
			{
				return m_localAddress;
			}
			set
			{
				// The setter does not check its value; null is accepted here as well.
				m_localAddress = value;
			}
		}
	}
}
