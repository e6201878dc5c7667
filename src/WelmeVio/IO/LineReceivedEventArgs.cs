namespace WelmeVio.IO
{
	using System;

	/// <summary>
	/// LineReceivedEventArgs is used in conjunction with AsynchronousLineReader and
	/// provides a convenient mechanism for returning a line of text from a Stream.
	/// </summary>
	[Serializable]
	public class LineReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// A public readonly contains the line that was read.
		/// </summary>
		public readonly string Line;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="line">The line that was read.</param>
		public LineReceivedEventArgs(string line)
		{
			// The line is stored as given, null included, and the field is read-only, so every
			// listener sees the same value.
			Line = line;
		}
	}
}
