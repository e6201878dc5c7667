/*
 * Sends LIST, or NLST when names only are wanted, with an optional path. It copies the whole data
 * stream into memory asynchronously, then decodes the bytes with the engine's encoding into a
 * frozen list of lines exposed as Lines. ProcessData starts the copy and returns at once, and
 * CopyStreamCompleted finishes the work. TransferEnd is called in the completion's finally block,
 * or in ProcessData's catch block when the copy cannot be started. Errors are turned into FTP
 * exception types.
 */
using System;
using System.IO;
using System.Text;

using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Represents an FTP command "list" or "list names".
	/// </summary>
	internal class ListFtpCommand : FtpDataConsumerCommand
	{
		#region Fields
		/// <summary>
		/// Indicates whether to list names of files only.
		/// </summary>
		private bool m_namesOnly = false;
		/// <summary>
		/// Specifies the name of a file or a directory to limit the subset of the working directory to show.
		/// </summary>
		private string m_pathName = string.Empty;
		/// <summary>
		/// Contains the list of folders or files, depending on value of NamesOnly.
		/// </summary>
		private StringList m_lines = new StringList(true, true);
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new ListFtpCommand object.
		/// </summary>
		/// <param name="pathName">Specifies the name of a file or a directory to limit the subset of the working directory to show.</param>
		/// <param name="namesOnly">Specifies whether to list names only.</param>
		/// <remarks>Files will be filtered out if <paramref name="namesOnly" /> is true, folders will be filtered out otherwise.</remarks>
		public ListFtpCommand(string pathName, bool namesOnly)
		{
			// A null path is refused; an empty path is allowed and means no argument is sent.
			if (pathName == null) throw new ArgumentNullException("pathName");
			m_pathName = pathName;
			m_namesOnly = namesOnly;
		}

		/// <summary>
		/// Creates a new ListFtpCommand object.
		/// </summary>
		/// <param name="pathName">Specifies the name of a file or a directory to limit the subset of the working directory to show.</param>
		public ListFtpCommand(string pathName) : this(pathName, false)
		{
		}

		/// <summary>
		/// Creates a new ListFtpCommand object.
		/// </summary>
		/// <param name="namesOnly">Specifies whether to list names only.</param>
		public ListFtpCommand(bool namesOnly) : this(string.Empty, namesOnly)
		{
		}

		/// <summary>
		/// Creates a new ListFtpCommand object.
		/// </summary>
		public ListFtpCommand() : this(string.Empty, false)
		{
		}

		/// <summary>
		/// Initializes a copy of an existing ListFtpCommand object.
		/// </summary>
		/// <param name="template">The template object.</param>
		protected ListFtpCommand(ListFtpCommand template) : base(template)
		{
			// The listing itself is not copied, so the copy starts with an empty list from the
			// field initializer.
			m_namesOnly = template.m_namesOnly;
			m_pathName = template.m_pathName;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a list of lines documenting the files or folders depending on the value of NamesOnly.
		/// </summary>
		public StringList Lines
		{
			get { return m_lines; }
		}
		#endregion

		/// <summary>
		/// Returns a copy of the current command.
		/// </summary>
		/// <returns>A new object that is a copy of this command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new ListFtpCommand(this);
		}

		/// <summary>
		/// Generates a string representation of the current command.
		/// </summary>
		/// <returns>A string containing the command.</returns>
		public override string ToString()
		{
			// For example, namesOnly true with path "docs" gives "NLST docs".
			string cmd = (m_namesOnly ? "NLST" : "LIST");
			// With an empty path the command is just "LIST" or "NLST", with no trailing space.
			if (m_pathName.Length > 0) cmd += " " + m_pathName;
			return cmd;
		}
		
		/// <summary>
		/// Processes the specified data, which is equivalent to reading the specified stream.
		/// </summary>
		/// <param name="dataStream">The stream to read the data from.</param>
		/// <returns>true if the data stream is still being read, otherwise false.</returns>
		/// <exception cref="IOException">An I/O error occurred while closing the specified data stream.</exception>
		/// <exception cref="FtpIOException">An I/O error occurred while reading the data stream for the command.</exception>
		/// <exception cref="FtpException">An unexpected exception occured while processing the command data.</exception>
		/// <remarks>Implementors must always close the data stream when they are finished processing it, if that
		/// doesn't occurr then the FTP engine won't read the next server reply.</remarks>
		protected override bool ProcessData(Stream dataStream)
		{
			try
			{
				try
				{
					// queue a copy stream on it
					MemoryStream ms = new MemoryStream();

					// The copy writes through a TransientStream over ms. ms is passed as the async
					// state so CopyStreamCompleted can get the buffered bytes back.
					Stream transientStream = new TransientStream(ms);
					BeginCopyStream(dataStream, transientStream, null, new AsyncCallback(this.CopyStreamCompleted), ms);
					// Returning true means the data is still being read; the listing is finished
					// later in CopyStreamCompleted.
					return true;
				}
				catch
				{
					// close the stream on the remote server
					dataStream.Close();
					// If the copy cannot be started, the data stream is closed and the transfer is
					// ended on this path before the exception is rethrown.
					TransferEnd();

					// throw it again
					throw;
				}
			}
			catch (FtpException)
			{
				// FtpExceptions pass through unchanged. IOExceptions become FtpIOException, and
				// anything else becomes FtpInternalException.
				throw;
			}
			catch (IOException e)
			{
				throw new FtpIOException("An error occurred while reading from the data channel.", e);
			}
			catch (Exception e)
			{
				throw new FtpInternalException("An unexpected error occurred while processing the data.", e);
			}
		}

		/// <summary>
		/// Called when the copy to memory operation has ended.
		/// </summary>
		/// <param name="result">The result of the copy operation.</param>
		private void CopyStreamCompleted(IAsyncResult result)
		{
			// Read once at the start, so the error paths below report to the current result, if
			// there is one.
			FtpCommandAsyncResult asyncResult = this.AsyncResult;

			// The finally block calls TransferEnd whether or not the lines were parsed.
			try
			{
				// end the copy
				EndCopyStream(result);

				// the memory stream contains the text lines
				MemoryStream ms = result.AsyncState as MemoryStream;
				// The copy left the position at the end, so the stream is rewound before it is
				// decoded.
				ms.Seek(0, SeekOrigin.Begin);
				// The engine's encoding decides how the listing bytes become text. Disposing the
				// reader also disposes ms.
				using (StreamReader sr = new StreamReader(ms, this.CommandChannel.Engine.Encoding))
				{
					// since it is memory based, this operation will not block
					StringList lines = new StringList();
					// ReadLine splits on \r\n, \n or \r, and a final line break does not add an
					// empty last line.
					string line = null;
					while ((line = sr.ReadLine()) != null) lines.AddOne(line);

					// prevent cloning of lines
					lines.Freeze();
					// m_lines is replaced only after every line has been read, so a failure keeps
					// the earlier list.
					m_lines = lines;
				}
			}
			catch (FtpException e)
			{
				// Errors are reported through the async result and are not rethrown from the
				// callback.
				if (asyncResult != null) asyncResult.Complete(e);
			}
			catch (Exception e)
			{
				// Unexpected errors are wrapped before they are reported; with a null async result
				// they are dropped.
				if (asyncResult != null) asyncResult.Complete(new FtpInternalException("An unexpected error occurred while processing the data.", e));
			}
			finally
			{
				// data transfer has completed
				TransferEnd();
			}
		}
	}
}
