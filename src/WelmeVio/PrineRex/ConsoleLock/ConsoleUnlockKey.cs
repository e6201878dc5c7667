/*
 * Builds and checks a binary unlock key that holds a format version, an expiry date and a machine
 * identifier string, written and read back in that order. Create stamps the key to expire a fixed
 * number of days after today. Validate rejects a key whose version differs, whose date has passed
 * or whose machine does not match, and it reports why through errorDetails instead of throwing.
 */
using WelmeVio.Globalization;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using System;
using System.IO;

namespace WelmeVio.PrineRex.ConsoleLock
{
	public static class ConsoleUnlockKey
	{
		public static readonly int CurrentDataFormatVersion = 1;

		public static readonly int ExpireInDays = 5;

		public static byte[] Create(MachineIdentifier machineId)
		{
			return Create(machineId.ToString());
		}

		public static byte[] Create(string machineId)
		{
			int currentDataFormatVersion = CurrentDataFormatVersion;
			// The key runs from local midnight today plus ExpireInDays. A key made on day D passes
			// Validate through day D+5, because it only fails once today is later than the stored
			// date.
			DateTime date = DateTime.Now.Date;
			date += TimeSpan.FromDays(ExpireInDays);
			MemoryStream memoryStream = new MemoryStream();
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				binaryWriter.Write(currentDataFormatVersion);
				binaryWriter.Write(date.ToBinary());
				// BinaryWriter length-prefixes the string, which is the form ReadString in
				// Validate expects.
				binaryWriter.Write(machineId);
			}
			return memoryStream.ToArray();
		}

		public static bool Validate(byte[] unlockKey, out string errorDetails)
		{
			errorDetails = "";
			try
			{
				using (MemoryStream input = new MemoryStream(unlockKey))
				{
					using (BinaryReader binaryReader = new BinaryReader(input))
					{
						int num = binaryReader.ReadInt32();
						if (CurrentDataFormatVersion != num)
						{
							throw new Exception($"Format version '{num}' is not supported.");
						}
						long dateData = binaryReader.ReadInt64();
						DateTime dateTime = DateTime.FromBinary(dateData);
						if (AbsoluteDateTimeComparer.Instance.Compare(DateTime.Now.Date, dateTime) > 0)
						{
							throw new Exception("The Unlock Key expired. You need to be issued a new Unlock Key.");
						}
						string machineIdString = binaryReader.ReadString();
						MachineIdentifier machineIdentifier = new MachineIdentifier(machineIdString);
						if (!machineIdentifier.IsValidOnThisMachine())
						{
							throw new Exception("This Unlock Key is issued for a different machine.");
						}
					}
				}
				return true;
			}
			catch (Exception exception)
			{
				// Every failure ends here, including truncated or unreadable bytes, so the caller
				// gets false plus the message and never an exception.
				EventLog.LogError(ErrorLevel.Error, "ConsoleUnlockKey", "", "Validate", exception);
				errorDetails = exception.Message;
				return false;
			}
		}
	}
}
