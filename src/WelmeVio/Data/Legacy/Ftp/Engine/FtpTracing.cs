/*
 * Writes trace entries to an optional TextWriter. While Writer is null, every method does nothing.
 * Each entry is flushed as soon as it is written. ObjectDisposedException from the writer is
 * ignored, and any other failure is rethrown wrapped in FtpException. DebugWriteLine carries
 * Conditional("DEBUG"), so calls to it are dropped unless the calling code defines DEBUG.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
	/// <summary>
	/// Provides Ftp traces and debugging.
	/// </summary>
	internal class FtpTracing
	{
		#region Constructors
		public FtpTracing(System.IO.TextWriter writer)
		{
			m_writer = writer;
		}
		#endregion
		#region Methods
		//---------------------------------------------------------------------
		/// <summary>
		/// Writes a trace log entry.
		/// </summary>
		//---------------------------------------------------------------------
		public void Write(string format, params object[] args)
		{
			if(m_writer != null)
			{
				try
				{			
					// With no arguments the text is written literally, so "{0}" prints as is
					// instead of raising FormatException. A null args array fails inside this try
					// and surfaces as an FtpException.
					if(args.Length == 0)
						m_writer.Write(format);
					else
						m_writer.Write(format, args);

					// Flushing after every entry makes each line visible at once instead of
					// waiting in the writer's buffer.
					m_writer.Flush();
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception ex)
				{
					// Wrapping the error keeps tracing failures within the FTP exception family
					// that callers of the engine catch.
					throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
				}
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Writes a trace log entry.
		/// </summary>
		//---------------------------------------------------------------------
		public void WriteLine(string format, params object[] args)
		{
			if(m_writer != null)
			{
				try
				{			
					if(args.Length == 0)
						m_writer.WriteLine(format);
					else
						m_writer.WriteLine(format, args);

					m_writer.Flush();
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception ex)
				{
					throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
				}
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Writes a trace log entry.
		/// </summary>
		//---------------------------------------------------------------------
		[System.Diagnostics.Conditional("DEBUG")]
		public void DebugWriteLine(string format, params object[] args)
		{
			// Same behavior as WriteLine, but the calls exist only where DEBUG is defined at the
			// call site.
			if(m_writer != null)
			{
				try
				{			
					if(args.Length == 0)
						m_writer.WriteLine(format);
					else
						m_writer.WriteLine(format, args);

					m_writer.Flush();
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception ex)
				{
					throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
				}
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Writes a trace log entry.
		/// </summary>
		//---------------------------------------------------------------------
		public void WriteLine()
		{
			if(m_writer != null)
			{
				try
				{
					// Writes a bare line terminator and flushes it.
					m_writer.WriteLine();
					m_writer.Flush();
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception ex)
				{
					throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
				}
			}
		}
		#endregion
		#region Properties
		//---------------------------------------------------------------------
		/// <summary>
		/// Gets or sets the textwriter which we need to write to
		/// for Ftp traces.
		/// </summary>
		//---------------------------------------------------------------------
		public TextWriter Writer
		{
			get { return m_writer; }
			// The writer can be replaced or set to null at any time, and setting it to null
			// silences all later traces.
			set { m_writer = value; }
		}

		#endregion
		#region Variables
		private TextWriter m_writer;
		#endregion
	}
}
