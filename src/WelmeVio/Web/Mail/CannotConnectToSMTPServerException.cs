/*
 * Reports a failed SMTP connection, keeping the server name and port as read-only properties. The
 * message puts both in front of the inner exception's message.
 */
using System;

namespace WelmeVio.Web.Mail
{
    [Serializable]
    public class CannotConnectToSMTPServerException : ApplicationException
    {
        private string serverName;
        private int serverPort;

        public string ServerName
        {
            get
            {
                return this.serverName;
            }
        }

        public int ServerPort
        {
            get
            {
                return this.serverPort;
            }
        }

        /// <summary>
        /// innerException.Message is read while building the base message, so a null innerException
        /// throws NullReferenceException here. For example, ("smtp1", 25, ex) gives "Cannot connect
        /// to SMTP server 'smtp1' on port '25': " followed by ex.Message.
        /// </summary>
        public CannotConnectToSMTPServerException(string serverName, int serverPort, Exception innerException) :
            base(String.Format("Cannot connect to SMTP server '{0}' on port '{1}': {2}", serverName, serverPort, innerException.Message))
        {
            this.serverName = serverName;
            this.serverPort = serverPort;
        }
    }
}
