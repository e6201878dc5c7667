/*
 * Provides remoting plumbing shared by clients and servers: exceptions that classify remoting
 * failures, a helper that creates an object locally or connects to it remotely, and static methods
 * that register and remove IPC and TCP channels. Channel setup builds a property table, attaches
 * binary formatter sinks with full type filtering, optionally adds authorizer and credential
 * properties, and registers the channel with ChannelServices. RemoteTcpRemotingConfiguration runs
 * a TCP server inside a child AppDomain by creating a nested RemoteTcpRemotingClass there,
 * configuring it and asking it to register channels, and teardown reverses this and unloads the
 * domain. Channel names double as lookup keys: client channels get unique names of the form base
 * name plus underscore, and cleanup finds channels by that prefix.
 */
#region Using Directives

using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics.CodeAnalysis;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Runtime.Remoting.Channels.Ipc;
using WelmeVio.Runtime.Remoting.Lifetime;

#endregion

namespace WelmeVio.Runtime.Remoting
{
    /// <summary>
    /// Contains an exception created when a RemotingServer can't be contacted or is not in use
    /// </summary>
    [Serializable]
    public class RemotingServerException : Exception
    {
        /// <summary>
        /// Embodies a diagnosis of the remoting server situation that would have caused this exception
        /// </summary>
        public readonly RemotingServerDiagnosis Diagnosis;
        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="diagnosis">Diagnosis of the remoting server situation that has caused this exception</param>
        public RemotingServerException( RemotingServerDiagnosis diagnosis ) : base()
        {
            // Stores the diagnosis so catch blocks can branch on the classified cause without
            // parsing the message.
            Diagnosis = diagnosis;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="diagnosis">Diagnosis of the remoting server situation that has caused this exception</param>
        /// <param name="message">Additional information about the exception that occurred</param>
        public RemotingServerException( RemotingServerDiagnosis diagnosis, string message ) : base(message)
        {
            Diagnosis = diagnosis;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="diagnosis">Diagnosis of the remoting server situation that has caused this exception</param>
        /// <param name="message">Additional information about the exception that occurred</param>
        /// <param name="innerException">Exception that caused the exception to be thrown</param>
        public RemotingServerException( RemotingServerDiagnosis diagnosis, string message, Exception innerException ) : base(message, innerException)
        {
            Diagnosis = diagnosis;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="diagnosis">Diagnosis of the remoting server situation that has caused this exception</param>
        /// <param name="innerException">Exception that caused the exception to be thrown</param>
        public RemotingServerException( RemotingServerDiagnosis diagnosis, Exception innerException ) : base(LocalizedEnums.ToString(diagnosis), innerException)
        {
            // The base message is the text LocalizedEnums produces for the diagnosis, so an
            // exception built this way has a readable message even when the caller supplies none.
            Diagnosis = diagnosis;
        }
#pragma warning disable // Superfluous serialization constructor - but warning CS1591 on missing documentation won't go away
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected RemotingServerException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
        }
#pragma warning restore
    } // [Serializable] public class RemotingServerException : Exception


    /// <summary>
    /// This exception is thrown by a <see cref="RemotingRequest"/> class (or derivative) when a request could
    /// not be serviced and there is no information in the returned object to describe the reason why a request could
    /// not be serviced. Typically these exceptions will be thrown when there is trouble with talking on the remoting channel.
    /// </summary>
    [Serializable]
    public class RemoteRequestException : Exception
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public RemoteRequestException() : base()
        {
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="message">Additional information about the exception that occurred.</param>
        public RemoteRequestException( string message ) : base( message )
        {
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="message">Additional information about the exception that occurred.</param>
        /// <param name="innerException">The <see cref="Exception"/> that caused this exception to be thrown.</param>
        public RemoteRequestException( string message, Exception innerException ) : base( message, innerException )
        {
        } 
#pragma warning disable // Superfluous serialization constructor - but warning CS1591 on missing documentation won't go away
        /// <summary>
        /// Deserializing class constructor
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected RemoteRequestException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
        }
#pragma warning restore
    } // [Serializable] public class RemoteRequestException


    /// <summary>
    /// Contains a helper for submitting requests to a remoting server. In addition it
    /// handles some of the exceptions that may consistently occur as well as providing a helper for creating a
    /// remote instance.
    /// </summary>
    public abstract class RemotingRequest : MarshalByRefObject
    {
        /// <summary>
        /// Helper method that may be used by derived classes for providing a static creation method that will either
        /// created a local instance (via <see cref="Activator.CreateInstance(Type)"/>) or a remote instance (via 
        /// <see cref="RemotingServices.Connect(Type, string)"/>) respectively depending on the status of the server parameter and a default
        /// remote URL format.
        /// </summary>
        /// <remarks>
        /// If the server is neither null, empty nor "localhost", then a remote instance is returned.
        /// </remarks>
        /// <param name="type">The type of remoting object to be created.</param>
        /// <param name="remoteUrlFormatString">The format to use for the remote URL composed of the server and port in
        /// that order.</param>
        /// <param name="server">The remote server.</param>
        /// <param name="port">The port to contact on the remote server.</param>
        /// <returns>The instance of the object created (remote or local).</returns>
        /// <exception cref="RemotingServerException">Contains an exception if the remoting server could not be contacted for
        /// some reason.</exception>
        public static MarshalByRefObject CreateInstance( Type type, string remoteUrlFormatString, string server, int port )
        {
            // Picks local or remote creation from the server name and translates channel failures
            // into RemotingServerException with a diagnosis; any other exception, such as an
            // InvalidCastException when type does not derive from RemotingRequest, passes through
            // unchanged.
            MarshalByRefObject result;
            try
            {
                // A null or blank server, or localhost in any casing with surrounding spaces,
                // selects local creation; for example " LocalHost " trims and lowercases to
                // "localhost" and creates the object in this process.
                if( server == null || server.Trim().Length == 0 || server.Trim().ToLower() == "localhost" )
                {
                    // Creates the object in the current AppDomain through its public parameterless
                    // constructor; the cast requires type to derive from RemotingRequest.
                    result = ( RemotingRequest )Activator.CreateInstance(type);
                }
                else // else remote server
                {
                    string remoteUrl = string.Format(remoteUrlFormatString, server, port);
                    // Connect builds a proxy for the URL, so failures to reach the server may
                    // surface on the first call through the proxy rather than here.
                    result = ( RemotingRequest )RemotingServices.Connect(type, remoteUrl);
                }
            }
            catch( ObjectDisposedException obe ) // Object is shutting down - garbage collector ran
            {
                // A disposed object during creation is classified as ShuttingDown; the original
                // exception is kept as the inner exception and the message comes from the
                // diagnosis.
                throw new RemotingServerException(RemotingServerDiagnosis.ShuttingDown, obe);
            }
            catch( RemoteRequestException rre )
            {
                // A RemoteRequestException raised while creating the object is classified as
                // StartingUpOrCorrupt.
                throw new RemotingServerException(RemotingServerDiagnosis.StartingUpOrCorrupt, rre);
            }
            catch( RemotingException re )
            {
                // RemotingException, IpcRemotingException and SocketException all map to
                // ShutdownOrCommsProblem, since each means the channel or socket could not carry
                // the call.
                throw new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, re);
            }
            catch( IpcRemotingException ie )
            {
                throw new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, ie);
            }
            catch( SocketException se )
            {
                throw new RemotingServerException(RemotingServerDiagnosis.ShutdownOrCommsProblem, se);
            }
            return result;
        }
    } // public abstract class RemotingRequest : MarshalByRefObject


