/*
 * Provides the shared base for backup-destination clients. Each subclass takes the server settings
 * in its constructor and implements connect, login, backup-path creation, upload, download,
 * rename, delete and listing. Every operation reports failure by returning false and filling a
 * caller-supplied error string. Two string builders collect server traffic: one for the whole
 * session and one for the current operation. createErrorString appends the whole communications
 * log to each error message, so the caller sees the exchange that led to the failure. The nested
 * FTPFileInfo keeps a link to the client that listed a remote file, so deleting or renaming that
 * file goes through the same connection.
 */
#region Using

using System;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations.Fixed;
using System.Text;

using Ftp = WelmeVio.Data.Ftp;

#endregion
					 
namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// This is the base implementation of ClientInterface that provides the log saving and complete settings.
    /// </summary>
    public abstract class ClientInterface
    {
        /// <summary>
        /// A log of all communications with the server.
        /// </summary>
        [NonSetting]
        protected StringBuilder log = new StringBuilder();

        /// <summary>
        /// A log of all FTP operations.
        /// </summary>
        [NonSetting]
        protected StringBuilder operationLog = new StringBuilder();

        /// <summary>
        /// The current object containing the FTP server settings.
        /// </summary>
        [NonSetting]
        protected FTPServer parent;

        /// <summary>
        /// State object that is passed to the progress callback.
        /// </summary>
        [NonSetting]
        protected object state;

        /// <summary>
        /// The constructor that assigns the FTP server settings.
        /// </summary>
        /// <param name="settings">The FTP server settings.</param>
        public ClientInterface(FTPServer settings)
        {
            // Kept as parent; subclasses read host, port, credentials, path and callbacks from it
            // on every operation, not only at construction.
            this.parent = settings;
        }

        /// <summary>
        /// The log string.
        /// </summary>
        public string Log
        {
            // ToString builds a new string from the builder's current contents, so callers get a
            // snapshot that later traffic does not change.
            get { return log.ToString(); }
        }

        /// <summary>
        /// The log string.
        /// </summary>
        public string OperationLog
        {
            // The subclasses in these files call ResetOpLog at the start of connect, login,
            // disconnect and path creation, so this normally covers the most recent of those plus
            // any later traffic.
            get { return operationLog.ToString(); }
        }

        /// <summary>
        /// Resets the communications log.
        /// </summary>
        public void ResetLog()
        {
            // Swaps in a new empty builder rather than clearing the old one. None of the client
            // operations call this, so the communications log keeps growing across operations
            // until a caller does.
            log = new StringBuilder();
        }

        /// <summary>
        /// Resets the operations log.
        /// </summary>
        protected void ResetOpLog()
        {
            // Protected so that only subclasses decide where an operation's log begins.
            operationLog = new StringBuilder();
        }

        /// <summary>
        /// Creates the error string.
        /// </summary>
        /// <param name="desc">Description of the error.</param>
        /// <param name="e">The excpetion.</param>
        /// <returns></returns>
        protected string createErrorString(string desc, Exception e)
        {
            // Example: desc "Unable to connect" with a TimeoutException whose message is "timed
            // out" gives "Unable to connect: timed out (System.TimeoutException)", a blank line,
            // then the full communications log.
            return string.Format("{0}: {1} ({2})\n\n{3}", desc, e.Message, e.GetType().ToString(), log);
        }

        /// <summary>
        /// Connects to the FTP server with the specified settings.
        /// </summary>
        /// <param name="errorString">The reference to the string where error description is returned if the method failed.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool Connect(ref string errorString);

        /// <summary>
        /// Logs in to the FTP server with the specified login credentials.
        /// </summary>
        /// <param name="errorString">References the string to write the error description to if the method fails.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool Login(ref string errorString);

        /// <summary>
        /// Disconnects from the FTP server.
        /// </summary>
        /// <param name="errorString">References the string to write the error description to if the method fails.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool Disconnect(ref string errorString);

        /// <summary>
        /// Creates the backup path specified in the settings.
        /// </summary>
        /// <param name="errorString">References the string to write the error description to if the method fails.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool CreateBackupPath(ref string errorString);

        /// <summary>
        /// Transfers a single archive to the server.
        /// </summary>
        /// <param name="sourceFile">The full path to the source file to send to the FTP server.</param>
        /// <param name="state">State object that to bind to the progress callback.</param>
        /// <param name="errorString">References the string to write the error description to if the method fails.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool TransferSingleFile(string sourceFile, object state, ref string errorString);

        /// <summary>
        /// Downloads one single file from the connected server.
        /// </summary>
        /// <param name="sourceFileInServer">The full path to the file to download.</param>
        /// <param name="destinationFullPath">The full path where the file is to be saved locally.</param>
        /// <param name="errorString">References the string to write the error description to if the method fails.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool GetSingleFile(string sourceFileInServer, string destinationFullPath, ref string errorString);

        /// <summary>
        /// Deletes a single file from the server.
        /// </summary>
        /// <param name="filename">The filename to delete.</param>
        /// <param name="errorString">References the string to write the error description to if the method fails.</param>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool DeleteFile(string filename, ref string errorString);

        /// <summary>
        /// Renames a single file on the server, in the backup path.
        /// </summary>
        /// <returns>false if there are errors, true if succeeded.</returns>
        public abstract bool RenameFile(string filename, string newFilename, ref string errorString);

        /// <summary>
        /// Lists all files that are present in the backup path.
        /// </summary>
        /// <returns>An array of information for every single file.</returns>
        public abstract FTPFileInfo[] ListFiles();

		/// <summary>
		/// Serializable entry produced by ListFiles. Delete and Rename pass only Name to the
		/// client, so they act relative to the client's current server folder when they are called.
		/// </summary>
		[Serializable]
		public class FTPFileInfo : CacheFileInfo
		{
            ClientInterface clientInterface;

            public FTPFileInfo(ClientInterface clientInterface)
            {
                this.clientInterface = clientInterface;
            }

            public override void Delete()
            {
                // Filled only if DeleteFile fails; it then becomes the exception message.
                string errorString = "";
				
                // The main file goes first. If that fails the exception stops here and the
                // companion files are left in place.
                if (!clientInterface.DeleteFile(Name, ref errorString))
					throw new Exception(errorString);

				// Runs only after the main file is gone; failures on companion files do not raise.
				deleteAdditionalFiles();
            }

            /// <summary>
            /// Renames the file on the server, then removes what still names the old file.
            /// </summary>
            public override void Rename(WelmeVio.Traverser.Path.Component newName)
            {
                string errorString = "";

                // A failed rename throws before any cleanup, so catalogues and companion files are
                // untouched.
                if (!clientInterface.RenameFile(Name, newName.ToString(), ref errorString))
                    throw new Exception(errorString);

                // Runs only after a successful rename. The companion deletes below use Name as it
                // stands at this point.
                DeleteCatalogues();
                deleteAdditionalFiles();
            }

            /// <summary>
            /// Deletes additional files. If ".dif" exists, ".log" and ".sfv" file should be deleted as well.
            /// </summary>
            private void deleteAdditionalFiles()
            {
                string errorString = "";

				// A dot is added when an extension lacks one, so for Name "a.zip" both "log" and
				// ".log" target "a.zip.log". Return values are ignored, so a missing companion
				// file does not stop the rest.
				foreach (string extension in AdditionalFileToDeleteExtension)
					clientInterface.DeleteFile(
						Name + (extension.StartsWith(".") ? "" : ".") + extension, 
						ref errorString
					);
            }
       }
    }
}
