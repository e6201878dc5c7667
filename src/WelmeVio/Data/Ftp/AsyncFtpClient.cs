namespace WelmeVio.Data.Ftp
{
    using WelmeVio.Data.FileSystem;
    using WelmeVio.Data.Ftp.Engine;
    using WelmeVio.Data.Utils.Exceptions;
    using WelmeVio.Data.Utils.Streams;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Asynchronous Begin/End counterpart of the FtpClient operations. Each Begin method validates
    /// its arguments before touching client state, moves the client into an operation state through
    /// SetAsyncState, builds one command or command sequence, and starts it on the command channel
    /// returned for that state. The matching End method finds that command again through
    /// FtpCommandAsyncResult.Command, waits for it through EndExecute, restores the client state
    /// and disposes the command. A Begin call must therefore always be paired with its own End
    /// call, or the client stays in the operation state and the command is never disposed.
    /// </summary>
    public class AsyncFtpClient : FtpClient
    {
        //--------------------------------------------------------------------
        // constants, static and member variables

        private object m_lock = new object();

        //--------------------------------------------------------------------
        // public constructors

        /// <summary>
        /// Initializes a new instance of the AsyncFtpClient class.
        /// </summary>
        public AsyncFtpClient()
        {
        }

        //--------------------------------------------------------------------
        // public methods for asynchronous version of the interface

        private IAsyncResult BeginAbort(FtpCommandChannel commandChannel, AbortFtpCommand command, AsyncCallback callback, Object state)
        {
            // Wrapping the user callback means it is raised through SynchronizingObject when one
            // is set, for example on a form's user-interface thread. When callback is null the
            // wrapper exposes a null AsyncCallback, so the command runs with no completion
            // notification.
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Sends the interrupt signal to the server and waits for a reply.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginAbort(AsyncCallback callback, Object state)
        {
            // Abort does not go through SetAsyncState. It has to work while another operation
            // holds the client state, so it only reads the current command channel.
            FtpCommandChannel commandChannel = this.CommandChannel;

            // With no command channel there is nothing to interrupt. A result that is already
            // complete is returned so that the caller's normal Begin/End pattern still works. That
            // result is an FtpAsyncResult rather than an FtpCommandAsyncResult, so EndAbort
            // rejects it with an ArgumentException.
            if (commandChannel == null)
            {
                FtpAsyncResult result = new FtpAsyncResult(callback, state);
                result.Complete(null, null, true);
                return result;
            }

            AbortFtpCommand command = null;

            try
            {
                // SendTelnetInterruptSignal decides whether the abort is preceded by the telnet
                // interrupt sequence on the control connection.
                command = new AbortFtpCommand(this.SendTelnetInterruptSignal);
                return this.BeginAbort(commandChannel, command, callback, state);
            }
            catch
            {
                // The command is disposed here only when starting it failed. Once BeginExecute has
                // returned, the command belongs to the asynchronous result and EndAbort disposes
                // it.
                if (command != null)
                {
                    command.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous Abort operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndAbort(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            // Every End method first checks that the result came from this client's command
            // machinery, then checks that the command inside it has the expected type. A result
            // from a different Begin method is rejected before any state is changed.
            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            AbortFtpCommand command = commandAsyncResult.Command as AbortFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            // EndAbort does not restore any client state, because BeginAbort never changed it. The
            // command is disposed even when the server's reply makes EndExecute throw.
            try
            {
                command.EndExecute(asyncResult);
            }
            finally
            {
                command.Dispose();
            }
        }

        /// <summary>
        /// Private Begin helpers only wrap the callback and start the command. The public overloads
        /// own argument checks, state changes and cleanup on failure.
        /// </summary>
        private IAsyncResult BeginConnect(FtpCommandChannel commandChannel, ConnectFtpCommand command, AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the Connect operation.
        /// </summary>
        /// <param name="hostName">A String that contains a DNS-style name or an IPv4 or IPv6 address.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(string hostName, AsyncCallback callback, Object state)
        {
            // Arguments are checked before SetAsyncState, so invalid input never changes the
            // client state.
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            if (hostName.Length == 0)
            {
                throw new ArgumentException("The hostName cannot be empty.", "hostName");
            }

            // From here on, every failure must leave the client in a usable state. That is why
            // each catch block below puts the state back before rethrowing.
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Connecting);

            ConnectFtpCommand command = null;

            try
            {
                command =
                    (this.Proxy == null)
                        ? new ConnectFtpCommand(this.Engine.LocalAddress, hostName)
                        : new ConnectProxyFtpCommand(this.Engine.LocalAddress, hostName, this.Proxy);

                return this.BeginConnect(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                // A failed connect forces NotConnected instead of restoring the previous state. A
                // half-opened connection must not look like a connected client.
                this.ForceState(commandChannel, FtpClientState.NotConnected);
                throw;
            }
        }


        /// <summary>
        /// Same as the plain connect, except that any AuthenticationMethod other than None secures
        /// the connection right after connecting. verificationFlags and clientCertificate are
        /// passed on only in that case.
        /// </summary>
        public IAsyncResult BeginConnect(string hostName, 
            AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate, 
            AsyncCallback callback, Object state)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            if (hostName.Length == 0)
            {
                throw new ArgumentException("The hostName cannot be empty.", "hostName");
            }

            // Enum.IsDefined rejects integer values cast to AuthenticationMethod that name no
            // member, before any state is changed.
            if (!Enum.IsDefined(typeof(AuthenticationMethod), authenticationMethod))
            {
                throw new ArgumentException("Invalid enumeration value.", "authenticationMethod");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Connecting);

            ConnectFtpCommand command = null;

            try
            {
                // None uses the same plain or proxy commands as the overload without
                // authentication. This keeps both overloads behaving the same for unsecured
                // connections.
                if (authenticationMethod == AuthenticationMethod.None)
                {
                    command =
                        (this.Proxy == null)
                            ? new ConnectFtpCommand(this.Engine.LocalAddress, hostName)
                            : new ConnectProxyFtpCommand(this.Engine.LocalAddress, hostName, this.Proxy);
                }
                else
                {
                    command =
                        (this.Proxy == null)
                            ? new ConnectSslFtpCommand(this.Engine.LocalAddress, hostName, authenticationMethod, verificationFlags, clientCertificate)
                            : new ConnectSslProxyFtpCommand(this.Engine.LocalAddress, hostName, authenticationMethod, verificationFlags, clientCertificate, this.Proxy);
                }

                return this.BeginConnect(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ForceState(commandChannel, FtpClientState.NotConnected);
                throw;
            }
        }


        /// <summary>
        /// Begins an asynchronous version of the Connect operation.
        /// </summary>
        /// <param name="hostName">A String that contains a DNS-style name or an IPv4 or IPv6 address.</param>
        /// <param name="port">The port number.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(string hostName, Int32 port, AsyncCallback callback, Object state)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            if (hostName.Length == 0)
            {
                throw new ArgumentException("The hostName cannot be empty.", "hostName");
            }

            // The valid range is 0 to 65535 inclusive. Zero is accepted here and passed on as
            // given; unlike the IPEndPoint overload, this method does not replace it with 21.
            if (port < 0 || port > 65535)
            {
                ThrowException.ThrowArgumentOutOfRangeException("port", port, "The port is out of range.");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Connecting);

            ConnectFtpCommand command = null;

            try
            {

                command =
                    (this.Proxy == null)
                        ? new ConnectFtpCommand(this.Engine.LocalAddress, hostName, port)
                        : new ConnectProxyFtpCommand(this.Engine.LocalAddress, hostName, port, this.Proxy);

                return this.BeginConnect(commandChannel, command, callback, state);

            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ForceState(commandChannel, FtpClientState.NotConnected);
                throw;
            }
        }


        /// <summary>
        /// Explicit-port variant of the secured connect. Checks run in this order: host, port, then
        /// authentication method.
        /// </summary>
        public IAsyncResult BeginConnect(string hostName, int port,
            AuthenticationMethod authenticationMethod, VerificationFlags verificationFlags, Certificate clientCertificate,
            AsyncCallback callback, Object state)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            if (hostName.Length == 0)
            {
                throw new ArgumentException("The hostName cannot be empty.", "hostName");
            }

            if (port < 0 || port > 65535)
            {
                ThrowException.ThrowArgumentOutOfRangeException("port", port, "The port is out of range.");
            }

            if (!Enum.IsDefined(typeof(AuthenticationMethod), authenticationMethod))
            {
                throw new ArgumentException("Invalid enumeration value.", "authenticationMethod");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Connecting);

            ConnectFtpCommand command = null;

            try
            {
                if (authenticationMethod == AuthenticationMethod.None)
                {
                    command =
                        (this.Proxy == null)
                            ? new ConnectFtpCommand(this.Engine.LocalAddress, hostName, port)
                            : new ConnectProxyFtpCommand(this.Engine.LocalAddress, hostName, port, this.Proxy);
                }
                else
                {
                    command =
                        (this.Proxy == null)
                            ? new ConnectSslFtpCommand(this.Engine.LocalAddress, hostName, port, authenticationMethod, verificationFlags, clientCertificate)
                            : new ConnectSslProxyFtpCommand(this.Engine.LocalAddress, hostName, port, authenticationMethod, verificationFlags, clientCertificate, this.Proxy);
                }

                return this.BeginConnect(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ForceState(commandChannel, FtpClientState.NotConnected);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the Connect operation.
        /// </summary>
        /// <param name="serverAddress">An IPEndPoint that describes the remote host.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(IPEndPoint serverAddress, AsyncCallback callback, Object state)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException("serverAddress");
            }

            // A zero port is replaced by the FTP control port 21. This sets Port on the caller's
            // IPEndPoint instance, so the caller sees the change after the call.
            if (serverAddress.Port == 0)
            {
                serverAddress.Port = 21;
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Connecting);

            ConnectFtpCommand command = null;

            try
            {
                command =
                    (this.Proxy == null)
                        ? new ConnectFtpCommand(this.Engine.LocalAddress, serverAddress)
                        : new ConnectProxyFtpCommand(this.Engine.LocalAddress, serverAddress, this.Proxy);

                return this.BeginConnect(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ForceState(commandChannel, FtpClientState.NotConnected);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous Connect operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndConnect(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ConnectFtpCommand command = commandAsyncResult.Command as ConnectFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                // EndExecute rethrows any connection error, so ResetState runs only after a
                // successful connect.
                command.EndExecute(asyncResult);

                // On success, the Connecting state is released through the normal path.
                this.ResetState(command.CommandChannel, FtpClientState.Connecting);
            }
            catch
            {
                // On any failure, including a failed secure handshake, the client is forced back
                // to NotConnected, just as in the Begin methods.
                this.ForceState(command.CommandChannel, FtpClientState.NotConnected);
                throw;
            }
            finally
            {
                // The command is disposed on every path, after the state has been settled.
                command.Dispose();
            }
        }

        /// <summary>
        /// Authentication runs as one sequence in a fixed order: the authentication command, then a
        /// protected buffer size command, then the data channel protection command. Protection of
        /// the data channel can only be requested once the control connection is secured, so this
        /// order must be kept.
        /// </summary>
        private IAsyncResult BeginAuthenticate(FtpCommandChannel commandChannel, AuthenticationFtpCommand authCommand,
            DataChannelProtectionFtpCommand protCommand,
            AsyncCallback callback, Object state)
        {
            SslAuthenticationFtpCommandSequence sequence = new SslAuthenticationFtpCommandSequence(
                authCommand,
                new ProtectedBufferSizeFtpCommand(),
                protCommand);

            // If the sequence cannot start, it is disposed here. The sequence owns all three
            // commands, so they are disposed with it.
            try
            {
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the Authenticate operation.
        /// </summary>
        /// <param name="authenticationMethod">The way to authenticate the server.</param>
        /// <param name="verificationFlags">The authentication and certificate verification flags.</param>
        /// <param name="clientCertificate">The certificate to be sent to the remote host.</param>
        /// <param name="dataProtection"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(AuthenticationMethod authenticationMethod,
            VerificationFlags verificationFlags, Certificate clientCertificate, DataChannelProtection dataProtection,
            AsyncCallback callback, Object state)
        {
            if (authenticationMethod != AuthenticationMethod.Ssl && authenticationMethod != AuthenticationMethod.Tls)
            {
                throw new ArgumentException("Invalid authentication method value.", "authenticationMethod");
            }

            // dataProtection must be a defined DataChannelProtection member. The overload without
            // this parameter uses Clear.
            if (!Enum.IsDefined(typeof(DataChannelProtection), dataProtection))
            {
                throw new ArgumentException("Invalid enumeration value.", "dataProtection");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Authenticating);

            try
            {
                // HostName is the name used when connecting, and is passed to the authentication
                // command.
                AuthenticationFtpCommand authCommand = new AuthenticationFtpCommand(this.HostName,
                   authenticationMethod, verificationFlags, clientCertificate);

                DataChannelProtectionFtpCommand protCommand = new DataChannelProtectionFtpCommand(dataProtection);

                return this.BeginAuthenticate(commandChannel, authCommand, protCommand, callback, state);
            }
            catch
            {
                // Unlike a failed connect, a failed authentication start only restores the
                // previous state. The connection itself stays open.
                this.ResetState(commandChannel, FtpClientState.Authenticating);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the Authenticate operation.
        /// </summary>
        /// <param name="authenticationMethod">The way to authenticate the server.</param>
        /// <param name="verificationFlags">The authentication and certificate verification flags.</param>
        /// <param name="clientCertificate">The certificate to be sent to the remote host.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(AuthenticationMethod authenticationMethod,
            VerificationFlags verificationFlags, Certificate clientCertificate,
            AsyncCallback callback, Object state)
        {
            return this.BeginAuthenticate(authenticationMethod, verificationFlags,
                clientCertificate, DataChannelProtection.Clear, callback, state);
        }



        /// <summary>
        /// Ends an asynchronous Authenticate operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndAuthenticate(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            SslAuthenticationFtpCommandSequence sequence = commandAsyncResult.Command as SslAuthenticationFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            // The state is restored and the sequence disposed whether or not the handshake
            // succeeded. A failed authentication therefore leaves the client connected but not in
            // Authenticating.
            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(sequence.CommandChannel, FtpClientState.Authenticating);
                sequence.Dispose();
            }
        }

        /// <summary>
        /// Login runs USER, then PASS, then ACCT when an account command is given. accountCommand
        /// may be null, in which case the sequence has no account step.
        /// </summary>
        private IAsyncResult BeginLogin(FtpCommandChannel commandChannel, UserFtpCommand userCommand,
            PasswordFtpCommand passwordCommand, AccountFtpCommand accountCommand, AsyncCallback callback, Object state)
        {
            LoginFtpCommandSequence sequence = new LoginFtpCommandSequence(userCommand, passwordCommand, accountCommand);

            try
            {
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the Login operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginLogin(AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.LoggingIn);

            try
            {
                // If building the commands or starting the sequence throws, only the state is
                // restored here. The sequence helper disposes the sequence it created; commands
                // created before that point are not disposed in this catch.
                return this.BeginLogin(commandChannel, new UserFtpCommand(), new PasswordFtpCommand(), null, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.LoggingIn);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the Login operation.
        /// </summary>
        /// <param name="userName">The user name to send to server.</param>
        /// <param name="password">The password to send to server.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginLogin(string userName, string password, AsyncCallback callback, Object state)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.LoggingIn);

            try
            {
                return this.BeginLogin(commandChannel, new UserFtpCommand(userName), new PasswordFtpCommand(password),
                    null, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.LoggingIn);
                throw;
            }
        }
        /// <summary>
        /// Begins an asynchronous version of the Login operation.
        /// </summary>
        /// <param name="userName">The user name to send to server.</param>
        /// <param name="password">The password to send to server.</param>
        /// <param name="accountName">The account to use.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginLogin(string userName, string password, string accountName, AsyncCallback callback, Object state)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            if (accountName == null)
            {
                throw new ArgumentNullException("accountName");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.LoggingIn);

            try
            {
                return this.BeginLogin(commandChannel, new UserFtpCommand(userName), new PasswordFtpCommand(password),
                    new AccountFtpCommand(accountName), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.LoggingIn);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous Login operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndLogin(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            LoginFtpCommandSequence sequence = commandAsyncResult.Command as LoginFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            // The LoggingIn state is released even when the server rejects the credentials, so the
            // caller can retry the login on the same connection.
            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(sequence.CommandChannel, FtpClientState.LoggingIn);
                sequence.Dispose();
            }
        }


        /// <summary>
        /// Change user sends REIN first to reset the session, then the same USER, PASS and optional
        /// ACCT steps as a login.
        /// </summary>
        private IAsyncResult BeginChangeUser(FtpCommandChannel commandChannel, ReinitFtpCommand reinitCommand,
            UserFtpCommand userCommand,
            PasswordFtpCommand passwordCommand, AccountFtpCommand accountCommand, AsyncCallback callback, Object state)
        {
            ChangeUserFtpCommandSequence sequence = new ChangeUserFtpCommandSequence(reinitCommand,
                userCommand, passwordCommand, accountCommand);

            try
            {
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ChangeUser operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginChangeUser(AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ChangingUser);

            try
            {
                return this.BeginChangeUser(commandChannel, new ReinitFtpCommand(), new UserFtpCommand(), 
                    new PasswordFtpCommand(), null, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ChangingUser);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ChangeUser operation.
        /// </summary>
        /// <param name="userName">The user name to send to server.</param>
        /// <param name="password">The password to send to server.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginChangeUser(string userName, string password, AsyncCallback callback, Object state)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ChangingUser);

            try
            {
                return this.BeginChangeUser(commandChannel, new ReinitFtpCommand(), new UserFtpCommand(userName), 
                    new PasswordFtpCommand(password), null, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ChangingUser);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ChangeUser operation.
        /// </summary>
        /// <param name="userName">The user name to send to server.</param>
        /// <param name="password">The password to send to server.</param>
        /// <param name="accountName">The account to use.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginChangeUser(string userName, string password, string accountName, AsyncCallback callback, Object state)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            if (accountName == null)
            {
                throw new ArgumentNullException("accountName");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ChangingUser);

            try
            {
                return this.BeginChangeUser(commandChannel, new ReinitFtpCommand(), new UserFtpCommand(userName), 
                    new PasswordFtpCommand(password), new AccountFtpCommand(accountName), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ChangingUser);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous ChangeUser operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndChangeUser(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ChangeUserFtpCommandSequence sequence = commandAsyncResult.Command as ChangeUserFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            // As with login, a rejected change leaves the client out of the ChangingUser state and
            // the connection open.
            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(sequence.CommandChannel, FtpClientState.ChangingUser);
                sequence.Dispose();
            }
        }

        /// <summary>
        /// Sends QUIT. Its completion goes to the callback supplied by BeginDisconnect, not to the
        /// user's callback.
        /// </summary>
        private IAsyncResult BeginDisconnect(FtpCommandChannel commandChannel, QuitFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the Disconnect operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginDisconnect(AsyncCallback callback, Object state)
        {
            // The channel is taken under the Disconnecting state so that no other operation can
            // start while QUIT is sent.
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.Disconnecting);

            try
            {
                QuitFtpCommand command = new QuitFtpCommand(this.SendTelnetInterruptSignal);

                try
                {
                    // The QUIT command is passed as the async state so that QuitCompleted can
                    // reach and dispose it. The IAsyncResult returned here is ignored on purpose,
                    // because the user never receives it.
                    this.BeginDisconnect(commandChannel, command, this.QuitCompleted, command);
                }
                catch (FtpIOException)
                {
                    // the server closed the connection without replying
                    command.Dispose();
                }
                catch
                {
                    // Any other failure while starting QUIT is rethrown, but only after the
                    // finally block below has closed the channel.
                    command.Dispose();
                    throw;
                }
            }
            finally
            {
                // whatever happens, we disconnect gracefully
                commandChannel.Disconnect();
            }

            // the client can interrogate FtpAsyncResult object to know if it succeeded or not.
            FtpAsyncResult result = new FtpAsyncResult(callback, state);
            // The result carries no error and no return value. Whether QUIT itself succeeded is
            // not reported through it.
            result.Complete(null, null, true);
            return result;
        }

        /// <summary>
        /// Ends an asynchronous Disconnect operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndDisconnect(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            // Disconnect results are plain FtpAsyncResult objects, not FtpCommandAsyncResult, so
            // the type check differs from the other End methods.
            FtpAsyncResult result = asyncResult as FtpAsyncResult;

            if (result == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                if (!BaseFtpCommand.GlobalWaitOne(result.AsyncWaitHandle, this.Engine.DefaultTimeout))
                {
                    throw new FtpInternalException("Disconnection timed-out, which should never happen.", 
                        new FtpTimeoutException("The FTP command execution timed-out."));
                }
            }
            finally
            {
                result.Dispose();
            }
        }

        /// <summary>
        /// Sends PWD to read the server's current folder.
        /// </summary>
        private IAsyncResult BeginGetCurrentFolder(FtpCommandChannel commandChannel, CurrentFolderFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the GetCurrentFolder operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetCurrentFolder(AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingCurrentFolder);

            CurrentFolderFtpCommand command = null;

            try
            {
                command = new CurrentFolderFtpCommand();
                return this.BeginGetCurrentFolder(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.GettingCurrentFolder);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous GetCurrentFolder operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public string EndGetCurrentFolder(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            CurrentFolderFtpCommand command = commandAsyncResult.Command as CurrentFolderFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
                // The server path is converted to the client's local form before it is returned.
                // This runs only after EndExecute succeeds.
                return this.ServerToLocal(command.CurrentFolder);
            }
            finally
            {
                // Runs after the return value has been computed, so the state is released and the
                // command disposed whether or not EndExecute threw.
                this.ResetState(command.CommandChannel, FtpClientState.GettingCurrentFolder);
                command.Dispose();
            }
        }

        private IAsyncResult BeginChangeCurrentFolder(FtpCommandChannel commandChannel, ChangeFolderFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the ChangeCurrentFolder operation.
        /// </summary>
        /// <param name="folder">The name of folder to go to.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginChangeCurrentFolder(string folder, AsyncCallback callback, Object state)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ChangingCurrentFolder);

            ChangeFolderFtpCommand command = null;

            try
            {
                // Folder names go through LocalToServer before being sent, so the caller can use
                // local path separators.
                command = new ChangeFolderFtpCommand(this.LocalToServer(folder));
                return this.BeginChangeCurrentFolder(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.ChangingCurrentFolder);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous ChangeCurrentFolder operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndChangeCurrentFolder(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ChangeFolderFtpCommand command = commandAsyncResult.Command as ChangeFolderFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.ChangingCurrentFolder);
                command.Dispose();
            }
        }

        /// <summary>
        /// Sends CDUP to move to the parent folder. It needs no argument.
        /// </summary>
        private IAsyncResult BeginChangeToParentFolder(FtpCommandChannel commandChannel,
            ChangeToParentFolderFtpCommand command, AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the ChangeToParentFolder operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginChangeToParentFolder(AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ChangingToParentFolder);

            ChangeToParentFolderFtpCommand command = null;

            try
            {
                command = new ChangeToParentFolderFtpCommand();
                return this.BeginChangeToParentFolder(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.ChangingToParentFolder);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous ChangeToParentFolder operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndChangeToParentFolder(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ChangeToParentFolderFtpCommand command = commandAsyncResult.Command as ChangeToParentFolderFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.ChangingToParentFolder);
                command.Dispose();
            }
        }

        private IAsyncResult BeginCreateFolder(FtpCommandChannel commandChannel, CreateFolderFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the CreateFolder operation.
        /// </summary>
        /// <param name="folder">The name of folder to create.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginCreateFolder(string folder, AsyncCallback callback, Object state)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (folder.Length == 0)
            {
                throw new ArgumentException("The folder name cannot be empty.", "folder");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.CreatingFolder);

            CreateFolderFtpCommand command = null;

            try
            {
                command = new CreateFolderFtpCommand(this.LocalToServer(folder));
                return this.BeginCreateFolder(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.CreatingFolder);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous CreateFolder operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndCreateFolder(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            CreateFolderFtpCommand command = commandAsyncResult.Command as CreateFolderFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.CreatingFolder);
                command.Dispose();
            }
        }

        private IAsyncResult BeginDeleteFolder(FtpCommandChannel commandChannel, RemoveFolderFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Recursive delete runs as its own sequence. It uses this client and ListingParsers, which
        /// suggests it lists the folder's contents before removing it.
        /// </summary>
        private IAsyncResult BeginDeleteFolderRecursive(FtpCommandChannel commandChannel, string folder, 
            AsyncCallback callback, Object state)
        {
            // folder is already in server form here, because the caller converts it before this
            // call.
            DeleteFolderFtpCommandSequence sequence =
                new DeleteFolderFtpCommandSequence(folder, this, this.ListingParsers);

            try
            {
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.Dispose();
                throw;
            }
        }


        /// <summary>
        /// Begins an asynchronous version of the DeleteFolder operation.
        /// </summary>
        /// <param name="folder">The name of folder to delete.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginDeleteFolder(string folder, AsyncCallback callback, Object state)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (folder.Length == 0)
            {
                throw new ArgumentException("The folder name cannot be empty.", "folder");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.DeletingFolder);

            RemoveFolderFtpCommand command = null;

            try
            {
                command = new RemoveFolderFtpCommand(this.LocalToServer(folder));
                return this.BeginDeleteFolder(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.DeletingFolder);

                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the DeleteFolder operation.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="recursive"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginDeleteFolder(string folder, bool recursive, AsyncCallback callback, Object state)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (folder.Length == 0)
            {
                throw new ArgumentException("The folder name cannot be empty.", "folder");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.DeletingFolder);

            RemoveFolderFtpCommand command = null;

            try
            {
                // The conversion happens inside the try block, so a conversion failure also
                // restores the DeletingFolder state.
                folder = this.LocalToServer(folder);

                if (recursive)
                {
                    return this.BeginDeleteFolderRecursive(commandChannel, folder, callback, state);
                }
                else
                {
                    command = new RemoveFolderFtpCommand(folder);
                    return this.BeginDeleteFolder(commandChannel, command, callback, state);
                }
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.DeletingFolder);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous DeleteFolder operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndDeleteFolder(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            DeleteFolderFtpCommandSequence sequence = commandAsyncResult.Command as DeleteFolderFtpCommandSequence;

            // Recursive deletes return the sequence type, and plain deletes return
            // RemoveFolderFtpCommand. Both branches release the same DeletingFolder state.
            if (sequence != null)
            {
                try
                {
                    sequence.EndExecute(asyncResult);
                }
                finally
                {
                    this.ResetState(sequence.CommandChannel, FtpClientState.DeletingFolder);
                    sequence.Dispose();
                }
            }
            else
            {
                RemoveFolderFtpCommand command = commandAsyncResult.Command as RemoveFolderFtpCommand;

                if (command == null)
                {
                    throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
                }

                try
                {
                    command.EndExecute(asyncResult);
                }
                finally
                {
                    this.ResetState(command.CommandChannel, FtpClientState.DeletingFolder);
                    command.Dispose();
                }
            }
        }

        private IAsyncResult BeginDeleteFile(FtpCommandChannel commandChannel, DeleteFileFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the DeleteFile operation.
        /// </summary>
        /// <param name="file">The name of file to delete.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginDeleteFile(string file, AsyncCallback callback, Object state)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (file.Length == 0)
            {
                throw new ArgumentException("The file cannot be empty.", "file");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.DeletingFile);

            DeleteFileFtpCommand command = null;

            try
            {
                command = new DeleteFileFtpCommand(this.LocalToServer(file));
                return this.BeginDeleteFile(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.DeletingFile);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous DeleteFile operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndDeleteFile(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            DeleteFileFtpCommand command = commandAsyncResult.Command as DeleteFileFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.DeletingFile);
                command.Dispose();
            }
        }

        /// <summary>
        /// Rename is a pair of commands, RNFR then RNTO, that must run in this order on one
        /// connection. They are therefore run together as one sequence.
        /// </summary>
        private IAsyncResult BeginRenameFile(FtpCommandChannel commandChannel, RenameFromFtpCommand fromCommand,
            RenameToFtpCommand toCommand, 
            AsyncCallback callback, Object state)
        {
            RenameFileFtpCommandSequence sequence = new RenameFileFtpCommandSequence(fromCommand, toCommand);

            try
            {
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the RenameFile operation.
        /// </summary>
        /// <param name="currentFilename">The name of file to rename.</param>
        /// <param name="newFilename">The new name of the file.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginRenameFile(string currentFilename, string newFilename, 
            AsyncCallback callback, Object state)
        {
            if (currentFilename == null)
            {
                throw new ArgumentNullException("currentFilename");
            }

            if (newFilename == null)
            {
                throw new ArgumentNullException("newFilename");
            }

            if (currentFilename.Length == 0)
            {
                throw new ArgumentException("The currentFilename cannot be empty.", "currentFilename");
            }

            if (newFilename.Length == 0)
            {
                throw new ArgumentException("The newFilename cannot be empty.", "newFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.RenamingFile);

            RenameFromFtpCommand fromCommand = null;
            RenameToFtpCommand toCommand = null;

            try
            {
                fromCommand = new RenameFromFtpCommand(this.LocalToServer(currentFilename));
                toCommand = new RenameToFtpCommand(this.LocalToServer(newFilename));
                return this.BeginRenameFile(commandChannel, fromCommand, toCommand, callback, state);
            }
            catch
            {
                // Either command may already exist when a later step throws, so each is disposed
                // separately.
                if (fromCommand != null)
                {
                    fromCommand.Dispose();
                }

                if (toCommand != null)
                {
                    toCommand.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.RenamingFile);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous RenameFile operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndRenameFile(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            RenameFileFtpCommandSequence sequence = commandAsyncResult.Command as RenameFileFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                this.ResetState(sequence.CommandChannel, FtpClientState.RenamingFile);
                sequence.Dispose();
            }

        }


        /// <summary>
        /// Sends FEAT and returns the server's reply lines without parsing them.
        /// </summary>
        private IAsyncResult BeginGetRawExtendedFeatures(FtpCommandChannel commandChannel,
            FeaturesFtpCommand featuresFtpCommand, AsyncCallback callback, object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return featuresFtpCommand.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the GetRawExtendedFeatures operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetRawExtendedFeatures(AsyncCallback callback, object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingExtendedFeatures);

            FeaturesFtpCommand featuresFtpCommand = null;

            try
            {
                featuresFtpCommand = new FeaturesFtpCommand();
                return this.BeginGetRawExtendedFeatures(commandChannel, featuresFtpCommand, callback, state);
            }
            catch
            {
                if (featuresFtpCommand != null)
                {
                    featuresFtpCommand.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.GettingExtendedFeatures);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous GetRawExtendedFeatures operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public StringList EndGetRawExtendedFeatures(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            FeaturesFtpCommand command = commandAsyncResult.Command as FeaturesFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
                // Lines is read before the command is disposed in the finally block.
                return command.Lines;
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.GettingExtendedFeatures);
                command.Dispose();
            }
        }


        /// <summary>
        /// One sequence type serves both listing styles. When parsed is true, ListingParsers turn
        /// the listing into items for EndGetFolderContents. When it is false, the raw lines are
        /// kept for EndGetRawFolderContents.
        /// </summary>
        private IAsyncResult BeginGetFolderContents(FtpCommandChannel commandChannel, ListFtpCommand listCommand, bool parsed,
            AsyncCallback callback, Object state)
        {
            ListFtpCommandSequence sequence;
            
            if (parsed)
            {
                sequence = new ListFtpCommandSequence(listCommand, this, this.ListingParsers);
            }
            else
            {
                sequence = new ListFtpCommandSequence(listCommand, this);
            }

            try
            {
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the GetFolderContents operation.
        /// </summary>
        /// <param name="remoteFileMask">A mask to filter in remote files</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetFolderContents(string remoteFileMask, AsyncCallback callback, Object state)
        {
            if (remoteFileMask == null)
            {
                throw new ArgumentNullException("remoteFileMask");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingFolderContents);

            try
            {
                return this.BeginGetFolderContents(commandChannel,
                    new ListFtpCommand(this.LocalToServer(remoteFileMask)), true, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.GettingFolderContents);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the GetFolderContents operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetFolderContents(AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingFolderContents);

            try
            {
                return this.BeginGetFolderContents(commandChannel, new ListFtpCommand(), true, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.GettingFolderContents);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous GetFolderContents operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public FtpItemInfoList EndGetFolderContents(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            // EndGetFolderContents and EndGetRawFolderContents accept the same sequence type.
            // Calling the one that does not match the Begin method returns Items or Lines from an
            // unparsed or parsed listing.
            ListFtpCommandSequence command = commandAsyncResult.Command as ListFtpCommandSequence;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
                return command.Items;
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.GettingFolderContents);
                command.Dispose();
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the GetRawFolderContents operation.
        /// </summary>
        /// <param name="remoteFileMask">A mask to filter in remote files</param>
        /// <param name="namesOnly">Return only file names. No details such as date, time, attributes, size, etc.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetRawFolderContents(string remoteFileMask, bool namesOnly, AsyncCallback callback, Object state)
        {
            if (remoteFileMask == null)
            {
                throw new ArgumentNullException("remoteFileMask");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingFolderContents);

            try
            {
                ListFtpCommand command = new ListFtpCommand(this.LocalToServer(remoteFileMask), namesOnly);
                return this.BeginGetFolderContents(commandChannel, command, false, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.GettingFolderContents);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the GetRawFolderContents operation.
        /// </summary>
        /// <param name="remoteFileMask">A mask to filter in remote files</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetRawFolderContents(string remoteFileMask, AsyncCallback callback, Object state)
        {
            if (remoteFileMask == null)
            {
                throw new ArgumentNullException("remoteFileMask");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingFolderContents);

            try
            {
                return this.BeginGetFolderContents(commandChannel,
                    new ListFtpCommand(this.LocalToServer(remoteFileMask)), false, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.GettingFolderContents);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the GetRawFolderContents operation.
        /// </summary>
        /// <param name="namesOnly">Return only file names. No details such as date, time, attributes, size, etc.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetRawFolderContents(bool namesOnly, AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingFolderContents);

            try
            {
                return this.BeginGetFolderContents(commandChannel, new ListFtpCommand(namesOnly), false, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.GettingFolderContents);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the GetRawFolderContents operation.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetRawFolderContents(AsyncCallback callback, Object state)
        {
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.GettingFolderContents);

            try
            {
                return this.BeginGetFolderContents(commandChannel, new ListFtpCommand(), false, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.GettingFolderContents);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous GetRawFolderContents operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public StringList EndGetRawFolderContents(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ListFtpCommandSequence command = commandAsyncResult.Command as ListFtpCommandSequence;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
                return command.Lines;
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.GettingFolderContents);
                command.Dispose();
            }
        }


        /// <summary>
        /// Every download runs as TYPE, data channel setup, optional REST, then RETR. TYPE is sent
        /// before each transfer so that the transfer never depends on whatever type an earlier
        /// command left in effect. restartCommand may be null, which means the download starts at
        /// byte 0.
        /// </summary>
        private IAsyncResult BeginReceiveFile(FtpCommandChannel commandChannel, RestartFtpCommand restartCommand,
            RetrieveFileFtpCommand retrieveCommand, AsyncCallback callback, object state)
        {
            TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand(false);
            DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();

            ReceiveFileFtpCommandSequence sequence = new ReceiveFileFtpCommandSequence(typeCommand, dataCommand,
                restartCommand, retrieveCommand);

            try
            {
                // The client forwards the sequence's progress and file events as its own. Each
                // handler added here is removed again in the catch block below or in
                // EndReceiveFile, so a finished sequence does not keep raising events on this
                // client.
                sequence.FileTransferStatus += this.OnSequenceFileTransferStatus;
                sequence.ReceivingFile += this.OnSequenceReceivingFile;
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.ReceivingFile -= this.OnSequenceReceivingFile;
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveFile operation.
        /// </summary>
        /// <param name="remoteFilename">The name of remote file to download.</param>
        /// <param name="localFilename">The name of local file to acquire.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveFile(string remoteFilename, string localFilename, AsyncCallback callback, object state)
        {
            return this.BeginReceiveFile(remoteFilename, localFilename, false, callback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveFile operation.
        /// </summary>
        /// <param name="remoteFilename">The name of remote file to download.</param>
        /// <param name="localFilename">The name of local file to acquire.</param>
        /// <param name="append">Acquire at end of local file if it already exists.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveFile(string remoteFilename, string localFilename, bool append, AsyncCallback callback, object state)
        {
            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The localFilename cannot be empty.", "localFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ReceivingFile);

            try
            {
                // The retrieve command takes an overwrite flag, which is the inverse of append.
                // For example, append set to true passes false, so the download is added to the
                // end of the local file.
                RetrieveFileFtpCommand retrieveCommand = new RetrieveFileFtpCommand(this.LocalToServer(remoteFilename), localFilename, !append);

                return this.BeginReceiveFile(commandChannel, null, retrieveCommand, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ReceivingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveFile operation.
        /// </summary>
        /// <param name="remoteFilename">The name of remote file to download.</param>
        /// <param name="offset">The offset to restart at.</param>
        /// <param name="localFilename">The name of local file to acquire.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveFile(string remoteFilename, long offset, string localFilename,
            AsyncCallback callback, object state)
        {
            return this.BeginReceiveFile(remoteFilename, offset, localFilename, false, callback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveFile operation.
        /// </summary>
        /// <param name="remoteFilename">The name of remote file to download.</param>
        /// <param name="offset">The offset to restart at.</param>
        /// <param name="localFilename">The name of local file to acquire.</param>
        /// <param name="append">Acquire at end of local file if it already exists.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveFile(string remoteFilename, long offset, string localFilename,
            bool append, AsyncCallback callback, object state)
        {
            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            // A negative offset is rejected. Zero is allowed and means a full download.
            if (offset < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The restart offset cannot be less than zero.");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The localFilename cannot be empty.", "localFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ReceivingFile);

            try
            {
                // REST is sent only for a non-zero offset. For example, an offset of 1024 resumes
                // at the 1025th byte of the remote file.
                return this.BeginReceiveFile(commandChannel, (offset == 0) ? null : new RestartFtpCommand(offset),
                    new RetrieveFileFtpCommand(this.LocalToServer(remoteFilename), localFilename, !append), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ReceivingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveFile operation.
        /// </summary>
        /// <param name="remoteFilename">The name of remote file to download.</param>
        /// <param name="destination">The data stream to download to.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveFile(string remoteFilename, Stream destination,
            AsyncCallback callback, object state)
        {
            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            // Writability is checked before the state changes. The stream is written to as given,
            // from its current position.
            if (!destination.CanWrite)
            {
                throw new ArgumentException("The destination stream must be writable.", "destination");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ReceivingFile);

            try
            {
                return this.BeginReceiveFile(commandChannel, null,
                    new RetrieveFileFtpCommand(this.LocalToServer(remoteFilename), destination), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ReceivingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveFile operation.
        /// </summary>
        /// <param name="remoteFilename">The name of remote file to download.</param>
        /// <param name="offset">The offset to restart at.</param>
        /// <param name="destination">The data stream to download to.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveFile(string remoteFilename, long offset, Stream destination,
            AsyncCallback callback, object state)
        {
            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            if (offset < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The restart offset cannot be less than zero.");
            }

            if (!destination.CanWrite)
            {
                throw new ArgumentException("The destination stream must be writable.", "destination");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ReceivingFile);

            try
            {
                return this.BeginReceiveFile(commandChannel, (offset == 0) ? null : new RestartFtpCommand(offset),
                    new RetrieveFileFtpCommand(this.LocalToServer(remoteFilename), destination), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ReceivingFile);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous ReceiveFile operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndReceiveFile(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ReceiveFileFtpCommandSequence sequence = commandAsyncResult.Command as ReceiveFileFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                // Handlers are removed before the sequence is disposed, even when the transfer
                // failed.
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.ReceivingFile -= this.OnSequenceReceivingFile;

                this.ResetState(sequence.CommandChannel, FtpClientState.ReceivingFile);
                sequence.Dispose();
            }
        }


        /// <summary>
        /// Multiple-file receive adds a third event, MultipleFileTransferError, for per-file
        /// errors. It must be unhooked together with the other two on every exit path.
        /// </summary>
        private IAsyncResult BeginReceiveMultipleFiles(FtpCommandChannel commandChannel, 
            ReceiveMultipleFilesFtpCommandSequence receiveSequence,
            AsyncCallback callback, object state)
        {
            try
            {
                receiveSequence.FileTransferStatus += this.OnSequenceFileTransferStatus;
                receiveSequence.ReceivingFile += this.OnSequenceReceivingFile;
                receiveSequence.MultipleFileTransferError += this.OnSequenceError;
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return receiveSequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                receiveSequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                receiveSequence.ReceivingFile -= this.OnSequenceReceivingFile;
                receiveSequence.MultipleFileTransferError -= this.OnSequenceError;
                receiveSequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the ReceiveMultipleFiles operation.
        /// </summary>
        /// <param name="remoteFileMask"></param>
        /// <param name="localFolder"></param>
        /// <param name="recursive"></param>
        /// <param name="recreateFolderStructure"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginReceiveMultipleFiles(string remoteFileMask, string localFolder, bool recursive, bool recreateFolderStructure,
            AsyncCallback callback, object state)
        {
            if (remoteFileMask == null)
            {
                throw new ArgumentNullException("remoteFileMask");
            }

            if (localFolder == null)
            {
                throw new ArgumentNullException("localFolder");
            }

            if (localFolder.Length == 0)
            {
                throw new ArgumentException("The localFolder cannot be empty.", "localFolder");
            }

            string remoteParentFolder = String.Empty;
            string filter = String.Empty;
            
            if (remoteFileMask.Length > 0)
            {
                remoteFileMask = this.LocalToServer(remoteFileMask);

                try
                {
                    remoteParentFolder = Path.GetDirectoryName(remoteFileMask);
                }
                catch (PathTooLongException e)
                {
                    throw new FileSystemIOException(
                        "The parent's full name is too long for remote file mask : " + remoteFileMask, (FileSystemItem)null, e);
                }

                filter = Path.GetFileName(remoteFileMask);
            }

            AbstractFolder localDestinationFolder = null;

            try
            {
                // The local folder object is built before the state changes. An invalid name
                // becomes an ArgumentException for localFolder, with the file system error as its
                // inner exception.
                localDestinationFolder = new DiskFolder(localFolder);
            }
            catch (FileSystemException e)
            {
                ThrowException.ThrowArgumentException("The localFolder does not contain a valid folder name.", "localFolder", e);
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ReceivingMultipleFiles);

            try
            {
                ReceiveMultipleFilesFtpCommandSequence receiveSequence =
                    new ReceiveMultipleFilesFtpCommandSequence(remoteParentFolder, filter, localDestinationFolder,
                        recursive, recreateFolderStructure, this, this.ListingParsers);

                return this.BeginReceiveMultipleFiles(commandChannel, receiveSequence, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.ReceivingMultipleFiles);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous ReceiveMultipleFiles operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndReceiveMultipleFiles(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            ReceiveMultipleFilesFtpCommandSequence sequence =
                commandAsyncResult.Command as ReceiveMultipleFilesFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.ReceivingFile -= this.OnSequenceReceivingFile;
                sequence.MultipleFileTransferError -= this.OnSequenceError;

                this.ResetState(sequence.CommandChannel, FtpClientState.ReceivingMultipleFiles);
                sequence.Dispose();
            }
        }

        /// <summary>
        /// Upload order is TYPE, data channel setup, optional ALLO, then the store command.
        /// </summary>
        private IAsyncResult BeginSendFile(FtpCommandChannel commandChannel, BaseStoreFileFtpCommand storeCommand,
            AsyncCallback callback, object state)
        {
            // You need a TYPE command prior to each transfer command since
            // you never know what the previous user has done.
            TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand(false);
            DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();

            AllocateFtpCommand allocCommand = null;

            // ALLO is added only when PreAllocateStorage is set and the local file size is known
            // and above zero. A zero-length file or a stream of unknown size sends no ALLO.
            if (this.PreAllocateStorage && storeCommand.LocalFileSize > 0)
            {
                allocCommand = new AllocateFtpCommand(storeCommand.LocalFileSize);
            }

            SendFileFtpCommandSequence sequence =
                new SendFileFtpCommandSequence(typeCommand, dataCommand, allocCommand, storeCommand);

            try
            {
                sequence.FileTransferStatus += this.OnSequenceFileTransferStatus;
                sequence.SendingFile += this.OnSequenceSendingFile;
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.SendingFile -= this.OnSequenceSendingFile;
                sequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFile operation.
        /// </summary>
        /// <param name="localFilename">The name of local file to upload.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginSendFile(string localFilename, AsyncCallback callback, object state)
        {
            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The local filename cannot be empty.", "localFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                string remoteFilename = Path.GetFileName(localFilename);
                return this.BeginSendFile(commandChannel, new StoreFileFtpCommand(localFilename, remoteFilename), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFile operation.
        /// </summary>
        /// <param name="localFilename">The name of local file to upload.</param>
        /// <param name="append">Add data at the end of remote file.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginSendFile(string localFilename, bool append, AsyncCallback callback, object state)
        {
            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The local filename cannot be empty.", "localFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                string remoteFilename = Path.GetFileName(localFilename);

                BaseStoreFileFtpCommand storeCommand = (!append) ?
                    new StoreFileFtpCommand(localFilename, remoteFilename) :
                    new AppendFileFtpCommand(localFilename, remoteFilename);

                return this.BeginSendFile(commandChannel, storeCommand, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFile operation.
        /// </summary>
        /// <param name="localFilename">The name of local file to upload.</param>
        /// <param name="remoteFilename">The name of remote file.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginSendFile(string localFilename, string remoteFilename,
            AsyncCallback callback, object state)
        {
            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The localFilename cannot be empty.", "localFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                // An explicit remote name is converted with LocalToServer before being sent.
                StoreFileFtpCommand storeCommand = new StoreFileFtpCommand(localFilename, this.LocalToServer(remoteFilename));
                return this.BeginSendFile(commandChannel, storeCommand, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFile operation.
        /// </summary>
        /// <param name="localFilename">The name of local file to upload.</param>
        /// <param name="remoteFilename">The name of remote file.</param>
        /// <param name="append">Add data at the end of remote file.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginSendFile(string localFilename, string remoteFilename, bool append,
            AsyncCallback callback, object state)
        {
            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The localFilename cannot be empty.", "localFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                remoteFilename = this.LocalToServer(remoteFilename);

                BaseStoreFileFtpCommand storeCommand = (!append) ?
                    new StoreFileFtpCommand(localFilename, remoteFilename) :
                    new AppendFileFtpCommand(localFilename, remoteFilename);

                return this.BeginSendFile(commandChannel, storeCommand, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFile operation.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="remoteFilename"></param>
        /// <param name="append"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginSendFile(Stream source, string remoteFilename, bool append,
            AsyncCallback callback, object state)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            if (!source.CanRead)
            {
                throw new ArgumentException("The source stream must be readable.", "source");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                remoteFilename = this.LocalToServer(remoteFilename);

                BaseStoreFileFtpCommand storeCommand = (!append) ?
                    new StoreFileFtpCommand(source, remoteFilename) :
                    new AppendFileFtpCommand(source, remoteFilename);

                return this.BeginSendFile(commandChannel, storeCommand, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFile operation.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="remoteFilename"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginSendFile(Stream source, string remoteFilename,
            AsyncCallback callback, object state)
        {
            return this.BeginSendFile(source, remoteFilename, false, callback, state);
        }

        /// <summary>
        /// Ends an asynchronous SendFile operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndSendFile(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            SendFileFtpCommandSequence sequence = commandAsyncResult.Command as SendFileFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.SendingFile -= this.OnSequenceSendingFile;

                this.ResetState(sequence.CommandChannel, FtpClientState.SendingFile);
                sequence.Dispose();
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFileToUniqueName operation.
        /// </summary>
        /// <param name="localFilename"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginSendFileToUniqueName(string localFilename, AsyncCallback callback, object state)
        {
            if (localFilename == null)
            {
                throw new ArgumentNullException("localFilename");
            }

            if (localFilename.Length == 0)
            {
                throw new ArgumentException("The local filename cannot be empty.", "localFilename");
            }

            // Unique uploads share the SendingFile state and the same sequence as ordinary
            // uploads. Only the store command type tells them apart.
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                return this.BeginSendFile(commandChannel, new StoreUniqueFileFtpCommand(localFilename), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendFileToUniqueName operation.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginSendFileToUniqueName(Stream source, AsyncCallback callback, object state)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (!source.CanRead)
            {
                throw new ArgumentException("The source stream must be readable.", "source");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            try
            {
                return this.BeginSendFile(commandChannel, new StoreUniqueFileFtpCommand(source), callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous SendFileToUniqueName operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public string EndSendFileToUniqueName(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            SendFileFtpCommandSequence sequence = commandAsyncResult.Command as SendFileFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            // A SendFile result passed to this method fails this check, because its store command
            // is not a unique-name command.
            StoreUniqueFileFtpCommand uniqueCommand = sequence.StoreCommand as StoreUniqueFileFtpCommand;

            if (uniqueCommand == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                sequence.EndExecute(asyncResult);
                // RemoteFilename is only meaningful after EndExecute succeeds, so it is read
                // before the sequence is disposed.
                return uniqueCommand.RemoteFilename;
            }
            finally
            {
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.SendingFile -= this.OnSequenceSendingFile;

                this.ResetState(sequence.CommandChannel, FtpClientState.SendingFile);
                sequence.Dispose();
            }
        }

        private IAsyncResult BeginSendMultipleFiles(FtpCommandChannel commandChannel, SendMultipleFilesFtpCommandSequence sendSequence,
            AsyncCallback callback, object state)
        {
            try
            {
                sendSequence.FileTransferStatus += this.OnSequenceFileTransferStatus;
                sendSequence.SendingFile += this.OnSequenceSendingFile;
                sendSequence.MultipleFileTransferError += this.OnSequenceError;
                SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
                return sendSequence.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
            }
            catch
            {
                sendSequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sendSequence.SendingFile -= this.OnSequenceSendingFile;
                sendSequence.MultipleFileTransferError -= this.OnSequenceError;
                sendSequence.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Begins an asynchronous version of the SendMultipleFiles operation.
        /// </summary>
        /// <param name="localFileMask"></param>
        /// <param name="recursive"></param>
        /// <param name="recreateFolderStructure"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginSendMultipleFiles(string localFileMask, bool recursive, bool recreateFolderStructure, AsyncCallback callback, object state)
        {
            if (localFileMask == null)
            {
                throw new ArgumentNullException("localFileMask");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingMultipleFiles);

            try
            {
                SendMultipleFilesFtpCommandSequence sendSequence = new SendMultipleFilesFtpCommandSequence(
                    localFileMask, recursive, recreateFolderStructure, this.PreAllocateStorage, this);

                return this.BeginSendMultipleFiles(commandChannel, sendSequence, callback, state);
            }
            catch
            {
                this.ResetState(commandChannel, FtpClientState.SendingMultipleFiles);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous SendMultipleFiles operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndSendMultipleFiles(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            SendMultipleFilesFtpCommandSequence sequence =
                commandAsyncResult.Command as SendMultipleFilesFtpCommandSequence;

            if (sequence == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                sequence.EndExecute(asyncResult);
            }
            finally
            {
                sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                sequence.SendingFile -= this.OnSequenceSendingFile;
                sequence.MultipleFileTransferError -= this.OnSequenceError;

                this.ResetState(sequence.CommandChannel, FtpClientState.SendingMultipleFiles);
                sequence.Dispose();
            }
        }

        private IAsyncResult BeginSendCustomCommand(FtpCommandChannel commandChannel, CustomFtpCommand customCommand,
            AsyncCallback callback, object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return customCommand.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the SendCustomCommand operation.
        /// </summary>
        /// <param name="command">The command to send to server.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginSendCustomCommand(string command, AsyncCallback callback, Object state)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (command.Length == 0)
            {
                throw new ArgumentException("The command cannot be empty.", "command");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingCustomCommand);

            CustomFtpCommand customCommand = null;

            try
            {
                customCommand = new CustomFtpCommand(command);

                return this.BeginSendCustomCommand(commandChannel, customCommand, callback, state);
            }
            catch
            {
                if (customCommand != null)
                {
                    customCommand.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.SendingCustomCommand);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous SendCustomCommand operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public String EndSendCustomCommand(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            CustomFtpCommand command = commandAsyncResult.Command as CustomFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);

                return command.ReplyMessage;
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.SendingCustomCommand);
                command.Dispose();
            }
        }


        /// <summary>
        /// Begins an asynchronous version of the GetDownloadStream operation.
        /// </summary>
        /// <param name="remoteFilename">The remote file to download.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetDownloadStream(string remoteFilename, AsyncCallback callback, object state)
        {
            // An offset of 0 means the download stream starts at the beginning of the file.
            return this.BeginGetDownloadStream(remoteFilename, 0, callback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the GetDownloadStream operation.
        /// </summary>
        /// <param name="remoteFilename">The remote file to download.</param>
        /// <param name="offset">The offset to restart at.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetDownloadStream(string remoteFilename, long offset,
            AsyncCallback callback, object state)
        {
            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            if (offset < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The restart offset cannot be less than zero.");
            }

            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ReceivingFile);

            ReceiveFileFtpCommandSequence sequence = null;
            // hooked records whether the event handlers were added, so that the catch block
            // removes only what was actually added.
            bool hooked = false;

            try
            {
                // You need a TYPE command prior to each transfer command since
                // you never know what the previous user has done.
                TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand(false);
                DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();
                RestartFtpCommand restartCommand = (offset == 0) ? null : new RestartFtpCommand(offset);
                RetrieveFileFtpCommand retrieveCommand = new RetrieveFileFtpCommand(this.LocalToServer(remoteFilename));

                sequence = new ReceiveFileFtpCommandSequence(typeCommand, dataCommand, restartCommand, retrieveCommand);
                sequence.FileTransferStatus += this.OnSequenceFileTransferStatus;
                sequence.ReceivingFile += this.OnSequenceReceivingFile;
                hooked = true;

                // We call the sequence BeginExecute, but we use it as if it were retrieveCommand.BeginExecute...
                IAsyncResult retResult = sequence.BeginExecute(commandChannel, null, sequence);

                // The user's callback and state belong to the outer result. The inner result is
                // kept as its UserState for the worker thread.
                FtpAsyncResult result = new FtpAsyncResult(retResult, callback, state);

                // We should call sequence.EndExecute when the transfer completes, but this would hamper
                // responsiveness of the code, and make troubleshooting harder (you would only see your own thread
                // inside WaitHandle.WaitOne or whatever.) So instead, we do it in another thread.
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(QueuedAcquireDownloadStream),
                    result);

                return result;
            }
            catch
            {
                if (sequence != null)
                {
                    if (hooked)
                    {
                        sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                        sequence.ReceivingFile -= this.OnSequenceReceivingFile;
                    }
                    sequence.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.ReceivingFile);
                throw;
            }
        }


        /// <summary>
        /// Ends an asynchronous GetDownloadStream operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public Stream EndGetDownloadStream(IAsyncResult asyncResult)
        {
            // Unlike the other End methods, a null argument fails the type check, so it is
            // reported as an ArgumentException rather than an ArgumentNullException.
            FtpAsyncResult result = asyncResult as FtpAsyncResult;

            if (result == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                // wait till ready
                result.AsyncWaitHandle.WaitOne();

                if (result.Error != null)
                {
                    // The worker's exception is rethrown on the caller's thread. Its original
                    // stack trace is replaced by this throw.
                    throw result.Error;
                }

                // On success the stream is returned. Closing it finishes the transfer through
                // OnDownloadDataStreamClosed.
                return result.ReturnValue as Stream;
            }
            finally
            {
                result.Dispose();
            }
        }

        /// <summary>
        /// Queued function executed by thread-pool to retrieve a data stream in the sequence BeginExecute/status monitoring/EndExecute.
        /// </summary>
        /// <param name="state"></param>
        private void QueuedAcquireDownloadStream(object state)
        {
            FtpAsyncResult result = state as FtpAsyncResult;

            IAsyncResult retResult = result.UserState as IAsyncResult;

            // we use BeginExecute/EndExecute differently than most apps, because of the data stream
            // it acquires in the retrieveCommand and gives back to the client as a stream.
            // In other words, we need to get to the retrieveCommand object which is what holds the stream.

            ReceiveFileFtpCommandSequence sequence = retResult.AsyncState as ReceiveFileFtpCommandSequence;

            try
            {
                // Waits up to Timeout for the data connection to open.
                Stream netStream = sequence.RetrieveCommand.AcquireDataStream(this.Timeout);

                // stream is null only when transfer follows STOU command and
                // we use our basic FtpClient. In such case, we need to wait till
                // completion to get the name of the uploaded file.
                if (netStream == null)
                {
                    // EndExecute is called here to end the sequence and surface any server error
                    // before the internal error is raised.
                    sequence.EndExecute(retResult);
                    throw new FtpInternalException("File transfer completed without any error nor data stream.");
                }

                // The stream keeps the inner result, so its close handler can end the sequence and
                // release the client state.
                NotifyStream dataStream = new NotifyStream(netStream, retResult);
                dataStream.ClosingStream += this.OnDownloadDataStreamClosed;
                dataStream.ReadingFromStream += this.OnDownloadReadingFromStream;
                // The stream is marked Transient, and only the download stream sets this.
                dataStream.Transient = true;

                // this client interface only allows read-access to remote file
                dataStream.PreventWrite();

                // The worker completes the result itself, and Complete invokes the user's callback
                // on this thread-pool thread.
                result.Complete(null, dataStream);
            }
            catch (Exception error)
            {
                // if we got an error, we need to dispose the sequence.
                if (sequence != null)
                {
                    sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                    sequence.ReceivingFile -= this.OnSequenceReceivingFile;
                    this.ResetState(sequence.CommandChannel, FtpClientState.ReceivingFile);
                    sequence.Dispose();
                }
                
                // complete command execution, and store the error
                result.Complete(error, null);
            }
        }


        /// <summary>
        /// Begins an asynchronous version of the GetUploadStream operation.
        /// </summary>
        /// <param name="remoteFilename">The remote file to upload to.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetUploadStream(string remoteFilename, AsyncCallback callback, object state)
        {
            // Overwrites the remote file rather than appending to it.
            return this.BeginGetUploadStream(remoteFilename, false, callback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the GetUploadStream operation.
        /// </summary>
        /// <param name="remoteFilename">The remote file to upload to.</param>
        /// <param name="append">Whether to append at end of remote file if it already exists on server.</param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns>An IAsyncResult that points to the asynchronous operation.</returns>
        public IAsyncResult BeginGetUploadStream(string remoteFilename, bool append, AsyncCallback callback, object state)
        {
            if (remoteFilename == null)
            {
                throw new ArgumentNullException("remoteFilename");
            }

            if (remoteFilename.Length == 0)
            {
                throw new ArgumentException("The remoteFilename cannot be empty.", "remoteFilename");
            }

            // The SendingFile state is held until the returned write-only stream is closed.
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.SendingFile);

            SendFileFtpCommandSequence sequence = null;
            bool hooked = false;

            try
            {
                // You need a TYPE command prior to each transfer command since
                // you never know what the previous user has done.
                TypeFtpCommand typeCommand = ((IProvideFtpCommands)this).GetTypeCommand(false);
                DataFtpCommand dataCommand = ((IProvideFtpCommands)this).GetDataCommand();

                // As with the download stream, the remote name goes through LocalToServer.
                remoteFilename = this.LocalToServer(remoteFilename);
                BaseStoreFileFtpCommand storeCommand = (!append) ?
                    new StoreFileFtpCommand(remoteFilename) :
                    new AppendFileFtpCommand(remoteFilename);


                // No ALLO is sent here, because the size of a stream that has not been written yet
                // is unknown.
                sequence = new SendFileFtpCommandSequence(typeCommand, dataCommand, null, storeCommand);
                sequence.FileTransferStatus += this.OnSequenceFileTransferStatus;
                sequence.SendingFile += this.OnSequenceSendingFile;
                hooked = true;

                // We call the sequence BeginExecute, but we use it as if it were storeCommand.BeginExecute...
                IAsyncResult retResult = sequence.BeginExecute(commandChannel, null, sequence);

                FtpAsyncResult result = new FtpAsyncResult(retResult, callback, state);

                // We should call sequence.EndExecute when the transfer completes, but this would hamper
                // responsiveness of the code, and make troubleshooting harder (you would only see your own thread
                // inside WaitHandle.WaitOne or whatever.) So instead, we do it in another thread.
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(QueuedAcquireUploadStream),
                    result);

                return result;
            }
            catch
            {
                if (sequence != null)
                {
                    if (hooked)
                    {
                        sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                        sequence.SendingFile -= this.OnSequenceSendingFile;
                    }

                    sequence.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.SendingFile);
                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous GetUploadStream operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public Stream EndGetUploadStream(IAsyncResult asyncResult)
        {
            FtpAsyncResult result = asyncResult as FtpAsyncResult;

            if (result == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                // wait till ready
                result.AsyncWaitHandle.WaitOne();

                if (result.Error != null)
                {
                    throw result.Error;
                }

                return result.ReturnValue as Stream;
            }
            finally
            {
                result.Dispose();
            }
        }

        /// <summary>
        /// Queued function executed by thread-pool to retrieve a data stream in the sequence BeginExecute/status monitoring/EndExecute.
        /// </summary>
        /// <param name="state"></param>
        private void QueuedAcquireUploadStream(object state)
        {
            FtpAsyncResult result = state as FtpAsyncResult;

            IAsyncResult retResult = result.UserState as IAsyncResult;

            // we use BeginExecute/EndExecute differently than most apps, because of the data stream
            // it acquires in the storeCommand and gives back to the client as a stream.
            // In other words, we need to get to the storeCommand object which is what holds the stream.

            SendFileFtpCommandSequence sequence = retResult.AsyncState as SendFileFtpCommandSequence;

            try
            {
                // Waits up to Timeout for the upload data connection before handing the stream
                // out.
                Stream netStream = sequence.StoreCommand.AcquireDataStream(this.Timeout);

                // stream is null only when we use our basic FtpClient and it doesn't error out immediately
                // when transfer follows STOU command. In such a case,
                // we need to wait till completion to get the name of the uploaded file.
                // However, this never happens because we don't use the STOU command.
                if (netStream == null)
                {
                    sequence.EndExecute(retResult);
                    throw new FtpInternalException("File transfer completed without any error nor data stream.");
                }

                // Closing the returned stream triggers OnUploadDataStreamClosed, which finishes
                // the upload. Unlike the download stream, this stream is not marked Transient.
                NotifyStream dataStream = new NotifyStream(netStream, retResult);
                dataStream.ClosingStream += this.OnUploadDataStreamClosed;
                dataStream.WritingToStream += this.OnUploadWritingToStream;

                // this client interface only allows write-access to remote file
                dataStream.PreventRead();

                result.Complete(null, dataStream);
            }
            catch (Exception error)
            {
                // if we got an error, we need to dispose the sequence.
                if (sequence != null)
                {
                    sequence.FileTransferStatus -= this.OnSequenceFileTransferStatus;
                    sequence.SendingFile -= this.OnSequenceSendingFile;
                    this.ResetState(sequence.CommandChannel, FtpClientState.SendingFile);
                    sequence.Dispose();
                }

                // complete command execution, and store the error
                result.Complete(error, null);
            }
        }


        private IAsyncResult BeginChangeTransferMode(FtpCommandChannel commandChannel, TransferModeFtpCommand command,
            AsyncCallback callback, Object state)
        {
            SynchronizingCallback syncCallback = new SynchronizingCallback(this.SynchronizingObject, callback);
            return command.BeginExecute(commandChannel, syncCallback.AsyncCallback, state);
        }

        /// <summary>
        /// Begins an asynchronous version of the ChangeTransferMode operation.
        /// </summary>
        /// <param name="transferMode"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IAsyncResult BeginChangeTransferMode(TransferMode transferMode, AsyncCallback callback, Object state)
        {
            // transferMode is not range-checked here; any value is passed to the command.
            FtpCommandChannel commandChannel = this.SetAsyncState(FtpClientState.ChangingTransferMode);

            TransferModeFtpCommand command = null;

            try
            {
                command = new TransferModeFtpCommand(transferMode);

                return this.BeginChangeTransferMode(commandChannel, command, callback, state);
            }
            catch
            {
                if (command != null)
                {
                    command.Dispose();
                }

                this.ResetState(commandChannel, FtpClientState.ChangingTransferMode);

                throw;
            }
        }

        /// <summary>
        /// Ends an asynchronous ChangeTransferMode operation.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndChangeTransferMode(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            FtpCommandAsyncResult commandAsyncResult = asyncResult as FtpCommandAsyncResult;

            if (commandAsyncResult == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            TransferModeFtpCommand command = commandAsyncResult.Command as TransferModeFtpCommand;

            if (command == null)
            {
                throw new ArgumentException("An invalid IAsyncResult was provided.", "asyncResult");
            }

            try
            {
                command.EndExecute(asyncResult);
                // The client's mode changes only after the server has accepted the command. A
                // rejected mode leaves the previous mode in effect.
                this.m_transferMode = command.Mode;
            }
            finally
            {
                this.ResetState(command.CommandChannel, FtpClientState.ChangingTransferMode);
                command.Dispose();
            }
        }


        //--------------------------------------------------------------------
        // internal and private methods

        internal FtpCommandChannel SetAsyncState(FtpClientState newState)
        {
            return this.SetState(newState);
        }

        #region Threading objects

        /// <summary>
        /// Wraps a callback so that it is invoked through the synchronizing object when required.
        /// </summary>
        private class SynchronizingCallback
        {
            ISynchronizeInvoke m_synchronizingObject;
            AsyncCallback m_newCallback;
            AsyncCallback m_originalCallback;

            /// <summary>
            /// The original callback is kept unchanged for direct calls. A wrapper delegate exists
            /// only when a callback was given, so a null callback stays null.
            /// </summary>
            public SynchronizingCallback(ISynchronizeInvoke syncObject, AsyncCallback callback)
            {
                this.m_synchronizingObject = syncObject;
                this.m_originalCallback = callback;

                if (callback != null)
                {
                    this.m_newCallback = new AsyncCallback(this.OnCompletion);
                }
            }

            public AsyncCallback AsyncCallback
            {
                get
                {
                    return this.m_newCallback;
                }
            }

            public void OnCompletion(IAsyncResult asyncResult)
            {
                // The callback is marshalled only when a synchronizing object exists and the
                // current thread is not its thread. Otherwise it runs directly on the completing
                // thread.
                if (this.m_synchronizingObject != null && this.m_synchronizingObject.InvokeRequired)
                {
                    // Invoke is synchronous, so the completing thread waits until the callback has
                    // finished on the target thread. Calling a blocking End method from that
                    // callback on the target thread while that thread waits elsewhere can
                    // deadlock.
                    this.m_synchronizingObject.Invoke(this.m_originalCallback, new object[] {asyncResult});
                }
                else
                {
                    this.m_originalCallback(asyncResult);
                }
            }
        }

        #endregion
    }
}
