using System;
using System.IO;
using WelmeVio.Licensing;
using WelmeVio.PrineRex.ConsoleLock;
using Xunit;

namespace WelmeVio.Tests.PrineRex
{
	public class ConsoleUnlockTests
	{
		[Fact]
		public void UnlockKeyIsValidOnlyOnTheMachineItWasIssuedFor()
		{
			string errorDetails;
			Assert.True(ConsoleUnlockKey.Validate(ConsoleUnlockKey.Create(MachineIdentifier.ThisMachineIdentifier), out errorDetails));
			Assert.Equal("", errorDetails);

			Assert.False(ConsoleUnlockKey.Validate(ConsoleUnlockKey.Create("0123456789ABCDEF"), out errorDetails));
			Assert.Equal("This Unlock Key is issued for a different machine.", errorDetails);
		}

		[Fact]
		public void UnlockKeyOfAnotherFormatOrPastItsDateIsRefused()
		{
			string errorDetails;
			Assert.False(ConsoleUnlockKey.Validate(Key(2, DateTime.Now.Date.AddDays(1)), out errorDetails));
			Assert.Equal("Format version '2' is not supported.", errorDetails);

			Assert.False(ConsoleUnlockKey.Validate(Key(ConsoleUnlockKey.CurrentDataFormatVersion, DateTime.Now.Date.AddDays(-1)), out errorDetails));
			Assert.Equal("The Unlock Key expired. You need to be issued a new Unlock Key.", errorDetails);

			Assert.False(ConsoleUnlockKey.Validate(new byte[] { 1, 0 }, out errorDetails));
		}

		private static byte[] Key(int version, DateTime expires)
		{
			MemoryStream stream = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(version);
				writer.Write(expires.ToBinary());
				writer.Write(MachineIdentifier.ThisMachineIdentifier.ToString());
			}
			return stream.ToArray();
		}

		[Fact]
		public void UnlockRequestTextCarriesTheRequestToSupportAndBack()
		{
			ConsoleUnlockRequest request = new ConsoleUnlockRequest(1, ConsoleLockedCondition.ConsoleLockPasswordLost, "110", "admin@example.com", MachineIdentifier.ThisMachineIdentifier.ToString());

			string text = "Please unlock:\r\n" + request + "\r\nThanks";
			ConsoleUnlockRequest read = ConsoleUnlockRequest.FromString(text);

			Assert.Equal(ConsoleLockedCondition.ConsoleLockPasswordLost, read.ConsoleLockCondition);
			Assert.Equal("110", read.ProductVersion);
			Assert.Equal("admin@example.com", read.RecoveryEmail);
			Assert.True(read.MachineId.IsValidOnThisMachine());
			Assert.Throws<ArgumentException>(() => ConsoleUnlockRequest.FromString("no request here"));
		}
	}
}
