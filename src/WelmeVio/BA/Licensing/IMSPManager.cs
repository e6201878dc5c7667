/*
 * Exposes MSP licensing state as getter and setter pairs: last and next check dates, the last
 * check's success and error number, URL, client, site, verified computer name, install ID and MSP
 * info. Update notifications go to an UpdatedEventHandler registered with SubscribeToEvents and
 * removed with UnsubscribeFromEvents. Verify takes one string holding a domain and user.
 */
using WelmeVio.MSPProxy;
using System;

namespace WelmeVio.BA.Licensing {
	public delegate void UpdatedEventHandler(object sender, EventArgs e);

	public interface IMSPManager {
		void SubscribeToEvents(UpdatedEventHandler updatedEventHandler);
		void UnsubscribeFromEvents(UpdatedEventHandler updatedEventHandler);

		void SetLastCheckDate(DateTime lastCheck);
		DateTime GetLastCheckDate();

		void SetIsMSP(bool isMSP);
		bool GetIsMSP();

		void SetURL(string url);
		string GetURL();

		string GetClient();
		void SetClient(string client);

		string GetVerifiedComputerName();
		void SetVerifiedComputerName(string verifiedComputerName);

		string GetSite();
		void SetSite(string site);

		void SetLastCheckSuccessful(bool successful);
		bool GetLastCheckSuccessful();

		void SetLastCheckLicensingErrorNumber(int errorNumber);
		int GetLastCheckLicensingErrorNumber();

		void SetMSPInstallID(string mspInstallID);
		string GetMSPInstallID();

		void SetNextCheckDate(DateTime nextCheckDate);
		DateTime GetNextCheckDate();

		MSPInfoType GetMSPInfo();
		void SetMSPInfo(MSPInfoType mspInfo);

		bool Verify(string domainAndUser);
	}

    /// <summary>
    /// Joins the manager with IMSPProxy and adds a settable activation process.
    /// </summary>
    public interface IMSPManagerApi : IMSPManager, IMSPProxy {
        WelmeVio.Licensing.ActivationProcess ActivationProcess { get; set; }
    }
}
