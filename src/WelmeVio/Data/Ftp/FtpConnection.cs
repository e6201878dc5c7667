using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

using WelmeVio.Data.FileSystem;

using ThrowException = WelmeVio.Data.Utils.Exceptions.ThrowException;

namespace WelmeVio.Data.Ftp
{
    /// <summary>
    /// Helper class used for creating connections to FTP servers.
    /// </summary>
    public sealed class FtpConnection : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Lifetime of a cached folder listing: 0 hours, 5 minutes, 0 seconds.
        /// </summary>
        private static readonly TimeSpan DefaultItemInfoDuration = new TimeSpan( 0, 5, 0 );
        private IPEndPoint m_localAddress;
        private IPEndPoint m_localDataAddress;
        private bool m_preAllocateStorage;
        private TextWriter m_traceWriter;
        private int m_keepAliveInterval;
        private bool m_disposed;
        private IPEndPoint m_serverAddress;
        private string m_hostName;
        private string m_userName;
        private string m_password;
        private TransferMode m_transferMode;
        private ISynchronizeInvoke m_synchronizingObject;
        /// <summary>
        /// Passive transfers are the default until PassiveTransfer is changed.
        /// </summary>
        private bool m_passiveTransfer = true;
        private FtpListingParserList m_listingParsers = new FtpListingParserList();
        private bool m_sendTypeCommand = true;
        private char m_serverFolderSeparator = '/';
        /// <summary>
        /// Timeout is in seconds.
        /// </summary>
        private int m_timeout = 30;
        private RepresentationType m_defaultRepresentationType = RepresentationType.Binary;
        private Encoding m_encoding = Encoding.UTF8;
        private object m_lock = new object();
        private ArrayList m_connections = new ArrayList();
        private Hashtable m_folderInfos = new Hashtable();
        /// <summary>
        /// Replaced by the endpoint's port after a client connects through an IPEndPoint.
        /// </summary>
        private int m_port = 21;
        private bool m_sendTelnetInterruptSignal = true;
        private AuthenticationMethod m_authenticationMethod;
        private VerificationFlags m_verificationFlags;
        private Certificate m_clientCertificate;
        private DataChannelProtection m_dataChannelProtection = DataChannelProtection.Private;
        private bool m_implicitSsl;
        private ProxyClient m_proxy;

        #endregion

        #region Construction and destruction
        /// <summary>
        /// Construct an FtpConnection instance, for the host, username and password given.
        /// </summary>
        public FtpConnection( string hostName, int port, string userName, string password )
        {
            if ( hostName == null )
            {
                throw new ArgumentNullException( "hostName" );
            }
            if ( hostName.Length == 0 )
            {
                throw new ArgumentException( "The hostName cannot be empty.", "hostName" );
            }
            // Ports 0 through 65535 are accepted. A port of 0 means no explicit port is given at
            // connect time, with 990 used for implicit TLS/SSL.
            if ( port < 0 || port > 65535 )
            {
                ThrowException.ThrowArgumentOutOfRangeException( "port", port, "The port is out of range." );
            }
            if ( userName == null )
            {
                throw new ArgumentNullException( "userName" );
            }
            // A null password is rejected, but an empty one is accepted.
            if ( password == null )
            {
                throw new ArgumentNullException( "password" );
            }

            m_hostName = hostName;
            m_port = port;
            m_userName = userName;
            m_password = password;

            InitParsers();
        }
        /// <summary>
        /// Construct an FtpConnection instance, for the host, username and password given.
        /// </summary>
        public FtpConnection( string hostName, string userName, string password ) :
            this( hostName, 21, userName, password )
        {
        }
        /// <summary>
        /// Construct an FtpConnection instance, for the host given.
        /// </summary>
        public FtpConnection( string hostName, int port )
        {
            if ( hostName == null )
            {
                throw new ArgumentNullException( "hostName" );
            }
            if ( hostName.Length == 0 )
            {
                throw new ArgumentException( "The hostName cannot be empty.", "hostName" );
            }
            if ( port < 0 || port > 65535 )
            {
                ThrowException.ThrowArgumentOutOfRangeException( "port", port, "The port is out of range." );
            }
            m_hostName = hostName;
            m_port = port;

            InitParsers();
        }
        /// <summary>
        /// Construct an FtpConnection instance, for the host given.
        /// </summary>
        public FtpConnection( string hostName )
            : this( hostName, 21 )
        {
        }
        /// <summary>
        /// Construct an FtpConnection instance, for the server address and username and password given.
        /// </summary>
        public FtpConnection( System.Net.IPEndPoint serverAddress, string userName, string password )
        {
            if ( serverAddress == null )
            {
                throw new ArgumentNullException( "serverAddress" );
            }
            if ( userName == null )
            {
                throw new ArgumentNullException( "userName" );
            }
            if ( password == null )
            {
                throw new ArgumentNullException( "password" );
            }
            m_serverAddress = serverAddress;
            m_userName = userName;
            m_password = password;

            InitParsers();
        }
        /// <summary>
        /// Construct an FtpConnection instance, for the server address given.
        /// </summary>
        public FtpConnection( System.Net.IPEndPoint serverAddress )
        {
            if ( serverAddress == null )
            {
                throw new ArgumentNullException( "serverAddress" );
            }
            m_serverAddress = serverAddress;

            InitParsers();
        }

