using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Threading;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Ftp.Engine {
	/// <summary>Implementation of the commands used to send files to FTP servers.</summary>
	internal abstract class BaseStoreFileFtpCommand : FtpDataConsumerCommand {

		#region Class Variables

		/// <summary>The name of the local stream file used when sending to FTP server.</summary>
		public const string StreamLocalFilename = "_stream_file_";

		/// <summary>The name of the local file to transfer.</summary>
		private AbstractFile	m_localFile			= null;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>BaseStoreFileFtpCommand</b> class.</summary>
		/// <param name="localFile">The file to send.</param>
		protected BaseStoreFileFtpCommand(AbstractFile localFile) : base() {

			// Validation
			if (localFile == null)
				throw new ArgumentNullException("localFile");
			// Existence is checked once, when the command is built; the file is opened for reading
			// only later, in ProcessData.
			if (!localFile.Exists)
				throw new FtpIOException("The source file does not exist.");

			// Saving file object
			m_localFile = localFile;
		}

		/// <summary>Initializes a new instance of the <b>BaseStoreFileFtpCommand</b> class.</summary>
		/// <param name="source">The source stream from which to read the local data.</param>
		protected BaseStoreFileFtpCommand(Stream source) {

			// Validation
			if (source == null)
				throw new ArgumentNullException("source");
			if (!source.CanRead)
				throw new ArgumentException("The source stream must be readable.", "source");

			// Creating a stream file
			try {
				// A stream is wrapped as a file under a fixed placeholder name, so LocalFilename
				// reports that name instead of a real path.
				m_localFile = new StreamFile(source, StreamLocalFilename);
			} catch (FileSystemException e) {
				throw new FtpIOException("The source stream is invalid.", e);
			} catch (Exception e) {
				throw new FtpInternalException("Unexpected error while processing source stream.", e);
			}
		}

		/// <summary>Initializes a new instance of the <b>BaseStoreFileFtpCommand</b> class.</summary>
		/// <param name="localFilename">The name of the file to send.</param>
		protected BaseStoreFileFtpCommand(string localFilename) : base() {

			// Validation
			if (localFilename == null)
				throw new ArgumentNullException("localFilename");
			// Both empty and null names are rejected before a DiskFile is created from the name.
			if (localFilename.Length == 0)
				throw new ArgumentException("The localFilename cannot be empty.", "localFilename");

			// Creating file object
			DiskFile localFile = null;
			try {
				localFile = new DiskFile(localFilename);
			} catch (FileSystemException e) {
				throw new FtpIOException("The source filename is invalid.", e);
			} catch (Exception e) {
				throw new FtpInternalException("An unexpected error occurred while processing the source filename.", e);
			}

			// Validating file
			if (!localFile.Exists)
				throw new FtpIOException("The source file does not exist.");

			// Local file
			m_localFile = localFile;
		}

		/// <summary>Initializes a new instance of the <b>BaseStoreFileFtpCommand</b> class.</summary>
		protected BaseStoreFileFtpCommand() : base() {
		}

		/// <summary>Initializes a new instance of the <b>BaseStoreFileFtpCommand</b> class.</summary>
		/// <param name="template">The command from which to initialize this new instance.</param>
		protected BaseStoreFileFtpCommand(BaseStoreFileFtpCommand template) : base(template) {

			// Copying template content
			m_localFile			= template.m_localFile;
		}

		#endregion

		#region Properties

		/// <summary>Gets the size of the local file.</summary>
		public virtual long LocalFileSize {
			get {

				// Validation
				if (m_localFile == null)
					return 0;

				// Gets current size of the file
				return m_localFile.Size;
			}
		}

		/// <summary>Gets the full name of the local file to transfer to host.</summary>
		public virtual string LocalFilename {
			get {

				// Validation
				if (m_localFile == null)
					return string.Empty;

				// Returns filename
				return m_localFile.FullName;
			}
		}

		/// <summary>Gets the name of the remote file to transfer.</summary>
		public virtual string RemoteFilename {
			get {
				return string.Empty;
			}
		}

		#endregion

		#region Other Methods

		/// <summary>Releases all unmanaged resources and performs other cleanup.</summary>
		/// <param name="disposing">true to release both
		/// managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			try {

				// Releasing locked resources
				if (m_localFile != null)
					m_localFile = null;

			} finally {

				// Freeing other releaseable objects
				base.Dispose (disposing);
			}
		}

		/// <summary>Processes a data stream.</summary>
		/// <param name="dataStream">The data to process.</param>
		/// <returns>true if the data stream should remain open after this method returns; otherwise, false.</returns>
		protected override bool ProcessData(Stream dataStream) {

			// Validation
			if (m_localFile == null)
				return false;

			try {
				// Initializing to null
				Stream localStream = null;
				bool assert = false;

				// Opening the file on disk, and sending it
				try {

					// Verifying if the file size could be zero
					long size = m_localFile.Size;
					// A size of -1 is treated as 0 for the progress event, so the total reported
					// is never negative.
					if (size == -1) size = 0;

					// Progression event
					ProgressionEventArgs e = new ProgressionEventArgs(size);

					// Opening the file for read
					// Raised permissions are used, when processing this command in
					// the CLR pool thread: Note that this means that the code will
					// execute with all code access permissions granted during an
					// assertion by the FtpClient class; make sure it's sound to
					// use CodeAccessPermission.Assert in your environment!
					if (Thread.CurrentThread.IsThreadPoolThread && m_localFile is WelmeVio.Data.FileSystem.DiskFile) {
						// The Assert is made only on thread-pool threads reading disk files, and
						// only for read access to that one path.
						new FileIOPermission(FileIOPermissionAccess.Read, m_localFile.FullName).Assert();
						assert = true;
					}
					try {
						localStream = m_localFile.OpenRead();
					} finally {
						// RevertAssert runs in finally, so the raised permission never lasts
						// beyond the open call, even when the open fails.
						if (assert) CodeAccessPermission.RevertAssert();
					}

					// Copying the stream asynchronously
					this.BeginCopyStream(localStream, dataStream, e, new AsyncCallback(CopyStreamCompleted), null);
					// Returning true keeps the data stream open; CopyStreamCompleted then ends the
					// transfer once the copy finishes.
					return true;

				} catch {
					if (localStream != null)
						localStream.Close();
					// If the copy fails to start, both streams are closed and the transfer is
					// ended here, because the completion callback will never run.
					dataStream.Close();
					this.TransferEnd();
					throw;
				}
			} catch (FtpException) {
				// FtpExceptions pass through unchanged; every other error is wrapped in one of the
				// library's own exception types.
				throw;
			} catch (IOException e) {
				throw new FtpIOException("An error occurred while sending the file to the data channel.", e);
			} catch (FileSystemException e) {
				throw new FtpIOException("An error occurred while opening or reading the source file.", e);
			} catch (Exception e) {
				throw new FtpInternalException("An unexpected error occurred while processing the data.", e);
			}
		}

		/// <summary>Handles the completion of the asynchronous stream copy.</summary>
		/// <param name="result">The result object.</param>
		private void CopyStreamCompleted(IAsyncResult result) {

			// Saving reference to local objects
			FtpCommandAsyncResult currentAsyncResult = this.AsyncResult;
			// AsyncResult is read before the copy ends, because TransferEnd in the finally block
			// may change the command's state.
			try {

				// Completing the copy
				this.EndCopyStream(result);

			} catch (FtpException e) {
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(e, null);
			} catch (Exception e) {
				if (currentAsyncResult != null)
					currentAsyncResult.Complete(new FtpInternalException("An unexpected error occurred while processing the data.", e), null);
			} finally {

				// Cleaning
				this.TransferEnd();
			}
		}

		#endregion

	}
}
