using WelmeVio.Data.Ftp.Engine;
#if !S46 && !S50
namespace WelmeVio.Data.Legacy.Ftp
{
	using System;
	using System.ComponentModel;
	using System.Net;

	using WelmeVio.Data.Legacy.Utils.Exceptions;
	using WelmeVio.Data.Legacy.Utils.Streams;
	using WelmeVio.Data.Legacy.FileSystem;
	using WelmeVio.Data.Legacy.Ftp.Engine;

	/// <summary>
	/// Provides thread-safe asynchronous methods to communicate with an FTP server.
	/// </summary>
	public class AsyncFtpClient : FtpClient
	{
		// The synchronizing object we will use to fire events.
		private ISynchronizeInvoke m_synchronizingObject;
		// If we can `choose' whether to use the syncObj to fire events or not.
		private bool m_preventSynchronization;
		// To protect the above field.
		private object m_lock = new object();

		#region SynchronizingCallback

		private class SynchronizingCallback
		{
			private ISynchronizeInvoke m_synchronizingObject;
			private AsyncCallback m_originalCallback, m_newCallback;

			public SynchronizingCallback( ISynchronizeInvoke syncObject, AsyncCallback callback )
			{
				m_synchronizingObject = syncObject;
				m_originalCallback = callback;
				if( callback != null )
					m_newCallback = new AsyncCallback( OnCompletion );
			}

			public AsyncCallback AsyncCallback
			{
				get { return m_newCallback; }
			}

			public void OnCompletion( IAsyncResult asyncResult )
			{
				if( m_synchronizingObject == null || !m_synchronizingObject.InvokeRequired )
					m_originalCallback( asyncResult );
				else
					m_synchronizingObject.Invoke( m_originalCallback, new object[] { asyncResult } );
			}
		}

		#endregion

		/// <summary>
		/// Default constructor. Creates a new instance of the AsyncFtpClient class.
		/// </summary>
		public AsyncFtpClient()
		{
		}

		#region SynchronizingObject

		/// <summary>
		/// Gets or sets the object used to marshal public events that do not sometimes originate on the same thread.
		/// </summary>
		/// <remarks>This property is provided so that .NET applications (for example Windows Forms applications) can safely use this class across multiple threads. This property must be set programatically by assigning an object that implements the ISynchronizeInvoke interface to it, but it cannot be set using the Properties window of Visual Studio.</remarks>
		public ISynchronizeInvoke SynchronizingObject
		{
			get { return m_synchronizingObject; }
			set { m_synchronizingObject = value; }
		}

		#endregion

		#region Aborting a Connection with the FTP Server

