using System;
using System.IO;
using System.Text;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// The Unicode extra header ("NU", 0x554E): the item's name and comment in UTF-16, for names
	/// the OEM code page of the zip headers cannot hold. Its data is the name's and the
	/// comment's lengths in characters (two 16-bit values), then the name and the comment.
	/// </summary>
	internal class UnicodeExtraHeader : ExtraHeader
	{
		public const short UnicodeSignature = 0x554E;

		public UnicodeExtraHeader() : base(UnicodeSignature) { }

		public override ExtraHeader CreateInstance(ItemHeader header)
		{
			return this; // Everything it writes or reads is kept in the ItemHeader.
		}

		public override bool Read(ItemHeader header, byte[] data, int offset, int size, bool fromCentralHeader)
		{
			if (header == null)
				throw new ArgumentNullException("header");

			if (data == null)
				throw new ArgumentNullException("data");

			if (size < 4 || offset < 0 || offset + size > data.Length)
				throw new InvalidZipStructureException("The Unicode extra header's reported size is too small.");

			int nameLength = BitConverter.ToUInt16(data, offset);
			int commentLength = BitConverter.ToUInt16(data, offset + 2);

			if (4 + 2 * (nameLength + commentLength) > size)
				throw new InvalidZipStructureException("The Unicode extra header's reported size is too small.");

			if (nameLength > 0)
				header.FileName = Encoding.Unicode.GetString(data, offset + 4, 2 * nameLength);

			if (commentLength > 0)
				header.FileComment = Encoding.Unicode.GetString(data, offset + 4 + 2 * nameLength, 2 * commentLength);

			return true;
		}

		public override short Write(ItemHeader header, BinaryWriter writer, bool forCentralHeader)
		{
			if (header == null)
				throw new ArgumentNullException("header");

			if (writer == null)
				throw new ArgumentNullException("writer");

			string name = header.FileName ?? string.Empty;
			string comment = forCentralHeader ? (header.FileComment ?? string.Empty) : string.Empty;
			int size = 4 + 2 * (name.Length + comment.Length);

			writer.Write(UnicodeSignature);
			writer.Write((ushort)size);
			writer.Write((ushort)name.Length);
			writer.Write((ushort)comment.Length);
			writer.Write(Encoding.Unicode.GetBytes(name));
			writer.Write(Encoding.Unicode.GetBytes(comment));

			return (short)(size + 4);
		}
	}
}