    /// <summary>
    /// The object contains common settings 
    /// or helper methods for setting up or tearing down TCP remoting channels. Settings on this object are
    /// accessed in a shared manner - i.e. all remoting uses will cause settings on this object to be applied.
    /// </summary>
    [Serializable] // To get into an app domain if serialization Formatters.TypeFilterLevel is Low
    public class RemotingConfigurationEx
    {
        /// <summary>
        /// The default authorization module to use.
        /// </summary>
        public static IAuthorizeRemotingConnectionWithCredentials DefaultAuthorizationModule
        {
            get
            {
                // Every call returns the same TcpRemotingAuthorizer.Instance, so server and client
                // setups that pass no module share one authorizer.
                return TcpRemotingAuthorizer.Instance;
            }
        }


        /// <summary>
        /// When registering local IPC channels for receiving server calls or local IPC channels for connecting to 
        /// remote IPC channels, this setting tells whether IPC channels is used by default, or whether TCP channels
        /// are used by default. This setting is ignored when using explicit IPC channels calls.
        /// </summary>
        [ObsoleteStaticSetting]
        private static bool useTcpByDefaultInsteadOfIpc = false;
        /// <summary>
        /// When registering local IPC channels for receiving server calls, this setting tells how many threads to use to
        /// answer calls on the queue.
        /// </summary>
        [StaticSetting]
        public static int ServerChannelThreadCount = 4;
        /// <summary>
        /// When registering local IPC channels for connecting to remote IPC channels, this setting tells how many 
        /// threads to use to connect with.
        /// </summary>
        [StaticSetting]
        private static int ClientChannelThreadCount = 2;


