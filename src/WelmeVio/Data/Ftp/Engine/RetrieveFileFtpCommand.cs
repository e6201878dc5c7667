using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Sends RETR and copies the incoming data to a disk file or a stream, or discards it when no
	/// local file is given.
	/// </summary>
	internal class RetrieveFileFtpCommand : FtpDataConsumerCommand
	{
		/// <summary>
		/// This field constant is used as the local filename
		/// in asynchronous progression events when the retrieved
		/// file is sent to an outgoing stream.
		/// </summary>
		public const string StreamLocalFilename = "_stream_file_";

		private FtpItemType m_remoteFileType;
		private string m_remoteFilename = String.Empty;
		private AbstractFile m_localFile;
		private long m_fileSize;
		private bool m_overwrite = true;
		/// <summary>
		/// Picks the first run of digits after the first opening parenthesis, such as 1024 in
		/// "Opening BINARY connection for a.txt (1024 bytes).".
		/// </summary>
		private Regex m_fileSizeRegex = new Regex(@"^.+\((?<size>[0-9]+).*\).*$", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

		/// <summary>
		/// Initializes a new instance of the <see cref="RetrieveFileFtpCommand"/> class.
		/// </summary>
		/// <param name="remoteFilename">The file to download from the remote FTP server.</param>
		/// <param name="remoteFileType">The type of the file to download (file or folder).</param>
		/// <param name="localFile">The file to which the content of the remote file should be saved.</param>
		/// <param name="overwrite">
		/// <see langword="true"/> to overwrite automatically the local file, if it
		/// already exists. Otherwise, set to <see langword="false"/> the throw
		/// an exception if the file already exists.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Either <paramref name="remoteFilename"/> or <paramref name="localFile"/> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Either <paramref name="remoteFilename"/> is empty or
		/// <paramref name="remoteFileType"/> is not one of the <see cref="FtpItemType"/>
		/// enumeration values.
		/// </exception>
		public RetrieveFileFtpCommand(string remoteFilename, FtpItemType remoteFileType, AbstractFile localFile, bool overwrite)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (!Enum.IsDefined(typeof(FtpItemType), remoteFileType))
				throw new ArgumentException("The remote file type is invalid.", "remoteFileType");
			if (localFile == null)
				throw new ArgumentNullException("localFile");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");

			m_remoteFilename = remoteFilename;
			m_remoteFileType = remoteFileType;
			m_localFile = localFile;
			m_overwrite = overwrite;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RetrieveFileFtpCommand"/> class.
		/// </summary>
		/// <param name="remoteFilename">The file to download from the remote FTP server.</param>
		/// <param name="localFile">The file to which the content of the remote file should be saved.</param>
		/// <param name="overwrite">
		/// <see langword="true"/> to overwrite automatically the local file, if it
		/// already exists. Otherwise, set to <see langword="false"/> the throw
		/// an exception if the file already exists.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Either <paramref name="remoteFilename"/> or <paramref name="localFile"/> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="remoteFilename"/> is empty.
		/// </exception>
		public RetrieveFileFtpCommand(string remoteFilename, AbstractFile localFile, bool overwrite)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (localFile == null)
				throw new ArgumentNullException("localFile");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");

			// This overload leaves the remote file type at the enum's default value.
			m_remoteFilename = remoteFilename;
			m_localFile = localFile;
			m_overwrite = overwrite;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RetrieveFileFtpCommand"/> class.
		/// </summary>
		/// <param name="remoteFilename">The file to download from the remote FTP server.</param>
		/// <param name="localFilename">The name of the file to which the content of the remote file should be saved.</param>
		/// <param name="overwrite">
		/// <see langword="true"/> to overwrite automatically the local file, if it
		/// already exists. Otherwise, set to <see langword="false"/> the throw
		/// an exception if the file already exists.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Either <paramref name="remoteFilename"/> or <paramref name="localFilename"/> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Either <paramref name="remoteFilename"/> or <paramref name="localFilename"/> is empty.
		/// </exception>
		public RetrieveFileFtpCommand(string remoteFilename, string localFilename, bool overwrite)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (localFilename == null)
				throw new ArgumentNullException("localFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
			if (localFilename.Length == 0)
				throw new ArgumentException("The localFilename cannot be empty.", "localFilename");

			try
			{
				AbstractFile localFile = new DiskFile(localFilename);
				m_localFile = localFile;
				m_remoteFilename = remoteFilename;
				m_overwrite = overwrite;
			}
			catch (FileSystemException e)
			{
				throw new FtpIOException("The destination filename is invalid.", e);
			}
			catch (ArgumentException)
			{
				// ArgumentException is rethrown as is, so the general handler below does not wrap
				// it as an internal error.
				throw;
			}
			catch (Exception e)
			{
				throw new FtpInternalException("Unexpected error while processing destination filename.", e);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RetrieveFileFtpCommand"/> class.
		/// The downloaded file is sent to the specified stream.
		/// </summary>
		/// <param name="remoteFilename">The file to download from the remote FTP server.</param>
		/// <param name="destination">The stream to which the remote file should be copied.</param>
		/// <exception cref="ArgumentNullException">
		/// Either <paramref name="remoteFilename"/> or <paramref name="destination"/> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="destination"/> is not writable.
		/// </exception>
		public RetrieveFileFtpCommand(string remoteFilename, Stream destination)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (destination == null)
				throw new ArgumentNullException("destination");
			if (!destination.CanWrite)
				throw new ArgumentException("The destination stream must be writable.", "destination");

			try
			{
				AbstractFile localFile = new StreamFile(destination, StreamLocalFilename);
				m_localFile = localFile;
				m_remoteFilename = remoteFilename;
				// Overwrite is forced off for streams, since there is no existing file to replace.
				m_overwrite = false;
			}
			catch (FileSystemException e)
			{
				throw new FtpIOException("The destination stream is invalid.", e);
			}
			catch (Exception e)
			{
				throw new FtpInternalException("Unexpected error while processing destination stream.", e);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RetrieveFileFtpCommand"/> class
		/// without a local destination.
		/// </summary>
		/// <param name="remoteFilename">The file to download from the remote FTP server.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="remoteFilename"/> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="remoteFilename"/> is empty.
		/// </exception>
		public RetrieveFileFtpCommand(string remoteFilename)
		{
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");
			if (remoteFilename.Length == 0)
				throw new ArgumentException("The remote filename cannot be empty.", "remoteFilename");
			// No local file is set, so ProcessData declines the data.
			m_remoteFilename = remoteFilename;
		}

		protected RetrieveFileFtpCommand(RetrieveFileFtpCommand template) : base(template)
		{
			// The local file is shared between copies, not duplicated; the file size is not copied
			// and starts again at 0.
			m_localFile = template.m_localFile;
			m_remoteFilename = template.m_remoteFilename;
			m_remoteFileType = template.m_remoteFileType;
			m_overwrite = template.m_overwrite;
		}

		/// <summary>
		/// Retreives the full path and filename to the local file if one has been specified.
		/// </summary>
		public virtual string LocalFilename
		{
			get
			{
				if (m_localFile == null)
					return String.Empty;
				return m_localFile.FullName;
			}
		}

		/// <summary>
		/// Retreives the path and filename of the remote file on the FTP server. 
		/// </summary>
		public virtual string RemoteFilename
		{
			get { return m_remoteFilename; }
		}

		/// <summary>
		/// Retreives or sets the size in bytes of the remote file if it is known. 
		/// </summary>
		/// <remarks>
		/// This size is obtained during the execution of the command (after it
		/// has been processed successfully by the server). You should hence set
		/// it after the first <see cref="FtpCommand.ProgressionUpdated"/> event
		/// was called. If the value is never retreived by default, it is 0.
		/// </remarks>
		public virtual long RemoteFileSize
		{
			get { return m_fileSize; }
			set
			{
				if (value < 0L)
					ThrowException.ThrowArgumentOutOfRangeException("RemoteFileSize", value, "The remote file's size cannot be negative.");
				m_fileSize = value;
			}
		}

		/// <summary>
		/// Retrieves the type of the remote file.
		/// </summary>
		public FtpItemType RemoteFileType
		{
			get { return m_remoteFileType; }
		}

		public override BaseFtpCommand GetCopy()
		{
			return new RetrieveFileFtpCommand(this);
		}

		public override string ToString()
		{
			return "RETR " + m_remoteFilename;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only drops the reference; the local file and the caller's stream are not closed
				// here.
				if (m_localFile != null)
					m_localFile = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		protected override void ProcessPreliminaryReply(FtpCommandChannel commandChannel, FtpReply reply)
		{
			// The size is read from the preliminary reply before the transfer starts, so progress
			// events can report a total.
			ParseFileSize(reply.Message);
			base.ProcessPreliminaryReply (commandChannel, reply);
		}

		protected override bool ProcessData(Stream dataStream)
		{
			// If we passed a null local filename, we are not supposed to proceed
			// with the data.
			if (m_localFile == null)
				return false;

			try
			{
				Stream localFileStream = null;
				try
				{
					ProgressionEventArgs eventArgs = new ProgressionEventArgs(m_fileSize);
					bool assertionRevertable = false;
					try
					{
						// If we are doing the transfer in an asynchronous call
						// and are transferring a local file, we assert that we have
						// control on this file and check the path is not too long
						if (Thread.CurrentThread.IsThreadPoolThread && (m_localFile is DiskFile))
						{
							try
							{
								new FileIOPermission(FileIOPermissionAccess.AllAccess, new string[] {Path.GetDirectoryName(m_localFile.FullName), m_localFile.FullName}).Assert();
							}
							catch (PathTooLongException e)
							{
								throw new FileSystemIOException("The parent's full name is too long for local file : " + m_localFile.FullName, m_localFile, e);
							}
							// Set only after Assert succeeds, so RevertAssert runs only when an
							// assertion is active.
							assertionRevertable = true;
						}
						// Create the destination file if it does not exist.
						if (!m_localFile.Exists)
							m_localFile.Create();
						// This may throw an exception if the local file is a directory.
						localFileStream = m_localFile.OpenWrite(m_overwrite);
					}
					finally
					{
						if (assertionRevertable)
							CodeAccessPermission.RevertAssert();
					}
					// Start Async copy of file. An exception will be thrown back from
					// the CopyStreamCompleted method in case it failed.
					BeginCopyStream(dataStream, localFileStream, eventArgs, new AsyncCallback(CopyStreamCompleted), null);
					return true;
				}
				catch
				{
					// If setup fails before the copy starts, both streams are closed here and the
					// transfer ended, since no callback will do it.
					if (localFileStream != null)
						localFileStream.Close();
					dataStream.Close();
					TransferEnd();
					throw;
				}
			}
			catch (FtpException)
			{
				throw;
			}
			catch (IOException e)
			{
				throw new FtpIOException("An error occurred while receiving the file from the data channel.", e);
			}
			catch (FileSystemException e)
			{
				throw new FtpIOException("An error occurred while opening or writing to the destination file.", e);
			}
			catch (Exception e)
			{
				throw new FtpInternalException("An unexpected error occurred while processing the data.", e);
			}
		}

		private void CopyStreamCompleted(IAsyncResult result)
		{
			// AsyncResult is read before the copy ends, so a failure is still reported to the
			// command's async result.
			FtpCommandAsyncResult commandResult = AsyncResult;
			try
			{
				EndCopyStream(result);
			}
			catch (FtpException e)
			{
				if (commandResult != null)
					commandResult.Complete(e, null);
			}
			catch (Exception e)
			{
				if (commandResult != null)
					commandResult.Complete(new FtpInternalException("An unexpected error occurred while processing the data.", e), null);
			}
			finally
			{
				// TransferEnd always runs, so the transfer ends even after a copy failure.
				TransferEnd();
			}
		}

		private void ParseFileSize(string message)
		{
			// Only the first size found is kept; a size set earlier, through the property or a
			// prior reply, is not replaced.
			if (m_fileSize == 0L)
			{
				Match match = m_fileSizeRegex.Match(message);
				if (match.Success)
				{
					Group fileSizeGroup = match.Groups["size"];
					if (fileSizeGroup.Success)
					{
						try
						{
							m_fileSize = long.Parse(fileSizeGroup.Value, NumberStyles.None, CultureInfo.InvariantCulture);
						}
						catch
						{
						}
					}
				}
			}
		}
	}
}
