using System;
using System.Collections;
using System.IO;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// A write-only stream that writes every byte to each copy of a synchronized file and
	/// counts the bytes in the synchronization's progression.
	/// </summary>
	internal class MirroredStreams : Stream
	{
		private SynchronizationEventsSession m_session;
		private ArrayList m_streams = new ArrayList();
		private long m_position;
		private bool m_closed;

		public MirroredStreams(SynchronizationEventsSession session)
		{
			m_session = session;
		}

		public IList Streams
		{
			get { return m_streams; }
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !m_closed; }
		}

		public override long Length
		{
			get { return m_position; }
		}

		public override long Position
		{
			get { return m_position; }
			set { throw new NotSupportedException("A mirrored stream cannot seek."); }
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (m_closed)
				throw new ObjectDisposedException("MirroredStreams");

			foreach (Stream stream in m_streams)
				stream.Write(buffer, offset, count);

			m_position += count;

			if (m_session != null)
				m_session.OnProgression(count, 0);
		}

		public override void Flush()
		{
			foreach (Stream stream in m_streams)
				stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("A mirrored stream cannot be read.");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("A mirrored stream cannot seek.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("A mirrored stream cannot seek.");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !m_closed)
			{
				m_closed = true;
				foreach (Stream stream in m_streams)
					stream.Close();
			}

			base.Dispose(disposing);
		}
	}
}