        /// <summary>
        /// Class constructor - loads class configuration settings.
        /// </summary>
        static RemotingConfigurationEx()
        {
            // The static constructor runs once before any static member is used, so the thread
            // count fields hold whatever StaticSettings.Load applied before any channel setup
            // reads them.
            StaticSettings.Load( typeof(RemotingConfigurationEx) );
        }


        /// <summary>
        /// Registers this application as a remoting server using IPC channels.
        /// </summary>
        /// <param name="channelName">The channel name with which to set up the channel (may be anything).</param>
        public static void SetupRemotingServerIpcChannels(string channelName)
        {
            // Uses ServerChannelThreadCount, 4 unless loaded settings change it, as the number of
            // threads serving inbound IPC calls.
            RegisterServerIpcChannels(channelName, ServerChannelThreadCount);
        }


        /// <summary>
        /// Registers a server to receive connections on the specified tcp port. Authorization is passed to the
        /// <see cref="TcpRemotingAuthorizer"/>.
        /// </summary>
        /// <param name="channelName">The channel name with which to set up the channel.</param>
        /// <param name="tcpPort">The tcp port on which to setup this channel.</param>
        public static void SetupRemotingServerTcpChannels(string channelName, int tcpPort)
        {
            // Passes DefaultAuthorizationModule, so a TCP server set up this way carries the
            // shared authorizer's type name and, if that authorizer has credentials, its domain,
            // user name and password.
            SetupRemotingServerTcpChannels(channelName, tcpPort, DefaultAuthorizationModule);
        }


        /// <summary>
        /// Registers a server to receive connections on the specified tcp port using the specified authorization module.
        /// </summary>
        /// <param name="channelName">The channel name with which to set up the channel.</param>
        /// <param name="tcpPort">The tcp port on which to setup this channel.</param>
        /// <param name="authorizationModule">The module that handles authorization.</param>
        public static void SetupRemotingServerTcpChannels(string channelName, int tcpPort, IAuthorizeRemotingConnectionWithCredentials authorizationModule)
        {
            // Thin public wrapper; all channel properties are built in RegisterServerTcpChannels.
            RegisterServerTcpChannels(channelName, tcpPort, authorizationModule);
        }


        /// <summary>
        /// Registers this client application so that remote IPC based servers may be contacted.
        /// </summary>
        /// <param name="channelName">The channel name with which to set up the channel - this needs to be a unique name per process running on
        /// the machine as well as this one executing.</param>
        /// <returns>The base URL generated for addressing the named channel.</returns>
        public static string SetupRemotingClientIpcChannels(string channelName)
        {
            // Uses ClientChannelThreadCount, 2 unless loaded settings change it; callers prefix
            // the returned URL to object URIs on the server.
            return RegisterClientIpcChannels(channelName, ClientChannelThreadCount);
        }


        /// <summary>
        /// Registers this client application so that user calls into a server hosted on a port on the local machine
        /// can be made. This will not support connecting in to remote machines. All communication should be pretty
        /// secure - aka uses encryption. Sets up port 0 on this application - meaning a port is chosen by OS.
        /// Authorization is passed onto the <see cref="TcpRemotingAuthorizer"/>.
        /// </summary>
        /// <param name="channelName">The channel name with which to set up the channel.</param>
        /// <param name="port">The port on localhost to connect to. The return value will have the needed base Url for
        /// this machine on the port specified.</param>
        /// <returns></returns>
        public static string SetupRemotingClientTcpChannels(string channelName, int port)
        {
            // Passes the shared default authorizer to the three-argument overload.
            return SetupRemotingClientTcpChannels(channelName, port, DefaultAuthorizationModule);
        }


        /// <summary>
        /// Registers this client application so that user calls into a server hosted on a port on the local machine
        /// can be made. This will not support connecting in to remote machines. All communication should be pretty
        /// secure - aka uses encryption.
        /// </summary>
        /// <param name="channelName">The channel name with which to set up the channel.</param>
        /// <param name="port">The port on localhost to connect to. The return value will have the needed base Url for
        /// this machine on the port specified.</param>
        /// <param name="authorizationModule">The module that handles authorization.</param>
        /// <returns></returns>
        public static string SetupRemotingClientTcpChannels(string channelName, int port, IAuthorizeRemotingConnectionWithCredentials authorizationModule)
        {
            return RegisterClientTcpChannels(channelName, port, authorizationModule);
        }


        #region IPC Helpers


