/*
 * Implements the client contract with the FtpClient from WelmeVio.Data.Legacy.Ftp, following the
 * same flow as FTPClientInterface. Connect creates and configures the client and hooks the command
 * and reply handlers; TransferSingleFile adds the progress handler. Login, CreateBackupPath and
 * the file operations then work relative to the folder that CreateBackupPath leaves current. It
 * differs in two places: the keep-alive interval is a static setting of this class rather than a
 * server setting, and downloads prefix the file name with the settings' normalised path. All
 * failures are caught and returned as error strings that embed the communications log.
 */
using System;
using WelmeVio.Settings;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.Data.Legacy.Ftp;
using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// This is the corporate object that implements the ClientInterface to communicate with FTP servers.
	/// </summary>
	[Serializable]
	public class LegacyFTPClientInterface : ClientInterface
	{
        /// <summary>
        /// Writes each entry into both base builders at once.
        /// </summary>
        [NonSetting]
        protected DualTextWriter dualLogs;
        
		/// <summary>
		/// When true, the client's trace is routed to dualLogs and the command and reply handlers
		/// skip their own log writes.
		/// </summary>
		[StaticSetting]
		private static bool DebugMode = false;

        /// <summary>
        /// Applied to every connection. It is 30 unless the static settings loaded by the static
        /// constructor replace it.
        /// </summary>
        [StaticSetting]
        private static int ssFtpClientKeepAliveIntervalInSeconds = 30;

        /// <summary>
        /// Set only by Connect; every other operation needs it.
        /// </summary>
        [NonSetting]
        private FtpClient ftpClient;

        static LegacyFTPClientInterface()
        {
            // Loads DebugMode and the keep-alive interval before the type is first used.
            StaticSettings.Load(typeof(LegacyFTPClientInterface));
        }

        public LegacyFTPClientInterface(FTPServer parent)
            :base(parent)
        {
            // Both StringWriters wrap the base builders, so handler output appears in Log and
            // OperationLog.
            dualLogs = new DualTextWriter(new StringWriter(base.log), new StringWriter(base.operationLog));
        }

		/// <summary>
		/// Connects to the FTP server with the specified settings.
		/// </summary>
		/// <param name="errorString">The reference to the string where error description is returned if the method failed.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool Connect(ref string errorString)
		{
			bool returnValue = true;
			// Starts the operation log afresh for this attempt.
			ResetOpLog();

			try
			{
				ftpClient = new FtpClient();
				if (DebugMode)
                    ftpClient.TraceWriter = dualLogs;

                // Every connection through this class uses the same static interval, whatever the
                // server settings hold.
                ftpClient.KeepAliveInterval = ssFtpClientKeepAliveIntervalInSeconds;
                
                if (parent.ActiveMode)
                    ftpClient.PassiveTransfer = false;

                // Hooked before connecting so the connect exchange is logged as well.
                ftpClient.CommandSent += ftpClient_CommandSent;
                ftpClient.ReplyReceived += ftpClient_ReplyReceived;

                // Implicit TLS secures the connect itself. Explicit mode connects in plain text,
                // then upgrades and protects the data channel.
                if (parent.ServerType == FTPServerTypeEnum.ftpsImplicit)
                {
                    ftpClient.Connect(
                        parent.Host, parent.Port,
                        AuthenticationMethod.Tls,
                        VerificationFlags.None, null
                    );
			    }
                else
                {
                    ftpClient.Connect(parent.Host, parent.Port);

                    if (parent.ServerType == FTPServerTypeEnum.ftpsExplicit)
                    { 
				        ftpClient.Authenticate(
					        AuthenticationMethod.Tls,
					        VerificationFlags.None, null,
					        DataChannelProtection.Private
				        );
                    }
                }
			}
			catch (Exception e)
			{
				// Any setup, connect or TLS exception ends here, while the new client stays
				// assigned.
				errorString = createErrorString(FTPServer.lsUnableToConnect, e);
				returnValue = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Logs in to the FTP server with the specified login credentials.
		/// </summary>
		/// <param name="errorString">References the string to write the error description to if the method fails.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool Login(ref string errorString)
		{
            // With no username this returns success without sending anything and without resetting
            // the operation log.
            if (String.IsNullOrEmpty(parent.Username))
				return true;

            bool returnValue = true;
			ResetOpLog();

			try
			{
				ftpClient.Login(parent.Username, parent.Password);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToLogin, e);
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// Disconnects from the FTP server.
		/// </summary>
		/// <param name="errorString">References the string to write the error description to if the method fails.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool Disconnect(ref string errorString)
		{
			bool returnValue = true;
			ResetOpLog();

			try
			{
				ftpClient.Disconnect();
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToDisconnect, e);
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// Creates the backup path specified in the settings.
		/// </summary>
		/// <param name="errorString">References the string to write the error description to if the method fails.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool CreateBackupPath(ref string errorString)
		{
			bool returnValue = true;
			ResetOpLog();

			// Only an exactly empty path is skipped; a null one fails inside the try and is
			// reported as a folder-change error.
			if (parent.Path == string.Empty)
				return true;

			string currentPath = parent.Path;

			try
			{
				// For example, "/a/b" first moves to the root and then walks "a" and "b"; a
				// relative path starts from the login folder.
				if (currentPath.StartsWith("/"))
				{
					ftpClient.ChangeCurrentFolder("/");
					currentPath = parent.Path.Substring(1);
				}

				if (currentPath.Length > 0)
				{
					string[] paths = currentPath.Split('/');

					foreach(string path in paths)
					{
						try
						{
							// Only a reply error leads to creating the segment; other exceptions
							// go to the outer catch.
							ftpClient.ChangeCurrentFolder(path);	
						}
						catch (FtpReplyException e)
						{
                            WelmeVio.Logging.EventLog.UnsavedLog(e.ToString());

							try
							{
								// Created inside the previous segment, which is the current
								// folder.
								ftpClient.CreateFolder(path);
							}
							catch (FtpReplyException mkdirException)
							{
								// Stops here: remaining segments are not tried, and the current
								// folder stays at the last one entered.
								errorString = createErrorString(FTPServer.lsUnableToMkdir, mkdirException);
								return false;
							}

							try
							{
								// Entering the new folder is required so the next segment nests
								// inside it.
								ftpClient.ChangeCurrentFolder(path);
							}
							catch (FtpReplyException chdirException)
							{
								errorString = createErrorString(FTPServer.lsUnableToChdir, chdirException);
								return false;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToChdir, e);
				returnValue = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Transfers a single archive to the server.
		/// </summary>
		/// <param name="sourceFile">The full path to the source file to send to the FTP server.</param>
		/// <param name="state">State object that to bind to the progress callback.</param>
		/// <param name="errorString">References the string to write the error description to if the method fails.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool TransferSingleFile(string sourceFile, object state, ref string errorString)
		{
			bool returnValue = true;
            // Saved for ftpClient_FileTransferStatus, which passes it to FTPProgress.
            this.state = state;
			ftpClient.FileTransferStatus += new FileTransferStatusEventHandler(ftpClient_FileTransferStatus);

			try
			{
				// Only the file name is kept, so "C:\tmp\a.zip" uploads as "a.zip" into the
				// current folder.
				string filename = System.IO.Path.GetFileName(sourceFile);
				ftpClient.SendFile(sourceFile, filename);
			}
			catch(Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToTransfer, e);
				returnValue = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Downloads one single file from the connected server.
		/// </summary>
		/// <param name="sourceFileInServer">The full path to the file to download.</param>
		/// <param name="destinationFullPath">The full path where the file is to be saved locally.</param>
		/// <param name="errorString">References the string to write the error description to if the method fails.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool GetSingleFile(string sourceFileInServer, string destinationFullPath, ref string errorString)
		{
			bool returnValue = true;
			// FileMode.Create truncates an existing local file before any data arrives.
			Stream localStream = new FileStream(destinationFullPath, FileMode.Create);

			try
			{
				string serverFile = System.IO.Path.GetFileName(sourceFileInServer);
                // Plain concatenation: NormalisedPath P and source ".../a.zip" give P + "a.zip",
                // so P must already end with its separator.
                serverFile = parent.NormalisedPath + serverFile;
				ftpClient.ReceiveFile(serverFile, localStream);
			}
			catch(Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToTransfer, e);
				returnValue = false;
			}
			finally
			{
				// Closed whether or not the download succeeded; a failed download leaves a partial
				// local file.
				localStream.Close();
			}

			return returnValue;
		}

		/// <summary>
		/// Deletes a single file from the server.
		/// </summary>
		/// <param name="filename">The filename to delete.</param>
		/// <param name="errorString">References the string to write the error description to if the method fails.</param>
		/// <returns>false if there are errors, true if succeeded.</returns>
		public override bool RenameFile(string filename, string newFilename, ref string errorString)
		{
			bool returnValue = true;

			try
			{
				// Bare names resolve against the current folder.
				ftpClient.RenameFile(filename, newFilename);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToRename, e);
				returnValue = false;
			}

			return returnValue;
		}

		public override bool DeleteFile(string filename, ref string errorString)
		{
			bool returnValue = true;

			try
			{
				// Also used by FTPFileInfo.Delete and its companion-file cleanup.
				ftpClient.DeleteFile(filename);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToDelete, e);
				returnValue = false;
			}

			return returnValue;
		}

		/// <summary>
		/// Lists all files that are present in the backup path.
		/// </summary>
		/// <returns>An array of information for every single file.</returns>
		public override FTPFileInfo[] ListFiles()
		{
			System.Collections.ArrayList returnValue = new System.Collections.ArrayList();
			// Lists whatever folder is current, normally the backup path after CreateBackupPath.
			FtpItemInfoList folderContents = ftpClient.GetFolderContents();

			foreach (FtpItemInfo info in folderContents)
			{
				// Only plain files are returned; other entry types are skipped.
				if (info.Type != FtpItemType.File) continue;

				FTPFileInfo newInfo = new FTPFileInfo(this);

				newInfo.Name = info.Name;
                // For URL U and entry "a.zip" this gives U + "/a.zip".
                newInfo.FullName = parent.URL + "/" + info.Name;
				newInfo.DateTime = info.DateTime;
				newInfo.Length = info.Size;

				returnValue.Add(newInfo);
			}

			// An empty folder yields an empty array, not null.
			return (FTPFileInfo[]) returnValue.ToArray(typeof(FTPFileInfo));

		}

		/// <summary>
		/// Listener for the ReplyReceived event
		/// </summary>
		private void ftpClient_ReplyReceived(object sender, ReplyReceivedEventArgs e)
		{
			// In debug mode the trace writer already feeds dualLogs, so this write is skipped.
			if (!DebugMode)
			{
				dualLogs.Write("< " + e.Reply);
			}
			// false flags a reply. Exceptions from the callback are logged and swallowed so the
			// FTP operation continues.
			if (parent.FTPCommunications != null)
			{
				try
				{
					parent.FTPCommunications(e.Reply.ToString(), false);
				}
				catch (Exception oe)
				{
					WelmeVio.Logging.EventLog.UnsavedLog(oe.ToString());
				}
			}
			// Replies are always echoed to the console as well.
			Console.Out.WriteLine(e.Reply.ToString());
		}

		/// <summary>
		/// Listener for the CommandSend event
		/// </summary>
		private void ftpClient_CommandSent(object sender, CommandSentEventArgs e)
		{
			if (!DebugMode)
			{
				dualLogs.Write("> " + e.Command);
			}
			// true flags a command. A throwing callback is logged and does not interrupt the
			// session.
			if (parent.FTPCommunications != null)
			{
				try
				{
					parent.FTPCommunications(e.Command.ToString(), true);
				}
				catch (Exception oe)
				{
					WelmeVio.Logging.EventLog.UnsavedLog(oe.ToString());
				}
			}
			Console.Out.WriteLine(e.Command);
		}

		/// <summary>
		/// Notifies the FTP progress routine.
		/// </summary>
		private void ftpClient_FileTransferStatus(object sender, FileTransferStatusEventArgs e)
		{
			// BytesTransferred is passed along with the state saved by TransferSingleFile; without
			// a callback, progress is dropped.
			if (parent.FTPProgress != null)
				parent.FTPProgress(e.BytesTransferred, state);
		}

    }

}
