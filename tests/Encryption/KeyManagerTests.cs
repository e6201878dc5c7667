using System.IO;
using WelmeVio.Encryption;
using Xunit;

namespace WelmeVio.Tests.Encryption
{
	public class KeyManagerTests
	{
		[Fact]
		public void StoredKeyOpensWithItsPasswordOnly()
		{
			Key key = KeyManager.GenerateNewKey();
			var stored = new MemoryStream();
			KeyManager.EncryptKey("correct horse", key).WriteToBinary(new BinaryWriter(stored));
			stored.Position = 0;
			EncryptedKeyInfo info = EncryptedKeyInfo.ReadFromBinary(new BinaryReader(stored));

			Assert.Equal(key, KeyManager.DecryptKey("correct horse", info).OrDefault());
			Assert.True(KeyManager.DecryptKey("Correct horse", info).IsEmpty);
		}
	}
}