        private static void RegisterServerIpcChannels(string channelName, int threadCount)
        {
            // Binary server sink setup to use full serialization capabilities (which don't work across machines without explicit configuration changes!)
            BinaryServerFormatterSinkProvider ipcBinarySink = new BinaryServerFormatterSinkProvider();
            // Full filtering lets the server deserialize arguments such as object references
            // passed by clients for call-backs, which the Low level rejects.
            ipcBinarySink.TypeFilterLevel = TypeFilterLevel.Full;

            // Setup the ipc channel using the given channel name, and the given number of threads processing inbound requests
            Hashtable ipcProperties = new Hashtable();
            ipcProperties.Add("name", channelName);
            ipcProperties.Add("portName", channelName);
            ipcProperties.Add("numthreads", threadCount.ToString());
            // Only a server sink provider is given, so sending is left to the channel's default
            // client sink.
            IpcChannel ipcChannel = new IpcChannel(ipcProperties, null, ipcBinarySink);

            // Register the channel so that communication with this app domain and process can continue 
            ChannelServices.RegisterChannel(ipcChannel, false);
        } // private static void RegisterServerIpcChannels(string channelName, int threadCount)


        private static string RegisterClientIpcChannels(string channelName, int threadCount)
        {
            // The ipc client talks in a binary format
            BinaryClientFormatterSinkProvider ipcBinaryClientSink = new BinaryClientFormatterSinkProvider();

            // The ipc server talks in the same binary protocol, but with all serialization functions supported
            BinaryServerFormatterSinkProvider ipcBinarySink = new BinaryServerFormatterSinkProvider();
            // Full filtering on the receiving side lets call-backs from the server carry any
            // serializable type.
            ipcBinarySink.TypeFilterLevel = TypeFilterLevel.Full;

            // Setup the channel name to contain the application name and a guid (to make it unique)
            Hashtable ipcProperties = new Hashtable();
            // The AppDomain's friendly name and a GUID in "N" form (32 hex digits, no dashes) go
            // into the channel name, so channels from different processes or domains don't
            // collide.
            string reallyFriendlyName = AppDomainEx.GetReallyFriendlyName(AppDomain.CurrentDomain);
            // For channelName "App" the name looks like App_<friendly name>_<32 hex digits>, which
            // is the prefix-plus-underscore form that HasClientChannel and
            // TearDownRemotingAsClient search for.
            ipcProperties.Add("name", channelName + "_" + reallyFriendlyName + "_" + Guid.NewGuid().ToString("N"));
            // A port of its own, so objects this client hands to the server (call-backs) carry an
            // ipc:// address the server can reach; Mono's channel otherwise listens on an unnamed
            // port whose address the server cannot parse.
            ipcProperties.Add("portName", channelName + "_" + Guid.NewGuid().ToString("N"));
            // Limits the threads serving call-backs from the server to the configured client
            // thread count.
            ipcProperties.Add("numthreads", threadCount.ToString());

            // Setup the ipc channel with the name value and the two channel helpers
            IpcChannel localIpcChannel = new IpcChannel(ipcProperties, ipcBinaryClientSink, ipcBinarySink);

            // Register the channel so the system can communicate
            ChannelServices.RegisterChannel(localIpcChannel, false);

            // Return the specific channel base URL
            return "ipc://" + channelName + "/";
        } // private static string RegisterClientIpcChannels(string channelName, int threadCount)


        #endregion IPC Helpers


        #region TCP Timeout Helpers


        private static void AddAuthProperties(Hashtable properties, IAuthorizeRemotingConnectionWithCredentials authorizationModule)
        {
            // A null module leaves the channel without any authorizer or credential properties.
            if( authorizationModule == null )
            {
                return;
            }
            Type type = authorizationModule.GetType();
            // The type is recorded as "FullName, AssemblyName" so it can be loaded by name; for a
            // type N.Auth in assembly Lib the value is "N.Auth, Lib", without version or key, so
            // the assembly must resolve by its simple name.
            string authzTypeLoadString = type.FullName + ", " + type.Assembly.GetName().Name;
            properties.Add("authorizationModule", authzTypeLoadString);
            // Credentials are added only when the module reports HaveAuth; otherwise only the
            // module's type name is set.
            if( authorizationModule.HaveAuth )
            {
                properties.Add("domain", authorizationModule.AuthDomain);
                properties.Add("username", authorizationModule.AuthUserName);
                properties.Add("password", authorizationModule.AuthPassword);
            }
        }


        #endregion TCP Timeout Helpers


        #region TCP Channel Helpers


