using System;
using System.IO;
using System.Text;
using eswrapper.LZFU;
using Xunit;

namespace WelmeVio.Tests.EswrapperTests
{
	public class LZFuTests
	{
		// The compressed RTF of "{\rtf1\ansi\ansicpg1252\pard hello world}\r\n" as a mailbox stores it.
		private static readonly byte[] Stored =
		{
			0x2d, 0x00, 0x00, 0x00, 0x2b, 0x00, 0x00, 0x00, 0x4c, 0x5a, 0x46, 0x75, 0xf1, 0xc5, 0xc7, 0xa7,
			0x03, 0x00, 0x0a, 0x00, 0x72, 0x63, 0x70, 0x67, 0x31, 0x32, 0x35, 0x42, 0x32, 0x0a, 0xf3, 0x20,
			0x68, 0x65, 0x6c, 0x09, 0x00, 0x20, 0x62, 0x77, 0x05, 0xb0, 0x6c, 0x64, 0x7d, 0x0a, 0x80, 0x0f, 0xa0
		};

		private const string HelloWorld = "{\\rtf1\\ansi\\ansicpg1252\\pard hello world}\r\n";

		[Fact]
		public void DecodesTheRtfAMailboxStores()
		{
			Assert.Equal(HelloWorld, Encoding.ASCII.GetString(LZFu.decode(Stored)));
		}

		[Fact]
		public void EncodesSoThatDecodingGivesTheRtfBack()
		{
			Assert.Equal(Stored, LZFu.encode(Encoding.ASCII.GetBytes(HelloWorld)));

			string rtf = "{\\rtf1\\ansi{\\fonttbl\\f0\\fswiss Arial;}\\f0\\fs20 " + new string('a', 40) + " aaaa abab \\par }";
			byte[] compressed = LZFu.encode(Encoding.ASCII.GetBytes(rtf));
			Assert.True(compressed.Length < rtf.Length);
			Assert.Equal(rtf, Encoding.ASCII.GetString(LZFu.decode(compressed)));
		}

		[Fact]
		public void CorruptedDataFailsTheCrcCheck()
		{
			byte[] corrupted = (byte[])Stored.Clone();
			corrupted[20] ^= 0x01;
			Assert.Throws<InvalidDataException>(() => LZFu.decode(corrupted));
		}
	}
}