        /// <summary>
        /// Construct an FtpConnection instance, for the host, username and password given + TLS/SSL Security.
        /// </summary>
        public FtpConnection( string hostName, int port, string userName, string password,
            AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate,
            DataChannelProtection dataChannelProtection, bool implicitAuthentication )
            : this( hostName, port, userName, password )
        {
            if ( !Enum.IsDefined( typeof( AuthenticationMethod ), authenticationMethod ) )
            {
                throw new ArgumentException( "Unknown authentication method.", "authenticationMethod" );
            }
            // Data channel protection is validated only for secure methods, because only the
            // authentication path uses it.
            if ( authenticationMethod != AuthenticationMethod.Clear )
            {
                if ( !Enum.IsDefined( typeof( DataChannelProtection ), dataChannelProtection ) )
                {
                    throw new ArgumentException( "Unknown data channel protection.", "dataChannelProtection" );
                }
            }

            m_authenticationMethod = authenticationMethod;
            m_verificationFlags = verificationFlags;
            m_clientCertificate = clientCertificate;
            m_dataChannelProtection = dataChannelProtection;
            m_implicitSsl = implicitAuthentication;
        }
        /// <summary>
        /// Construct an FtpConnection instance, for the host given + TLS/SSL Security.
        /// </summary>
        public FtpConnection( string hostName, int port,
            AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate,
            DataChannelProtection dataChannelProtection, bool implicitAuthentication )
            : this( hostName, port )
        {
            if ( !Enum.IsDefined( typeof( AuthenticationMethod ), authenticationMethod ) )
            {
                throw new ArgumentException( "Unknown authentication method.", "authenticationMethod" );
            }
            if ( authenticationMethod != AuthenticationMethod.Clear )
            {
                if ( !Enum.IsDefined( typeof( DataChannelProtection ), dataChannelProtection ) )
                {
                    throw new ArgumentException( "Unknown data channel protection.", "dataChannelProtection" );
                }
            }

            m_authenticationMethod = authenticationMethod;
            m_verificationFlags = verificationFlags;
            m_clientCertificate = clientCertificate;
            m_dataChannelProtection = dataChannelProtection;
            m_implicitSsl = implicitAuthentication;
        }
        #endregion