        /// <summary>
        /// Registers the server TCP channel under exactly channelName, which is the name
        /// TearDownTcpChannels later looks up with GetChannel.
        /// </summary>
        private static void RegisterServerTcpChannels(string channelName, int port, IAuthorizeRemotingConnectionWithCredentials authorizationModule)
        {
            // The tcp server talks in a binary format with full serialization
            BinaryServerFormatterSinkProvider tcpBinarySink = new BinaryServerFormatterSinkProvider();
            // Full type filtering lets clients pass object references, such as call-back objects,
            // as arguments.
            tcpBinarySink.TypeFilterLevel = TypeFilterLevel.Full;

            // Setup properties for the tcp channel
            Hashtable tcpProperties = new Hashtable();
            tcpProperties.Add("name", channelName);
            tcpProperties.Add("priority", "2");
            tcpProperties.Add("port", port);
            // With secure set and EncryptAndSign, the channel authenticates callers and encrypts
            // and signs messages; client channels from RegisterClientTcpChannels use the same two
            // settings so both ends match.
            tcpProperties.Add("secure", true);
            tcpProperties.Add("protectionLevel", ProtectionLevel.EncryptAndSign);
            // Adds the authorizer type name and any credentials described in AddAuthProperties.
            AddAuthProperties(tcpProperties, authorizationModule);
            // Create the tcp channel
            TcpChannel tcpChannel = new TcpChannel(tcpProperties, null, tcpBinarySink);

            // Register it so that communications can occur
            ChannelServices.RegisterChannel(tcpChannel, false);
        }


        private static string RegisterClientTcpChannels(string channelName, int port, IAuthorizeRemotingConnectionWithCredentials authorizationModule)
        {
            BinaryClientFormatterSinkProvider tcpBinaryClientSink = new BinaryClientFormatterSinkProvider();

            BinaryServerFormatterSinkProvider tcpBinarySink = new BinaryServerFormatterSinkProvider();
            // Full type filtering on the client's listening side lets server call-backs carry any
            // serializable type.
            tcpBinarySink.TypeFilterLevel = TypeFilterLevel.Full;

            // The local port is 0, which tells the operating system to pick a port
            // Setup the channel name to contain the application name and a guid (to make it unique)
            Hashtable tcpProperties = new Hashtable();
            string reallyFriendlyName = AppDomainEx.GetReallyFriendlyName( AppDomain.CurrentDomain );
            // The name has the form channelName_<friendly name>_<32 hex digits>; the channelName_
            // prefix is what HasClientChannel and TearDownRemotingAsClient match.
            tcpProperties.Add("name",  channelName + "_" + reallyFriendlyName + "_" + Guid.NewGuid().ToString("N"));
            tcpProperties.Add("priority", "2");
            // Port 0 asks the operating system for a free port, so several client processes on one
            // machine don't clash.
            tcpProperties.Add("port", 0);
            tcpProperties.Add("secure", true);
            tcpProperties.Add("protectionLevel", ProtectionLevel.EncryptAndSign);
            AddAuthProperties(tcpProperties, authorizationModule);
            // Identification lets the server learn the client's identity for authorization checks
            // but not act as that user.
            tcpProperties.Add("tokenImpersonationLevel", TokenImpersonationLevel.Identification);
            // Passing both sink providers lets this channel send requests in binary and receive
            // binary call-backs.
            TcpChannel tcpChannel = new TcpChannel(tcpProperties, tcpBinaryClientSink, tcpBinarySink);

            // Register it so that communications can occur
            ChannelServices.RegisterChannel(tcpChannel, false);

            // Clients use a localhost only tcp address to communicate back
            return string.Format("tcp://localhost:{0}/", port, channelName);
        }


        #endregion TCP Channel Helpers


        #region Channel Cleanup Helpers


        /// <summary>
        /// Forcibly removes all channels in use by the application or remote app domains.
        /// </summary>
        public static void CleanupChannels()
        {
            // With no type filter and no prefix, every channel registered in this AppDomain is
            // removed.
            CleanupChannels( false, null );
        }
        
        
        /// <summary>
        /// Forcibly removes all channels that start with the given name
        /// </summary>
        /// <param name="channelNamePrefix">The channel name prefix to match before killing.</param>
        public static void CleanupChannels(string channelNamePrefix)
        {
            // Removes every matching channel whatever its type; for prefix "App" this matches
            // "App" and "App_x_..." but also "Apple".
            CleanupChannels(false, channelNamePrefix);
        }


