using System;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed
{



	/// <summary>
	/// The zlib stream state the deflate compressors hand to XZLib: the input and output
	/// windows and the running totals.
	/// </summary>
	internal class z_stream_s
	{
		public byte[] next_in;
		public uint next_in_index;
		public uint avail_in;
		public ulong total_in;

		public byte[] next_out;
		public uint next_out_index;
		public uint avail_out;
		public ulong total_out;

		internal Deflater deflater;
		internal Inflater inflater;
	}

	/// <summary>
	/// The zlib calls of the managed deflate engine, done by SharpZipLib's deflater and inflater.
	/// Deflate64 (method 9) is not supported by that engine and is refused at init.
	/// </summary>
	internal static class XZLib
	{
		private const int Z_DEFLATED = 8;

		public static ReturnCode DeflateInit2(z_stream_s strm, int level, int method, int windowBits, int memLevel, CompressionStrategy strategy)
		{
			if (strm == null || method != Z_DEFLATED)
				return ReturnCode.Z_STREAM_ERROR;

			if (level < 0 || level > 9)
				level = Deflater.DEFAULT_COMPRESSION;

			strm.deflater = new Deflater(level, windowBits < 0);
			switch (strategy)
			{
				case CompressionStrategy.Z_FILTERED:
					strm.deflater.SetStrategy(DeflateStrategy.Filtered);
					break;
				case CompressionStrategy.Z_HUFFMAN_ONLY:
					strm.deflater.SetStrategy(DeflateStrategy.HuffmanOnly);
					break;
			}

			return ReturnCode.Z_OK;
		}

		public static ReturnCode Deflate(z_stream_s strm, FlushValue flush)
		{
			Deflater deflater = strm.deflater;
			if (deflater == null)
				return ReturnCode.Z_STREAM_ERROR;

			if (strm.avail_in > 0 && deflater.IsNeedingInput)
				deflater.SetInput(strm.next_in, (int)strm.next_in_index, (int)strm.avail_in);

			if (flush == FlushValue.Z_FINISH)
				deflater.Finish();
			else if (flush != FlushValue.Z_NO_FLUSH)
				deflater.Flush();

			long before = deflater.TotalOut;
			while (strm.avail_out > 0)
			{
				int written = deflater.Deflate(strm.next_out, (int)strm.next_out_index, (int)strm.avail_out);
				if (written == 0)
					break;

				strm.next_out_index += (uint)written;
				strm.avail_out -= (uint)written;
				strm.total_out += (ulong)written;
			}

			UpdateInput(strm, deflater.IsNeedingInput);

			if (deflater.IsFinished)
				return ReturnCode.Z_STREAM_END;

			if (deflater.TotalOut == before && strm.avail_out == 0)
				return ReturnCode.Z_BUF_ERROR;

			return ReturnCode.Z_OK;
		}

		public static ReturnCode InflateInit2(ref z_stream_s strm, int method, int windowBits)
		{
			if (strm == null || method != Z_DEFLATED)
				return ReturnCode.Z_STREAM_ERROR;

			strm.inflater = new Inflater(windowBits < 0);
			return ReturnCode.Z_OK;
		}

		public static ReturnCode Inflate(ref z_stream_s strm, FlushValue flush)
		{
			Inflater inflater = strm.inflater;
			if (inflater == null)
				return ReturnCode.Z_STREAM_ERROR;

			try
			{
				if (strm.avail_in > 0 && inflater.IsNeedingInput && !inflater.IsFinished)
					inflater.SetInput(strm.next_in, (int)strm.next_in_index, (int)strm.avail_in);

				bool progress = false;
				while (strm.avail_out > 0 && !inflater.IsFinished)
				{
					int read = inflater.Inflate(strm.next_out, (int)strm.next_out_index, (int)strm.avail_out);
					if (read == 0)
					{
						if (inflater.IsNeedingDictionary)
							return ReturnCode.Z_NEED_DICT;

						break;
					}

					progress = true;
					strm.next_out_index += (uint)read;
					strm.avail_out -= (uint)read;
					strm.total_out += (ulong)read;
				}

				if (inflater.IsFinished)
				{
					// The bytes after the end of the deflate data stay in avail_in.
					ConsumeTo(strm, (uint)inflater.RemainingInput);
					return ReturnCode.Z_STREAM_END;
				}

				UpdateInput(strm, inflater.IsNeedingInput);

				if (!progress && (strm.avail_out == 0 || inflater.IsNeedingInput))
					return ReturnCode.Z_BUF_ERROR;

				return ReturnCode.Z_OK;
			}
			catch (SharpZipBaseException)
			{
				return ReturnCode.Z_DATA_ERROR;
			}
		}

		/// <summary>
		/// Once the engine needs input, all of the caller's input has been taken.
		/// </summary>
		private static void UpdateInput(z_stream_s strm, bool needingInput)
		{
			if (needingInput)
				ConsumeTo(strm, 0);
		}

		private static void ConsumeTo(z_stream_s strm, uint remaining)
		{
			if (remaining > strm.avail_in)
				remaining = strm.avail_in;

			uint consumed = strm.avail_in - remaining;
			strm.next_in_index += consumed;
			strm.total_in += consumed;
			strm.avail_in = remaining;
		}
	}
}
