/*
 * Turns a console unlock request into pasteable text and parses it back. ToString serializes the
 * opted-in fields to JSON and inverts each UTF-8 byte. It then hex-encodes the bytes, breaks them
 * into 60-character lines and wraps them between dashed ">>>" and "<<<" markers. FromString
 * reverses each step in the opposite order, so the two methods must keep the same markers and byte
 * transform.
 */
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Text;
using Newtonsoft.Json;
using System;
using System.Text;

namespace WelmeVio.PrineRex.ConsoleLock
{
	/// <summary>
	/// Only the fields marked JsonProperty are serialized, so the computed properties below never
	/// appear in the JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ConsoleUnlockRequest
	{
		private const int CurrentVersion = 1;

		private const char Separator = '-';

		[JsonProperty]
		private int _version;

		[JsonProperty]
		private ConsoleLockedCondition _consoleLockCondition;

		[JsonProperty]
		private string _productVersion;

		[JsonProperty]
		private string _recoveryEmail;

		[JsonProperty]
		private string _machineId;

		public ConsoleLockedCondition ConsoleLockCondition => _consoleLockCondition;

		public string ProductVersion => _productVersion;

		public string RecoveryEmail => _recoveryEmail;

		/// <summary>
		/// This returns null for a blank stored id instead of building a MachineIdentifier from
		/// empty text.
		/// </summary>
		public MachineIdentifier MachineId
		{
			get
			{
				if (StringHelper.IsNullOrWhiteSpace(_machineId))
				{
					return null;
				}
				return new MachineIdentifier(_machineId);
			}
		}

		public string MachineIdString => _machineId ?? string.Empty;

		/// <summary>
		/// This constructor stamps the request with version 1 and this machine's identifier.
		/// </summary>
		public ConsoleUnlockRequest(ConsoleLockedCondition consoleLockCondition, string recoveryEmail)
			: this(1, consoleLockCondition, "", recoveryEmail, MachineIdentifier.ThisMachineIdentifier.ToString())
		{
			// The version loses its dots and is upper-cased; for example, "5.2.1" becomes "521".
			_productVersion = BasicPreferences.GetInstance().VersionNumber.Replace(".", string.Empty).ToUpper();
		}

		[JsonConstructor]
		public ConsoleUnlockRequest(int version, ConsoleLockedCondition consoleLockCondition, string productVersion, string recoveryEmail, string machineId)
		{
			_version = version;
			_consoleLockCondition = consoleLockCondition;
			_productVersion = productVersion;
			_recoveryEmail = recoveryEmail;
			_machineId = machineId;
		}

		public override string ToString()
		{
			string text = JsonConvert.SerializeObject(this);
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			for (int i = 0; i < bytes.Length; i++)
			{
				// Each byte b becomes 255 - b. Applying the same step again restores b, which is
				// what FromString relies on.
				bytes[i] = (byte)(255 - bytes[i]);
			}
			string text2 = WelmeVio.Text.Encoding.HexEncoding.ToString(bytes);
			// The hex text is split into lines of 60 characters and joined with CRLF.
			text2 = string.Join("\r\n", StringHelper.Substrings(text2, 60));
			char separator = '-';
			string a = new string(separator, 60);
			string str = ">>>";
			string str2 = "<<<";
			text2 = $"{a}{str}\r\n{text2}\r\n{str2}{a}";
			return text2;
		}

		/// <summary>
		/// Null input throws ArgumentNullException, and blank input throws ArgumentException before
		/// any parsing.
		/// </summary>
		public static ConsoleUnlockRequest FromString(string unlockRequest)
		{
			if (unlockRequest == null)
			{
				throw new ArgumentNullException("unlockRequest");
			}
			if (StringHelper.IsNullOrWhiteSpace(unlockRequest))
			{
				throw new ArgumentException("unlockRequest");
			}
			string text = ">>>";
			string text2 = "<<<";
			int num = unlockRequest.LastIndexOf(text);
			int num2 = unlockRequest.IndexOf(text2);
			// This counts the characters strictly between the last ">>>" and the first "<<<". For
			// example, ">>><<<" gives 0 and is rejected because it is under 4.
			int length = num2 - num - text.Length;
			if (length < 4)
			{
				throw new ArgumentException("Malformed value", "unlockRequest");
			}
			unlockRequest = unlockRequest.Substring(num + text.Length, length);
			// Line breaks, spaces and tabs are removed, since ToString inserts line breaks and
			// pasted text may gain whitespace.
			unlockRequest = unlockRequest.Replace("\r", "").Replace("\n", "").Replace(" ", "")
				.Replace("\t", "");
			int numberOfIgnoredChars = 0;
			byte[] bytes = WelmeVio.Text.Encoding.HexEncoding.GetBytes(unlockRequest, ref numberOfIgnoredChars);
			// Characters that are not hex are skipped and only logged, so parsing still goes on.
			if (numberOfIgnoredChars > 0)
			{
				LoggingHelper.LogDebug(null, $"{numberOfIgnoredChars} characters were discarded while converting hexadecimal string into byte array.");
			}
			for (int i = 0; i < bytes.Length; i++)
			{
				// This undoes the 255 - b inversion from ToString.
				bytes[i] = (byte)(255 - bytes[i]);
			}
			unlockRequest = Encoding.UTF8.GetString(bytes);
			ConsoleUnlockRequest result = JsonConvert.DeserializeObject<ConsoleUnlockRequest>(unlockRequest);
			return result;
		}
	}
}