        /// <summary>
        /// Forcibly removes all registration of any channel registrations in use by the application or remove app domains
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0 channelNamePrefix" ) ]
        public static void CleanupChannels(bool onlyTroublemakers, string channelNamePrefix)
        {
            // Matches are gathered into a separate list first, so channels are unregistered only
            // after the walk over RegisteredChannels has finished.
            ArrayList channels = new ArrayList();
            foreach( IChannel channel in ChannelServices.RegisteredChannels )
            {
                // With onlyTroublemakers set, a channel is chosen only if its runtime type full
                // name equals this string; the framework's
                // System.Runtime.Remoting.Channels.Ipc.IpcChannel has a different full name and is
                // not matched.
                if( onlyTroublemakers == false || channel.GetType().FullName == "WelmeVio.Runtime.Remoting.Channels.Ipc.IpcChannel" )
                {
                    // A null prefix matches every channel; the comparison is case-sensitive and
                    // uses the current culture.
                    if( channelNamePrefix == null || channel.ChannelName.StartsWith(channelNamePrefix) )
                    {
                        channels.Add(channel);
                    }
                }
            }
            foreach( IChannel channel in channels )
            {
                ChannelServices.UnregisterChannel( channel );
            } // foreach( IChannel channel in channels )
        } // public static void CleanupChannels(bool onlyTroublemakers, string channelNamePrefix)


        #endregion Channel Cleanup Helpers
    } // public class RemotingConfigurationEx


    /// <summary>
    /// Contains an abstract class for handling remote TCP remoting configuration in a separate AppDomain within
    /// the current process.
    /// </summary>
    public abstract class RemoteTcpRemotingConfiguration
    {
        /// <summary>
        /// The app domain name (used to create the app domain).
        /// </summary>
        public abstract string AppDomainName { get; }
        /// <summary>
        /// The tcp channel name to use to setup communication.
        /// </summary>
        public abstract string TcpChannelName { get; }
        /// <summary>
        /// The tcp channel port to use to setup communication.
        /// </summary>
        public abstract int TcpChannelPort { get; }
        /// <summary>
        /// This must be a concrete derivative of <see cref="RemoteTcpRemotingClass"/> that can be created in
        /// another application domain and have meaningful communication between the two.
        /// </summary>
        public abstract Type RemoteTcpRemotingType { get; }
        /// <summary>
        /// When overridden in a derived class this is a chance to prepare the remote instance with information before
        /// remoting the protocol is setup.
        /// </summary>
        /// <param name="remoteInstance">The <i>remote</i> instance of <see cref="RemoteTcpRemotingClass"/></param>
        protected abstract void PrepareRemoteInstance( RemoteTcpRemotingClass remoteInstance );
        /// <summary>
        /// Gets the <see cref="IAuthorizeRemotingConnectionWithCredentials"/> to use for authorization when setting up the
        /// tcp remoting as a server. The default implementation returns a the instance found
        /// on the <see cref="TcpRemotingAuthorizer"/> class.
        /// </summary>
        public virtual IAuthorizeRemotingConnectionWithCredentials ServerTcpAuthorizationModule
        {
            get
            {
                // Derived classes may override this to give the child-domain server a different
                // module, which Configure then carries across to that domain.
                return RemotingConfigurationEx.DefaultAuthorizationModule;
            }
        }
        /// <summary>
        /// Gets the <see cref="IAuthorizeRemotingConnectionWithCredentials"/> to use for authorization when setting up the
        /// remoting as a client.  The default implementation returns a the instance found
        /// on the <see cref="TcpRemotingAuthorizer"/> class.
        /// </summary>
        public virtual IAuthorizeRemotingConnectionWithCredentials ClientTcpAuthorizationModule
        {
            get
            {
                // In this class it is used only by SetupRemotingAsClient, for the client channel
                // in the current AppDomain.
                return RemotingConfigurationEx.DefaultAuthorizationModule;
            }
        }
        /// <summary>
        /// Returns true if the remoting server module is setup, or false otherwise.
        /// </summary>
        public bool IsRemotingAsServerSetup { get { return remoteAppDomain != null; } }


        /// <summary>
        /// The remote application domain.
        /// </summary>
        protected AppDomain remoteAppDomain;


        /// <summary>
        /// Class constructor.
        /// </summary>
        protected RemoteTcpRemotingConfiguration()
        {
        }


        /// <summary>
        /// Sets up the remoting server in the remote app domain.
        /// </summary>
        public virtual void SetupRemotingAsServer()
        {
            // Repeat calls do nothing while a server domain exists, so each configuration object
            // creates at most one child domain at a time.
            if( remoteAppDomain != null )
            {
                return;
            }
            // The child domain reuses this domain's evidence, base directory and relative search
            // path, so it can load the same assemblies, including RemoteTcpRemotingType; false
            // turns shadow copying off.
            remoteAppDomain = AppDomain.CreateDomain( AppDomainName, AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.BaseDirectory,
                                                      AppDomain.CurrentDomain.RelativeSearchPath, false );
            // Creates and configures the helper inside the child domain before asking it to set up
            // channels.
            RemoteTcpRemotingClass remoteInstance = this.GetRemoteInstance();
            // true tells the helper it runs in a new domain, so it also sets up daemon proxies
            // there.
            remoteInstance.SetupRemotingAsServer(true);
        }


