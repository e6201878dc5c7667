using System;
using System.IO;

using ICSharpCode.SharpZipLib.BZip2;

namespace WelmeVio.Data.Compression.CompressionEngine.Managed
{
	internal enum BZReturnValue
	{
		BZ_OK = 0,
		BZ_RUN_OK = 1,
		BZ_FLUSH_OK = 2,
		BZ_FINISH_OK = 3,
		BZ_STREAM_END = 4,
		BZ_SEQUENCE_ERROR = -1,
		BZ_PARAM_ERROR = -2,
		BZ_MEM_ERROR = -3,
		BZ_DATA_ERROR = -4,
		BZ_DATA_ERROR_MAGIC = -5,
		BZ_IO_ERROR = -6,
		BZ_UNEXPECTED_EOF = -7,
		BZ_OUTBUFF_FULL = -8,
		BZ_CONFIG_ERROR = -9
	}

	internal enum BZActions
	{
		BZ_RUN = 0,
		BZ_FLUSH = 1,
		BZ_FINISH = 2
	}

	/// <summary>
	/// The bzip2 stream state the BZip2 compressors hand to BZLib: the input and output windows
	/// and the running totals.
	/// </summary>
	internal class bz_stream
	{
		public byte[] next_in;
		public uint next_in_index;
		public uint avail_in;
		public ulong total_in;

		public byte[] next_out;
		public uint next_out_index;
		public uint avail_out;
		public ulong total_out;

		// Compression: the bzip2 writer and the output it produced that is not handed out yet.
		internal MemoryStream pending;
		internal BZip2OutputStream writer;
		internal int pendingOffset;
		internal bool finished;

		// Decompression: the input gathered so far and the size at the last decoding try.
		internal MemoryStream gathered;
		internal long triedAt;
		internal byte[] decoded;
	}

	/// <summary>
	/// The libbzip2 calls of the managed BZip2 engine, done by SharpZipLib's bzip2 streams.
	/// The decompressor gathers the compressed data and decodes it once it holds the whole
	/// bzip2 stream.
	/// </summary>
	internal static class BZLib
	{
		public static BZReturnValue BZ2_bzCompressInit(ref bz_stream strm, int blockSize100k, int verbosity, int workFactor, char small)
		{
			if (strm == null || blockSize100k < 1 || blockSize100k > 9)
				return BZReturnValue.BZ_PARAM_ERROR;

			strm.pending = new MemoryStream();
			strm.writer = new BZip2OutputStream(strm.pending, blockSize100k);
			strm.writer.IsStreamOwner = false;
			return BZReturnValue.BZ_OK;
		}

		public static BZReturnValue BZ2_bzCompress(ref bz_stream strm, BZActions action)
		{
			if (strm == null || strm.pending == null)
				return BZReturnValue.BZ_PARAM_ERROR;

			if (strm.avail_in > 0)
			{
				if (strm.finished)
					return BZReturnValue.BZ_SEQUENCE_ERROR;

				strm.writer.Write(strm.next_in, (int)strm.next_in_index, (int)strm.avail_in);
				strm.next_in_index += strm.avail_in;
				strm.total_in += strm.avail_in;
				strm.avail_in = 0;
			}

			if (action == BZActions.BZ_FINISH && !strm.finished)
			{
				strm.writer.Close();
				strm.finished = true;
			}

			bool drained = Drain(strm);

			switch (action)
			{
				case BZActions.BZ_FINISH:
					return drained ? BZReturnValue.BZ_STREAM_END : BZReturnValue.BZ_FINISH_OK;
				case BZActions.BZ_FLUSH:
					return drained ? BZReturnValue.BZ_RUN_OK : BZReturnValue.BZ_FLUSH_OK;
				default:
					return BZReturnValue.BZ_RUN_OK;
			}
		}

		public static BZReturnValue BZ2_bzCompressEnd(ref bz_stream strm)
		{
			if (strm == null)
				return BZReturnValue.BZ_PARAM_ERROR;

			if (strm.writer != null && !strm.finished)
				strm.writer.Dispose();

			strm.writer = null;
			strm.pending = null;
			return BZReturnValue.BZ_OK;
		}

