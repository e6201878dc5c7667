/*
 * Holds a 32-byte hash as eight 32-bit words and converts it to and from byte arrays, hex strings
 * and binary streams, with value equality and hashing. Byte arrays and binary streams keep the
 * words in order part0 to part7. Hex strings pass each word through ChunkUtils.SwapEndianness.
 * Hasher makes a ChunkHash by computing a keyed HMAC-SHA256 over a whole stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WelmeVio.Encryption;
using WelmeVio.Text;

namespace WelmeVio.Chunking
{
	public struct ChunkHash : IEquatable<ChunkHash>
	{
		public const int Length = 32; // Hash size, in bytes
		private readonly uint _part0;
		private readonly uint _part1;
		private readonly uint _part2;
		private readonly uint _part3;
		private readonly uint _part4;
		private readonly uint _part5;
		private readonly uint _part6;
		private readonly uint _part7;

		public static ChunkHash Default { get; } = new ChunkHash(0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u);

		public unsafe ChunkHash(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException(nameof(bytes));
			}
			if (bytes.Length != Length)
			{
				throw new ArgumentException($"Hash should be {Length} bytes");
			}

			// Word i is read from bytes 4i to 4i+3 in the machine's native byte order. GetBytes
			// writes the words back the same way, so a byte array round-trips unchanged.
			fixed (byte* ptr = bytes)
			{
				_part0 = *(uint*) ptr;
				_part1 = *(uint*) (ptr + 1*4);
				_part2 = *(uint*) (ptr + 2*4);
				_part3 = *(uint*) (ptr + 3*4);
				_part4 = *(uint*) (ptr + 4*4);
				_part5 = *(uint*) (ptr + 5*4);
				_part6 = *(uint*) (ptr + 6*4);
				_part7 = *(uint*) (ptr + 7*4);
			}
		}

		public ChunkHash(uint part0, uint part1, uint part2, uint part3,
			uint part4, uint part5, uint part6, uint part7)
		{
			_part0 = part0;
			_part1 = part1;
			_part2 = part2;
			_part3 = part3;
			_part4 = part4;
			_part5 = part5;
			_part6 = part6;
			_part7 = part7;
		}

		/// <summary>
		/// Each piece from Substrings(8) is parsed as hexadecimal and swapped. This mirrors
		/// ToHashString, which writes each swapped word as eight hex digits.
		/// </summary>
		public ChunkHash(string hashString)
		{
			using (var uints = hashString.Substrings(8).Select(s =>
					ChunkUtils.SwapEndianness(uint.Parse(s, NumberStyles.AllowHexSpecifier))).GetEnumerator())
			{
				uints.MoveNext();
				_part0 = uints.Current;
				uints.MoveNext();
				_part1 = uints.Current;
				uints.MoveNext();
				_part2 = uints.Current;
				uints.MoveNext();
				_part3 = uints.Current;
				uints.MoveNext();
				_part4 = uints.Current;
				uints.MoveNext();
				_part5 = uints.Current;
				uints.MoveNext();
				_part6 = uints.Current;
				uints.MoveNext();
				_part7 = uints.Current;
			}
		}

		public uint GetPart(int index)
		{
			switch (index)
			{
				case 0:
					return _part0;
				case 1:
					return _part1;
				case 2:
					return _part2;
				case 3:
					return _part3;
				case 4:
					return _part4;
				case 5:
					return _part5;
				case 6:
					return _part6;
				case 7:
					return _part7;
				default:
					throw new ArgumentOutOfRangeException(nameof(index));
			}
		}

		public uint GetPartSwap(int index)
		{
			return ChunkUtils.SwapEndianness(GetPart(index));
		}

		public byte[] Bytes => GetBytes(Length);

		/// <summary>
		/// Only words 0 to 3 are written, because GetBytes loops length/4 times: 16/4 gives 4
		/// words, while Bytes gets 32/4, which is 8.
		/// </summary>
		public byte[] GetFirstHalf()
		{
			return GetBytes(Length/2);
		}

		private unsafe byte[] GetBytes(int length)
		{
			var bytes = new byte[length];

			fixed (byte* ptr = bytes)
			{
				for (var i = 0; i < length/4; ++i)
				{
					*(int*) (ptr + i*4) = (int) GetPart(i);
				}
			}

			return bytes;
		}

		/// <summary>
		/// The read order part0 to part7 matches the order WriteToBinary writes in, so a written
		/// hash reads back equal.
		/// </summary>
		public static ChunkHash ReadFromBinary(BinaryReader br)
		{
			return new ChunkHash(
				br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32(),
				br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32());
		}

		public void WriteToBinary(BinaryWriter bw)
		{
			for (var i = 0; i < 8; ++i)
			{
				bw.Write(GetPart(i));
			}
		}

		public override int GetHashCode()
		{
			// Zero is kept for Default-like values; a non-default result that wraps to 0 becomes
			// -1 below.
			if (this.IsDefault())
			{
				return 0;
			}

			var result = 17u;
			for (var i = 0; i < 8; ++i)
			{
				// The unchecked uint arithmetic wraps silently. For example, part0 = 1 gives 17*23
				// + 1 = 392 after the first step.
				result = result*23u + GetPart(i);
			}
			var ret = (int) result;
			if (ret == 0)
			{
				ret = -1;
			}

			return ret;
		}

		public bool Equals(ChunkHash other)
		{
			for (var i = 0; i < 8; ++i)
			{
				if (GetPart(i) != other.GetPart(i))
				{
					return false;
				}
			}

			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is ChunkHash && Equals((ChunkHash) obj);
		}

		public static bool operator ==(ChunkHash l, ChunkHash r)
		{
			return l.Equals(r);
		}

		public static bool operator !=(ChunkHash l, ChunkHash r)
		{
			return !(l == r);
		}

		/// <summary>
		/// Two nulls compare equal, and a null never equals a value. Two values fall through to the
		/// element-wise Equals.
		/// </summary>
		public static bool operator ==(ChunkHash? l, ChunkHash? r)
		{
			if (!l.HasValue)
			{
				return !r.HasValue;
			}

			if (!r.HasValue)
			{
				return false;
			}

			return l.Value == r.Value;
		}

		public static bool operator !=(ChunkHash? l, ChunkHash? r)
		{
			return !(l == r);
		}

		public string ToHashString()
		{
			var sb = new StringBuilder();
			for (var i = 0; i < 8; ++i)
			{
				sb.Append($"{GetPartSwap(i):x8}");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns the first eight hex digits of ToHashString.
		/// </summary>
		public string ToSmallString()
		{
			return GetPartSwap(0).ToString("x8");
		}

		public override string ToString()
		{
			return this.IsDefault() ? "{D}" : ToHashString();
		}
	}

	internal class Hasher
	{
		private readonly Key key;

		public Hasher(Key key)
		{
			this.key = key;
		}

		public ChunkHash ComputeHash(Stream stream)
		{
			// The stream is rewound, so the whole stream is hashed whatever its prior position;
			// this needs a seekable stream.
			stream.Position = 0;
			using (var h = new System.Security.Cryptography.HMACSHA256(key.Bytes))
			{
				// HMAC-SHA256 always yields 32 bytes, which matches Length, so the byte
				// constructor's size check passes.
				return new ChunkHash(h.ComputeHash(stream));
			}
		}
	}
}
