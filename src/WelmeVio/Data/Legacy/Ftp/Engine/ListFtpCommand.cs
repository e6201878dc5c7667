using System;
using System.IO;
using System.Text;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Implements the Ftp command which lists files and folders in the current remote folder.
	/// </summary>
	internal class ListFtpCommand : FtpDataConsumerCommand
	{
		private bool m_namesOnly;
		private string m_pathName = string.Empty;
		/// <summary>
		/// This list is replaced with a new frozen list when the listing completes, so keep a
		/// reference to Lines only after completion.
		/// </summary>
		private StringList m_lines = new StringList(true, true);
		

		/// <summary>
		/// Creates a new <see cref="ListFtpCommand" /> object.
		/// </summary>
		/// <param name="pathName">The path of the folder whose file should be enumerated.</param>
		/// <param name="namesOnly">True to list only names, false to list complete names and info.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="pathName" /> is a null reference. </exception>
		public ListFtpCommand(string pathName, bool namesOnly) : base()
		{
			if (pathName == null)
			{
				throw new ArgumentNullException("pathName");
			}
			m_pathName = pathName;
			m_namesOnly = namesOnly;
		}

		/// <summary>
		/// Creates a new <see cref="ListFtpCommand" /> object.
		/// </summary>
		/// <param name="pathName">The path of the folder whose file should be enumerated.</param>
		public ListFtpCommand(string pathName) : this(pathName, false)
		{
		}


		/// <summary>
		/// Creates a new <see cref="ListFtpCommand" /> object.
		/// </summary>
		/// <param name="namesOnly">True to list only names, false to list complete names and info.</param>
		public ListFtpCommand(bool namesOnly) : this(string.Empty, namesOnly)
		{
		}


		/// <summary>
		/// Creates a new <see cref="ListFtpCommand" /> object.
		/// </summary>
		public ListFtpCommand() : this(string.Empty)
		{
		}

		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <param name="template">The object to copy.</param>
		protected ListFtpCommand(ListFtpCommand template) : base(template)
		{
			m_namesOnly = template.m_namesOnly;
			m_pathName = template.m_pathName;
		}

		
		/// <summary>
		/// Gets the lines returned by the listing.
		/// </summary>
		public StringList Lines
		{
			get
			{
				return m_lines;
			}
		}


		/// <summary>
		/// Creates a copy of this command.
		/// </summary>
		/// <returns>The copy of the command.</returns>
		public override BaseFtpCommand GetCopy()
		{
			return new ListFtpCommand(this);
		}
		

		public override string ToString()
		{
			string cmd = m_namesOnly ? "NLST" : "LIST";
			// An empty path sends a bare LIST or NLST, which lists the server's current folder.
			if (m_pathName.Length > 0)
			{
				cmd += " " + m_pathName;
			}
			return cmd;
		}


		protected override bool ProcessData (Stream dataStream)
		{
			try
			{
				try
				{
					MemoryStream memory = new MemoryStream();
					// The listing is copied into memory. The copy closes its destination when it
					// ends, so the MemoryStream itself is handed over as the callback state, to be
					// rewound and read afterwards.
					Stream temp = new WelmeVio.Data.Utils.Streams.TransientStream(memory);
					BeginCopyStream(dataStream, temp, null, new AsyncCallback(CopyStreamCompleted), memory);
					// True tells the base class that this command consumes the stream, so
					// AcquireDataStream has nothing to hand out.
					return true;
				}
				catch
				{
					// If the copy could not start, the stream is closed and the transfer is marked
					// finished so completion does not wait forever.
					dataStream.Close ();
					TransferEnd();
					throw;
				}
			}
			catch (FtpException)
			{
				throw;
			}
			catch (IOException ex)
			{
				throw new FtpIOException("An error occurred while reading from the data channel.", ex);
			}
			catch (Exception ex)
			{
				throw new FtpInternalException("An unexpected error occurred while processing the data.", ex);
			}
		}

		private void CopyStreamCompleted(IAsyncResult result)
		{
			FtpCommandAsyncResult asyncResult = AsyncResult;
			try
			{
				EndCopyStream(result);
				
				// Read destination stream.
				MemoryStream stream = result.AsyncState as MemoryStream;
				stream.Seek(0, SeekOrigin.Begin);
				// Lines are decoded with the engine's encoding; StreamReader accepts CR, LF or
				// CRLF line ends.
				using(StreamReader reader = new StreamReader(stream, this.CommandChannel.Engine.Encoding))
				{
					StringList lines = new StringList();
					string line = null;
					while((line = reader.ReadLine()) != null)
					{
						lines.AddOne(line);
					}
					lines.Freeze ();
					m_lines = lines;
				}
			}
			catch(FtpException fex)
			{
				if (asyncResult != null)
				{
					asyncResult.Complete(fex, null);
				}
			}
			catch(Exception ex)
			{
				if (asyncResult != null)
				{
					asyncResult.Complete(new FtpInternalException("An unexpected error occurred while processing the data.", ex), null);
				}
			}
			finally
			{
				// Always marks the transfer as done, even on error, which unblocks OnCompleting.
				TransferEnd();
			}
		}
	}
}
