using System;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
    /// <summary>
    /// Holds the settings shared by the command channels it creates.
    /// </summary>
    internal class FtpEngine
    {

        //---------------------------------------------------------------------
        /// <summary>
        /// Creates an FTP Command Channel that can be used to perform all
        /// FTP operations.
        /// </summary>
        //---------------------------------------------------------------------
        public FtpCommandChannel CreateCommandChannel()
        {
            return new FtpCommandChannel(this);
        }

        #region Properties
        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the default timeout of the engine's operations.
        /// </summary>
        //---------------------------------------------------------------------
        public System.TimeSpan DefaultTimeout
        {
            get { return m_defaultTimeout; }
            set
            {
                // Zero is allowed and negative values are rejected. The default is 30 seconds.
                if (value.TotalSeconds < 0)
                    ThrowException.ThrowArgumentOutOfRangeException("DefaultTimeout", value, "The DefaultTimeout cannot be less than zero.");

                lock (m_lock)
                {
                    m_defaultTimeout = value;
                }
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Sets the keep-alive interval. Anything less than this and no NOOP 
        /// requests are Sets to zero to disable this feature.
        /// </summary>
        //---------------------------------------------------------------------
        public System.TimeSpan KeepAliveInterval
        {
            get { return m_keepAliveInterval; }
            set
            {
                // Zero disables keep-alive, and the default is zero, so NOOP keep-alives are off
                // unless this is set.
                if (value.TotalSeconds < 0)
                    ThrowException.ThrowArgumentOutOfRangeException("KeepAliveInterval", value, "The KeepAliveInterval cannot be less than zero.");

                lock (m_lock)
                {
                    m_keepAliveInterval = value;
                }
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Sets the local Host per the socket.
        /// </summary>
        //---------------------------------------------------------------------
        public System.Net.IPEndPoint LocalAddress
        {
            get { return m_localAddress; }
            // May be null.
            set { m_localAddress = value; }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Sets the local Host for data connections per the socket.
        /// </summary>
        //---------------------------------------------------------------------
        public System.Net.IPEndPoint LocalDataAddress
        {
            get { return m_localDataAddress; }
            set { m_localDataAddress = value; }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Provides tracing.
        /// </summary>
        //---------------------------------------------------------------------
        public FtpTracing Tracing
        {
            get { return m_tracing; }
        }
        #endregion

        //---------------------------------------------------------------------
        /// <summary>
        /// thsi is the encoding used to encode the strings sent to the server.
        /// by default this is set to UTF-8.
        /// </summary>
        //---------------------------------------------------------------------
        public System.Text.Encoding Encoding
        {
            get { return m_encoding; }
            set
            {
                // Null is rejected, so Encoding is never null. The default is UTF-8.
                if (value == null)
                    throw new ArgumentNullException("Encoding");

                m_encoding = value;
            }
        }

        #region Variables
        private System.Net.IPEndPoint m_localAddress;
        private System.Net.IPEndPoint m_localDataAddress;

        private System.TimeSpan m_defaultTimeout = new System.TimeSpan(0, 0, 30);

        /// <summary>
        /// Created with a null writer, so nothing is traced until Tracing.Writer is set.
        /// </summary>
        private FtpTracing m_tracing = new FtpTracing(null);
        private System.Text.Encoding m_encoding = System.Text.Encoding.UTF8;
        private System.TimeSpan m_keepAliveInterval = new TimeSpan(0, 0, 0);

        /// <summary>
        /// Used for lock and/or sync object.
        /// </summary>
        private object m_lock = new object();
        #endregion
    }
}
