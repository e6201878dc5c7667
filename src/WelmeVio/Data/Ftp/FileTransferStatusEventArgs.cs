using System;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Provides data for the <a href="RTFIndex.html#frhlpfilesWelmeVio.Net.FTP.FTPClient.FileTransferStatus">FileTransferStatus</a> event.
	/// </summary>
	/// <example>
	/// Tracking the transfer status of a file upload
	/// <code>
	///client.FileTransferStatus += new Mentalis.Net.FTP.FileTransferStatusEventHandler(TransferStatus);
	///client.Connect();
	///client.Login("username", "password");
	///client.PutFile(@"c:\test.doc", "test.doc", FileTransferType.Binary);
	///client.Disconnect();
	///
	///static void TransferStatus(object sender, FileTransferStatusEventArgs e)
	///{
	///  Console.WriteLine("{0}% completed.", e.BytesPercent);
	///}
	/// </code>
	/// </example>
	public class FileTransferStatusEventArgs : EventArgs
	{
		/// <summary>
		/// The ceiling keeps value*100 within Int64: 0x00FFFFFFFFFFFFFF*100 is about 7.2e18, below
		/// Int64.MaxValue of about 9.2e18.
		/// </summary>
		private const long BytesCeiling = 72057594037927935;	// 0x00FFFFFFFFFFFFFF
		private const int FilesCeiling = 16777215;				// 0x00FFFFFF

		internal FileTransferStatusEventArgs()
		{
			/* private constructor to prevent unnecessary instantiation of the event data */
		}

		private long m_bytesTransferred;
		private long m_bytesSkipped;
		private long m_bytesTotal;
		private bool m_bytesCompleted;

		private long m_allBytesTransferred;
		private long m_allBytesSkipped;
		private long m_allBytesTotal;

		private int m_filesTransferred;
		private int m_filesSkipped;
		private int m_filesTotal;

		private string m_localFilename = string.Empty;
		private string m_remoteFilename = string.Empty;

		/// <summary>
		/// A value of -1 marks a percentage as stale. Setters reset it to -1, and the getter
		/// recomputes and caches the result on the next read.
		/// </summary>
		private short m_bytesPercent = -1;
		private short m_allBytesPercent = -1;
		private short m_filesPercent = -1;

		private DateTime m_bytesStart = DateTime.MinValue;
		private DateTime m_allBytesStart = DateTime.MinValue;

		/// <summary>
		/// Gets a <see cref="String"/> value that contains the local filename of the most recently transferred data.
		/// </summary>
		public string LocalFilename
		{
			get { return m_localFilename; }
		}

		internal void SetLocalFilename(string filename)
		{
			// Names ending in "_stream_file_" are reported as an empty LocalFilename.
			if (filename.EndsWith("_stream_file_"))
				m_localFilename = string.Empty;
			else
				m_localFilename = filename;
		}

		/// <summary>
		/// Gets a <see cref="String"/> value that contains the remote filename of the most recently transferred data. The returned string
		/// contains a relative filename, NOT the full path.
		/// </summary>
		public string RemoteFilename
		{
			get { return m_remoteFilename; }
		}

		internal void SetRemoteFilename(string filename)
		{
			m_remoteFilename = filename;
		}

		/// <summary>
		/// Gets an <see cref="Int64"/> value that contains the amount of bytes transferred during the current file transfer.
		/// </summary>
		public long BytesTransferred
		{
			get { return m_bytesTransferred; }
		}

		/// <summary>
		/// Setting the transferred count also clears the per-file skipped count, so SetBytesSkipped
		/// must be called after this, not before.
		/// </summary>
		internal void SetBytesTransferred(long bytesTransferred)
		{
			m_bytesTransferred = bytesTransferred;
			m_bytesSkipped = 0;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>
		/// Gets an <see cref="Int64"/> value that contains the amount of bytes skipped during the current file transfer.
		/// </summary>
		public long BytesSkipped
		{
			get { return m_bytesSkipped; }
		}

		internal void SetBytesSkipped(long bytesSkipped)
		{
			m_bytesSkipped = bytesSkipped;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>
		/// This folds the current file's counts into the running totals and resets the per-file
		/// state. Calling it twice without new counts adds nothing the second time, because the
		/// per-file counts are already zero.
		/// </summary>
		internal void ApplyBytes()
		{
			m_allBytesTransferred += m_bytesTransferred;
			m_allBytesSkipped += m_bytesSkipped;
			m_bytesTransferred = 0;
			m_bytesSkipped = 0;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
			m_bytesTotal = 0;
			m_bytesStart = DateTime.MinValue;
			m_bytesCompleted = false;
		}

		/// <summary>
		/// Gets an <see cref="Int64"/> value that contains the size of the current file transfer.
		/// </summary>
		public long BytesTotal
		{
			get { return m_bytesTotal; }
		}

		internal void SetBytesTotal(long bytesTotal)
		{
			m_bytesTotal = bytesTotal;
			m_bytesSkipped = 0;
			m_bytesPercent = -1;
		}

		/// <summary>
		/// Gets a <see cref="Int16"/> value that specifies the percentage of the <see cref="Int64">size</see> that has already been transferred.
		/// </summary>
		/// <value>A value in the range 0 - 100, representing the percentage of the file that has already been transferred.</value>
		public short BytesPercent
		{
			get
			{
				if (m_bytesPercent == -1)
				{
					// A file stays at 99% even when all its bytes are counted, and shows 100 only
					// after IncrementFilesTransferred or IncrementFilesSkipped sets
					// m_bytesCompleted. For example, 500 of 1000 bytes gives 50.
					long value = BytesTransferred + BytesSkipped;
					if (BytesTotal <= 0)
						m_bytesPercent = 0;
					else if (m_bytesCompleted)
						m_bytesPercent = 100;
					else if (value >= BytesTotal)
						m_bytesPercent = 99;
					else if (value < BytesCeiling)
						m_bytesPercent = (short)((value * 100) / BytesTotal);
					else // here is the devision that degrades the percentage results
						m_bytesPercent = (short)(((value >> 7) * 100) / (BytesTotal >> 7));
				}
				return m_bytesPercent;
			}
		}

		/// <summary>
		/// Gets a <see cref="Int64"/> value that represents the speed of the current transfer in bytes per second.
		/// </summary>
		/// <value>A <see cref="Int64"/> value that represents the speed of the current transfer in bytes per second.</value>
		public long BytesPerSecond
		{
			get
			{
				if (m_bytesStart == DateTime.MinValue)
					return 0;
				// This uses local time, so a clock change during a transfer skews the rate. The
				// rate counts transferred bytes only, not skipped ones.
				TimeSpan span = DateTime.Now.Subtract(m_bytesStart);
				if (span.TotalSeconds <= 0)
					return 0;
				return (long)(BytesTransferred / span.TotalSeconds);
			}
		}

		/// <summary>
		/// The session start time is set only once, on the first file; later calls reset only the
		/// per-file start.
		/// </summary>
		internal void SetStart()
		{
			m_bytesStart = DateTime.Now;
			if (m_allBytesStart == DateTime.MinValue)
				m_allBytesStart = m_bytesStart;
		}

		/// <summary>
		/// Gets an <see cref="Int64"/> value that specifies the number of bytes transferred in all file transfers combined.
		/// </summary>
		/// <value>A <see cref="Int64"/> value that specifies the number of bytes transferred in all file transfers combined.</value>
		public long AllBytesTransferred
		{
			get { return m_allBytesTransferred + m_bytesTransferred; }
		}

		/// <summary>
		/// Gets an <see cref="Int64"/> value that specifies the number of bytes skipped in all file transfers combined.
		/// </summary>
		/// <value>A <see cref="Int64"/> value that specifies the number of bytes skipped in all file transfers combined.</value>
		public long AllBytesSkipped
		{
			get { return m_allBytesSkipped + m_bytesSkipped; }
		}

		/// <summary>
		/// Gets an <see cref="Int64"/> value that specifies the number of bytes that need to be transferred during the current transfer session.
		/// </summary>
		public long AllBytesTotal
		{
			get { return m_allBytesTotal; }
		}

		/// <summary>
		/// Totals accumulate across the session and are never cleared by ApplyBytes.
		/// </summary>
		internal void AddAllBytesTotal(long bytes)
		{
			m_allBytesTotal += bytes;
			m_allBytesPercent = -1;
		}

		/// <summary>
		/// Gets a <see cref="Int16"/> value that specifies the percentage of the <see cref="Int64">AllBytesTotal</see> that has already been transferred.
		/// </summary>
		/// <value>A value in the range 0 - 100, representing the percentage of the file(s) that has already been transferred.</value>
		public short AllBytesPercent
		{
			get
			{
				if (m_allBytesPercent == -1)
				{
					long value = AllBytesTransferred + AllBytesSkipped;
					if (AllBytesTotal <= 0)
						m_allBytesPercent = 0;
					else if (value >= AllBytesTotal)
					{
						// 100 is reported only when the last file has also been marked completed;
						// otherwise the value holds at 99.
						if (m_bytesCompleted)
							m_allBytesPercent = 100;
						else
							m_allBytesPercent = 99;
					}
					else if (value < BytesCeiling)
						m_allBytesPercent = (short)((value * 100) / AllBytesTotal);
					else // here is the devision that degrades the percentage results
						m_allBytesPercent = (short)(((value >> 7) / 100) * (AllBytesTotal >> 7));
				}
				return m_allBytesPercent;
			}
		}

		/// <summary>
		/// Gets a <see cref="Int64"/> value that represents the speed of the complete transfer in bytes per second.
		/// </summary>
		/// <value>A <see cref="Int64"/> value that represents the speed of the complete transfer in bytes per second.</value>
		public long AllBytesPerSecond
		{
			get
			{
				if (m_allBytesStart == DateTime.MinValue)
					return 0;
				TimeSpan span = DateTime.Now.Subtract(m_allBytesStart);
				if (span.TotalSeconds <= 0)
					return 0;
				return (long)(AllBytesTransferred / span.TotalSeconds);
			}
		}

		/// <summary>
		/// Gets the number of files that have already been transferred.
		/// </summary>
		public int FilesTransferred
		{
			get { return m_filesTransferred; }
		}

		internal void IncrementFilesTransferred()
		{
			m_filesTransferred++;
			m_filesPercent = -1;
			m_bytesCompleted = true;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>
		/// Gets the number of files that were skipped.
		/// </summary>
		public int FilesSkipped
		{
			get { return m_filesSkipped; }
		}

		internal void IncrementFilesSkipped()
		{
			m_filesSkipped++;
			m_filesPercent = -1;
			m_bytesCompleted = true;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>
		/// Gets the total number of files.
		/// </summary>
		public int FilesTotal
		{
			get { return m_filesTotal; }
		}

		internal void IncrementFilesTotal()
		{
			m_filesTotal++;
			m_filesPercent = -1;
		}

		/// <summary>
		/// Gets a <see cref="Int16"/> value that specifies the percentage of the <see cref="FilesTotal">FilesTotal</see> that
		/// has already been transferred or skipped.
		/// </summary>
		/// <value>A value in the range 0 - 100, representing the percentage the number of files that have already been transferred
		/// and skipped.</value>
		public short FilesPercent
		{
			get
			{
				if (m_filesPercent == -1)
				{
					// Transferred and skipped files both count toward completion. For example, 3
					// of 4 files gives 75.
					int value = FilesTransferred + FilesSkipped;
					if (FilesTotal <= 0)
						m_filesPercent = 0;
					else if (value >= FilesTotal)
						m_filesPercent = 100;
					else if (value < FilesCeiling)
						m_filesPercent = (short)((value * 100) / FilesTotal);
					else // here is the devision that degrades the percentage results
						m_filesPercent = (short)(((value >> 7) / 100) * (FilesTotal >> 7));
				}
				return m_filesPercent;
			}
		}
	}
}