        /// <summary>
        /// Unconfigures the remoting server in the remote app domain, and then unloads the app domain.
        /// </summary>
        public virtual void TearDownRemotingAsServer()
        {
            // There is nothing to tear down if no server domain was created.
            if( remoteAppDomain == null )
            {
                return;
            }
            // A fresh helper is created in the child domain, and because it is configured with the
            // same TcpChannelName it can find and remove the channel the earlier helper registered
            // in that domain.
            RemoteTcpRemotingClass remoteInstance = this.GetRemoteInstance();
            remoteInstance.TearDownRemotingAsServer();
            // The domain is unloaded only after its channels are removed; clearing the field then
            // lets SetupRemotingAsServer create a new domain later.
            AppDomain.Unload(remoteAppDomain);
            remoteAppDomain = null;
        }


        private RemoteTcpRemotingClass GetRemoteInstance()
        {
            // CreateInstanceAndUnwrap builds the object in remoteAppDomain and returns a proxy;
            // RemoteTcpRemotingType must derive from RemoteTcpRemotingClass and have a public
            // parameterless constructor, and both callers ensure remoteAppDomain is not null.
            RemoteTcpRemotingClass remoteInstance = ( RemoteTcpRemotingClass )
                remoteAppDomain.CreateInstanceAndUnwrap(this.RemoteTcpRemotingType.Assembly.FullName, this.RemoteTcpRemotingType.FullName);
            // Every instance is configured before it is returned, so callers never get an
            // unconfigured helper.
            InitRemoteInstance(remoteInstance);
            return remoteInstance;
        }


        /// <summary>
        /// Initializes the remote instance of RemoteTcpRemotingClass
        /// </summary>
        /// <param name="remoteInstance"></param>
        protected void InitRemoteInstance(RemoteTcpRemotingClass remoteInstance)
        {
            // Configure runs before the derived PrepareRemoteInstance, so preparation can rely on
            // the name, port and authorizer being set; the authorizer crosses into the other
            // domain, so it must be serializable or derived from MarshalByRefObject.
            remoteInstance.Configure(TcpChannelName, TcpChannelPort, ServerTcpAuthorizationModule);
            PrepareRemoteInstance(remoteInstance);
        }


        /// <summary>
        /// Sets up the remoting as a client
        /// </summary>
        /// <param name="justStartedItThen"></param>
        public void SetupRemotingAsClient( out bool justStartedItThen )
        {
            // Starts false so callers can tell whether this call created the channel and so should
            // tear it down later.
            justStartedItThen = false;
            // No channel is created if a server channel named exactly TcpChannelName is registered
            // in this domain, or if a client channel with the TcpChannelName_ prefix already
            // exists.
            if( ChannelServices.GetChannel( TcpChannelName ) == null && !HasClientChannel() )
            {
                this.SetupRemotingAsClient();
                justStartedItThen = true;
            }
        }