        #region Public properties and methods
        /// <summary>
        /// Gets the network name of the server.
        /// </summary>
        public string HostName
        {
            get
            {
                return m_hostName;
            }
        }
        /// <summary>
        /// Gets or sets the transfer mode that is to be used on the connection.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Attempt to set <see cref="TransferMode"/> 
        /// after connections have been established.</exception>
        /// <exception cref="ObjectDisposedException">Attempt to set <see cref="TransferMode"/> 
        /// after the connection has been closed.</exception>
        public TransferMode TransferMode
        {
            get
            {
                return m_transferMode;
            }
            set
            {
                this.CheckIfDisposed();
                // Only idle pooled clients are counted here.
                if ( m_connections.Count > 0 )
                {
                    throw new NotSupportedException(
                        "Cannot set TransferMode once connections have been made to the FTP server." ) ;
                }
                m_transferMode = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether a network stream should send a telnet IAC (interpret as command) signal
        /// when a file transfer is aborted.
        /// </summary>
        public bool SendTelnetInterruptSignal
        {
            get
            {
                return m_sendTelnetInterruptSignal;
            }
            set
            {
                m_sendTelnetInterruptSignal = value;
            }
        }
        /// <summary>
        /// Gets the configured control port of the server.
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
        }

        /// <summary>
        /// Gets or sets a proxy to be used on the connection.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Attempt to set the proxy more than once, or after connections have been established.</exception>
        public ProxyClient Proxy
        {
            get
            {
                return m_proxy;
            }
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException( "Proxy" );
                }
                // A proxy is applied only when a client is created, so it may be set once and only
                // before any client is pooled.
                if ( m_proxy != null )
                {
                    throw new NotSupportedException( "Cannot set a proxy more than once on an FtpConnection." ) ;
                }
                if ( m_connections.Count > 0 )
                {
                    throw new NotSupportedException(
                        "Cannot set a proxy once connections have been made to the FTP server." );
                }
                m_proxy = value;
            }
        }

        /// <summary>
        /// Gets the username used to authenticate with the server.
        /// </summary>
        public string UserName
        {
            get
            {
                return m_userName;
            }
        }
        /// <summary>
        /// Gets the password used to authenticate with the server.
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }
        }
        /// <summary>
        /// Gets the network address of the server.
        /// </summary>
        public System.Net.IPEndPoint ServerAddress
        {
            get
            {
                return m_serverAddress;
            }
        }
        /// <summary>
        /// Gets or sets an object that can be used to synchronize asynchonous method calls.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                return m_synchronizingObject;
            }
            set
            {
                m_synchronizingObject = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether passive data connections are used for transfering files and directory listings.
        /// </summary>
        public bool PassiveTransfer
        {
            get
            {
                return m_passiveTransfer;
            }
            set
            {
                this.CheckIfDisposed();
                m_passiveTransfer = value;
            }
        }
        /// <summary>
        /// Gets a collection of listing parsers that the connection will use to parse Unix and Windows-style directory listings.
        /// </summary>
        public FtpListingParserList ListingParsers
        {
            get
            {
                return m_listingParsers;
            }
        }

        // Adds the default listing parsers.
        private void InitParsers()
        {
            m_listingParsers.Add( new FtpDosListingParser() );
            m_listingParsers.Add( new FtpUnixListingParser() );
            m_listingParsers.Add( new FtpAS400ListingParser() );
            m_listingParsers.Add( new FtpVmsListingParser() );
        }

        /// <summary>
        /// Gets or sets the address of the network interface for the control connection to use.
        /// </summary>
        /// <remarks>Setting this property closes any pooled connections, so that connections
        /// established afterwards use the newly assigned address.
        /// </remarks>
        public System.Net.IPEndPoint LocalAddress
        {
            get
            {
                return m_localAddress;
            }
            set
            {
                this.CheckIfDisposed();
                m_localAddress = value;
                // The local address is applied only when a client is created. Pooled clients are
                // closed so that later sessions bind to the new address.
                this.ClearConnections();
            }
        }
        /// <summary>
        /// Gets or sets the network address of the network interface for the data connection to use.
        /// </summary>
        public System.Net.IPEndPoint LocalDataAddress
        {
            get
            {
                return m_localDataAddress;
            }
            set
            {
                this.CheckIfDisposed();
                m_localDataAddress = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether storage should be pre-allocated for <see cref="System.IO.FileStream"/>s
        /// used by file transfers.
        /// </summary>
        public bool PreAllocateStorage
        {
            get
            {
                return m_preAllocateStorage;
            }
            set
            {
                this.CheckIfDisposed();
                m_preAllocateStorage = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the client should send any representation
        /// type commands to the server as any file/data transfer occurs.
        /// </summary>
        public bool SendTypeCommand
        {
            get
            {
                return m_sendTypeCommand;
            }
            set
            {
                this.CheckIfDisposed();
                m_sendTypeCommand = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating the Folder separator character that the server uses in directory listings.
        /// </summary>
        /// <remarks>Only standard ASCII characters are permitted; set this property to zero to disable
        /// separator character replacement.</remarks>
        public char ServerFolderSeparator
        {
            get
            {
                return m_serverFolderSeparator;
            }
            set
            {
                this.CheckIfDisposed();
                if ( value != 0 )
                {
                    // Allowed values are 0 or character codes 32 to 127. For example, '/' (47) is
                    // accepted and a tab (9) is rejected.
                    if ( value < ' ' || value > 127 )
                    {
                        throw new ArgumentException( "Only standard ASCII chars are permitted, or zero to disable folder separator replacement.", "ServerFolderSeparator" );
                    }
                }
                m_serverFolderSeparator = value;
            }
        }
        /// <summary>
        /// Gets or sets the time, measured in seconds, to wait before timing out when performing network operations.
        /// </summary>
        public int Timeout
        {
            get
            {
                return m_timeout;
            }
            set
            {
                this.CheckIfDisposed();
                if ( value < 0 )
                {
                    ThrowException.ThrowArgumentOutOfRangeException( "Timeout", value, "The timeout value cannot be less than zero." );
                }
                m_timeout = value;
            }
        }
        /// <summary>
        /// Specify a <see cref="System.IO.TextWriter"/> that will receive tracing information.
        /// </summary>
        public TextWriter TraceWriter
        {
            get
            {
                return m_traceWriter;
            }
            set
            {
                this.CheckIfDisposed();
                m_traceWriter = value;

                // Pooled clients get the new writer at once; clients created later receive it in
                // CreateConnection.
                lock ( m_lock )
                {
                    foreach ( AsyncFtpClient client in m_connections )
                    {
                        client.TraceWriter = value;
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the default representation type that specifies how data and commands are
        /// sent to the server.
        /// </summary>
        /// <remarks>Attempts to set this property with an undefined value
        /// will result in an <see cref="System.ArgumentException"/> being thrown.</remarks>
        public RepresentationType DefaultRepresentationType
        {
            get
            {
                return m_defaultRepresentationType;
            }
            set
            {
                this.CheckIfDisposed();
                if ( !Enum.IsDefined( typeof( RepresentationType ), value ) )
                {
                    throw new ArgumentException( "Unknown representation type.", "RepresentationType" );
                }
                m_defaultRepresentationType = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating the time in seconds before the client checks that it can still communicate
        /// with the server.
        /// </summary>
        public int KeepAliveInterval
        {
            get
            {
                return m_keepAliveInterval;
            }
            set
            {
                this.CheckIfDisposed();
                if ( value < 0 )
                {
                    ThrowException.ThrowArgumentOutOfRangeException( "KeepAliveInterval", value, "The keep alive interval value cannot be less than zero." );
                }
                m_keepAliveInterval = value;
            }
        }
        /// <summary>
        /// Gets or sets the encoding that should be used by the client for encoding/decoding 
        /// commands, responses and lines.
        /// </summary>
        /// <remarks>If this property has not been assigned it will default to UTF-8
        /// (<see cref="System.Text.Encoding.UTF8"/>).</remarks>
        public Encoding Encoding
        {
            get
            {
                return m_encoding;
            }
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException( "Encoding" );
                }
                m_encoding = value;
            }
        }
        /// <summary>
        /// Opens a connection to the server and attempts to log in, then returns the connection to the pool.
        /// </summary>
        /// <remarks>Use this method to test the server details, account and server settings.</remarks>
        public void TestConnection()
        {
            // The test opens a new session and then pools it. A successful test leaves one idle
            // connection ready for reuse.
            AsyncFtpClient client = this.AcquireConnection();
            this.ReleaseConnection( client );
        }
        /// <summary>
        /// Disconnects from the server, clearing any pooled connections.
        /// </summary>
        public void CloseConnections()
        {
            this.ClearConnections();
        }
        /// <summary>
        /// Event raised when an unrecognised listing from the server has been parsed.
        /// </summary>
        public event ParsingListingLineEventHandler ParsingListingLine;
        /// <summary>
        /// Event raised when a server's security certificate has been received by the client
        /// during a TLS/SSL connection or authentication.
        /// </summary>
        public event CertificateReceivedEventHandler CertificateReceived;
        /// <summary>
        /// Event raised when a server requests a client certificate during a TLS/SSL session.
        /// </summary>
        public event CertificateRequiredEventHandler CertificateRequired;
        /// <summary>
        /// Event raised whilst the client is waiting for an asynchronous method to complete.
        /// </summary>
        /// <remarks>This event is only raised while <see cref="SynchronizingObject"/> has not been set.</remarks>
        [Obsolete( "This event is obsolete and has been replaced with the SynchronizingObject property. If the SynchronizingObject property has been set, this event will be ignored.", false )]
        public event EventHandler WaitingForAsyncOperation;
        #endregion

        #region Internal methods
        // Creates a new connection and applies the properties that are defined on the current FtpConnection.
        internal AsyncFtpClient AcquireConnection()
        {
            // This overload never takes a client from the pool; it always signs in a new session.
            AsyncFtpClient client = this.CreateConnection();
            this.UpdateProperties( client );
            return client;
        }
        // Connections are sourced from first the connection pool, if there are any inactive connections already in the pool,
        // otherwise a new connection will be created and wired up. Before the connection is returned, the client will
        // apply any properties that are defined on the current FtpConnection.
        // If the connection could not access the given working folder an exception is thrown.
        internal AsyncFtpClient AcquireConnection( string workingFolder )
        {
            return this.AcquireConnection( workingFolder, false );
        }
        // Connections are sourced from first the connection pool, if there are any inactive connections already in the pool,
        // otherwise a new connection will be created and wired up. Before the connection is returned, the client will
        // apply any properties that are defined on the current FtpConnection.
        internal AsyncFtpClient AcquireConnection( string workingFolder, bool ignoreNonExisting )
        {
            this.CheckIfDisposed();

            AsyncFtpClient client = null;

            lock ( m_lock )
            {
                if ( m_connections.Count > 0 )
                {
                    // The most recently released client is reused first, taken from the end of the
                    // list, which also makes RemoveAt cheap.
                    client = m_connections[ m_connections.Count - 1 ] as AsyncFtpClient;
                    m_connections.RemoveAt( m_connections.Count - 1 );
                }
            }

            if ( client == null )
            {
                client = this.CreateConnection( );
            }
            // Any exception from the folder change is treated as the folder being unusable. The
            // client goes back to the pool if it is still connected, then the caller gets null or
            // the rethrown exception depending on ignoreNonExisting.
            try
            {
                client.ChangeCurrentFolder( workingFolder );
            }
            catch
            {
                this.ReleaseConnection( client );
                if ( ignoreNonExisting )
                {
                    return null;
                }
                throw;
            }
            // Settings are copied only after the folder change succeeds, so every checkout sees
            // the current values of this FtpConnection, even for a pooled client.
            this.UpdateProperties( client );

            return client;
        }
        // Releases the connection and attempts to place the connection back in the connection pool,
        // if the connection is still connected. 
        internal void ReleaseConnection( AsyncFtpClient client  )
        {
            // Only connected clients are pooled. After Dispose has set m_disposed, returned
            // clients are not added back.
            if ( client.Connected )
            {
                lock ( m_lock )
                {
                    if ( !m_disposed )
                    {
                        m_connections.Add( client );
                    }
                }
            }
        }

        // Gets the information about the specified item on the server.
        internal FtpItemInfo GetItemInfo( string workingFolder, string name )
        {
            if ( name == null )
            {
                throw new ArgumentNullException( "name" );
            }
            // A null folder or an empty name returns FtpItemInfo.Empty without any network access.
            // A null name is treated as a caller error instead.
            if ( workingFolder == null || name.Length == 0 )
            {
                // A null folder or an empty item name will always result in failure.
                return FtpItemInfo.Empty;
            }
            VolatileFtpFolderInfo folderInfo = null;
            // Folder listings are cached per working folder string. Lookups differing only in
            // separators or case are separate entries.
            if ( m_folderInfos.Contains( workingFolder ) )
            {
                folderInfo = m_folderInfos[ workingFolder ] as VolatileFtpFolderInfo;
            }
            // A missing or expired listing is fetched again through a pooled connection. Otherwise
            // the answer comes from the cache with no round trip.
            if ( folderInfo == null || folderInfo.Expired )
            {
                AsyncFtpClient client = this.AcquireConnection( workingFolder, true );
                FtpItemInfoList info = null;
                // When the folder cannot be entered, this returns null rather than
                // FtpItemInfo.Empty.
                if ( client == null )
                {
                    return null ;
                }
                try
                {
                    info = client.GetFolderContents();
                }
                catch ( Exception ex )
                {
                    throw new FileSystemIOException( "An error occured while retrieving a folder's listing information.",
                        new FtpFolder( this, workingFolder ), ex );
                }
                finally
                {
                    this.ReleaseConnection( client );
                }
                // An existing entry is updated in place rather than replaced. Its lifetime is
                // reset to DefaultItemInfoDuration.
                if ( folderInfo == null )
                {
                    folderInfo = new VolatileFtpFolderInfo( info, DefaultItemInfoDuration );
                    lock ( m_lock )
                    {
                        m_folderInfos[ workingFolder ] = folderInfo;
                    }
                }
                else
                {
                    folderInfo.Update( info, DefaultItemInfoDuration );
                }
            }

            return folderInfo.GetItemInfo( name );
        }
        internal bool FolderExists( string workingFolder )
        {
            if ( workingFolder == null )
            {
                throw new ArgumentNullException( "workingFolder" );
            }
            // An unexpired cached listing is taken as proof that the folder exists. Otherwise
            // existence is tested by changing into it on a pooled connection.
            if ( m_folderInfos.Contains( workingFolder ) )
            {
                VolatileFtpFolderInfo folderInfo = m_folderInfos[ workingFolder ] as VolatileFtpFolderInfo;
                if ( !folderInfo.Expired )
                {
                    return true;
                }
            }
            AsyncFtpClient client = this.AcquireConnection( workingFolder, true );
            if ( client == null )
            {
                return false;
            }
            this.ReleaseConnection( client );
            return true;
        }
        // Notifies the connection pool that the given folder's information has been updated.
        internal void UpdateFolderInfo( string workingFolder, FtpItemInfoList items )
        {
            VolatileFtpFolderInfo folderInfo;

            // A listing produced elsewhere replaces or seeds the cache entry and restarts its
            // five-minute lifetime.
            if ( m_folderInfos.Contains( workingFolder ) )
            {
                folderInfo = m_folderInfos[ workingFolder ] as VolatileFtpFolderInfo;
                folderInfo.Update( items, DefaultItemInfoDuration );
            }
            else
            {
                VolatileFtpFolderInfo cachedInfo = new VolatileFtpFolderInfo( items, DefaultItemInfoDuration );
                lock ( m_lock )
                {
                    m_folderInfos[ workingFolder ] = cachedInfo;
                }
            }
        }
        // Notifies the connection pool that the given folder's information has become outdated.
        // All children folders/files will also be considered out of date.
        internal void DiscardFolderInfo( string workingFolder )
        {
            if ( workingFolder == null )
            {
                throw new ArgumentNullException( "workingFolder" );
            }
            ArrayList infosToDiscard = new ArrayList();
            // Keys are matched with a trailing backslash, so discarding "\a" reaches "\a\b" but
            // not "\ab". The root "\" already ends with it and is left as is.
            ICollection keys = m_folderInfos.Keys;
            int count = keys.Count;
            string comparerFolder = workingFolder;
            if ( !comparerFolder.Equals( "\\" ) )
            {
                comparerFolder += "\\";
            }
            foreach ( string key in keys )
            {
                if ( key.StartsWith( comparerFolder ) )
                {
                    infosToDiscard.Add( m_folderInfos[ key ] );
                }
            }
            // The folder itself never matches its own prefix with the added separator, so it is
            // added separately.
            if ( m_folderInfos.Contains( workingFolder ) )
            {
                infosToDiscard.Add( m_folderInfos[ workingFolder ] );
            }
            // Entries are not removed from the table; Discard is called on each one.
            for ( int index = 0; index < infosToDiscard.Count; index++ )
            {
                VolatileFtpFolderInfo folderInfo = infosToDiscard[ index ] as VolatileFtpFolderInfo;
                // The as cast yields null for any value that is not a VolatileFtpFolderInfo, and
                // such values are skipped.
                if ( folderInfo != null )
                {
                    folderInfo.Discard();
                }
            }
        }
        #endregion

        // Updates the given client's properties with changes made on the FtpConnection.
        private void UpdateProperties( AsyncFtpClient client )
        {
            // Each client gets fresh parser instances built through their parameterless
            // constructors, so clients never share parser objects. Activator.CreateInstance throws
            // MissingMethodException for a type without a public parameterless constructor, which
            // is reported as NotSupportedException below.
            client.ListingParsers.Clear();
            foreach ( FtpListingParser parser in this.ListingParsers )
            {
                try
                {
                    FtpListingParser instance = (FtpListingParser)Activator.CreateInstance( parser.GetType() );
                    client.ListingParsers.Add( instance );
                }
                catch ( TargetInvocationException invocationException )
                {
                    // Unwraps the reflection wrapper so the caller sees what the parser's
                    // constructor itself threw.
                    throw invocationException.InnerException;
                }
                catch ( MissingMethodException )
                {
                    throw new NotSupportedException(
                        "An FtpListingParser-derived classes must implement a parameterless constructor in order to be used with an FtpConnection." );
                }
                catch ( Exception ex )
                {
                    throw new FtpInternalException( "An unexpected error occurred while creating a copy of an FtpListingParser.", ex );
                }
            }

            client.Encoding = this.Encoding;
            client.LocalDataAddress = this.LocalDataAddress;
            client.PassiveTransfer = this.PassiveTransfer;
            client.PreAllocateStorage = this.PreAllocateStorage;
            client.SendTypeCommand = this.SendTypeCommand;
            client.ServerFolderSeparator = this.ServerFolderSeparator;
            client.Timeout = this.Timeout;
            client.KeepAliveInterval = this.KeepAliveInterval;
            client.SendTelnetInterruptSignal = this.SendTelnetInterruptSignal;

            // After connecting from an endpoint the host name is empty, so it is taken from the
            // client. For an endpoint connection the server address is refreshed from the client;
            // Port is refreshed on every update.
            if ( string.IsNullOrEmpty( m_hostName ) )
            {
                m_hostName = client.HostName;
            }
            if ( m_serverAddress != null )
            {
                m_serverAddress = client.ServerAddress;
            }
            if ( client.ServerAddress != null )
            {
                m_port = client.ServerAddress.Port;
            }
        }

        // Creates a new connection and wires up events, then signs in to the server.
        private AsyncFtpClient CreateConnection()
        {
            this.CheckIfDisposed();

            AsyncFtpClient client = new AsyncFtpClient();
            client.Disconnected += new EventHandler( this.AsyncFtpClient_Disconnected );
            client.ParsingListingLine += new ParsingListingLineEventHandler( this.AsyncFtpClient_ParsingListingLine );
            client.CertificateRequired += new CertificateRequiredEventHandler( this.AsyncFtpClient_CertificateRequired );
            client.CertificateReceived += new CertificateReceivedEventHandler( this.AsyncFtpClient_CertificateReceived );
            // Only the settings that connecting and signing in depend on are applied before
            // Connect. The rest are applied by UpdateProperties on each checkout.
            client.TraceWriter = this.TraceWriter;
            client.Encoding = this.Encoding;
            client.LocalAddress = this.LocalAddress;
            client.Proxy = this.Proxy;
            client.ServerFolderSeparator = this.ServerFolderSeparator;
            client.Timeout = this.Timeout;
            client.SynchronizingObject = m_synchronizingObject;

            try
            {
                // With a SynchronizingObject the blocking Connect, Authenticate and Login calls
                // are used. Without one, the same steps run as Begin/End pairs so that
                // WaitingForAsyncOperation can be raised while they are pending.
                if ( m_synchronizingObject != null )
                {
                    if ( m_serverAddress == null )
                    {
                        // A plain connect is used for clear sessions and for explicit TLS/SSL. In
                        // the explicit case the session is secured later by Authenticate, after
                        // the control connection is up.
                        if ( m_authenticationMethod == AuthenticationMethod.Clear || !m_implicitSsl )
                        {
                            // A port of 0 selects the host-only overload, leaving the port choice
                            // to the client. Any other value, including the default 21, is passed
                            // explicitly.
                            if ( m_port == 0 )
                            {
                                client.Connect( m_hostName );
                            }
                            else
                            {
                                client.Connect( m_hostName, m_port );
                            }
                        }
                        else
                        {
                            // Implicit TLS/SSL is negotiated as part of the connect itself. A port
                            // of 0 is replaced by 990 here, so an implicit session never uses the
                            // client's default plain port.
                            client.Connect( m_hostName, m_port == 0 ? 990 : m_port,
                                m_authenticationMethod, m_verificationFlags, m_clientCertificate );
                        }
                    }
                    else
                    {
                        client.Connect( m_serverAddress );
                    }
                }
                else
                {
                    IAsyncResult result = null;
                    if ( m_serverAddress == null )
                    {
                        if ( m_authenticationMethod == AuthenticationMethod.Clear || !m_implicitSsl )
                        {
                            if ( m_port == 0 )
                            {
                                result = client.BeginConnect( m_hostName, null, null );
                            }
                            else
                            {
                                result = client.BeginConnect( m_hostName, m_port, null, null );
                            }
                        }
                        else
                        {
                            result = client.BeginConnect( m_hostName, m_port == 0 ? 990 : m_port,
                                m_authenticationMethod, m_verificationFlags, m_clientCertificate, null, null );
                        }
                    }
                    else
                    {
                        result = client.BeginConnect( m_serverAddress, null, null );
                    }
                    // While no SynchronizingObject is set, each step is started asynchronously and
                    // polled in 500 ms slices, raising WaitingForAsyncOperation once per slice
                    // that times out. A connect that takes 2 seconds therefore raises the event
                    // about four times before EndConnect is reached.
                    while ( !result.AsyncWaitHandle.WaitOne( 500, false ) )
                    {
                        this.OnWaitingForAsyncOperation();
                    }
                    client.EndConnect( result );
                }
            }
            catch
            {
                // On a failed connect the handlers wired above are removed before rethrowing. This
                // stops a client that is never returned from keeping a reference to this
                // FtpConnection or raising events on it. Removing a newly created delegate works
                // because delegates compare equal by target and method.
                client.TraceWriter = null;
                client.CertificateReceived -= new CertificateReceivedEventHandler( this.AsyncFtpClient_CertificateReceived );
                client.CertificateRequired -= new CertificateRequiredEventHandler( this.AsyncFtpClient_CertificateRequired );
                client.ParsingListingLine -= new ParsingListingLineEventHandler( this.AsyncFtpClient_ParsingListingLine );
                client.Disconnected -= new EventHandler( this.AsyncFtpClient_Disconnected );
                throw;
            }

            try
            {
                if ( m_synchronizingObject != null )
                {
                    // Explicit authentication runs only when a secure method was chosen and the
                    // session is not implicit. An implicit session was already secured during
                    // Connect.
                    if ( m_authenticationMethod != AuthenticationMethod.Clear && !m_implicitSsl )
                    {
                        client.Authenticate( m_authenticationMethod, m_verificationFlags, m_clientCertificate, m_dataChannelProtection );
                    }

                    // The user name is null only when a host-only or endpoint-only constructor was
                    // used; the anonymous Login overload is called in that case.
                    if ( m_userName == null )
                    {
                        client.Login();
                    }
                    else
                    {
                        client.Login( m_userName, m_password );
                    }

                    // The transfer mode is sent once, during sign-in. This is why the TransferMode
                    // setter refuses changes while clients are pooled: pooled clients would keep
                    // the old mode.
                    if ( m_transferMode != TransferMode.Default )
                    {
                        client.ChangeTransferMode( m_transferMode );
                    }
                }
                else
                {
                    IAsyncResult result = null;

                    if ( m_authenticationMethod != AuthenticationMethod.Clear && !m_implicitSsl )
                    {
                        result = client.BeginAuthenticate( m_authenticationMethod, m_verificationFlags, m_clientCertificate,
                             m_dataChannelProtection, null, null );

                        while ( !result.AsyncWaitHandle.WaitOne( 500, false ) )
                        {
                            this.OnWaitingForAsyncOperation();
                        }

                        client.EndAuthenticate( result );

                        result = null;
                    }

                    if ( m_userName == null )
                    {
                        result = client.BeginLogin( null, null );
                    }
                    else
                    {
                        result = client.BeginLogin( m_userName, m_password, null, null );
                    }

                    while ( !result.AsyncWaitHandle.WaitOne( 500, false ) )
                    {
                        this.OnWaitingForAsyncOperation();
                    }

                    client.EndLogin( result );

                    if ( m_transferMode != TransferMode.Default )
                    {
                        result = client.BeginChangeTransferMode( m_transferMode, null, null );
                        while ( !result.AsyncWaitHandle.WaitOne( 500, false ) )
                        {
                            this.OnWaitingForAsyncOperation();
                        }
                        client.EndChangeTransferMode( result );
                    }
                }
            }
            catch
            {
                // Any failure during authentication, login or the mode change disconnects the
                // half-open session. Errors from Disconnect are swallowed so that the original
                // exception is the one rethrown.
                try
                {
                    client.Disconnect();
                }
                catch
                {
                }
                throw;
            }

            return client;
        }

        // Closes all pooled connections and destroys their wrapping objects, disconnecting if they are still connected.
        private void ClearConnections()
        {
            ArrayList connections = null;
            lock ( m_lock )
            {
                // The pool is copied and emptied under the lock, and the network disconnects
                // happen outside it, so other threads are not held up by slow I/O. Each Disconnect
                // raises Disconnected, whose Remove finds nothing because the list is already
                // empty.
                connections = m_connections.Clone() as ArrayList;
                m_connections.Clear();
            }
            foreach ( AsyncFtpClient connection in connections )
            {
                if ( connection.Connected )
                {
                    try
                    {
                        connection.Disconnect();
                    }
                    catch
                    {
                    }
                }
            }
        }

        #region Event handling
        // Event that gets raised by the client when a server line cannot be parsed by the
        // client's listing parsers.
        // This event wraps the client's event so it can be raised to the user.
        private void AsyncFtpClient_ParsingListingLine( object sender, ParsingListingLineEventArgs e )
        {
            // The handler is copied to a local so that a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            ParsingListingLineEventHandler handler = this.ParsingListingLine;
            if ( handler != null )
            {
                handler( this, e );
            }
        }
        // Event that gets raised by a connection when it is disconnected.
        // If the connection allocated is pooled, remove it from the pool,
        // then unwire the client's events.
        private void AsyncFtpClient_Disconnected( object sender, EventArgs e )
        {
            AsyncFtpClient client = sender as AsyncFtpClient;
            if ( client != null )
            {
                lock ( m_lock )
                {
                    // ArrayList.Remove does nothing for a client that is not pooled, such as one
                    // currently checked out.
                    m_connections.Remove( client );
                }
                client.TraceWriter = null;
                client.CertificateReceived -= new CertificateReceivedEventHandler( this.AsyncFtpClient_CertificateReceived );
                client.CertificateRequired -= new CertificateRequiredEventHandler( this.AsyncFtpClient_CertificateRequired );
                client.ParsingListingLine -= new ParsingListingLineEventHandler( this.AsyncFtpClient_ParsingListingLine );
                client.Disconnected -= new EventHandler( this.AsyncFtpClient_Disconnected );
            }
        }
        // Event that gets raised by a client when a server requests a client certificate.
        // The event gets rebroadcast so that the user may install the certificate they wish to use.
        private void AsyncFtpClient_CertificateRequired( object sender, CertificateRequiredEventArgs e )
        {
            CertificateRequiredEventHandler handler = this.CertificateRequired;
            if ( handler != null )
            {
                handler( this, e );
            }
        }
        // Event that gets raised by a client when the remote server provides an SSL certificate as a
        // security token.
        // The event gets re-broadcast so that client code may handle the certificate.
        private void AsyncFtpClient_CertificateReceived( object sender, CertificateReceivedEventArgs e )
        {
            CertificateReceivedEventHandler handler = this.CertificateReceived;
            if ( handler != null )
            {
                handler( this, e );
            }
        }
        #endregion

        private void OnWaitingForAsyncOperation()
        {
            // Raised only from the polling loops, which run only while no SynchronizingObject is
            // set.
            EventHandler handler = this.WaitingForAsyncOperation;
            if ( handler != null )
            {
                handler( this, EventArgs.Empty );
            }
        }

        private void Dispose( bool disposing )
        {
            // Once m_disposed is set, CheckIfDisposed throws and ReleaseConnection stops
            // re-pooling clients.
            lock ( m_lock )
            {
                if ( !m_disposed )
                {
                    // Pooled clients are only disconnected on an explicit Dispose, not from the
                    // finalizer, since other managed objects may already have been finalized by
                    // then.
                    if ( disposing )
                    {
                        ArrayList connectionsToClose = new ArrayList();
                        lock ( m_lock )
                        {
                            connectionsToClose.AddRange( m_connections );
                            m_connections.Clear();
                        }
                        foreach ( AsyncFtpClient client in connectionsToClose )
                        {
                            try
                            {
                                if ( client.Connected )
                                {
                                    client.Disconnect();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    m_localAddress = null;
                    m_localDataAddress = null;
                    m_traceWriter = null;
                    m_disposed = true;
                }
            }
        }
        public void Dispose()
        {
            this.Dispose( true );
            // The finalizer is not needed once Dispose has run.
            GC.SuppressFinalize( this );
        }
        ~FtpConnection()
        {
            this.Dispose( false );
        }

        private void CheckIfDisposed()
        {
            // Reading the flag under the lock pairs this check with the write made in Dispose.
            lock ( m_lock )
            {
                if ( m_disposed )
                {
                    throw new ObjectDisposedException( "FtpConnection" );
                }
            }
        }
    }
}
