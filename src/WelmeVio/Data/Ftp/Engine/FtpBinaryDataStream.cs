/*
 * Passes data to the inner stream with no byte conversion, unlike the ASCII stream.
 */
using System.IO;

namespace WelmeVio.Data.Ftp.Engine
{
	internal class FtpBinaryDataStream : FtpDataStream
	{
		#region Constructors

		public FtpBinaryDataStream(Stream innerStream)
			: base(innerStream)
		{
		}

		#endregion
	}
}