        private bool HasClientChannel()
        {
            // Matches names of the form TcpChannelName_..., which is how RegisterClientTcpChannels
            // names client channels; a server channel named exactly TcpChannelName does not match.
            foreach( IChannel channel in ChannelServices.RegisteredChannels )
            {
                if( channel != null && channel.ChannelName.StartsWith( this.TcpChannelName + "_" ) )
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Sets up the remoting as a client as the next available port that we can.
        /// </summary>
        public virtual void SetupRemotingAsClient()
        {
            // Try setting up the remote protocol locally
            RemotingConfigurationEx.SetupRemotingClientTcpChannels( TcpChannelName, 0, ClientTcpAuthorizationModule );
        }


        /// <summary>
        /// Tears down all remoting channels that start with this application channel name. <b>NOTE</b>: This assumes that
        /// any other channels that are not intended to be torn down have different channel names than the master
        /// client remoting channel (to avoid it being cleaned up). Since channel name uses to be a prefix (which
        /// was a naming convention), this should still work!
        /// </summary>
        public virtual void TearDownRemotingAsClient()
        {
            // Removes every channel whose name begins with TcpChannelName_, leaving a server
            // channel named exactly TcpChannelName in place.
            foreach( IChannel channel in ChannelServices.RegisteredChannels )
            {
                if( channel == null )
                {
                    continue;
                }
                if( !(channel.ChannelName.StartsWith( this.TcpChannelName + "_" )) )
                {
                    continue;
                }
                try
                {
                    // A failure to unregister one channel is swallowed so the remaining matching
                    // channels are still tried.
                    ChannelServices.UnregisterChannel( channel );
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A helper class to use in the childAppDomain for setting up remoting.
        /// </summary>
        public abstract class RemoteTcpRemotingClass : MarshalByRefObject
        {
            /// <summary>
            /// The tcp channel name to use to setup communication.
            /// </summary>
            protected string tcpChannelName;
            /// <summary>
            /// The tcp channel port to use to setup communication.
            /// </summary>
            protected int tcpChannelPort;
            /// <summary>
            /// The tcp channel authorization module to use.
            /// </summary>
            protected IAuthorizeRemotingConnectionWithCredentials  tcpAuthorizationModule;

            /// <summary>
            /// The abstract method to register all remote <i>invokers</i> in the area that the remoting client will
            /// want to talk.
            /// </summary>
            protected abstract void RegisterRemoteInvokers();


            /// <summary>
            /// The abstract method to set up any remote daemon proxies.
            /// </summary>
            protected abstract void SetupDaemonProxies();


            /// <summary>
            /// Class constructor.
            /// </summary>
            public RemoteTcpRemotingClass()
            {
            }


            /// <summary>
            /// Configures the tcp remoting settings. This need to be called before <see cref="SetupRemotingAsServer"/>;
            /// </summary>
            /// <param name="tcpChannelName">The name of the tcp remoting channel to use.</param>
            /// <param name="tcpChannelPort">The port number (on local machine) to communicate on at the server side.</param>
            /// <param name="tcpAuthorizationModule">The module that handles authorization.</param>
            public virtual void Configure(string tcpChannelName, int tcpChannelPort, IAuthorizeRemotingConnectionWithCredentials  tcpAuthorizationModule)
            {
                // Stores the settings read by SetupTcpChannels and TearDownTcpChannels; Configure
                // must be called first, which InitRemoteInstance does.
                this.tcpChannelName = tcpChannelName;
                this.tcpChannelPort = tcpChannelPort;
                this.tcpAuthorizationModule = tcpAuthorizationModule;
            }


            /// <summary>
            /// Setups remoting in this remote instance as a server.
            /// </summary>
            public void SetupRemotingAsServer(bool inNewAppDomain)
            {
                // Channels are registered first, then the derived class's invokers, then daemon
                // proxies.
                this.SetupTcpChannels();
                this.RegisterRemoteInvokers();
                // Do not allow daemon proxy objects that can hold the disposal of the app domain
                // in this object's app domain
                if( inNewAppDomain )
                {
                    // This is skipped when the helper runs in the caller's own domain, so no
                    // daemon proxies are created there.
                    this.SetupDaemonProxies();
                }
            }


            /// <summary>
            /// Tears down a remoting server instance by unregistering all channels registered here, and shutting down
            /// the sponsorship manager.
            /// </summary>
            public void TearDownRemotingAsServer()
            {
                // Channels are removed before sponsors are released.
                this.TearDownTcpChannels();
                SponsorshipManager sponsorshipManager = SponsorshipManager.GetInstance();
                // A null manager is tolerated, and nothing is unregistered in that case.
                if( sponsorshipManager != null )
                {
                    sponsorshipManager.UnregisterAll();
                }
            }


            /// <summary>
            /// Sets up the tcp channels for a server. This can be overridden, but in most cases it will be using
            /// host header tcp channels for communicating remotely from other machines (client).
            /// </summary>
            protected virtual void SetupTcpChannels()
            {
                // Registers the server channel under tcpChannelName on tcpChannelPort with the
                // configured authorizer; a null authorizer gives a secure channel without
                // authorization properties.
                RemotingConfigurationEx.SetupRemotingServerTcpChannels( tcpChannelName, tcpChannelPort, tcpAuthorizationModule );
            }


            /// <summary>
            /// Tears down the tcp channels for a server.
            /// </summary>
            protected virtual void TearDownTcpChannels()
            {
                // Looks the channel up by its exact name; if no channel of that name is
                // registered, for example when setup never ran, teardown does nothing.
                IChannel tcpRemoteChannel = ChannelServices.GetChannel( this.tcpChannelName );
                if( tcpRemoteChannel == null )
                {
                    return;
                }
                ChannelServices.UnregisterChannel( tcpRemoteChannel );
            }
        } // public abstract class RemoteTcpRemotingClass
    } // public abstract class RemoteTcpRemotingConfiguration
} // namespace WelmeVio.Runtime.Remoting
