using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Tasks;

using WelmeVio.MSPProxy;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;

using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Software;
using WelmeVio.Text;


namespace WelmeVio.RecoverAssist
{
	/// <summary>
	/// Static helper that builds the licence token for the RecoverAssist media tool, starts the
	/// tool hidden and waits for it under a time limit.
	/// </summary>
	public class RecoverAssistHelper
	{
		/// <summary>
		/// RA Helper API.
		/// Limit the time for process to wait - 60 min
		/// </summary>
		private const int TIMEOUT_IN_MINUTES = 60;	// 1 hour
		/// <summary>
		/// Used instead of the one-hour limit when the OS reports itself as a small-business
		/// server.
		/// </summary>
		private const int TIMEOUT_IN_MINUTES_EXTENDED = 90;

		/// <summary>
		/// The format takes one argument, the limit in minutes that was actually applied (60 or
		/// 90).
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		public static string lsHiddenOperationTimeout = "RecoverAssist module took longer than {0} minutes to respond";

		/// <summary>
		/// Only the file name; LoadLicenseKey puts the assembly title or the default namespace in
		/// front of it to form the resource id.
		/// </summary>
		private static string LicenseKeyResource = "pub.xml";
		private static string _RALicense = "";

		/// <summary>
		/// Set by GetRABuilder and read when the licensee text is built. Because it is static, the
		/// last caller's value applies to every later token.
		/// </summary>
		private static IMSPInfo iMspInfo = null;

		static RecoverAssistHelper()
		{
			// Loads the localized settings before any static member is used, so
			// lsHiddenOperationTimeout holds its localized text.
			LocalizedSettings.Load(typeof(RecoverAssistHelper));			
		}

		/// <summary>
		/// Each read loads the key again and encrypts a new timestamp. Two reads never return the
		/// same token, so read it once per build.
		/// </summary>
		public static string RALicense
		{
			get
			{
				LoadLicense();
				return _RALicense;
			}
		}
		
		/// Returns initialized RABuilder object
		/// Throws:
		///		if the RA component isn't found in the app directory.
		///		If the power shell objects aren't found on the sytem.
		/// <param name="mspInfo">Mws licensing info</param>
		public static RABuilder GetRABuilder(IMSPInfo mspInfo)
		{
			// This must be set before RALicense is read on the next line, because the
			// managed-service client name is part of the token.
			iMspInfo = mspInfo;
			return new RABuilder(RALicense, Software.Software.Instance.IsKamino ? RAVersion.BA_ER : RAVersion.BA_CLASSIC);
		}

		public static ExitCodes StartHiddenAndWait(RABuilder builder, RAOptions options)
		{
			// A nonzero code means the tool did not start, and the method returns it without
			// waiting.
			int rc = builder.StartHidden(options);
			if (rc == 0)
			{
				int timeoutInMinutes = DetermineTimeoutInMinutes();
				// On timeout the wait task is abandoned and keeps running, and the caller gets an
				// exception instead of an exit code.
				if (!ExecuteWithTimeLimit(TimeSpan.FromMinutes(timeoutInMinutes), () => builder.Wait()))
				{
					throw new RATimeoutException(string.Format(lsHiddenOperationTimeout, timeoutInMinutes));
				}
			}

			// The code is cast unchecked, so a value the enum does not name passes through as a
			// bare number.
			return (ExitCodes) rc;
		}

		/// <summary>
		/// Execute the passed code within a timeout
		/// </summary>
		/// <param name="timeSpan"></param>
		/// <param name="codeBlock"></param>
		public static bool ExecuteWithTimeLimit(TimeSpan timeSpan, Action codeBlock)
		{
			try
			{
				Task task = Task.Factory.StartNew(() => codeBlock());
				// Returns when the task finishes or the time runs out. An exception from codeBlock
				// is raised here wrapped in an AggregateException.
				task.Wait(timeSpan);
				// A task that ended by throwing does not get here, because Wait has already
				// thrown. False means only that the time ran out.
				return task.IsCompleted;
			}
			catch (AggregateException ae)
			{
				// Only the first inner exception is rethrown, so callers see the exception type
				// that codeBlock threw and any others are dropped.
				throw ae.InnerExceptions[0];
			}
		}

