using System;
using System.IO;
using System.Diagnostics;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// Logs all commands sent to and received from the server.
    /// </summary>
    internal class FtpTracing
    {
        // Declarations
        private TextWriter m_writer;

        /// <summary>
        /// Initializes a new instance of the FtpTracing object
        /// </summary>
        public FtpTracing(TextWriter writer)
        {
            // Null is allowed and turns every write into a no-op.
            m_writer = writer;
        }

        /// <summary>
        /// Write a string to the tracing TextWriter.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An array of objects to write using format.</param>
        public void Write(string format, params object[] args)
        {
            if (m_writer != null)
            {
                try
                {
                    // With no arguments, the text is written as-is and braces are not parsed as
                    // placeholders. For example, a reply containing "{0}" is written literally.
                    if (args.Length == 0)
                        m_writer.Write(format);
                    else
                        m_writer.Write(format, args);
                    // Flushed after every write, so the trace is up to date even if the session
                    // ends abruptly.
                    m_writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    // A disposed writer is skipped silently. Any other writer failure becomes an
                    // FtpException inside the operation being traced.
                    throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
                }
            }
        }

        /// <summary>
        /// Write a string followed by a line terminator to the tracing TextWriter.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An array of objects to write using format.</param>
        public void WriteLine(string format, params object[] args)
        {
            if (m_writer != null)
            {
                try
                {
                    if (args.Length == 0)
                        m_writer.WriteLine(format);
                    else
                        m_writer.WriteLine(format, args);
                    m_writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
                }
            }
        }

        /// <summary>
        /// Write a string followed by a line terminator to the tracing TextWriter.
        /// </summary>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An array of objects to write using format.</param>
        [Conditional("DEBUG")]
        public void DebugWriteLine(string format, params object[] args)
        {
            // Because of the Conditional attribute, calls are dropped from callers compiled
            // without DEBUG.
            if (m_writer != null)
            {
                try
                {
                    if (args.Length == 0)
                        m_writer.WriteLine(format);
                    else
                        m_writer.WriteLine(format, args);
                    m_writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
                }
            }
        }

        /// <summary>
        /// Write a line terminator to the tracing TextWriter.
        /// </summary>
        public void WriteLine()
        {
            if (m_writer != null)
            {
                try
                {
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    throw new FtpException("An error occurred while writing to the tracing TextWriter.", ex);
                }
            }
        }

        /// <summary>
        /// Gets/sets the TextWriter to use for communication tracking.
        /// </summary>
        public TextWriter Writer
        {
            get { return m_writer; }
            // Setting null switches tracing off.
            set { m_writer = value; }
        }
    }
}