		private IAsyncResult BeginAbort( FtpCommandChannel commandChannel, AbortFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Used to abort a long-running operation, such as a file transfer.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndAbort"/> method.</returns>
		public System.IAsyncResult BeginAbort( System.AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = CommandChannel;
			if( commandChannel == null )
			{
				FtpAsyncResult ftpAsyncResult = new FtpAsyncResult( callback, state );
				ftpAsyncResult.Complete( null, null, true );
				return ftpAsyncResult;
			}

			AbortFtpCommand command = null;
			try
			{
				command = new AbortFtpCommand();
				return BeginAbort( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginAbort"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginAbort"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginAbort"/> method.</exception>
		public void EndAbort( System.IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			AbortFtpCommand command = ftpCommandAsyncResult.Command as AbortFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
			}
			finally
			{
				command.Dispose();
			}
		}
		#endregion

		#region Connecting to the FTP Server

		private IAsyncResult BeginConnect( FtpCommandChannel commandChannel, ConnectFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Connects to the FTP server at the specified address using the default port.
		/// </summary>
		/// <param name="hostName">The host name or IP address of the FTP server to connect to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndConnect"/> method.</returns>
		/// <exception cref="ArgumentNullException">hostName is null.</exception>
		/// <exception cref="ArgumentException">hostName contains an empty string.</exception>
		public IAsyncResult BeginConnect( string hostName, AsyncCallback callback, object state )
		{
			if( hostName == null )
				throw new ArgumentNullException( "hostName" );

			if( hostName.Length == 0 )
				throw new ArgumentException( "The hostName cannot be empty.", "hostName" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Connecting );
			ConnectFtpCommand command = null;
			try
			{
				command = Proxy == null ? new ConnectFtpCommand( Engine.LocalAddress, hostName ) : new ConnectProxyFtpCommand( Engine.LocalAddress, hostName, Proxy );
				return BeginConnect( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ForceState( commandChannel, FtpClientState.NotConnected );
				throw;
			}
		}

		/// <summary>
		/// Connects to the FTP server at the specified address using the default port (Support for SSL/TLS).
		/// </summary>
		/// <param name="hostName">The host name or IP address of the FTP server to connect to.</param>
		/// <param name="authenticationMethod">If you wish to use either Implicit/Explicit (Auth) SSL/TLS authentication method upon connection.</param>
		/// <param name="verificationFlags">The set of flags that should be used to verify the secure connection.</param>
		/// <param name="clientCertificate">An X509 Client Certificate. Set to null or Nothing if you are not using a client certificate.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndConnect"/> method.</returns>
		/// <exception cref="ArgumentNullException">hostName is null.</exception>
		/// <exception cref="ArgumentException">hostName contains an empty string.</exception>
		/// <exception cref="ArgumentException">authenticationMethod contains an invalid value.</exception>
		/// <exception cref="ArgumentException">The underlying client socket is not connected.</exception>
		public IAsyncResult BeginConnect( string hostName, AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate, AsyncCallback callback, object state )
		{
			if( hostName == null )
				throw new ArgumentNullException( "hostName" );

			if( hostName.Length == 0 )
				throw new ArgumentException( "The hostName cannot be empty.", "hostName" );

			if( !Enum.IsDefined( typeof( AuthenticationMethod ), authenticationMethod ) )
				throw new ArgumentException( "Invalid enumeration value.", "authenticationMethod" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Connecting );
			ConnectFtpCommand command = null;
			try
			{
				if( authenticationMethod == AuthenticationMethod.None )
					command = Proxy == null ? new ConnectFtpCommand( Engine.LocalAddress, hostName ) : new ConnectProxyFtpCommand( Engine.LocalAddress, hostName, Proxy );
				else
					command = Proxy == null ? new ConnectSslFtpCommand( Engine.LocalAddress, hostName, authenticationMethod, verificationFlags, clientCertificate ) : new ConnectSslProxyFtpCommand( Engine.LocalAddress, hostName, authenticationMethod, verificationFlags, clientCertificate, Proxy );
				return BeginConnect( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ForceState( commandChannel, FtpClientState.NotConnected );
				throw;
			}
		}

		/// <summary>
		/// Connects to the FTP server at the specified address using the specified port.
		/// </summary>
		/// <param name="hostName">The host name or IP address of the FTP server to connect to.</param>
		/// <param name="port">The port number that the target FTP server is listening to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndConnect"/> method.</returns>
		/// <exception cref="ArgumentNullException">hostName is null.</exception>
		/// <exception cref="ArgumentException">hostName contains an empty string.</exception>
		/// <exception cref="ArgumentOutOfRangeException">port contains an invalid value.</exception>
		public IAsyncResult BeginConnect( string hostName, int port, AsyncCallback callback, object state )
		{
			if( hostName == null )
				throw new ArgumentNullException( "hostName" );

			if( hostName.Length == 0 )
				throw new ArgumentException( "The hostName cannot be empty.", "hostName" );

			if( port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort )
				ThrowException.ThrowArgumentOutOfRangeException( "port", port, "The port is out of range." );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Connecting );
			ConnectFtpCommand command = null;
			try
			{
				command = Proxy == null ? new ConnectFtpCommand( Engine.LocalAddress, hostName, port ) : new ConnectProxyFtpCommand( Engine.LocalAddress, hostName, port, Proxy );
				return BeginConnect( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ForceState( commandChannel, FtpClientState.NotConnected );
				throw;
			}
		}

		/// <summary>
		/// Connects to the FTP server at the specified address using the default port (Support for SSL/TLS).
		/// </summary>
		/// <param name="hostName">The host name or IP address of the FTP server to connect to.</param>
		/// <param name="port">The port number that the target FTP server is listening to.</param>
		/// <param name="authenticationMethod">If you wish to use either Implicit/Explicit (Auth) SSL/TLS authentication method upon connection.</param>
		/// <param name="verificationFlags">The set of flags that should be used to verify the secure connection.</param>
		/// <param name="clientCertificate">An X509 Client Certificate. Set to null or Nothing if you are not using a client certificate.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndConnect"/> method.</returns>
		/// <exception cref="ArgumentNullException">hostName is null.</exception>
		/// <exception cref="ArgumentException">hostName contains an empty string.</exception>
		/// <exception cref="ArgumentOutOfRangeException">port contains an invalid value.</exception>
		/// <exception cref="ArgumentException">authenticationMethod contains an invalid value.</exception>
		/// <exception cref="ArgumentException">The underlying client socket is not connected.</exception>
		public IAsyncResult BeginConnect( string hostName, int port, AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate, AsyncCallback callback, object state )
		{
			if( hostName == null )
				throw new ArgumentNullException( "hostName" );

			if( hostName.Length == 0 )
				throw new ArgumentException( "The hostName cannot be empty.", "hostName" );

			if( port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort )
				ThrowException.ThrowArgumentOutOfRangeException( "port", port, "The port is out of range." );

			if( !Enum.IsDefined( typeof( AuthenticationMethod ), authenticationMethod ) )
				throw new ArgumentException( "Invalid enumeration value.", "authenticationMethod" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Connecting );
			ConnectFtpCommand command = null;
			try
			{
				if( authenticationMethod == AuthenticationMethod.None )
					command = Proxy == null ? new ConnectFtpCommand( Engine.LocalAddress, hostName, port ) : new ConnectProxyFtpCommand( Engine.LocalAddress, hostName, port, Proxy );
				else
					command = Proxy == null ? new ConnectSslFtpCommand( Engine.LocalAddress, hostName, port, authenticationMethod, verificationFlags, clientCertificate ) : new ConnectSslProxyFtpCommand( Engine.LocalAddress, hostName, port, authenticationMethod, verificationFlags, clientCertificate, Proxy );
				return BeginConnect( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ForceState( commandChannel, FtpClientState.NotConnected );
				throw;
			}
		}

		/// <summary>
		/// Connects to the FTP server at the specified address.
		/// </summary>
		/// <param name="serverAddress">The IP address and port number of the FTP server to connect to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndConnect"/> method.</returns>
		/// <exception cref="ArgumentNullException">serverAddress is null.</exception>
		public IAsyncResult BeginConnect( IPEndPoint serverAddress, AsyncCallback callback, object state )
		{
			if( serverAddress == null )
				throw new ArgumentNullException( "serverAddress" );

			if( serverAddress.Port == 0 )
				serverAddress.Port = 21; // default port

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Connecting );
			ConnectFtpCommand command = null;
			try
			{
				command = Proxy == null ? new ConnectFtpCommand( Engine.LocalAddress, serverAddress ) : new ConnectProxyFtpCommand( Engine.LocalAddress, serverAddress, Proxy );
				return BeginConnect( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ForceState( commandChannel, FtpClientState.NotConnected );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginConnect"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginConnect"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginConnect"/> method.</exception>
		public void EndConnect( System.IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ConnectFtpCommand command = ftpCommandAsyncResult.Command as ConnectFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
				ResetState( command.CommandChannel, FtpClientState.Connecting );
			}
			catch
			{
				ForceState( command.CommandChannel, FtpClientState.NotConnected );
				throw;
			}
			finally
			{
				command.Dispose();
			}
		}
		#endregion

		#region Authenticating the User with the FTP Server

		private IAsyncResult BeginAuthenticate( FtpCommandChannel commandChannel, AuthenticationFtpCommand authCommand, DataChannelProtectionFtpCommand protCommand, AsyncCallback callback, object state )
		{
			SslAuthenticationFtpCommandSequence sequence = new SslAuthenticationFtpCommandSequence( authCommand, new ProtectedBufferSizeFtpCommand(), protCommand );
			try
			{
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Authenticates the user on an FTP connection.
		/// </summary>
		/// <param name="authenticationMethod">If you wish to use either Implicit/Explicit (Auth) SSL/TLS authentication method upon connection.</param>
		/// <param name="verificationFlags">The set of flags that should be used to verify the secure connection.</param>
		/// <param name="clientCertificate">An X509 Client Certificate. Set to null or Nothing if you are not using a client certificate.</param>
		/// <param name="dataProtection">The data channel protection mode that should be used.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndAuthenticate"/> method.</returns>
		/// <exception cref="ArgumentException">authenticationMethod contains an invalid value.</exception>
		public IAsyncResult BeginAuthenticate( AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate, DataChannelProtection dataProtection, AsyncCallback callback, object state )
		{
			if( authenticationMethod != AuthenticationMethod.Ssl && authenticationMethod != AuthenticationMethod.Tls )
				throw new ArgumentException( "Invalid authentication method value.", "authenticationMethod" );

			if( !Enum.IsDefined( typeof( DataChannelProtection ), dataProtection ) )
				throw new ArgumentException( "Invalid enumeration value.", "dataProtection" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Authenticating );
			try
			{
				AuthenticationFtpCommand authCommand = new AuthenticationFtpCommand( base.HostName, authenticationMethod, verificationFlags, clientCertificate );
				DataChannelProtectionFtpCommand protCommand = new DataChannelProtectionFtpCommand( dataProtection );

				return BeginAuthenticate( commandChannel, authCommand, protCommand, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.Authenticating );
				throw;
			}
		}

		/// <summary>
		/// Authenticates the user on an FTP connection, using the default data channel protection level.
		/// </summary>
		/// <param name="authenticationMethod">If you wish to use either Implicit/Explicit (Auth) SSL/TLS authentication method upon connection.</param>
		/// <param name="verificationFlags">The set of flags that should be used to verify the secure connection.</param>
		/// <param name="clientCertificate">An X509 Client Certificate. Set to null or Nothing if you are not using a client certificate.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndAuthenticate"/> method.</returns>
		public System.IAsyncResult BeginAuthenticate( AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate, AsyncCallback callback, object state )
		{
			return BeginAuthenticate( authenticationMethod, verificationFlags, clientCertificate, DataChannelProtection.Clear, callback, state );
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginAuthenticate"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginAuthenticate"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginAuthenticate"/> method.</exception>
		public void EndAuthenticate( System.IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			SslAuthenticationFtpCommandSequence sequence = ftpCommandAsyncResult.Command as SslAuthenticationFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( sequence.CommandChannel, FtpClientState.Authenticating );
				sequence.Dispose();
			}
		}
		#endregion

		#region Logging In to an FTP Server and Out

		// Why not use AsyncResult and AsyncContext? We'll risk an unexpected InvalidCastException.
		// And I don't like defining AsyncContext public constructor, so others won't be able to create invalid AsyncContexts.
		private IAsyncResult BeginLogin( FtpCommandChannel commandChannel, UserFtpCommand userCommand, PasswordFtpCommand passwordCommand, AccountFtpCommand accountCommand, AsyncCallback callback, object state )
		{
			LoginFtpCommandSequence sequence = new LoginFtpCommandSequence( userCommand, passwordCommand, accountCommand );
			try
			{
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Logs into the FTP server using no user name or password.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndLogin"/> method.</returns>
		public IAsyncResult BeginLogin( AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.LoggingIn );
			try
			{
				return BeginLogin( commandChannel, new UserFtpCommand(), new PasswordFtpCommand(), null, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.LoggingIn );
				throw;
			}
		}

		/// <summary>
		/// Logs into an ftp server using the specified user name and password.
		/// </summary>
		/// <param name="userName">The user name to use when logging in.</param>
		/// <param name="password">The password to pass the server.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndLogin"/> method.</returns>
		/// <exception cref="ArgumentNullException">userName is null.</exception>
		/// <exception cref="ArgumentNullException">password is null.</exception>
		public IAsyncResult BeginLogin( string userName, string password, AsyncCallback callback, object state )
		{
			if( userName == null )
				throw new ArgumentNullException( "userName" );

			if( password == null )
				throw new ArgumentNullException( "password" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.LoggingIn );
			try
			{
				return BeginLogin( commandChannel, new UserFtpCommand( userName ), new PasswordFtpCommand( password ), null, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.LoggingIn );
				throw;
			}
		}

		/// <summary>
		/// Logs into an ftp server using the specified user name, password and account.
		/// </summary>
		/// <param name="userName">The user name to use when logging in.</param>
		/// <param name="password">The password to pass the server.</param>
		/// <param name="accountName">The account to use when logging in.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndLogin"/> method.</returns>
		/// <exception cref="ArgumentNullException">userName is null.</exception>
		/// <exception cref="ArgumentNullException">password is null.</exception>
		/// <exception cref="ArgumentNullException">accountName is null.</exception>
		public IAsyncResult BeginLogin( string userName, string password, string accountName, AsyncCallback callback, object state )
		{
			if( userName == null )
				throw new ArgumentNullException( "userName" );

			if( password == null )
				throw new ArgumentNullException( "password" );

			if( accountName == null )
				throw new ArgumentNullException( "accountName" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.LoggingIn );
			try
			{
				return BeginLogin( commandChannel, new UserFtpCommand( userName ), new PasswordFtpCommand( password ), new AccountFtpCommand( accountName ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.LoggingIn );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginLogin"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginLogin"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginLogin"/> method.</exception>
		public void EndLogin( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			LoginFtpCommandSequence sequence = ftpCommandAsyncResult.Command as LoginFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( sequence.CommandChannel, FtpClientState.LoggingIn );
				sequence.Dispose();
			}
		}
		#endregion

		#region Changing User on an Active FTP Connection

		// Why not use AsyncResult and AsyncContext? We'll risk an unexpected InvalidCastException.
		// And I don't like defining AsyncContext public constructor, so others won't be able to create invalid AsyncContexts.
		private IAsyncResult BeginChangeUser( FtpCommandChannel commandChannel, ReinitFtpCommand reinitCommand, UserFtpCommand userCommand, PasswordFtpCommand passwordCommand, AccountFtpCommand accountCommand, AsyncCallback callback, object state )
		{
			ChangeUserFtpCommandSequence sequence = new ChangeUserFtpCommandSequence( reinitCommand, userCommand, passwordCommand, accountCommand );
			try
			{
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Logs into the FTP server with the user name and password of the active ftp connection.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndChangeUser"/> method.</returns>
		public IAsyncResult BeginChangeUser( AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ChangingUser );
			try
			{
				return BeginChangeUser( commandChannel, new ReinitFtpCommand(), new UserFtpCommand(), new PasswordFtpCommand(), null, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ChangingUser );
				throw;
			}
		}

		/// <summary>
		/// Logs into the FTP server with the specified user name and password.
		/// </summary>
		/// <param name="userName">The user name to use when logging in.</param>
		/// <param name="password">The password to pass the server.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndChangeUser"/> method.</returns>
		/// <exception cref="ArgumentNullException">userName is null.</exception>
		/// <exception cref="ArgumentNullException">password is null.</exception>
		public IAsyncResult BeginChangeUser( string userName, string password, AsyncCallback callback, object state )
		{
			if( userName == null )
				throw new ArgumentNullException( "userName" );

			if( password == null )
				throw new ArgumentNullException( "password" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ChangingUser );
			try
			{
				return BeginChangeUser( commandChannel, new ReinitFtpCommand(), new UserFtpCommand( userName ), new PasswordFtpCommand( password ), null, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ChangingUser );
				throw;
			}
		}

		/// <summary>
		/// Logs into the FTP server with the specified user name, password and account.
		/// </summary>
		/// <param name="userName">The user name to use when logging in.</param>
		/// <param name="password">The password to pass the server.</param>
		/// <param name="accountName">The account to use when logging in.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the login operation.
		/// This object should always be closed by calling the <see cref="EndChangeUser"/> method.</returns>
		/// <exception cref="ArgumentNullException">userName is null.</exception>
		/// <exception cref="ArgumentNullException">password is null.</exception>
		/// <exception cref="ArgumentNullException">accountName is null.</exception>
		public IAsyncResult BeginChangeUser( string userName, string password, string accountName, AsyncCallback callback, object state )
		{
			if( userName == null )
				throw new ArgumentNullException( "userName" );

			if( password == null )
				throw new ArgumentNullException( "password" );

			if( accountName == null )
				throw new ArgumentNullException( "accountName" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ChangingUser );
			try
			{
				return BeginChangeUser( commandChannel, new ReinitFtpCommand(), new UserFtpCommand( userName ), new PasswordFtpCommand( password ), new AccountFtpCommand( accountName ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ChangingUser );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginChangeUser"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginChangeUser"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginChangeUser"/> method.</exception>
		public void EndChangeUser( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ChangeUserFtpCommandSequence sequence = ftpCommandAsyncResult.Command as ChangeUserFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( sequence.CommandChannel, FtpClientState.ChangingUser );
				sequence.Dispose();
			}
		}
		#endregion

		#region Disconnecting from the FTP Server

		private IAsyncResult BeginDisconnect( FtpCommandChannel commandChannel, QuitFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Disconnects this instance from the FTP server. This method returns another <see cref="IAsyncResult"/> object you can use to wait until the disconnection takes place.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndDisconnect"/> method.</returns>
		public IAsyncResult BeginDisconnect( AsyncCallback callback, object state )
		{
			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.Disconnecting );
			try
			{
				// try to send QUIT command to properly logout
				QuitFtpCommand command = new QuitFtpCommand();
				try
				{
					BeginDisconnect( commandChannel, command, new AsyncCallback( QuitCompleted ), command );
				}
				catch( FtpIOException )
				{ // most likely the server has forcibly closed the connection
					command.Dispose();
				}
				catch
				{
					command.Dispose();
					throw;
				}
			}
			finally
			{
				commandChannel.Disconnect();
			}

			// return an asyncresult object that is already in a completed state
			FtpAsyncResult ar = new FtpAsyncResult( callback, state );
			ar.Complete( null, null, true );
			return ar;
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginDisconnect"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginDisconnect"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginDisconnect"/> method.</exception>
		public void EndDisconnect( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the test)
			FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;
			if( ftpAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				if( !BaseFtpCommand.GlobalWaitOne( ftpAsyncResult.AsyncWaitHandle, Engine.DefaultTimeout ) )
					throw new FtpInternalException( "Disconnection timed-out, which should never happen.", new FtpTimeoutException( "The FTP command execution timed-out." ) );
			}
			finally
			{
				ftpAsyncResult.Dispose();
			}
		}
		#endregion

		#region Navigating the Server Filesystem

		private IAsyncResult BeginGetCurrentFolder( FtpCommandChannel commandChannel, CurrentFolderFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Returns the current folder on the target FTP server.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetCurrentFolder"/> method.</returns>
		public IAsyncResult BeginGetCurrentFolder( AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingCurrentFolder );
			CurrentFolderFtpCommand command = null;
			try
			{
				command = new CurrentFolderFtpCommand();
				return BeginGetCurrentFolder( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.GettingCurrentFolder );
				throw;
			}

		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetCurrentFolder"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetCurrentFolder"/> method.</param>
		/// <returns>A string containing the current folder.</returns>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginGetCurrentFolder"/> method.</exception>
		public string EndGetCurrentFolder( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			CurrentFolderFtpCommand command = ftpCommandAsyncResult.Command as CurrentFolderFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
				return ServerToLocal( command.CurrentFolder );
			}
			finally
			{
				ResetState( command.CommandChannel, FtpClientState.GettingCurrentFolder );
				command.Dispose();
			}
		}

		private IAsyncResult BeginChangeCurrentFolder( FtpCommandChannel commandChannel, ChangeFolderFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Changes the current folder to the one specified by path on the target FTP server.
		/// </summary>
		/// <param name="folder">The folder to change working directory to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndChangeCurrentFolder"/> method.</returns>
		/// <exception cref="ArgumentNullException">folder is null.</exception>
		public IAsyncResult BeginChangeCurrentFolder( string folder, AsyncCallback callback, object state )
		{
			if( folder == null )
				throw new ArgumentNullException( "folder" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ChangingCurrentFolder );
			ChangeFolderFtpCommand command = null;
			try
			{
				command = new ChangeFolderFtpCommand( LocalToServer( folder ) );
				return BeginChangeCurrentFolder( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.ChangingCurrentFolder );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginChangeCurrentFolder"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginChangeCurrentFolder"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginChangeCurrentFolder"/> method.</exception>
		public void EndChangeCurrentFolder( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ChangeFolderFtpCommand command = ftpCommandAsyncResult.Command as ChangeFolderFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( command.CommandChannel, FtpClientState.ChangingCurrentFolder );
				command.Dispose();
			}
		}

		private IAsyncResult BeginChangeToParentFolder( FtpCommandChannel commandChannel, ChangeToParentFolderFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Changes the current working directory to the parent directory on the target FTP server.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndChangeToParentFolder"/> method.</returns>
		public IAsyncResult BeginChangeToParentFolder( AsyncCallback callback, object state )
		{
			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ChangingToParentFolder );
			ChangeToParentFolderFtpCommand command = null;
			try
			{
				command = new ChangeToParentFolderFtpCommand();
				return BeginChangeToParentFolder( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.ChangingToParentFolder );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginChangeToParentFolder"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginChangeToParentFolder"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginChangeToParentFolder"/> method.</exception>
		public void EndChangeToParentFolder( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ChangeToParentFolderFtpCommand command = ftpCommandAsyncResult.Command as ChangeToParentFolderFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( command.CommandChannel, FtpClientState.ChangingToParentFolder );
				command.Dispose();
			}
		}

		private IAsyncResult BeginCreateFolder( FtpCommandChannel commandChannel, CreateFolderFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Creates a new folder on the FTP server.
		/// </summary>
		/// <param name="folder">The folder to be created.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndCreateFolder"/> method.</returns>
		/// <exception cref="ArgumentNullException">folder is null.</exception>
		/// <exception cref="ArgumentException">folder contains an empty string.</exception>
		public IAsyncResult BeginCreateFolder( string folder, AsyncCallback callback, object state )
		{
			if( folder == null )
				throw new ArgumentNullException( "folder" );

			if( folder.Length == 0 )
				throw new ArgumentException( "The folder name cannot be empty.", "folder" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.CreatingFolder );
			CreateFolderFtpCommand command = null;
			try
			{
				command = new CreateFolderFtpCommand( LocalToServer( folder ) );
				return BeginCreateFolder( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.CreatingFolder );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginCreateFolder"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginCreateFolder"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginCreateFolder"/> method.</exception>
		public void EndCreateFolder( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			CreateFolderFtpCommand command = ftpCommandAsyncResult.Command as CreateFolderFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( command.CommandChannel, FtpClientState.CreatingFolder );
				command.Dispose();
			}
		}

		private IAsyncResult BeginDeleteFolder( FtpCommandChannel commandChannel, RemoveFolderFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		private IAsyncResult BeginDeleteFolderRecursive( FtpCommandChannel commandChannel, string folder, AsyncCallback callback, object state )
		{
			DeleteFolderFtpCommandSequence sequence = new DeleteFolderFtpCommandSequence( folder, this, ListingParsers );
			try
			{
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Deletes the folder specified on the target FTP server.
		/// </summary>
		/// <param name="folder">The folder to delete.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndDeleteFolder"/> method.</returns>
		/// <exception cref="ArgumentNullException">folder is null.</exception>
		/// <exception cref="ArgumentException">folder contains an empty string.</exception>
		public IAsyncResult BeginDeleteFolder( string folder, AsyncCallback callback, object state )
		{
			if( folder == null )
				throw new ArgumentNullException( "folder" );

			if( folder.Length == 0 )
				throw new ArgumentException( "The folder name cannot be empty.", "folder" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.DeletingFolder );
			RemoveFolderFtpCommand command = null;
			try
			{
				command = new RemoveFolderFtpCommand( LocalToServer( folder ) );
				return BeginDeleteFolder( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.DeletingFolder );
				throw;
			}
		}

		/// <summary>
		/// Deletes the folder specified on the target FTP server.
		/// </summary>
		/// <param name="folder">The folder to delete.</param>
		/// <param name="recursive">Indicates whether the delete operation should be recursive or not. A value of true makes it recursive, false just tries to remove the folder.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndDeleteFolder"/> method.</returns>
		/// <exception cref="ArgumentNullException">folder is null.</exception>
		/// <exception cref="ArgumentException">folder contains an empty string.</exception>
		public IAsyncResult BeginDeleteFolder( string folder, bool recursive, AsyncCallback callback, object state )
		{
			if( folder == null )
				throw new ArgumentNullException( "folder" );

			if( folder.Length == 0 )
				throw new ArgumentException( "The folder name cannot be empty.", "folder" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.DeletingFolder );
			RemoveFolderFtpCommand command = null;
			try
			{
				folder = LocalToServer( folder );

				if( recursive )
					return BeginDeleteFolderRecursive( commandChannel, folder, callback, state );

				command = new RemoveFolderFtpCommand( folder );
				return BeginDeleteFolder( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.DeletingFolder );
				throw;
			}
		}
		
		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginDeleteFolder"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginDeleteFolder"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginDeleteFolder"/> method.</exception>
		public void EndDeleteFolder( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			DeleteFolderFtpCommandSequence sequence = ftpCommandAsyncResult.Command as DeleteFolderFtpCommandSequence;
			if( sequence != null )
			{
				try
				{
					sequence.EndExecute( asyncResult );
				}
				finally
				{
					ResetState( sequence.CommandChannel, FtpClientState.DeletingFolder );
					sequence.Dispose();
				}
			}
			else
			{
				// store it locally (because of the test)
				RemoveFolderFtpCommand command = ftpCommandAsyncResult.Command as RemoveFolderFtpCommand;
				if( command == null )
					throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

				try
				{
					command.EndExecute( asyncResult );
				}
				finally
				{
					ResetState( command.CommandChannel, FtpClientState.DeletingFolder );
					command.Dispose();
				}
			}
		}

		private IAsyncResult BeginDeleteFile( FtpCommandChannel commandChannel, DeleteFileFtpCommand command, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return command.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Deletes the specified file on the target FTP server.
		/// </summary>
		/// <param name="file">The file to be deleted.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndDeleteFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">file is null.</exception>
		/// <exception cref="ArgumentException">file contains an empty string.</exception>
		public IAsyncResult BeginDeleteFile( string file, AsyncCallback callback, object state )
		{
			if( file == null )
				throw new ArgumentNullException( "file" );

			if( file.Length == 0 )
				throw new ArgumentException( "The file cannot be empty.", "file" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.DeletingFile );
			DeleteFileFtpCommand command = null;
			try
			{
				command = new DeleteFileFtpCommand( LocalToServer( file ) );
				return BeginDeleteFile( commandChannel, command, callback, state );
			}
			catch
			{
				if( command != null )
					command.Dispose();
				ResetState( commandChannel, FtpClientState.DeletingFile );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginDeleteFile"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginDeleteFile"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginDeleteFile"/> method.</exception>
		public void EndDeleteFile( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			DeleteFileFtpCommand command = ftpCommandAsyncResult.Command as DeleteFileFtpCommand;
			if( command == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				command.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( command.CommandChannel, FtpClientState.DeletingFile );
				command.Dispose();
			}
		}

		private IAsyncResult BeginRenameFile( FtpCommandChannel commandChannel, RenameFromFtpCommand fromCommand, RenameToFtpCommand toCommand, AsyncCallback callback, object state )
		{
			RenameFileFtpCommandSequence sequence = new RenameFileFtpCommandSequence( fromCommand, toCommand );
			try
			{
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Renames a file on the target FTP server.
		/// </summary>
		/// <param name="currentFilename">The file to be renamed.</param>
		/// <param name="newFilename">The new name of the file.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndRenameFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">currentFilename is null.</exception>
		/// <exception cref="ArgumentNullException">newFilename is null.</exception>
		/// <exception cref="ArgumentException">currentFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">newFilename contains an empty string.</exception>
		public IAsyncResult BeginRenameFile( string currentFilename, string newFilename, AsyncCallback callback, object state )
		{
			if( currentFilename == null )
				throw new ArgumentNullException( "currentFilename" );

			if( newFilename == null )
				throw new ArgumentNullException( "newFilename" );

			if( currentFilename.Length == 0 )
				throw new ArgumentException( "The currentFilename cannot be empty.", "currentFilename" );

			if( newFilename.Length == 0 )
				throw new ArgumentException( "The newFilename cannot be empty.", "newFilename" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.RenamingFile );
			RenameFromFtpCommand fromCommand = null;
			RenameToFtpCommand toCommand = null;
			try
			{
				fromCommand = new RenameFromFtpCommand( LocalToServer( currentFilename ) );
				toCommand = new RenameToFtpCommand( LocalToServer( newFilename ) );
				return BeginRenameFile( commandChannel, fromCommand, toCommand, callback, state );
			}
			catch
			{
				if( fromCommand != null )
					fromCommand.Dispose();
				if( toCommand != null )
					toCommand.Dispose();
				ResetState( commandChannel, FtpClientState.RenamingFile );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginRenameFile"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginRenameFile"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginRenameFile"/> method.</exception>
		public void EndRenameFile( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			RenameFileFtpCommandSequence sequence = ftpCommandAsyncResult.Command as RenameFileFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				ResetState( sequence.CommandChannel, FtpClientState.RenamingFile );
				sequence.Dispose();
			}
		}
		#endregion

		#region Getting File and Folder Listings

		private IAsyncResult BeginGetFolderContents( FtpCommandChannel commandChannel, ListFtpCommand listCommand, bool parsed, AsyncCallback callback, object state )
		{
			ListFtpCommandSequence sequence = parsed ? new ListFtpCommandSequence( listCommand, this, ListingParsers ) : new ListFtpCommandSequence( listCommand, this );
			try
			{
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Gets a listing of the files and folders in the current folder, all parsed and compiled into a list of <see cref="FtpItemInfoList"/> objects.
		/// </summary>
		/// <param name="remoteFileMask">The file mask. Usually a file name (to get info about a specific file) or '*' (to get info about all files).</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetFolderContents"/> method.</returns>
		public System.IAsyncResult BeginGetFolderContents( string remoteFileMask, AsyncCallback callback, object state )
		{
			if( remoteFileMask == null )
				throw new ArgumentNullException( "remoteFileMask" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingFolderContents );
			try
			{
				return BeginGetFolderContents( commandChannel, new ListFtpCommand( LocalToServer( remoteFileMask ) ), true, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.GettingFolderContents );
				throw;
			}
		}

		/// <summary>
		/// Gets a listing of the files and folders in the current folder, all parsed and compiled into a list of <see cref="FtpItemInfoList"/> objects.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetFolderContents"/> method.</returns>
		public System.IAsyncResult BeginGetFolderContents( System.AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingFolderContents );
			try
			{
				return BeginGetFolderContents( commandChannel, new ListFtpCommand(), true, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.GettingFolderContents );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetFolderContents"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetFolderContents"/> method.</param>
		/// <returns>Returns an <see cref="FtpItemInfoList"/> object representing all the files and folders in the current folder.</returns>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginGetFolderContents"/> method.</exception>
		public FtpItemInfoList EndGetFolderContents( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ListFtpCommandSequence sequence = ftpCommandAsyncResult.Command as ListFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
				return sequence.Items;
			}
			finally
			{
				ResetState( sequence.CommandChannel, FtpClientState.GettingFolderContents );
				sequence.Dispose();
			}
		}

		/// <summary>
		/// Gets a listing of the files and folders in the current folder, returned as a <see cref="StringList"/> object.
		/// </summary>
		/// <param name="remoteFileMask">The file mask. Usually a file name (to get info about a specific file) or '*' (to get info about all files).</param>
		/// <param name="namesOnly">Whether to return just the file names or more details.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetRawFolderContents"/> method.</returns>
		public System.IAsyncResult BeginGetRawFolderContents( string remoteFileMask, bool namesOnly, AsyncCallback callback, object state )
		{
			if( remoteFileMask == null )
				throw new ArgumentNullException( "remoteFileMask" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingFolderContents );
			try
			{
				ListFtpCommand listCommand = new ListFtpCommand( LocalToServer( remoteFileMask ), namesOnly );
				return BeginGetFolderContents( commandChannel, listCommand, false, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.GettingFolderContents );
				throw;
			}
		}

		/// <summary>
		/// Gets a listing of the files and folders in the current folder, returned as a <see cref="StringList"/> object.
		/// </summary>
		/// <param name="remoteFileMask">The file mask. Usually a file name (to get info about a specific file) or '*' (to get info about all files).</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetRawFolderContents"/> method.</returns>
		public System.IAsyncResult BeginGetRawFolderContents( string remoteFileMask, System.AsyncCallback callback, object state )
		{
			if( remoteFileMask == null )
				throw new ArgumentNullException( "remoteFileMask" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingFolderContents );
			try
			{
				return BeginGetFolderContents( commandChannel, new ListFtpCommand( LocalToServer( remoteFileMask ) ), false, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.GettingFolderContents );
				throw;
			}
		}

		/// <summary>
		/// Gets a listing of the files and folders in the current folder, returned as a <see cref="StringList"/> object.
		/// </summary>
		/// <param name="namesOnly">Whether to return just the file names or more details.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetRawFolderContents"/> method.</returns>
		public System.IAsyncResult BeginGetRawFolderContents( bool namesOnly, AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingFolderContents );
			try
			{
				ListFtpCommand listCommand = new ListFtpCommand( namesOnly );
				return BeginGetFolderContents( commandChannel, listCommand, false, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.GettingFolderContents );
				throw;
			}
		}

		/// <summary>
		/// Gets a listing of the files and folders in the current folder, returned as a <see cref="StringList"/> object.
		/// </summary>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetRawFolderContents"/> method.</returns>
		public System.IAsyncResult BeginGetRawFolderContents( System.AsyncCallback callback, object state )
		{
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.GettingFolderContents );
			try
			{
				return BeginGetFolderContents( commandChannel, new ListFtpCommand(), false, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.GettingFolderContents );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetRawFolderContents"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetRawFolderContents"/> method.</param>
		/// <returns>
		/// Returns a <see cref="StringList"/> object containing the raw FTP responses.
		/// </returns>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginGetRawFolderContents"/> method.</exception>
		public StringList EndGetRawFolderContents( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ListFtpCommandSequence sequence = ftpCommandAsyncResult.Command as ListFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
				return sequence.Lines;
			}
			finally
			{
				ResetState( sequence.CommandChannel, FtpClientState.GettingFolderContents );
				sequence.Dispose();
			}
		}
		#endregion

		#region Receiving Files from an FTP Server

		private IAsyncResult BeginReceiveFile( FtpCommandChannel commandChannel, RestartFtpCommand restartCommand, RetrieveFileFtpCommand retrieveCommand, AsyncCallback callback, object state )
		{
			TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand( false );
			DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();

			ReceiveFileFtpCommandSequence sequence = new ReceiveFileFtpCommandSequence( typeCommand, dataCommand, restartCommand, retrieveCommand );
			try
			{
				sequence.FileTransferStatus += new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.ReceivingFile += new TransferringFileEventHandler( OnSequenceReceivingFile );
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.ReceivingFile -= new TransferringFileEventHandler( OnSequenceReceivingFile );
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Receives the named remote file and stores it in the given local file.
		/// </summary>
		/// <param name="remoteFilename">The name of the remote file to download.</param>
		/// <param name="localFilename">The name of the local file to store the downloaded data in.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		public IAsyncResult BeginReceiveFile( string remoteFilename, string localFilename, AsyncCallback callback, object state )
		{
			return BeginReceiveFile( remoteFilename, localFilename, false, callback, state );
		}

		/// <summary>
		/// Receives the named remote file and stores it in the given local file.
		/// </summary>
		/// <param name="remoteFilename">The name of the remote file to download.</param>
		/// <param name="localFilename">The name of the local file to store the downloaded data in.</param>
		/// <param name="append">true to store the downloaded data in the file, appending to the local file if it already exists; false to overwrite the local file if it exists.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		public IAsyncResult BeginReceiveFile( string remoteFilename, string localFilename, bool append, AsyncCallback callback, object state )
		{
			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The localFilename cannot be empty.", "localFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ReceivingFile );
			try
			{
				return BeginReceiveFile( commandChannel, null, new RetrieveFileFtpCommand( LocalToServer( remoteFilename ), localFilename, !append ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ReceivingFile );
				throw;
			}
		}

		/// <summary>
		/// Receives a named remote file from a given offset and stores it in the given local file.
		/// </summary>
		/// <param name="remoteFilename">The name of the file on the target FTP server to be received.</param>
		/// <param name="offset">The local position in the file at which to begin storing the data.</param>
		/// <param name="localFilename">The name of the local file to store the downloaded data to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than zero.</exception>
		public IAsyncResult BeginReceiveFile( string remoteFilename, long offset, string localFilename, AsyncCallback callback, object state )
		{
			return BeginReceiveFile( remoteFilename, offset, localFilename, false, callback, state );
		}

		/// <summary>
		/// Receives a named remote file from a given offset and stores it in the given local file.
		/// </summary>
		/// <param name="remoteFilename">The name of the file on the target FTP server to be received.</param>
		/// <param name="offset">The local position in the file at which to begin storing the data.</param>
		/// <param name="localFilename">The name of the local file to store the downloaded data to.</param>
		/// <param name="append">true to store the downloaded data in the file, appending to the local file if it already exists; false to overwrite the local file if it exists.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than zero.</exception>
		public IAsyncResult BeginReceiveFile( string remoteFilename, long offset, string localFilename, bool append, AsyncCallback callback, object state )
		{
			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			if( offset < 0 )
				ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The restart offset cannot be less than zero." );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The localFilename cannot be empty.", "localFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ReceivingFile );
			try
			{
				return BeginReceiveFile( commandChannel, offset == 0L ? null : new RestartFtpCommand( offset ), new RetrieveFileFtpCommand( LocalToServer( remoteFilename ), localFilename, !append ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ReceivingFile );
				throw;
			}
		}

		/// <summary>
		/// Receives the named remote file and writes it to the destination stream.
		/// </summary>
		/// <param name="remoteFilename">The name of the remote file to download.</param>
		/// <param name="destination">The stream to write the received file to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentNullException">destination is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">destination is not writable.</exception>
		public IAsyncResult BeginReceiveFile( string remoteFilename, System.IO.Stream destination, AsyncCallback callback, object state )
		{
			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( destination == null )
				throw new ArgumentNullException( "destination" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			if( !destination.CanWrite )
				throw new ArgumentException( "The destination stream must be writable.", "destination" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ReceivingFile );
			try
			{
				return BeginReceiveFile( commandChannel, null, new RetrieveFileFtpCommand( LocalToServer( remoteFilename ), destination ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ReceivingFile );
				throw;
			}
		}

		/// <summary>
		/// Receives a named remote file from a given offset and writes it to the destination stream.
		/// </summary>
		/// <param name="remoteFilename">The name of the file on the target FTP server to be received.</param>
		/// <param name="offset">The local position in the destination at which to begin writing the received data.</param>
		/// <param name="destination">The stream to write the received file to.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentNullException">destination is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">destination is not writable.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than zero.</exception>
		public IAsyncResult BeginReceiveFile( string remoteFilename, long offset, System.IO.Stream destination, AsyncCallback callback, object state )
		{
			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( destination == null )
				throw new ArgumentNullException( "destination" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			if( offset < 0 )
				ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The restart offset cannot be less than zero." );

			if( !destination.CanWrite )
				throw new ArgumentException( "The destination stream must be writable.", "destination" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ReceivingFile );
			try
			{
				return BeginReceiveFile( commandChannel, offset == 0L ? null : new RestartFtpCommand( offset ), new RetrieveFileFtpCommand( LocalToServer( remoteFilename ), destination ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ReceivingFile );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginReceiveFile"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginReceiveFile"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginReceiveFile"/> method.</exception>
		public void EndReceiveFile( System.IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ReceiveFileFtpCommandSequence sequence = ftpCommandAsyncResult.Command as ReceiveFileFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.ReceivingFile -= new TransferringFileEventHandler( OnSequenceReceivingFile );
				ResetState( sequence.CommandChannel, FtpClientState.ReceivingFile );
				sequence.Dispose();
			}
		}
		#endregion

		#region Receiving Multiple Files from an FTP Server

		private IAsyncResult BeginReceiveMultipleFiles( FtpCommandChannel commandChannel, ReceiveMultipleFilesFtpCommandSequence receiveSequence, AsyncCallback callback, object state )
		{
			try
			{
				receiveSequence.FileTransferStatus += new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				receiveSequence.ReceivingFile += new TransferringFileEventHandler( OnSequenceReceivingFile );
				receiveSequence.MultipleFileTransferError += new MultipleFileTransferErrorEventHandler( OnSequenceError );
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return receiveSequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				receiveSequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				receiveSequence.ReceivingFile -= new TransferringFileEventHandler( OnSequenceReceivingFile );
				receiveSequence.MultipleFileTransferError -= new MultipleFileTransferErrorEventHandler( OnSequenceError );
				receiveSequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Receives a set of named remote files from the current folder on the target FTP server. The local file names are the same as the remote ones.
		/// </summary>
		/// <param name="remoteFileMask">The name of the remote files to download. Usual wildcards are accepted.</param>
		/// <param name="localFolder">The name of the local folder where downloaded data will be stored.</param>
		/// <param name="recursive">To also receive files from any existing subfolders on the current working directory.</param>
		/// <param name="recreateFolderStructure">Whether the remote folder structure should be recreated in the local folder.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndReceiveMultipleFiles"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFileMask is null.</exception>
		/// <exception cref="ArgumentNullException">localFolder is null.</exception>
		/// <exception cref="ArgumentException">localFolder contains an empty string.</exception>
		public IAsyncResult BeginReceiveMultipleFiles( string remoteFileMask, string localFolder, bool recursive, bool recreateFolderStructure, AsyncCallback callback, object state )
		{
			if( remoteFileMask == null )
				throw new ArgumentNullException( "remoteFileMask" );

			if( localFolder == null )
				throw new ArgumentNullException( "localFolder" );

			if( localFolder.Length == 0 )
				throw new ArgumentException( "The localFolder cannot be empty.", "localFolder" );

			// load everything now, because the path might change during transfer
			string currentFolder = String.Empty;
			string searchPattern = String.Empty;
			if( remoteFileMask.Length > 0 )
			{
				remoteFileMask = LocalToServer( remoteFileMask );
				currentFolder = System.IO.Path.GetDirectoryName( remoteFileMask );
				searchPattern = System.IO.Path.GetFileName( remoteFileMask );
			}

			AbstractFolder localFolderInfo = null;
			try
			{
				localFolderInfo = new DiskFolder( localFolder );
			}
			catch( FileSystemException ex )
			{
				ThrowException.ThrowArgumentException( "The localFolder does not contain a valid folder name.", "localFolder", ex );
			}

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ReceivingMultipleFiles );
			try
			{
				ReceiveMultipleFilesFtpCommandSequence receiveSequence = new ReceiveMultipleFilesFtpCommandSequence( currentFolder, searchPattern, localFolderInfo, recursive, recreateFolderStructure, this, ListingParsers );
				return BeginReceiveMultipleFiles( commandChannel, receiveSequence, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.ReceivingMultipleFiles );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginReceiveMultipleFiles"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginReceiveMultipleFiles"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginReceiveMultipleFiles"/> method.</exception>
		public void EndReceiveMultipleFiles( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			ReceiveMultipleFilesFtpCommandSequence receiveSequence = ftpCommandAsyncResult.Command as ReceiveMultipleFilesFtpCommandSequence;
			if( receiveSequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				receiveSequence.EndExecute( asyncResult );
			}
			finally
			{
				receiveSequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				receiveSequence.ReceivingFile -= new TransferringFileEventHandler( OnSequenceReceivingFile );
				receiveSequence.MultipleFileTransferError -= new MultipleFileTransferErrorEventHandler( OnSequenceError );
				ResetState( receiveSequence.CommandChannel, FtpClientState.ReceivingMultipleFiles );
				receiveSequence.Dispose();
			}
		}
		#endregion

		#region Sending Files to the FTP Server

		private IAsyncResult BeginSendFile( FtpCommandChannel commandChannel, BaseStoreFileFtpCommand storeCommand, AsyncCallback callback, object state )
		{
			TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand( false );
			DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();

			AllocateFtpCommand allocateCommand = null;
			if( PreAllocateStorage && storeCommand.LocalFileSize > 0 )
				allocateCommand = new AllocateFtpCommand( storeCommand.LocalFileSize );

			SendFileFtpCommandSequence sequence = new SendFileFtpCommandSequence( typeCommand, dataCommand, allocateCommand, storeCommand );
			try
			{
				sequence.FileTransferStatus += new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.SendingFile += new TransferringFileEventHandler( OnSequenceSendingFile );
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
				sequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Sends a named file from the FTP client to the target FTP server. The target FTP server file name will be the same as the sent file name.
		/// </summary>
		/// <param name="localFilename">The name of the file to be sent.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		public IAsyncResult BeginSendFile( string localFilename, AsyncCallback callback, object state )
		{
			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The local filename cannot be empty.", "localFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				string filename = System.IO.Path.GetFileName( localFilename );
				return BeginSendFile( commandChannel, new StoreFileFtpCommand( localFilename, filename ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Sends a named file from the FTP client to the target FTP server. The target FTP server file name will be the same as the sent file name.
		/// </summary>
		/// <param name="localFilename">The name of the file to be sent.</param>
		/// <param name="append">true to append data to a file in the target media; false to overwrite an existing file.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		public IAsyncResult BeginSendFile( string localFilename, bool append, AsyncCallback callback, object state )
		{
			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The local filename cannot be empty.", "localFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				string filename = System.IO.Path.GetFileName( localFilename );
				BaseStoreFileFtpCommand storeCommand = append ? (BaseStoreFileFtpCommand)new AppendFileFtpCommand( localFilename, filename ) : new StoreFileFtpCommand( localFilename, filename );
				return BeginSendFile( commandChannel, storeCommand, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Sends a named file from the FTP client to the target FTP server.
		/// </summary>
		/// <param name="localFilename">The name of the file to be sent.</param>
		/// <param name="remoteFilename">The name to store the file on the target FTP server.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		public IAsyncResult BeginSendFile( string localFilename, string remoteFilename, AsyncCallback callback, object state )
		{
			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The localFilename cannot be empty.", "localFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				StoreFileFtpCommand storeCommand = new StoreFileFtpCommand( localFilename, LocalToServer( remoteFilename ) );
				return BeginSendFile( commandChannel, storeCommand, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Sends a named file from the FTP client to the target FTP server.
		/// </summary>
		/// <param name="localFilename">The name of the file to be sent.</param>
		/// <param name="remoteFilename">The name to store the file on the target FTP server.</param>
		/// <param name="append">true to append data to a file in the target media; false to overwrite an existing file.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		public IAsyncResult BeginSendFile( string localFilename, string remoteFilename, bool append, AsyncCallback callback, object state )
		{
			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The localFilename cannot be empty.", "localFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				remoteFilename = LocalToServer( remoteFilename );
				BaseStoreFileFtpCommand storeCommand = append ? (BaseStoreFileFtpCommand)new AppendFileFtpCommand( localFilename, remoteFilename ) : new StoreFileFtpCommand( localFilename, remoteFilename );
				return BeginSendFile( commandChannel, storeCommand, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Sends the source stream to the target FTP server.
		/// </summary>
		/// <param name="source">The stream to be sent.</param>
		/// <param name="remoteFilename">The file name to use on the target FTP server.</param>
		/// <param name="append">true to append data to a file in the target media; false to overwrite an existing file.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">source is null.</exception>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">source is not readable.</exception>
		public IAsyncResult BeginSendFile( System.IO.Stream source, string remoteFilename, bool append, AsyncCallback callback, object state )
		{
			if( source == null )
				throw new ArgumentNullException( "source" );

			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			if( !source.CanRead )
				throw new ArgumentException( "The source stream must be readable.", "source" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				remoteFilename = LocalToServer( remoteFilename );
				BaseStoreFileFtpCommand storeCommand = append ? (BaseStoreFileFtpCommand)new AppendFileFtpCommand( source, remoteFilename ) : new StoreFileFtpCommand( source, remoteFilename );
				return BeginSendFile( commandChannel, storeCommand, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Sends the source stream to the target FTP server.
		/// </summary>
		/// <param name="source">The stream to be sent.</param>
		/// <param name="remoteFilename">The file name to use on the target FTP server.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFile"/> method.</returns>
		/// <exception cref="ArgumentNullException">source is null.</exception>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentException">source is not readable.</exception>
		public IAsyncResult BeginSendFile( System.IO.Stream source, string remoteFilename, AsyncCallback callback, object state )
		{
			return BeginSendFile( source, remoteFilename, false, callback, state );
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the either <see cref="BeginSendFile(string,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,bool,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,string,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,string,bool,AsyncCallback,object)"/>, <see cref="BeginSendFile(System.IO.Stream,string,AsyncCallback,object)"/> or <see cref="BeginSendFile(System.IO.Stream,string,bool,AsyncCallback,object)"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling either <see cref="BeginSendFile(string,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,bool,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,string,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,string,bool,AsyncCallback,object)"/>, <see cref="BeginSendFile(System.IO.Stream,string,AsyncCallback,object)"/> or <see cref="BeginSendFile(System.IO.Stream,string,bool,AsyncCallback,object)"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling either <see cref="BeginSendFile(string,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,bool,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,string,AsyncCallback,object)"/>, <see cref="BeginSendFile(string,string,bool,AsyncCallback,object)"/>, <see cref="BeginSendFile(System.IO.Stream,string,AsyncCallback,object)"/> or <see cref="BeginSendFile(System.IO.Stream,string,bool,AsyncCallback,object)"/> method.</exception>
		public void EndSendFile( System.IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			SendFileFtpCommandSequence sequence = ftpCommandAsyncResult.Command as SendFileFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
				ResetState( sequence.CommandChannel, FtpClientState.SendingFile );
				sequence.Dispose();
			}
		}

		/// <summary>
		/// Sends a file to the target FTP server. The target ftp server file name will be defined by the target FTP server.
		/// </summary>
		/// <param name="localFilename">The name of the file to be sent.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFileToUniqueName"/> method.</returns>
		/// <exception cref="ArgumentNullException">localFilename is null.</exception>
		/// <exception cref="ArgumentException">localFilename contains an empty string.</exception>
		public IAsyncResult BeginSendFileToUniqueName( string localFilename, AsyncCallback callback, object state )
		{
			if( localFilename == null )
				throw new ArgumentNullException( "localFilename" );

			if( localFilename.Length == 0 )
				throw new ArgumentException( "The local filename cannot be empty.", "localFilename" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				return BeginSendFile( commandChannel, new StoreUniqueFileFtpCommand( localFilename ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Sends a file to the target FTP server. The target ftp server file name will be defined by the target FTP server.
		/// </summary>
		/// <param name="source">The stream to be sent.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendFileToUniqueName"/> method.</returns>
		/// <exception cref="ArgumentNullException">source is null.</exception>
		/// <exception cref="ArgumentException">source is not readable.</exception>
		public IAsyncResult BeginSendFileToUniqueName( System.IO.Stream source, AsyncCallback callback, object state )
		{
			if( source == null )
				throw new ArgumentNullException( "source" );

			if( !source.CanRead )
				throw new ArgumentException( "The source stream must be readable.", "source" );

			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );
			try
			{
				return BeginSendFile( commandChannel, new StoreUniqueFileFtpCommand( source ), callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the either <see cref="BeginSendFileToUniqueName(string,AsyncCallback,object)"/> or <see cref="BeginSendFileToUniqueName(System.IO.Stream,AsyncCallback,object)"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling either <see cref="BeginSendFileToUniqueName(string,AsyncCallback,object)"/> or <see cref="BeginSendFileToUniqueName(System.IO.Stream,AsyncCallback,object)"/> method.</param>
		/// <returns>An string containing the file name the file was stored as.</returns>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling either <see cref="BeginSendFileToUniqueName(string,AsyncCallback,object)"/> or <see cref="BeginSendFileToUniqueName(System.IO.Stream,AsyncCallback,object)"/> method.</exception>
		public string EndSendFileToUniqueName( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			SendFileFtpCommandSequence sequence = ftpCommandAsyncResult.Command as SendFileFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// make sure our upload command is indeed STOU
			StoreUniqueFileFtpCommand storeUniqueCommand = sequence.StoreCommand as StoreUniqueFileFtpCommand;
			if( storeUniqueCommand == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
				return storeUniqueCommand.RemoteFilename;
			}
			finally
			{
				sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
				ResetState( sequence.CommandChannel, FtpClientState.SendingFile );
				sequence.Dispose();
			}
		}
		#endregion

		#region Sending Multiple Files to the FTP Server

		private IAsyncResult BeginSendMultipleFiles( FtpCommandChannel commandChannel, SendMultipleFilesFtpCommandSequence sendSequence, AsyncCallback callback, object state )
		{
			try
			{
				sendSequence.FileTransferStatus += new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sendSequence.SendingFile += new TransferringFileEventHandler( OnSequenceSendingFile );
				sendSequence.MultipleFileTransferError += new MultipleFileTransferErrorEventHandler( OnSequenceError );
				SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
				return sendSequence.BeginExecute( commandChannel, sc.AsyncCallback, state );
			}
			catch
			{
				sendSequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sendSequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
				sendSequence.MultipleFileTransferError -= new MultipleFileTransferErrorEventHandler( OnSequenceError );
				sendSequence.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Sends a set of named files from the FTP client to the current folder on the target FTP server.
		/// </summary>
		/// <param name="localFileMask">The names of the files to be sent. Usual wildcards are accepted.</param>
		/// <param name="recursive">To also upload files from any existing subfolders on the current working directory.</param>
		/// <param name="recreateFolderStructure">Whether the local folder structure should be recreated on the target FTP server.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendMultipleFiles"/> method.</returns>
		/// <exception cref="ArgumentNullException">localFileMask is null.</exception>
		public IAsyncResult BeginSendMultipleFiles( string localFileMask, bool recursive, bool recreateFolderStructure, AsyncCallback callback, object state )
		{
			if( localFileMask == null )
				throw new ArgumentNullException( "localFileMask" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingMultipleFiles );
			try
			{
				SendMultipleFilesFtpCommandSequence sendSequence = new SendMultipleFilesFtpCommandSequence( localFileMask, recursive, recreateFolderStructure, PreAllocateStorage, this );
				return BeginSendMultipleFiles( commandChannel, sendSequence, callback, state );
			}
			catch
			{
				ResetState( commandChannel, FtpClientState.SendingMultipleFiles );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginSendMultipleFiles"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginSendMultipleFiles"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginSendMultipleFiles"/> method.</exception>
		public void EndSendMultipleFiles( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			SendMultipleFilesFtpCommandSequence sequence = ftpCommandAsyncResult.Command as SendMultipleFilesFtpCommandSequence;
			if( sequence == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				sequence.EndExecute( asyncResult );
			}
			finally
			{
				sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
				sequence.MultipleFileTransferError -= new MultipleFileTransferErrorEventHandler( OnSequenceError );
				ResetState( sequence.CommandChannel, FtpClientState.SendingMultipleFiles );
				sequence.Dispose();
			}
		}
		#endregion

		#region Sending Custom FTP commands to the server

		private IAsyncResult BeginSendCustomCommand( FtpCommandChannel commandChannel, CustomFtpCommand customCommand, AsyncCallback callback, object state )
		{
			SynchronizingCallback sc = new SynchronizingCallback( m_synchronizingObject, callback );
			return customCommand.BeginExecute( commandChannel, sc.AsyncCallback, state );
		}

		/// <summary>
		/// Sends an arbitrary command to the FTP server.
		/// </summary>
		/// <param name="command">The command to be sent.</param>
		/// <param name="callback">The method to invoke when the operation completes. Can be null.</param>
		/// <param name="state">A user-provided object used to pass arbitrary data to the <see cref="AsyncCallback"/> delegate. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndSendCustomCommand"/> method.</returns>
		/// <exception cref="ArgumentNullException">command is null.</exception>
		/// <exception cref="ArgumentException">command contains an empty string.</exception>
		public IAsyncResult BeginSendCustomCommand( string command, AsyncCallback callback, object state )
		{
			if( command == null )
				throw new ArgumentNullException( "command" );

			if( command.Length == 0 )
				throw new ArgumentException( "The command cannot be empty.", "command" );

			// raise state changed event before we start the action
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingCustomCommand );
			CustomFtpCommand customCommand = null;
			try
			{
				customCommand = new CustomFtpCommand( command );
				return BeginSendCustomCommand( commandChannel, customCommand, callback, state );
			}
			catch
			{
				if( customCommand != null )
					customCommand.Dispose();
				ResetState( commandChannel, FtpClientState.SendingCustomCommand );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginSendCustomCommand"/> method.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginSendCustomCommand"/> method.</param>
		/// <exception cref="ArgumentNullException">asyncResult is null.</exception>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginSendCustomCommand"/> method.</exception>
		public string EndSendCustomCommand( IAsyncResult asyncResult )
		{
			if( asyncResult == null )
				throw new ArgumentNullException( "asyncResult" );

			// store it locally (because of the double test)
			FtpCommandAsyncResult ftpCommandAsyncResult = asyncResult as FtpCommandAsyncResult;
			if( ftpCommandAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			// store it locally (because of the test)
			CustomFtpCommand customCommand = ftpCommandAsyncResult.Command as CustomFtpCommand;
			if( customCommand == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				customCommand.EndExecute( asyncResult );
				return customCommand.ReplyMessage;
			}
			finally
			{
				ResetState( customCommand.CommandChannel, FtpClientState.SendingCustomCommand );
				customCommand.Dispose();
			}
		}
		#endregion

		#region Getting a Stream for reading and writing data

		/// <summary>
		/// Gets a <see cref="System.IO.Stream">stream</see> that can be used to read data from a remote file. You cannot seek on the given stream. 
		/// 
		/// Make sure to close the stream as soon as you have received all data. Keeping the stream open just blocks the connection.
		/// </summary>
		/// <param name="remoteFilename">The name of the remote file to download.</param>
		/// <param name="callback">The method to invoke when operation completes. Can be null.</param>
		/// <param name="state">User-provided object used to pass arbitrary data to the completion method. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetDownloadStream"/> method.</returns>
		public IAsyncResult BeginGetDownloadStream( string remoteFilename, AsyncCallback callback, object state )
		{
			return BeginGetDownloadStream( remoteFilename, 0, callback, state );
		}

		/// <summary>
		/// Gets a <see cref="System.IO.Stream">stream</see> that will allow you to read data from a remote file, starting at the given offset. You cannot seek on the given stream. 
		/// 
		/// Make sure to close the stream as soon as you have received all data. Keeping the stream open just blocks the connection.
		/// </summary>
		/// <param name="remoteFilename">The name of the remote file to download.</param>
		/// <param name="offset">The offset to resume transfer at. The file will effectively be truncated when not 0.</param>
		/// <param name="callback">The method to invoke when operation completes. Can be null.</param>
		/// <param name="state">User-provided object used to pass arbitrary data to the completion method. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetDownloadStream"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than zero.</exception>
		public IAsyncResult BeginGetDownloadStream( string remoteFilename, long offset, AsyncCallback callback, object state )
		{
			// Check preconditions
			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			if( offset < 0L )
				ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The restart offset cannot be less than zero." );

			// We will use the 'asyncState' object to store both the FtpCommandChannel and the asyncResult from her command.
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.ReceivingFile );

			// Localize variables, so we can clean up if an error occurs
			ReceiveFileFtpCommandSequence sequence = null;
			bool sequenceEventsSubscribed = false;
			try
			{
				// Build commands
				TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand( false );
				DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();
				RestartFtpCommand restartCommand = offset == 0 ? null : new RestartFtpCommand( offset );
				RetrieveFileFtpCommand retrieveCommand = new RetrieveFileFtpCommand( LocalToServer( remoteFilename ) );

				// Build command sequence
				sequence = new ReceiveFileFtpCommandSequence( typeCommand, dataCommand, restartCommand, retrieveCommand );

				// Attach
				sequence.FileTransferStatus += new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.ReceivingFile += new TransferringFileEventHandler( OnSequenceReceivingFile );
				sequenceEventsSubscribed = true;

				// Issue command
				IAsyncResult sequenceAsyncResult = sequence.BeginExecute( commandChannel, null, sequence );

				// Complete upon success queueing a call to AcquireDataStream
				FtpAsyncResult ftpAsyncResult = new FtpAsyncResult( sequenceAsyncResult, callback, state );

				// Queue acquire stream
				System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( QueuedAcquireDownloadStream ), ftpAsyncResult );

				// Return
				return ftpAsyncResult;
			}
			catch
			{
				if( sequence != null )
				{
					if( sequenceEventsSubscribed )
					{
						sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
						sequence.ReceivingFile -= new TransferringFileEventHandler( OnSequenceReceivingFile );
					}
					sequence.Dispose();
				}
				ResetState( commandChannel, FtpClientState.ReceivingFile );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object you obtained by calling <see cref="BeginGetDownloadStream"/>; and retrieve the resulting <see cref="System.IO.Stream">stream</see>.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetDownloadStream"/> method.</param>
		/// <returns>Resulting stream.</returns>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginGetDownloadStream"/> method.</exception>
		public System.IO.Stream EndGetDownloadStream( System.IAsyncResult asyncResult )
		{
			// check preconditions
			FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;
			if( ftpAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				// wait for AcquireDataStream to complete
				ftpAsyncResult.AsyncWaitHandle.WaitOne();

				// throw if AcquireDataStream failed
				if( ftpAsyncResult.Error != null )
					throw ftpAsyncResult.Error;

				// return new stream
				return ftpAsyncResult.ReturnValue as System.IO.Stream;
			}
			finally
			{
				ftpAsyncResult.Dispose();
			}
		}

		// This method gets performed by the ThreadPool
		private void QueuedAcquireDownloadStream( object state )
		{
			FtpAsyncResult ftpAsyncResult = state as FtpAsyncResult;
			IAsyncResult sequenceAsyncResult = ftpAsyncResult.UserState as IAsyncResult;
			ReceiveFileFtpCommandSequence sequence = sequenceAsyncResult.AsyncState as ReceiveFileFtpCommandSequence;

			try
			{
				System.IO.Stream dataStream = sequence.RetrieveCommand.AcquireDataStream( Timeout );
				if( dataStream == null )
				{
					sequence.EndExecute( sequenceAsyncResult );
					throw new FtpInternalException( "File transfer completed without any error nor data stream." );
				}
				NotifyStream notifyStream = new NotifyStream( dataStream, sequenceAsyncResult );
				notifyStream.ClosingStream += new ClosingStreamEventHandler( OnDownloadDataStreamClosed );
				notifyStream.PreventWrite();
				ftpAsyncResult.Complete( null, notifyStream );
			}
			catch( Exception error )
			{
				if( sequence != null )
				{
					sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
					sequence.ReceivingFile -= new TransferringFileEventHandler( OnSequenceReceivingFile );
					ResetState( sequence.CommandChannel, FtpClientState.ReceivingFile );
					sequence.Dispose();
				}
				ftpAsyncResult.Complete( error, null );
			}
		}
		#endregion

		#region Getting a Stream for uploading data

		/// <summary>
		/// Gets a <see cref="System.IO.Stream">stream</see> which you can use to asynchronously write to a remote file. Seeking on the target stream is not supported. 
		/// 
		/// Make sure to close the stream as soon as you have finished writing. Keeping the stream open blocks the connection.
		/// </summary>
		/// <param name="remoteFilename">The name of the file on the target FTP server to be sent.</param>
		/// <param name="callback">The method to invoke when operation completes. Can be null.</param>
		/// <param name="state">User-provided object used to pass arbitrary data to the completion method. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetUploadStream"/> method.</returns>

		public IAsyncResult BeginGetUploadStream( string remoteFilename, AsyncCallback callback, object state )
		{
			return BeginGetUploadStream( remoteFilename, false, callback, state );
		}

		/// <summary>
		/// Gets a <see cref="System.IO.Stream">stream</see> which you can use to asynchronously write to a remote file. Seeking on the target stream is not supported. 
		/// 
		/// Make sure to close the stream as soon as you have finished writing. Keeping the stream open blocks the connection.
		/// </summary>
		/// <param name="remoteFilename">The name of the file on the target FTP server to be sent.</param>
		/// <param name="append">true to append data to a file in the target media; false to overwrite an existing file.</param>
		/// <param name="callback">The method to invoke when operation completes. Can be null.</param>
		/// <param name="state">User-provided object used to pass arbitrary data to the completion method. Can be null.</param>
		/// <returns>An <see cref="IAsyncResult"/> object used to track the progress of the operation.
		/// This object should always be closed by calling the <see cref="EndGetUploadStream"/> method.</returns>
		/// <exception cref="ArgumentNullException">remoteFilename is null.</exception>
		/// <exception cref="ArgumentException">remoteFilename contains an empty string.</exception>
		public IAsyncResult BeginGetUploadStream( string remoteFilename, bool append, AsyncCallback callback, object state )
		{
			// Check preconditions
			if( remoteFilename == null )
				throw new ArgumentNullException( "remoteFilename" );

			if( remoteFilename.Length == 0 )
				throw new ArgumentException( "The remoteFilename cannot be empty.", "remoteFilename" );

			// We will use the 'asyncState' object to store both the FtpCommandChannel and the asyncResult from her command.
			FtpCommandChannel commandChannel = SetAsyncState( FtpClientState.SendingFile );

			// Localize variables, so we can clean up if an error occurs
			SendFileFtpCommandSequence sequence = null;
			bool sequenceEventsSubscribed = false;
			try
			{
				// Build commands
				TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand( false );
				DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();
				remoteFilename = LocalToServer( remoteFilename );
				BaseStoreFileFtpCommand storeCommand = append ? (BaseStoreFileFtpCommand)new AppendFileFtpCommand( remoteFilename ) : new StoreFileFtpCommand( remoteFilename );

				// Build command sequence
				sequence = new SendFileFtpCommandSequence( typeCommand, dataCommand, null, storeCommand );

				// Attach
				sequence.FileTransferStatus += new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
				sequence.SendingFile += new TransferringFileEventHandler( OnSequenceSendingFile );
				sequenceEventsSubscribed = true;

				// Issue command
				IAsyncResult sequenceAsyncResult = sequence.BeginExecute( commandChannel, null, sequence );

				// Complete upon success queueing a call to AcquireDataStream
				FtpAsyncResult ftpAsyncResult = new FtpAsyncResult( sequenceAsyncResult, callback, state );

				// Queue acquire stream
				System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( QueuedAcquireUploadStream ), ftpAsyncResult );

				// Return
				return ftpAsyncResult;
			}
			catch
			{
				if( sequence != null )
				{
					if( sequenceEventsSubscribed )
					{
						sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
						sequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
					}
					sequence.Dispose();
				}
				ResetState( commandChannel, FtpClientState.SendingFile );
				throw;
			}
		}

		/// <summary>
		/// Closes an <see cref="IAsyncResult"/> object you obtained by calling <see cref="BeginGetUploadStream"/>; and retrieve the resulting <see cref="System.IO.Stream">stream</see>.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object obtained by calling the <see cref="BeginGetUploadStream"/> method.</param>
		/// <returns>Resulting stream.</returns>
		/// <exception cref="ArgumentException">asyncResult was not created by calling the <see cref="BeginGetUploadStream"/> method.</exception>
		public System.IO.Stream EndGetUploadStream( System.IAsyncResult asyncResult )
		{
			// check preconditions
			FtpAsyncResult ftpAsyncResult = asyncResult as FtpAsyncResult;
			if( ftpAsyncResult == null )
				throw new ArgumentException( "An invalid IAsyncResult was provided.", "asyncResult" );

			try
			{
				// wait for AcquireDataStream to complete
				ftpAsyncResult.AsyncWaitHandle.WaitOne();

				// throw if AcquireDataStream failed
				if( ftpAsyncResult.Error != null )
					throw ftpAsyncResult.Error;

				// return new stream
				return ftpAsyncResult.ReturnValue as System.IO.Stream;
			}
			finally
			{
				ftpAsyncResult.Dispose();
			}
		}

		// This method gets performed by the ThreadPool
		private void QueuedAcquireUploadStream( object state )
		{
			FtpAsyncResult ftpAsyncResult = state as FtpAsyncResult;
			IAsyncResult sequenceAsyncResult = ftpAsyncResult.UserState as IAsyncResult;
			SendFileFtpCommandSequence sequence = sequenceAsyncResult.AsyncState as SendFileFtpCommandSequence;

			try
			{
				System.IO.Stream dataStream = sequence.StoreCommand.AcquireDataStream( Timeout );
				if( dataStream == null )
				{
					sequence.EndExecute( sequenceAsyncResult );
					throw new FtpInternalException( "File transfer completed without any error nor data stream." );
				}
				NotifyStream notifyStream = new NotifyStream( dataStream, sequenceAsyncResult );
				notifyStream.ClosingStream += new ClosingStreamEventHandler( OnUploadDataStreamClosed );
				notifyStream.PreventRead();
				ftpAsyncResult.Complete( null, notifyStream );
			}
			catch( Exception error )
			{
				if( sequence != null )
				{
					sequence.FileTransferStatus -= new FileTransferStatusEventHandler( OnSequenceFileTransferStatus );
					sequence.SendingFile -= new TransferringFileEventHandler( OnSequenceSendingFile );
					ResetState( sequence.CommandChannel, FtpClientState.SendingFile );
					sequence.Dispose();
				}
				ftpAsyncResult.Complete( error, null );
			}
		}
		#endregion

		#region Events firing helper methods

		// This region is the only thing different from the sync class
		internal override void FireParsingListingLine( ParsingListingLineEventArgs e )
		{
			ParsingListingLineEventHandler method = m_parsingListingLineDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireCommandSent( CommandSentEventArgs e )
		{
			CommandSentEventHandler method = m_commandSentDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireReplyReceived( ReplyReceivedEventArgs e )
		{
			ReplyReceivedEventHandler method = m_replyReceivedDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireDisconnected()
		{
			EventHandler method = m_disconnectedDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, EventArgs.Empty } );
				else
					method( this, EventArgs.Empty );
			}
		}

		internal override void FireFileTransferStatus( FileTransferStatusEventArgs e )
		{
			FileTransferStatusEventHandler method = m_fileTransferStatusDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireSendingFile( TransferringFileEventArgs e )
		{
			TransferringFileEventHandler method = m_sendingFileDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireReceivingFile( TransferringFileEventArgs e )
		{
			TransferringFileEventHandler method = m_receivingFileDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireStateChanged()
		{
			EventHandler method = m_stateChangedDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, EventArgs.Empty } );
				else
					method( this, EventArgs.Empty );
			}
		}
		
		internal override void FireMultipleFileTransferError( MultipleFileTransferErrorEventArgs e )
		{
			MultipleFileTransferErrorEventHandler method = m_multipleFileTransferErrorDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireCertificateRequired( CertificateRequiredEventArgs e )
		{
			CertificateRequiredEventHandler method = m_certificateRequiredDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		internal override void FireCertificateReceived( CertificateReceivedEventArgs e )
		{
			CertificateReceivedEventHandler method = m_certificateReceivedDelegate;
			if( method != null )
			{
				if( UseSyncObject() )
					m_synchronizingObject.Invoke( method, new object[] { this, e } );
				else
					method( this, e );
			}
		}

		private bool UseSyncObject()
		{
			return m_preventSynchronization == false && m_synchronizingObject != null && m_synchronizingObject.InvokeRequired;
		}
		#endregion

		#region State handling helper methods

		// This region is the only thing different from the sync class
		internal override FtpCommandChannel SetState( FtpClientState newState )
		{
			try
			{
				return base.SetState( newState );
			}
			finally
			{
				lock( m_lock )
				{
					if( m_synchronizingObject == null || m_synchronizingObject.InvokeRequired == false )
						m_preventSynchronization = true;
				}
			}
		}

		internal FtpCommandChannel SetAsyncState( FtpClientState newState )
		{
			return base.SetState( newState );
		}

		internal override void ResetState( FtpCommandChannel commandChannel, FtpClientState originalState )
		{
			lock( m_lock )
				m_preventSynchronization = false;
			base.ResetState( commandChannel, originalState );
		}

		internal override void ForceState( FtpCommandChannel commandChannel, FtpClientState newState )
		{
			lock( m_lock )
				m_preventSynchronization = false;
			base.ForceState( commandChannel, newState );
		}

		internal override object InitStateless()
		{
			lock( m_lock )
			{
				if( m_synchronizingObject == null || m_synchronizingObject.InvokeRequired == false )
				{
					bool preventSynchronization = m_preventSynchronization;
					m_preventSynchronization = true;
					return preventSynchronization;
				}
			}

			return true;
		}

		internal override void FinishStateless( object state )
		{
			lock( m_lock )
			{
				if( m_preventSynchronization )
					m_preventSynchronization = (bool)state;
			}
		}
		#endregion
	}
}
#endif
