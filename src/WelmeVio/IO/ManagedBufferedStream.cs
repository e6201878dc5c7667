using System;
using System.IO;
using WelmeVio.Config;

namespace WelmeVio.IO
{
	/// <summary>
	/// Overwrites the close method of the <see cref="BufferedStream" />,
	/// by disabling all rewinded writes
	/// </summary>
	public class ManagedBufferedStream : DecoratedStream
	{
		private Stream _underlyingStream;

		/// <summary>
		/// Initializes a new ManagedBufferedStream object with the underlying
		/// stream
		/// </summary>
		/// <param name="underlyingStream"></param>
		public ManagedBufferedStream(Stream underlyingStream)
			: base(new BufferedStream(underlyingStream))
		{
			if (underlyingStream == null)
			{
				throw new ArgumentNullException("underlyingStream");
			}

			_underlyingStream = underlyingStream;
		}

		/// <summary>
		/// Desctroys the object and releases the underlying stream
		/// </summary>
		public override void Close()
		{
			// Only underlying streams that can ignore backward seeks get this treatment; others
			// close normally.
			var rewindable = _underlyingStream as ICanIgnoreBackwardSeek;
			
			try
			{
				if (rewindable != null && ConfigHelper.Default.GetPropertyAsBool("", "ManageBufferedStreamClosure", true))
				{
					// Set during the close so a flush of the buffer cannot seek the underlying
					// stream backward.
					rewindable.IgnoreBackwardSeek = true;
				}
				else
				{
					rewindable = null;
				}

				base.Close();
			}
			finally
			{
				// Cleared again even if the close throws.
				if (rewindable != null)
				{
					rewindable.IgnoreBackwardSeek = false;
				}
			}
		}
	}
}
