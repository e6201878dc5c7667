using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Security;
using WelmeVio.Data.Compression;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Utils.Security.Ssl;
using WelmeVio.Data.Compression.Formats;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// Represents a data channel that is used for data transfers.
    /// </summary>
    internal abstract class FtpDataChannel
    {
        // Object declarations
        private FtpCommandChannel m_commandChannel;
        /// <summary>
        /// Not checked for null. PassiveFtpDataChannel skips binding when it is null.
        /// </summary>
        private IPEndPoint m_localAddress;

        /// <summary>
        /// Connects to the FTP server's data connection.
        /// </summary>
        /// <param name="callback">The callback to invoke when the connection is established.</param>
        /// <param name="state">The user-defined state object.</param>
        /// <returns>IAsyncResult object.</returns>
        /// <exception cref="FtpIOException">If an error occurred while connecting to the FTP server.</exception>
        public abstract IAsyncResult BeginConnect(AsyncCallback callback, object state);

        /// <summary>
        /// Ends an asynchronous connect call and retrieves an FTP stream.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult object returned by a call to BeginConnect.</param>
        /// <returns>The stream of the data connection.</returns>
        /// <exception cref="FtpIOException">If an I/O error occurred while accepting the data connection.</exception>
        public abstract Stream EndConnect(IAsyncResult asyncResult);

        /// <summary>
        /// Cancels an asynchronous accept on the data channel.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult object returned by a call to BeginAccept.</param>
        public abstract void CancelConnection(IAsyncResult asyncResult);

        /// <summary>
        /// Initializes the FtpDataChannel object.
        /// </summary>
        /// <param name="commandChannel">The FtpCommandChannel object this channel was created from.</param>
        /// <param name="localAddress">The local IP address of the command channel.</param>
        public FtpDataChannel(FtpCommandChannel commandChannel, IPEndPoint localAddress)
        {
            // Check parameters
            if (commandChannel == null)
                throw new ArgumentNullException("commandChannel");

            // Initialize this object
            m_commandChannel = commandChannel;
            // Stores only the requested endpoint. A subclass may report a different one through
            // LocalAddress.
            m_localAddress = localAddress;
        }

        /// <summary>
        /// Gets the command channel this data channel is derived from.
        /// </summary>
        public FtpCommandChannel CommandChannel
        {
            get { return m_commandChannel; }
        }

        /// <summary>
        /// Gets the local address where the server needs to connect.
        /// </summary>
        public virtual IPEndPoint LocalAddress
        {
            // Virtual so the port channel can report the listener's bound endpoint, which differs
            // when port zero was requested.
            get { return m_localAddress; }
        }
    }
}
