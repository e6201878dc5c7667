/*
 * Defines the licensing manager contract: read-only registration, authorization and evaluation
 * state, update event subscription, job completion reporting, and calls to authorize, register and
 * deregister. IMopManagerApi extends it with the remaining service calls, each returning its own
 * response type. MopLicenseState lists licence states with localized descriptions.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.Globalization;
using WelmeVio.MSPProxy;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WelmeVio.BA.Licensing.MOP {
	/// <summary>
	/// EndUser is 0, so a default value means EndUser.
	/// </summary>
	public enum LicenseBuildType {
		EndUser,
		Reseller,
	}

	public interface IMopManager: IMBCProxy {
		int ClientId { get; }
		int SiteId { get; }
		bool IsMBC { get; }
		bool IsRegistered { get; }
		bool IsAuthorized { get; }
		bool IsInEvaluationPeriod { get; }
		bool IsEvaluationExpired { get; }
		bool IsEvaluationInWarningPeriod { get; }
		int DaysLeftInEvaluationPeriod { get; }
		void SubscribeToEvents(UpdatedEventHandler handler);
		void UnsubscribeFromEvents(UpdatedEventHandler handler);
		void JobComplete(BackupJob job, BackupJobExecution execution);
		/// <summary>
		/// CallerMemberName fills methodName with the calling member's name unless one is passed
		/// explicitly; the successful response is not returned.
		/// </summary>
		void ProcessRequestIgnoreSucecssfulResponse<TResponse>(MopRequest<TResponse> request, [CallerMemberName] string methodName = "<unknown>") where TResponse : MopResponse;
		MSPInfoType GetMSPInfo();
		LicenseBuildType GetLicenseType();
		MopAuthorizeResponse Authorize(string user, string pass);
		/// <summary>
		/// This overload takes client and site objects plus an edition number; the Api overload
		/// takes existing ids.
		/// </summary>
		MopResponse Register(MopClient client, MopSite site, int licensingEdition);
		MopResponse DeRegister();
	}

	public interface IMopManagerApi: IMopManager {
		MopLicenseInfo Info();

		MopResponse Register(int clientId, int siteId);
		MopAddSiteResponse AddSite(int clientId, string siteName);
		MopResponse Evaluate(string evaluationKey);
		MopRenewTokenResponse Renew();
		MopPingResponse Ping();
		MopAddClientResponse AddClient(string company);
		MopGetSitesForClientResponse GetSites(int clientId);

		MopGetClientsResponse GetClients();
		MopGetAccountClientSitesTreeResponse GetClientsAndSites();
		MopGetSkusResponse GetSkus(); 
		MopResponse SendTestEmails(IEnumerable<string> emailAddresses);
	}

	/// <summary>
	/// Values are pinned from 0 to 5; EvaluationExpired (0) is described as a registered evaluation
	/// that expired, while EvaluationAnonymousExpired (1) is the plain expired evaluation.
	/// </summary>
	[LocalizedSetting]
	public enum MopLicenseState {
		[Description("Registered evaluation expired")]
		EvaluationExpired = 0,
		[Description("Evaluation expired")]
		EvaluationAnonymousExpired = 1,
		[Description("Evaluation")]
		EvaluationAnonymous = 2,
		[Description("Registered evaluation")]
		EvaluationRegistered = 3,
		[Description("Registered")]
		Registered = 4,
		[Description("Registration expired")]
		RegistrationExpired = 5
	}
}
