/*
 * Carries event data about remote connections: the network endpoint that connected, the remote
 * identity that called in, and the authorizer that raised the event. Each class keeps its value in
 * a readonly field that its constructor sets once. The endpoint and identity classes add
 * properties that narrow the stored value to a concrete type. Those properties return null rather
 * than throwing when the value is of another type or is null.
 */
#region Using Directives

using System;
using System.Net;
using System.Security.Principal;

#endregion Using Directives

namespace WelmeVio.Runtime.Remoting
{

    /// <summary>
    /// Contains an object that describes an IP endpoint.
    /// </summary>
    [Serializable]
    public class EndPointEventArgs : System.EventArgs
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="endPoint">The <see cref="System.Net.EndPoint" /> that initiated the connection request</param>
        public EndPointEventArgs(EndPoint endPoint) : base()
        {
            // No null check is made, so a null endpoint is stored as is and both properties then
            // report that there is no IP endpoint.
            this.EndPoint = endPoint;
        }
        /// <summary>
        /// The end point that is contacting in.
        /// </summary>
        public readonly EndPoint EndPoint;


        /// <summary>
        /// Gets whether the endpoint name is really an <see cref="IPEndPoint"/> instance or not.
        /// </summary>
        public bool IsIPEndPoint
        {
            // The is test is false for a null EndPoint, so a null endpoint counts as not an
            // IPEndPoint.
            get { return EndPoint is System.Net.IPEndPoint; }
        }


        /// <summary>
        /// Gets the cast end point if available or null if the endpoint is not the right endpoint.
        /// </summary>
        public IPAddress IPAddress
        {
            get
            {
                // The IsIPEndPoint guard keeps the cast below from throwing, so any other endpoint
                // type, or a null endpoint, yields null here.
                if( !(IsIPEndPoint) )
                {
                    return null;
                }
                return ((System.Net.IPEndPoint)EndPoint).Address;
            }
        }
    } // public class EndPointEventArgs : System.EventArgs


    /// <summary>
    /// Contains an object that describes a remote identity.
    /// </summary>
    [Serializable]
    public class IdentityEventArgs : System.EventArgs
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="identity">The remote identity.</param>
        public IdentityEventArgs(IIdentity identity)
        {
            this.Identity = identity;
        }
        /// <summary>
        /// The remote identity that has called in to the authorization module.
        /// </summary>
        public readonly IIdentity Identity;

        /// <summary>
        /// Gets whether the identity name is a <see cref="WindowsIdentity"/> or not.
        /// </summary>
        public bool IsWindowsIdentity
        {
            // False both for other IIdentity kinds and for a null identity.
            get { return this.Identity is WindowsIdentity; }
        }

        /// <summary>
        /// Gets the identity name if the identity is a windows identity object.
        /// </summary>
        public string WindowsIdentityName
        {
            get
            {
                if( !(IsWindowsIdentity) )
                {
                    return null;
                }
                // This line is reached only after the type test, so the cast cannot fail, but
                // callers must still expect null from the guard above.
                return ((WindowsIdentity)Identity).Name;
            }
        }
    } // public class IdentityEventArgs : System.EventArgs


    /// <summary>
    /// Event data passed to event sinks alerting them to tcp authorization problems.
    /// </summary>
    [Serializable]
    public class TcpRemotingAuthorizerEventArgs : System.EventArgs
    {
        /// <summary>
        /// The event arguments inform the receiver about problems with tcp remoting identity or network endpoint. The object that causes
        /// these events is <see cref="TcpRemotingAuthorizer"/>.
        /// </summary>
        /// <param name="authorizer">The authorizer object instance that produced the argument.</param>
        public TcpRemotingAuthorizerEventArgs(TcpRemotingAuthorizer authorizer) : base()
        {
            // Stores the authorizer so handlers can tell which authorizer instance raised the
            // event.
            this.Authorizer = authorizer;
        }
        /// <summary>
        /// The remoting authorizer object that passed these arguments back to the receiver.
        /// </summary>
        public readonly TcpRemotingAuthorizer Authorizer;
    }
}