		/// <summary>
		/// Hands out as much of the produced output as the caller has room for; true when nothing
		/// is left.
		/// </summary>
		private static bool Drain(bz_stream strm)
		{
			byte[] produced = strm.pending.GetBuffer();
			int available = (int)strm.pending.Length - strm.pendingOffset;
			int count = (int)Math.Min((uint)available, strm.avail_out);

			if (count > 0)
			{
				Buffer.BlockCopy(produced, strm.pendingOffset, strm.next_out, (int)strm.next_out_index, count);
				strm.pendingOffset += count;
				strm.next_out_index += (uint)count;
				strm.avail_out -= (uint)count;
				strm.total_out += (ulong)count;
			}

			if (strm.pendingOffset == strm.pending.Length)
			{
				strm.pending.SetLength(0);
				strm.pendingOffset = 0;
				return true;
			}

			return false;
		}

		public static BZReturnValue BZ2_bzDecompressInit(ref bz_stream strm, int verbosity, bool small, char smallSig)
		{
			if (strm == null)
				return BZReturnValue.BZ_PARAM_ERROR;

			strm.gathered = new MemoryStream();
			strm.triedAt = 0;
			strm.decoded = null;
			return BZReturnValue.BZ_OK;
		}

		public static BZReturnValue BZ2_bzDecompress(ref bz_stream strm)
		{
			if (strm == null || strm.gathered == null)
				return BZReturnValue.BZ_PARAM_ERROR;

			bool newInput = strm.avail_in > 0;

			if (strm.decoded == null)
			{
				if (newInput)
				{
					strm.gathered.Write(strm.next_in, (int)strm.next_in_index, (int)strm.avail_in);
					strm.next_in_index += strm.avail_in;
					strm.total_in += strm.avail_in;
					strm.avail_in = 0;
				}

				// Decoding starts over from the beginning each try, so it is tried when the input
				// stops coming or has doubled since the last try.
				long size = strm.gathered.Length;
				if (size > 0 && (!newInput || size >= 2 * strm.triedAt + 4096))
				{
					strm.triedAt = size;
					strm.decoded = TryDecode(strm.gathered);

					// With no more input coming, data that does not decode is damaged.
					if (strm.decoded == null && !newInput)
						return BZReturnValue.BZ_DATA_ERROR;
				}

				if (strm.decoded == null)
					return BZReturnValue.BZ_OK;

				strm.pendingOffset = 0;
			}

			int count = (int)Math.Min((uint)(strm.decoded.Length - strm.pendingOffset), strm.avail_out);
			if (count > 0)
			{
				Buffer.BlockCopy(strm.decoded, strm.pendingOffset, strm.next_out, (int)strm.next_out_index, count);
				strm.pendingOffset += count;
				strm.next_out_index += (uint)count;
				strm.avail_out -= (uint)count;
				strm.total_out += (ulong)count;
			}

			if (strm.pendingOffset < strm.decoded.Length)
				return BZReturnValue.BZ_OK;

			// What follows the end of the bzip2 stream is not part of it.
			strm.next_in_index += strm.avail_in;
			strm.total_in += strm.avail_in;
			strm.avail_in = 0;
			return BZReturnValue.BZ_STREAM_END;
		}

		public static BZReturnValue BZ2_bzDecompressEnd(ref bz_stream strm)
		{
			if (strm == null)
				return BZReturnValue.BZ_PARAM_ERROR;

			strm.gathered = null;
			strm.decoded = null;
			return BZReturnValue.BZ_OK;
		}

		/// <summary>
		/// Decodes the gathered data, or gives null while it does not hold a whole bzip2 stream.
		/// </summary>
		private static byte[] TryDecode(MemoryStream gathered)
		{
			try
			{
				using (MemoryStream source = new MemoryStream(gathered.GetBuffer(), 0, (int)gathered.Length, false))
				using (BZip2InputStream reader = new BZip2InputStream(source))
				using (MemoryStream output = new MemoryStream())
				{
					reader.IsStreamOwner = false;
					reader.CopyTo(output);
					return output.ToArray();
				}
			}
			catch (Exception e) when (e is EndOfStreamException || e is BZip2Exception || e is IOException || e is IndexOutOfRangeException)
			{
				return null;
			}
		}
	}
}
