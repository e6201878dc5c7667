using WelmeVio.Data.Utils.Exceptions;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// Provides core FTP support to build FTP clients.
    /// </summary>
    internal class FtpEngine
    {
        // Declarations
        private FtpTracing m_tracing = new FtpTracing(null);
        /// <summary>
        /// UTF-8 by default. The setter rejects null.
        /// </summary>
        private Encoding m_encoding = Encoding.UTF8;
        /// <summary>
        /// Thirty seconds. FtpDataFormat.GetStream also uses this value as the send and receive
        /// timeout of data sockets.
        /// </summary>
        private TimeSpan m_defaultTimeout = new TimeSpan(0, 0, 30);
        /// <summary>
        /// Serializes the timeout and keep-alive setters. The getters read without taking it.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// Starts at zero. The setter rejects negative values.
        /// </summary>
        private TimeSpan m_keepAliveInterval = new TimeSpan(0);
        /// <summary>
        /// No validation is done, and null is accepted.
        /// </summary>
        private IPEndPoint m_localAddress;
        private IPEndPoint m_localDataAddress;

        /// <summary>
        /// Create a new instance of FTP engine object.
        /// </summary>
        public FtpEngine()
        {
        }

        /// <summary>
        /// Gets or sets the default timeout period for FTP operations.
        /// </summary>
        public TimeSpan DefaultTimeout
        {
            get { return m_defaultTimeout; }
            set
            {
                // Zero passes this check; only negative spans throw.
                if (value.TotalSeconds < 0)
                    ThrowException.ThrowArgumentOutOfRangeException("DefaultTimeout", value, "The DefaultTimeout cannot be less than zero.");
                lock (m_lock)
                {
                    m_defaultTimeout = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the interval that the server should send a No-Op command to
        /// keep the connection open.
        /// </summary>
        public TimeSpan KeepAliveInterval
        {
            get { return m_keepAliveInterval; }
            set
            {
                if (value.TotalSeconds < 0)
                    ThrowException.ThrowArgumentOutOfRangeException("KeepAliveInterval", value, "The KeepAliveInterval cannot be less than zero.");
                lock (m_lock)
                {
                    m_keepAliveInterval = value;
                }
            }
        }

        /// <summary>
        /// Gets the local IP address to use for FTP connections.
        /// </summary>
        public IPEndPoint LocalAddress
        {
            get { return m_localAddress; }
            set { m_localAddress = value; }
        }

        /// <summary>
        /// Gets the local IP address to use for FTP data connections.
        /// </summary>
        public IPEndPoint LocalDataAddress
        {
            get { return m_localDataAddress; }
            set { m_localDataAddress = value; }
        }

        /// <summary>
        /// Gets the object that holds tracing information.
        /// </summary>
        public FtpTracing Tracing
        {
            // The writer is null by default, so nothing is traced until Tracing.Writer is set.
            get { return m_tracing; }
        }

        /// <summary>
        /// Gets or sets the encoding to use when encoding and decoding messages to and from the server.
        /// Please note that the default value is UTF8 and there is rarely ever a reason
        /// to change this value.
        /// </summary>
        public Encoding Encoding
        {
            get { return m_encoding; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Encoding");
                m_encoding = value;
            }
        }

        /// <summary>
        /// Creates a new instance of an FTP command channel.
        /// </summary>
        /// <returns>The newly created FtpCommandChannel object.</returns>
        public FtpCommandChannel CreateCommandChannel()
        {
            // Each call creates a new channel bound to this engine.
            return new FtpCommandChannel(this);
        }

        #region Static fields

        private static byte[] m_replySyntaxValidation = new byte[] { 155, 149, 121, 77, 43, 238, 75, 139, 69, 12, 14, 8, 253, 138, 156, 122, 10, 94, 234, 122, 141, 94, 62, 11, 49, 185, 180, 147, 71, 77, 42, 231, 118, 138, 44, 38, 63, 59, 186, 189, 146, 125, 63, 35, 159, 118, 138, 44, 63, 63, 61, 137, 207, 156, 120, 77, 42, 231, 74, 255, 100, 10, 59, 8, 185, 207, 203, 106, 29, 94, 225, 78, 128, 107, 58, 12, 12, 184, 136, 211, 62, 22, 42, 159, 118, 138, 44, 106, 13, 63, 150, 189, 150, 71, 53, 42, 159, 53, 186, 23, 79, 78, 127, 205, 250, 237, 1, 77, 22, 218, 74, 184, 104, 79, 41, 62, 187, 187, 132, 125, 63, 25, 159, 86, 129, 105, 113, 124 };

        #endregion
    }
}
