using System;
using System.Runtime.Serialization;
using WelmeVio.Logging;
using WelmeVio.MSPProxy;
using WelmeVio.Settings;

namespace WelmeVio.BA.Licensing
{
	/// <summary>
	/// Keeps this installation's MSP licensing state (kind, server URL, last and next check,
	/// client, site) as one saved MSPInfoType, and tells subscribers when it changes. Verifying
	/// a user needs the MSP licence server, which can't be reached from here: it is refused.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.General)]
	public class MSPManager : SettingsBase, IMSPManagerApi
	{
		[NonSetting]
		private static MSPManager StaticInstance;

		[NonSetting]
		private static readonly object staticLock = new object();

		[Setting]
		private MSPInfoType mspInfo = new MSPInfoType();

		[NonSetting]
		private UpdatedEventHandler updated;

		private MSPManager()
		{
			LoadSettings();
			if (mspInfo == null)
			{
				mspInfo = new MSPInfoType();
			}
		}

		public MSPManager(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public static MSPManager GetInstance()
		{
			lock (staticLock)
			{
				if (StaticInstance == null)
				{
					StaticInstance = new MSPManager();
				}
				return StaticInstance;
			}
		}

		[NonSetting]
		private WelmeVio.Licensing.ActivationProcess activationProcess;

		public WelmeVio.Licensing.ActivationProcess ActivationProcess
		{
			get { return activationProcess; }
			set { activationProcess = value; }
		}

		public void SubscribeToEvents(UpdatedEventHandler updatedEventHandler)
		{
			updated += updatedEventHandler;
		}

		public void UnsubscribeFromEvents(UpdatedEventHandler updatedEventHandler)
		{
			updated -= updatedEventHandler;
		}

		/// <summary>
		/// Saves the state and tells the subscribers.
		/// </summary>
		private void Changed()
		{
			SaveSettings();
			UpdatedEventHandler handler = updated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void SetLastCheckDate(DateTime lastCheck) { mspInfo.LastCheckDate = lastCheck; Changed(); }
		public DateTime GetLastCheckDate() { return mspInfo.LastCheckDate; }

		public void SetIsMSP(bool isMSP) { mspInfo.LicensingKind = isMSP ? LicensingKind.MSP : LicensingKind.Perpetual; Changed(); }
		public bool GetIsMSP() { return mspInfo.IsMSP; }

		public void SetURL(string url) { mspInfo.URL = url; Changed(); }
		public string GetURL() { return mspInfo.URL; }

		public string GetClient() { return mspInfo.Client; }
		public void SetClient(string client) { mspInfo.Client = client; Changed(); }

		public string GetVerifiedComputerName() { return mspInfo.VerifiedComputerName; }
		public void SetVerifiedComputerName(string verifiedComputerName) { mspInfo.VerifiedComputerName = verifiedComputerName; Changed(); }

		public string GetSite() { return mspInfo.Site; }
		public void SetSite(string site) { mspInfo.Site = site; Changed(); }

		public void SetLastCheckSuccessful(bool successful) { mspInfo.LastCheckSuccessful = successful; Changed(); }
		public bool GetLastCheckSuccessful() { return mspInfo.LastCheckSuccessful; }

		public void SetLastCheckLicensingErrorNumber(int errorNumber) { mspInfo.LastCheckLicensingErrorNumber = errorNumber; Changed(); }
		public int GetLastCheckLicensingErrorNumber() { return mspInfo.LastCheckLicensingErrorNumber; }

		public void SetMSPInstallID(string mspInstallID) { mspInfo.MSPInstallID = mspInstallID; Changed(); }
		public string GetMSPInstallID() { return mspInfo.MSPInstallID; }

		public void SetNextCheckDate(DateTime nextCheckDate) { mspInfo.NextCheckDate = nextCheckDate; Changed(); }
		public DateTime GetNextCheckDate() { return mspInfo.NextCheckDate; }

		public MSPInfoType GetMSPInfo() { return mspInfo; }
		public void SetMSPInfo(MSPInfoType mspInfo) { this.mspInfo = mspInfo ?? new MSPInfoType(); Changed(); }

		/// <summary>
		/// The licence server decides; it can't be reached, so the user is not verified.
		/// </summary>
		public bool Verify(string domainAndUser)
		{
			EventLog.LogEvent(EventLevel.Info, "Licensing", string.Format("MSP verification of '{0}' refused: the licence server can't be reached", domainAndUser));
			return false;
		}

		#region IMSPProxy
		public string URL { get { return GetURL(); } set { SetURL(value); } }
		public bool IsMSP { get { return GetIsMSP(); } set { SetIsMSP(value); } }
		public DateTime LastCheckDate { get { return GetLastCheckDate(); } set { SetLastCheckDate(value); } }
		public bool LastCheckSuccessful { get { return GetLastCheckSuccessful(); } set { SetLastCheckSuccessful(value); } }
		public string MSPInstallID { get { return GetMSPInstallID(); } set { SetMSPInstallID(value); } }
		public DateTime NextCheckDate { get { return GetNextCheckDate(); } set { SetNextCheckDate(value); } }
		public string Client { get { return GetClient(); } set { SetClient(value); } }
		public string VerifiedComputerName { get { return GetVerifiedComputerName(); } set { SetVerifiedComputerName(value); } }
		public string Site { get { return GetSite(); } set { SetSite(value); } }
		public int LastCheckLicensingErrorNumber { get { return GetLastCheckLicensingErrorNumber(); } set { SetLastCheckLicensingErrorNumber(value); } }
		public MSPInfoType MSPInfo { get { return GetMSPInfo(); } set { SetMSPInfo(value); } }
		#endregion
	}
}
