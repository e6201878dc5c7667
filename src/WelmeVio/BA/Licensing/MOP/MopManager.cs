using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.Logging;
using WelmeVio.MSPProxy;

namespace WelmeVio.BA.Licensing.MOP
{
	/// <summary>
	/// The subscription licensing client. Its licensing portal can't be reached from here, so
	/// every request is refused: the installation is not registered, not authorised and has no
	/// evaluation period, and each portal call answers with an unsuccessful response.
	/// </summary>
	public class MopManager : IMopManagerApi
	{
		private static readonly Lazy<MopManager> remotableInstance = new Lazy<MopManager>(() => new MopManager());

		private const string Refused = "The licensing portal can't be reached: the request was refused";

		private UpdatedEventHandler updated;

		public MopManager()
		{
		}

		/// <summary>
		/// The instance of this process that the other licensing classes ask.
		/// </summary>
		public static IMopManagerApi RemotableInstance
		{
			get { return remotableInstance.Value; }
		}

		public int ClientId { get { return 0; } }
		public int SiteId { get { return 0; } }
		public bool IsMBC { get { return false; } }
		public bool IsRegistered { get { return false; } }
		public bool IsAuthorized { get { return false; } }
		public bool IsInEvaluationPeriod { get { return false; } }
		public bool IsEvaluationExpired { get { return true; } }
		public bool IsEvaluationInWarningPeriod { get { return false; } }
		public int DaysLeftInEvaluationPeriod { get { return 0; } }

		public void SubscribeToEvents(UpdatedEventHandler handler)
		{
			updated += handler;
		}

		public void UnsubscribeFromEvents(UpdatedEventHandler handler)
		{
			updated -= handler;
		}

		private static T Refuse<T>(string request) where T : MopResponse, new()
		{
			EventLog.LogEvent(EventLevel.Debug, "Licensing", string.Format("{0} ({1})", Refused, request));
			return new T { Success = false, Message = Refused };
		}

		/// <summary>
		/// The job's result is not reported: the portal is out of reach.
		/// </summary>
		public void JobComplete(BackupJob job, BackupJobExecution execution)
		{
			Refuse<MopResponse>("job complete: " + job.Name);
		}

		public void ProcessRequestIgnoreSucecssfulResponse<TResponse>(MopRequest<TResponse> request, [CallerMemberName] string methodName = "<unknown>") where TResponse : MopResponse
		{
			Refuse<MopResponse>(methodName);
		}

		public MSPInfoType GetMSPInfo()
		{
			return new MSPInfoType { LicensingKind = LicensingKind.Perpetual, LastCheckSuccessful = false };
		}

		public LicenseBuildType GetLicenseType()
		{
			return LicenseBuildType.EndUser;
		}

		public MopAuthorizeResponse Authorize(string user, string pass) { return Refuse<MopAuthorizeResponse>("authorize"); }
		public MopResponse Register(MopClient client, MopSite site, int licensingEdition) { return Refuse<MopResponse>("register"); }
		public MopResponse DeRegister() { return Refuse<MopResponse>("deregister"); }
		public MopResponse Register(int clientId, int siteId) { return Refuse<MopResponse>("register"); }
		public MopLicenseInfo Info() { return Refuse<MopLicenseInfo>("info"); }
		public MopAddSiteResponse AddSite(int clientId, string siteName) { return Refuse<MopAddSiteResponse>("add site"); }
		public MopResponse Evaluate(string evaluationKey) { return Refuse<MopResponse>("evaluate"); }
		public MopRenewTokenResponse Renew() { return Refuse<MopRenewTokenResponse>("renew"); }
		public MopPingResponse Ping() { return Refuse<MopPingResponse>("ping"); }
		public MopAddClientResponse AddClient(string company) { return Refuse<MopAddClientResponse>("add client"); }
		public MopGetSitesForClientResponse GetSites(int clientId) { return Refuse<MopGetSitesForClientResponse>("get sites"); }
		public MopGetClientsResponse GetClients() { return Refuse<MopGetClientsResponse>("get clients"); }
		public MopGetAccountClientSitesTreeResponse GetClientsAndSites() { return Refuse<MopGetAccountClientSitesTreeResponse>("get clients and sites"); }
		public MopGetSkusResponse GetSkus() { return Refuse<MopGetSkusResponse>("get skus"); }
		public MopResponse SendTestEmails(IEnumerable<string> emailAddresses) { return Refuse<MopResponse>("send test emails"); }

		public bool Verify(string domainAndUser)
		{
			Refuse<MopResponse>("verify " + domainAndUser);
			return false;
		}

		public bool EvaluateKey(string key)
		{
			return Evaluate(key).Success;
		}
	}
}
