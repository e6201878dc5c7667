/*
 * Provides the SFTP form of a backup destination client. It drives a WeOnlyDo SFTP object using
 * the host, credentials, port and path taken from the parent FTPServer. Connect must run first,
 * because it creates the sftp object that the other methods use. Most operations catch exceptions,
 * set errorString and return false instead of throwing. ListFiles works through a callback: it
 * requests attributes for each name, and sftp_AttributesEvent builds FTPFileInfo entries into the
 * shared files list.
 */
using System;
using System.Linq;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.Settings;
using WeOnlyDo.Client;
using System.IO;
using WelmeVio.Logging;
using System.Collections;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
	[Serializable]
	class SFTPClientInterface: ClientInterface
	{
		[NonSetting]
		private SFTP sftp;
		/// <summary>
		/// Filled only by sftp_AttributesEvent while ListFiles runs, and replaced with a new list
		/// at the start of each listing.
		/// </summary>
		private ArrayList files;

		public SFTPClientInterface(FTPServer parent)
			: base(parent)
		{
		}

		public override bool Connect(ref string errorString)
		{
			bool res = true;
			ResetOpLog();
			try
			{
				sftp = new SFTP();
				sftp.LicenseKey = "XXXX-XXXX-XXXX-XXXX";
				sftp.Blocking = true;
				sftp.AttributesEvent += new SFTP.AttributesDelegate(sftp_AttributesEvent);
				sftp.Hostname = parent.Host;
				// Login and password are set only when a username is configured; otherwise the
				// connection is attempted without them.
				if (!string.IsNullOrEmpty(parent.Username))
				{
					sftp.Login = parent.Username;
					sftp.Password = parent.Password;
				}
				sftp.Port = parent.Port;
				sftp.Connect();
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToConnect, e);
				res = false;
			}
			return res;
		}

		/// <summary>
		/// Credentials were already passed in Connect, so this step only resets the operation log
		/// and reports success.
		/// </summary>
		public override bool Login(ref string errorString)
		{
			ResetOpLog();
			return true;
		}

		public override bool Disconnect(ref string errorString)
		{
			bool res = true;
			ResetOpLog();
			try
			{
				sftp.Disconnect(true);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToDisconnect, e);
				res = false;
			}
			return res;
		}

		public override bool CreateBackupPath(ref string errorString)
		{
			bool res = true;
			ResetOpLog();

			if (parent.Path == string.Empty)
			{
				return true;
			}

			string remainingPath = parent.Path;

			try
			{
				string createPath;
				// An absolute path is built from the root and a relative one from the current
				// directory. For example, "/a/b" tries "/a/" then "/a/b/", while "a/b" tries
				// "./a/" then "./a/b/".
				if (remainingPath.StartsWith("/"))
				{
					createPath = "/";
					remainingPath = parent.Path.Substring(1);
				}
				else
				{
					createPath = "./";
				}

				if (remainingPath.Length > 0)
				{
					string[] dirs = remainingPath.Split('/');
					foreach (string s in dirs)
					{
						createPath = createPath + s + "/";

						try
						{
							// Listing serves as an existence test: if it throws, the directory is
							// treated as missing and created, and a failed create ends the whole
							// call with false.
							sftp.ListDir(createPath);
						}
						catch (Exception ex)
						{
							EventLog.UnsavedLog(ex.ToString());
							try
							{
								sftp.MakeDir(createPath);
							}
							catch (Exception ex_mk)
							{
								errorString = createErrorString(FTPServer.lsUnableToMkdir, ex_mk);
								return false;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToMkdir, e);
				return false;
			}

			return res;
		}

		public override bool TransferSingleFile(string sourceFile, object state, ref string errorString)
		{
			bool res = true;

			this.state = state;

			sftp.TransferMode = SFTP.TransferModes.Binary;

			// Progress callbacks pass the byte position and the caller's state object on to
			// parent.FTPProgress.
			sftp.ProgressEvent += new SFTP.ProgressDelegate(sftp_ProgressEvent);

			try
			{
				// Only the local file name is kept and placed under the normalised remote path, so
				// C:\tmp\x.zip is uploaded as NormalisedPath + "x.zip".
				string destFile = Path.GetFileName(sourceFile);
				destFile = parent.NormalisedPath + destFile;
				sftp.PutFile(sourceFile, destFile);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToTransfer, e);
				res = false;
			}

			return res;
		}

		public override bool GetSingleFile(
			string sourceFileInServer,
			string destinationFullPath,
			ref string errorString)
		{
			bool res = true;

			sftp.TransferMode = SFTP.TransferModes.Binary;
			// The local file is created or overwritten before the download, and the finally block
			// closes it whether or not GetFile succeeds.
			Stream s = new FileStream(destinationFullPath, FileMode.Create);
			try
			{
				// Any directory part of the given server path is dropped, and the name is looked
				// up under NormalisedPath.
				string srcFile = Path.GetFileName(sourceFileInServer);
				srcFile = parent.NormalisedPath + srcFile;
				sftp.GetFile(s, srcFile);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToTransfer, e);
				res = false;
			}
			finally
			{
				s.Close();
			}

			return res;
		}

		public override bool RenameFile(string filename, string newFilename, ref string errorString)
		{
			bool res = true;

			try
			{
				// Both names are treated as relative to NormalisedPath.
				sftp.Rename(parent.NormalisedPath + filename, parent.NormalisedPath + newFilename);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToRename, e);
				res = false;
			}

			return res;
		}

		public override bool DeleteFile(string filename, ref string errorString)
		{
			bool res = true;

			try
			{
				filename = parent.NormalisedPath + filename;
				sftp.DeleteFile(filename);
			}
			catch (Exception e)
			{
				errorString = createErrorString(FTPServer.lsUnableToDelete, e);
				res = false;
			}

			return res;
		}

		public override FTPFileInfo[] ListFiles()
		{
			files = new ArrayList();
			string serverpath = parent.NormalisedPath;
			sftp.ListNames(serverpath);

			string aux = sftp.ListItem;
			// CRLF and lone CR are turned into LF so the name list splits the same way whatever
			// line endings it holds.
			aux = aux.Replace("\r\n", "\n").Replace("\r", "\n");
			string[] names = aux.Split('\n');

			foreach (string s in names)
			{
				// Skips empty lines, names starting with a dot, and names ending in a slash.
				if (s.Length > 0 && !s.StartsWith(".") && !s.EndsWith("/"))
				{
					try
					{
						sftp.GetAttributes(parent.NormalisedPath + s);
					}
					catch(Exception ex) {
						EventLog.UnsavedLog(ex.ToString());
						// Directories for some reason return an exception...
						// so we're just going to ignore them
					}
				}
			}
			return (FTPFileInfo[])files.ToArray(typeof(FTPFileInfo));
		}

		private void sftp_AttributesEvent(object Sender, SFTP.AttributesArgs Args)
		{
			FTPFileInfo fi = new FTPFileInfo(this);

			fi.Name = Path.GetFileName(Args.Name);
			// FullName joins the destination URL and the bare file name with a slash.
			fi.FullName = parent.URL + "/" + fi.Name;
			fi.DateTime = Args.ModificationTime;
			fi.Length = Args.Size;
			files.Add(fi);
		}

		private void sftp_ProgressEvent(object Sender, SFTP.ProgressArgs Args)
		{
			// Progress is reported only when a listener is attached to the parent.
			if (parent.FTPProgress != null)
			{
				parent.FTPProgress(Args.Position, state);
			}
		}
	}
}
