using System;
using System.IO;
using WelmeVio.Logging;

namespace WelmeVio.IO
{
	/// <summary>
	/// Contains extention methods related to stream operation on .NET streams
	/// </summary>
	public static class StreamExtensions
	{
		/// <summary>
		/// Gets the maximum number of bytes which can be used to construct a byte array from a stream
		/// </summary>
		public const long MAX_BYTE_ARRAY_SIZE = 100L * 1024 * 1024;

		/// <summary>
		/// Gets an array of bytes of the stream data
		/// </summary>
		/// <param name="stream">A readable stream</param>
		/// <remarks>
		/// The stream if possible remains at its initial position after this operation
		/// </remarks>
		public static byte[] ToArray(this Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			if (stream is MemoryStream)
			{
				// MemoryStream.ToArray gives all its contents whatever the position.
				return ((MemoryStream)stream).ToArray();
			}
			else if (!stream.CanRead)
			{
				throw new InvalidOperationException(string.Format("Cannot read from stream ({0})", stream.GetType().Name));
			}

			// save current position
			long initialPosition = stream.Position;

			// we use 0 as the beginning - the stream could start at any position!
			var beginInternal = initialPosition;
			// Seekable streams are read from byte 0; others from where they stand now.
			if (stream.CanSeek)
			{
				stream.Seek(0, SeekOrigin.Begin);
				beginInternal = 0;
			}
			else
			{
				EventLog.LogDebug(string.Format("{0}.{1}", nameof(StreamExtensions), nameof(ToArray)),
					string.Format("The stream {0} cannot Seek.", stream.GetType().Name));
			}

			// Length may still throw on streams that do not support it.
			var bytesRemaining = stream.Length - beginInternal;
			if (bytesRemaining < 0)
				throw new InvalidOperationException(
					string.Format("Cannot read stream data beyond stream end. (Position: {0}, Length: {1})", beginInternal,
						bytesRemaining + beginInternal));

			// 100 MB cap, i.e. 104,857,600 bytes.
			if (bytesRemaining > MAX_BYTE_ARRAY_SIZE)
			{
				throw new InvalidOperationException(string.Format("Cannot convert a stream with {0} bytes to a byte array. The limit is {1} bytes.",
					bytesRemaining, MAX_BYTE_ARRAY_SIZE));
			}

			byte[] data = null;

			// leaveOpen true, so the caller keeps ownership of the stream.
			using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.Default, true))
			{
				int bytesToRead = Convert.ToInt32(bytesRemaining);
				// ReadBytes may give fewer bytes if the stream ends early.
				data = reader.ReadBytes(bytesToRead);
			}

			if (stream.CanSeek)
			{
				// reset position
				stream.Seek(initialPosition, SeekOrigin.Begin);
			}

			return data;
		}
	}
}
