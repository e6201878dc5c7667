using System;
using System.Runtime.Serialization;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// Keeps the trial code the licence server issued for this installation; without one there
	/// is no trial (nothing is granted).
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.SingleOnly)]
	public class TrialManager : SettingsBase
	{
		[NonSetting]
		private static TrialManager StaticInstance;

		[NonSetting]
		private static readonly object staticLock = new object();

		[Setting]
		private ActivationCode trialActivationCode;

		private TrialManager()
		{
			// A failed load leaves no trial code, so nothing is granted.
			try
			{
				LoadSettings();
			}
			catch (Exception exception)
			{
				EventLog.LogUnhandledException("Licensing", "101", exception);
			}
		}

		public TrialManager(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public static TrialManager GetInstance()
		{
			lock (staticLock)
			{
				if (StaticInstance == null)
				{
					StaticInstance = new TrialManager();
				}
				return StaticInstance;
			}
		}

		/// <summary>
		/// The issued trial code, or null when none was issued.
		/// </summary>
		public ILicenseCode TrialActivationCode
		{
			get { return trialActivationCode; }
		}
	}
}