		// Load encrypted RA key from an XML file located in RecoverAssist.dll resources
		private static string LoadLicenseKey()
		{
			Assembly asm = Assembly.GetAssembly(typeof(RecoverAssistHelper));
			// This default is used when the assembly has no title or its title is blank.
			string resourceId = "WelmeVio.RecoverAssist." + LicenseKeyResource;

			if (Attribute.IsDefined(asm, typeof(AssemblyTitleAttribute)))
			{
				AssemblyTitleAttribute attr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
				if (!string.IsNullOrWhiteSpace(attr.Title))
				{
					resourceId = attr.Title + "." + LicenseKeyResource;
				}
			}

			// If no resource matches, this returns null and the StreamReader constructor throws
			// ArgumentNullException.
			Stream myStream = asm.GetManifestResourceStream(resourceId);
			StreamReader myReader = new StreamReader(myStream);

			return myReader.ReadToEnd();
		}

		// Send exception information to the alternate event log
		private static void ProcessExceptionAndShowError(Exception e)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Unable to determine license status");
			sb.AppendLine(e.Message);
			sb.AppendLine(e.StackTrace);
			if (e.InnerException != null)
			{
				sb.AppendLine(e.InnerException.Message);
				sb.AppendLine(e.InnerException.StackTrace);
			}
			EventLog.AlternateLog("RA Licensing", sb.ToString());
		}

		/// <summary>
		/// Trial, no primary product and any error from ProductManager all count as unlicensed.
		/// Errors go to the alternate log and are not thrown.
		/// </summary>
		private static bool IsLicensed()
		{
			bool result = false;

			try
			{
				ProductManager pManager = ProductManager.GetInstance();
				if ((pManager.PrimaryProduct != null) && (!pManager.PrimaryProduct.IsInTrial))
				{
					result = true;
				}
			}
			catch (Exception e)
			{
				ProcessExceptionAndShowError(e);
			}

			return result;
		}

		// VSADMTWO-2957: Restore license to identify the correct client in case of MSP
		private static string GetLicenseeInforation()
		{
			string subscription = ProductManager.GetInstance().UniqueKey;
			// For a managed-service client the client name goes in brackets after the labelled
			// subscription. Otherwise only the bare key is used.
			if (iMspInfo != null && iMspInfo.IsMSP)
			{
				return string.Format("{0} {1} ({2})", CommonStrings.lsSubscriptionId, subscription, iMspInfo.Client);
			}

			return subscription;
		}

		private static string GetLicenseString()
		{
			// Fixed separators keep the timestamp the same on every culture. It is always 19
			// characters, so any licensee text starts at character 19 with no separator.
			DateTimeFormatInfo formatInfo = new DateTimeFormatInfo();
			formatInfo.DateSeparator = ".";
			formatInfo.TimeSeparator = ":";
			string licenseStr = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", formatInfo);

			// An unlicensed or trial install sends only the timestamp.
			if (IsLicensed())
			{
				licenseStr += GetLicenseeInforation();
			}

			return licenseStr;
		}

		private static void LoadLicense()
		{
			string pkeyXml = LoadLicenseKey();
			// FromXmlString replaces this key with the one in the resource, so the ciphertext
			// length follows the resource key. A 1024-bit key gives 128 bytes.
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
			rsa.PersistKeyInCsp = false;

			rsa.FromXmlString(pkeyXml);

			string licenseStr = GetLicenseString();

			byte[] text = Encoding.UTF8.GetBytes(licenseStr);
			// PKCS#1 v1.5 padding (false), so with a 1024-bit key the UTF-8 text can be at most
			// 117 bytes or Encrypt throws.
			byte[] etext = rsa.Encrypt(text, false);

			// We need to remove the starting byte, since RSACryptoServiceProvider.Encrypt always puts
			// in front the padding value 02 (see http://msdn.microsoft.com/en-us/library/system.security.cryptography.rsaoaepkeyexchangeformatter.aspx)
			// We will need to add the padding value to the begining of the string in the decryption step (in RA).
			byte[] etextNew = new byte[etext.Length - 1];
			// With a 128-byte ciphertext, 127 bytes are kept, and they encode to 172 Base64
			// characters.
			Array.Copy(etext, 1, etextNew, 0, etextNew.Length);

			_RALicense = Convert.ToBase64String(etextNew);
		}

		/// <summary>
		/// Get module activation time-out based on OS information
		/// </summary>
		/// <returns></returns>
		private static int DetermineTimeoutInMinutes()
		{
			// Small Business Server gets 90 minutes and every other OS gets 60.
			return WindowsInfo.Instance.IsSBS 
				? TIMEOUT_IN_MINUTES_EXTENDED 
				: TIMEOUT_IN_MINUTES;
		}

		
	}
}
