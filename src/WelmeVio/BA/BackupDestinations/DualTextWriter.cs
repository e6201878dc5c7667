/*
 * Fans every write out to two TextWriters, so a single writer handed to other code fills two
 * outputs at once. Here the FTP clients use it to add server traffic to both the communications
 * log and the operation log. Each override calls the primary first and then the secondary with the
 * same arguments, so both receive the same text in the same order. If the primary throws, the
 * secondary is skipped for that call. Read-only members such as Encoding, FormatProvider, the
 * NewLine getter and ToString report only the primary. The NewLine setter, Flush and Close act on
 * both.
 */
using System;
using System.IO;
using System.Text;

namespace WelmeVio.BA.BackupDestinations
{	
	/// <summary>
	/// Helper class for exalting one textwriter to write to two writers.
	/// </summary>
	[Serializable]
	public class DualTextWriter : TextWriter
	{
		/// <summary>
		/// The primary textwriter.
		/// </summary>
		protected TextWriter primary;
		/// <summary>
		/// The secondary textwriter.
		/// </summary>
		protected TextWriter secondary;

		/// <summary>
		/// Constructor that assigns the primary and seconday textwriter.
		/// </summary>
		/// <param name="primary">The primary textwriter.</param>
		/// <param name="secondary">The secondary textwriter.</param>
		public DualTextWriter(TextWriter primary, TextWriter secondary)
		{
			// Neither writer is checked. Both must be non-null, because every member dereferences
			// them directly.
			this.primary = primary;
			this.secondary = secondary;
		}

		#region Overridden Methods

		/// <summary>
		/// Overriden. Returns the encoding of the primary writer.
		/// </summary>
		public override Encoding Encoding
		{
			// Reports only the primary's encoding; the secondary may use another, and nothing here
			// converts between them.
			get { return primary.Encoding; }
		}

		/// <summary>
		/// Overriden. Closes both streams.
		/// </summary>
		public override void Close()
		{
			// The primary closes first. If that throws, the secondary stays open.
			primary.Close();
			secondary.Close();
		}

        /// <summary>
        /// Overriden. Closes both streams.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Closes both writers whatever the disposing flag is, so Dispose and Close leave the
            // same state.
            primary.Close();
            secondary.Close();
        }

		/// <summary>
		/// Overriden. Checks whether the objects are the same.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Null and any other type compare unequal.
			if (!(obj is DualTextWriter)) return false;

			DualTextWriter stream = (DualTextWriter) obj;
			// TextWriter defines no == operator, so this compares references, and order matters: a
			// pair (A,B) is not equal to (B,A).
			return (stream.primary == primary && stream.secondary == secondary);
		}

		/// <summary>
		/// Overriden. Flushes both streams.
		/// </summary>
		public override void Flush()
		{
			primary.Flush();
			secondary.Flush();
		}

		/// <summary>
		/// Overriden. Returns the format provider of the primary writer.
		/// </summary>
		public override System.IFormatProvider FormatProvider
		{
			get
			{
				return primary.FormatProvider;
			}
		}

		/// <summary>
		/// Overriden. Gets the hash code for this pair of objects.
		/// </summary>
		/// <returns>hash code for this pair of objects.</returns>
		public override int GetHashCode()
		{
			// Equal pairs give equal sums, as Equals requires. (A,B) and (B,A) share a hash while
			// comparing unequal, which is allowed. In the default unchecked context a large sum
			// wraps around instead of throwing.
			return primary.GetHashCode() + secondary.GetHashCode();
		}

		/// <summary>
		/// Overriden. Sets and returns the new line encoding.
		/// </summary>
		public override string NewLine
		{
			get
			{
				// After a set through this class both writers agree, but a writer changed directly
				// elsewhere can differ from what is reported here.
				return primary.NewLine;
			}
			set
			{
				// Set on both so that every WriteLine ends lines the same way in each output.
				primary.NewLine = value;
				secondary.NewLine = value;
			}
		}

		/// <summary>
		/// Overriden. Returns the ToString() of the primary object.
		/// </summary>
		/// <returns>Returns the ToString() of the primary object</returns>
		public override string ToString()
		{
			// When the primary is a StringWriter this returns its collected text; the secondary's
			// content never appears here.
			return primary.ToString();
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(bool value)
		{
			// Every Write and WriteLine override follows this pattern, primary then secondary, and
			// each writer formats the value itself.
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(char value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(char[] buffer)
		{
			primary.Write(buffer);
			secondary.Write(buffer);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(char[] buffer, int index, int count)
		{
			// Each writer validates index and count itself. An invalid range makes the primary
			// throw before the secondary is touched.
			primary.Write(buffer, index, count);
			secondary.Write(buffer, index, count);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(decimal value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(double value)
		{
			// Each writer applies its own FormatProvider, so the two outputs can show numbers in
			// different cultures.
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(float value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(int value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(long value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(System.Object value)
		{
			// For a null object TextWriter writes nothing, so neither output changes.
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(string format, System.Object arg0)
		{
			// The format string is parsed separately by each writer, and the arguments are
			// formatted twice. A bad format throws from the primary first.
			primary.Write(format, arg0);
			secondary.Write(format, arg0);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(string format, System.Object arg0, System.Object arg1)
		{
			primary.Write(format, arg0, arg1);
			secondary.Write(format, arg0, arg1);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(string format, System.Object arg0, System.Object arg1, System.Object arg2)
		{
			primary.Write(format, arg0, arg1, arg2);
			secondary.Write(format, arg0, arg1, arg2);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(string format, params object[] arg)
		{
			// Both writers receive the same array instance.
			primary.Write(format, arg);
			secondary.Write(format, arg);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(string value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(uint value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void Write(ulong value)
		{
			primary.Write(value);
			secondary.Write(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine()
		{
			// Each writer emits its own NewLine, and the two match only while NewLine is set
			// through this class.
			primary.WriteLine();
			secondary.WriteLine();
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(bool value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(char value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(char[] buffer)
		{
			primary.WriteLine(buffer);
			secondary.WriteLine(buffer);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(char[] buffer, int index, int count)
		{
			primary.WriteLine(buffer, index, count);
			secondary.WriteLine(buffer, index, count);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(decimal value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(double value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(float value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(int value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(long value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(object value)
		{
			// A null value produces only a line break in each writer.
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(string format, object arg0)
		{
			primary.WriteLine(format, arg0);
			secondary.WriteLine(format, arg0);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(string format, object arg0, object arg1)
		{
			primary.WriteLine(format, arg0, arg1);
			secondary.WriteLine(format, arg0, arg1);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			primary.WriteLine(format, arg0, arg1, arg2);
			secondary.WriteLine(format, arg0, arg1, arg2);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(string format, params object[] arg)
		{
			primary.WriteLine(format, arg);
			secondary.WriteLine(format, arg);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(string value)
		{
			// The FTP handlers here use Write, not WriteLine, so their entries carry no added line
			// break.
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(uint value)
		{
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		/// <summary>
		/// Overriden. Writes to both streams.
		/// </summary>
		public override void WriteLine(ulong value)
		{
			// TextWriter overloads that are not overridden here fall back to base implementations,
			// which route through overridden char and buffer overloads and so still reach both
			// writers.
			primary.WriteLine(value);
			secondary.WriteLine(value);
		}

		#endregion
	}
}
