using System;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
    /// <summary>
    /// Represents an <b>ABOR</b> FTP command
    /// (defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt).
    /// </summary>
    internal class AbortFtpCommand : FtpCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AbortFtpCommand"/> class.
        /// </summary>
        public AbortFtpCommand()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbortFtpCommand"/> class 
        /// containing the same values as the specified <see cref="AbortFtpCommand"/>.
        /// </summary>
        /// <param name="template">
        /// An <see cref="AbortFtpCommand"/> from which values will populate the new command.
        /// </param>
        protected AbortFtpCommand(AbortFtpCommand template)
            : base(template)
        {
        }

        #endregion

        #region Overriding Methods

        public override void Abort()
        {
            // Nothing special to do here since everything is processed in SendCommand.
        }

        public override BaseFtpCommand GetCopy()
        {
            return new AbortFtpCommand(this);
        }

        public override string ToString()
        {
            return "ABOR";
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Sends the command, including its arguments if it has any, to the server using 
        /// the given FTP command channel.
        /// </summary>
        /// <param name="commandChannel">
        /// The FTP channel to use to send the command and read the reply from the server.
        /// </param>
        protected override void SendCommand(FtpCommandChannel commandChannel)
        {
            if (commandChannel == null)
            {
                throw new ArgumentNullException("commandChannel");
            }

            //  Send interrupt flag to server.
            byte[] telnetInterrupt = new byte[] { 255, 244 };
            commandChannel.SendBytes(telnetInterrupt, false);

            //  Send sync byte to server.
            byte[] telnetSync = new byte[] { 255, 242 };
            commandChannel.SendBytes(telnetSync, true);

            //  Send ABOR command like a normal command.
            base.SendCommand(commandChannel);

            //  Since sending the ABOR command does not generate any reply on the command channel we 
            //  need to close the data channel and start reading the commands replies.
            commandChannel.AbortFtpCommands();
        }

        #endregion
    }
}
