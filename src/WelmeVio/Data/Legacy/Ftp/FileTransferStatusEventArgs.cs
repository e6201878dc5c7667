using System;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>Event arguments generated when information about the FTP transfer is known.</summary>
	public class FileTransferStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Below these limits, multiplying by 100 cannot overflow. For example, 0x00FFFFFFFFFFFFFF
		/// * 100 is about 7.2e18, which is below the long maximum of about 9.2e18.
		/// </summary>
		private const long BytesCeiling = 0x00FFFFFFFFFFFFFF;
		private const int FilesCeiling = 0x00FFFFFF;

		#region Bytes implementation

		private long m_bytesTransferred;
		private long m_bytesSkipped;
		private long m_bytesTotal;
		private bool m_bytesCompleted;
		private string m_localFilename = String.Empty;
		private string m_remoteFilename = String.Empty;
		/// <summary>
		/// -1 marks the cached percentage as stale. Every setter that changes an input resets it.
		/// </summary>
		private short m_bytesPercent = -1;
		private DateTime m_bytesStart = DateTime.MinValue;

		internal FileTransferStatusEventArgs() : base() { }

		/// <summary>Local file path to which the transfer will occur or from which the transfer has occurred.</summary>
		public string LocalFilename { get { return m_localFilename; } }

		internal void SetLocalFilename(string filename)
		{
			if (filename.EndsWith("_stream_file_") ||
				filename.EndsWith("_stream_file_"))
			{
				// streams passed in as the local file carry a placeholder name;
				// no local filename is reported for them
				m_localFilename = String.Empty;
			}
			else
			{
				m_localFilename = filename;
			}
		}

		/// <summary>Remote file path to which the transfer will occur or from which the transfer has occurred.</summary>
		public string RemoteFilename { get { return m_remoteFilename; } }

		internal void SetRemoteFilename(string filename)
		{
			m_remoteFilename = filename;
		}

		/// <summary>Gets the number of bytes that have been transferred.</summary>
		public long BytesTransferred { get { return m_bytesTransferred; } }

		/// <summary>
		/// Setting a new transferred count also clears the skipped bytes, so SetBytesSkipped must
		/// be called after it.
		/// </summary>
		internal void SetBytesTransferred(long bytesTransferred)
		{
			m_bytesTransferred = bytesTransferred;
			m_bytesSkipped = 0;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>Gets the number of bytes that have been skipped because of a restart.</summary>
		public long BytesSkipped { get { return m_bytesSkipped; } }

		internal void SetBytesSkipped(long bytesSkipped)
		{
			m_bytesSkipped = bytesSkipped;
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>
		/// Folds the current file's counters into the running totals before zeroing them. The order
		/// matters, or the file's bytes would be lost.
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

		/// <summary>Gets the total number of bytes to transfer or 0 if unknown.</summary>
		public long BytesTotal { get { return m_bytesTotal; } }

		/// <summary>
		/// The per-file total is not added to AllBytesTotal. That total grows only through
		/// AddAllBytesTotal.
		/// </summary>
		internal void SetBytesTotal(long bytesTotal)
		{
			m_bytesTotal = bytesTotal;
			m_bytesSkipped = 0;
			m_bytesPercent = -1;
		}

		/// <summary>Gets the progress of this transfer.</summary>
		/// <remarks>The BytesPercent property return value is bounded between 0 and 100.
		/// If either the BytesTransferred or BytesSkipped values are greater than 0, the transfer
		/// cannot be 0% complete.</remarks>
		public short BytesPercent
		{
			get
			{
				if (m_bytesPercent == -1)
				{
					// For example, 250 bytes transferred plus 0 skipped of 1000 gives 25.
					long allocated = BytesTransferred + BytesSkipped;
					if (BytesTotal <= 0)
						m_bytesPercent = 0;
					else if (m_bytesCompleted)
						m_bytesPercent = 100;
					else if (allocated >= BytesTotal)
						m_bytesPercent = 99;
					else if (allocated < BytesCeiling)
						m_bytesPercent = (short)((allocated * 100) / BytesTotal);
					else
						m_bytesPercent = (short)(((allocated >> 7) * 100) / (BytesTotal >> 7));
				}
				return m_bytesPercent;
			}
		}

		/// <summary>Gets the speed of this file transfer in bytes per second.</summary>
		public long BytesPerSecond
		{
			get
			{
				if (m_bytesStart == DateTime.MinValue)
					return 0;	// if this transfer hasn't started yet, the speed is 0

				// The speed counts transferred bytes only. Skipped bytes are not included.
				TimeSpan period = DateTime.Now.Subtract(m_bytesStart);
				if (period.TotalSeconds <= 0)
					return 0;	// don't finish transfers in 0 seconds since that throws a DivisionByZero exception

				return (long)(BytesTransferred / period.TotalSeconds);
			}
		}

		internal void SetStart()
		{
			m_bytesStart = DateTime.Now;
			// Only the first file's start time starts the overall clock.
			if (m_allBytesStart == DateTime.MinValue)
				m_allBytesStart = m_bytesStart;
		}

		#endregion

		#region All bytes implementation

		private long m_allBytesTransferred;
		private long m_allBytesSkipped;
		private long m_allBytesTotal;
		private short m_allBytesPercent = -1;
		private DateTime m_allBytesStart = DateTime.MinValue;

		/// <summary>Gets the combined number of bytes that have been transferred.</summary>
		public long AllBytesTransferred { get { return m_allBytesTransferred + m_bytesTransferred; } }

		/// <summary>Gets the number of bytes that have been skipped because of a restart.</summary>
		public long AllBytesSkipped { get { return m_allBytesSkipped + m_bytesSkipped; } }

		/// <summary>Gets the combined total number of bytes to transfer.</summary>
		/// <remarks>The AllBytesTotal is only valid 
		/// when all specified source paths have been resolved as files.
		/// For example, a PutDirectoryTree might give a different AllBytesTotal
		/// than a PutDirectory because it has to resolve any directories in the tree.</remarks>
		public long AllBytesTotal { get { return m_allBytesTotal; } }

		internal void AddAllBytesTotal(long bytes)
		{
			m_allBytesTotal += bytes;
			m_allBytesPercent = -1;
		}

		/// <summary>Gets the progress of all queued file transfers.</summary>
		public short AllBytesPercent
		{
			get
			{
				if (m_allBytesPercent == -1)
				{
					// Uses the combined values, which include the current file.
					long allocated = AllBytesTransferred + AllBytesSkipped;
					if (AllBytesTotal <= 0)
						m_allBytesPercent = 0;
					else if (allocated >= AllBytesTotal)
					{
						if (m_bytesCompleted)
							m_allBytesPercent = 100;
						else
							m_allBytesPercent = 99;
					}
					else if (allocated < BytesCeiling)
						m_allBytesPercent = (short)((allocated * 100) / AllBytesTotal);
					else
						m_allBytesPercent = (short)(((allocated >> 7) / 100) * (AllBytesTotal >> 7));
				}
				return m_allBytesPercent;
			}
		}

		/// <summary>Gets the speed of all queued file transfers in bytes per second.</summary>
		public long AllBytesPerSecond
		{
			get
			{
				if (m_allBytesStart == DateTime.MinValue)
					return 0;	// if this transfer hasn't started yet, the speed is 0

				TimeSpan period = DateTime.Now.Subtract(m_allBytesStart);
				if (period.TotalSeconds <= 0)
					return 0;	// don't finish transfers in 0 seconds since that throws a DivisionByZero exception

				return (long)(AllBytesTransferred / period.TotalSeconds);
			}
		}

		#endregion

		#region Files implementation

		int m_filesTransferred;
		int m_filesSkipped;
		int m_filesTotal;
		int m_filesPercent = -1;

		/// <summary>Gets the number of files that have been transferred.</summary>
		public int FilesTransferred { get { return m_filesTransferred; } }

		internal void IncrementFilesTransferred()
		{
			m_filesTransferred++;
			m_filesPercent = -1;
			// Marks the current file as complete, so a 0-byte file can still report 100%.
			m_bytesCompleted = true;	// this is a hack for .NET's 0-byte file download
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>Gets the number of files that have skipped because of a restart.</summary>
		public int FilesSkipped { get { return m_filesSkipped; } }

		internal void IncrementFilesSkipped()
		{
			m_filesSkipped++;
			m_filesPercent = -1;
			m_bytesCompleted = true;	// this is a hack to allow the next file transfer to be notified
			m_bytesPercent = -1;
			m_allBytesPercent = -1;
		}

		/// <summary>Gets the total number of files to transfer or 0 if unknown.</summary>
		public int FilesTotal { get { return m_filesTotal; } }

		internal void IncrementFilesTotal()
		{
			m_filesTotal++;
			m_filesPercent = -1;
		}

		/// <summary>Gets the progress of all queued file transfers.</summary>
		public short FilesPercent
		{
			get
			{
				if (m_filesPercent == -1)
				{
					// For example, 3 transferred plus 1 skipped of 8 files gives 50.
					int allocated = FilesTransferred + FilesSkipped;
					if (FilesTotal <= 0)
						m_filesPercent = 0;
					else if (allocated >= FilesTotal)
						m_filesPercent = 100;
					else if (allocated < FilesCeiling)
						m_filesPercent = (short)((allocated * 100) / FilesTotal);
					else
						m_filesPercent = (short)(((allocated >> 7) / 100) * (FilesTotal >> 7));
				}
				return (short)m_filesPercent;
			}
		}

		#endregion
	}
}
