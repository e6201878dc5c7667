// This file was generated via the tool 'Proxy Generator'.
// DO NOT EDIT MANUALLY. You will lose the changes made to this file when you regenerate it!

using System;
using System.Web.Hosting;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using WelmeVio.MSPProxy;

using WelmeVio.BA.Daemons.Core.Commands;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.DependencyInjection;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

using System.Runtime.CompilerServices;

using Ninject;

namespace WelmeVio.BA.Daemons.Core
{
	//GENERATION: CLASS_BEGIN
	//GENERATION: SERVICELOCATOR_BEGIN (GetService)
	[System.Serializable]
	public class BADaemonProxy_MopManager : BADaemonProxy_Base, IMopManager, IMBCProxy
	{
		public
		BADaemonProxy_MopManager(BADaemonProxy_Base source) : base(source) {}

		#region Service Locator
		public override object GetService(IDaemonCommand daemonCommand)
		{
	if (ExceptionCatchingProgram.IsBAService)
	{
		EventLog.LogDebugVerbose(nameof(BADaemonProxy_MopManager), $"{System.Diagnostics.Process.GetCurrentProcess().ProcessName}: GetService() - using local instance");
		return NinjectKernel.Instance.Get<IMopManagerApi>();
	}
	else
	{
		EventLog.LogDebugVerbose(nameof(BADaemonProxy_MopManager), $"{System.Diagnostics.Process.GetCurrentProcess().ProcessName}: GetService() - using remote proxy");

		object proxiedService = null;
		if (redirected)
		{
                proxiedService = (FlexibleBADaemonProxy.Instance.MopManager as BADaemonProxy_MopManager)?.WithNoSponsorship as IMopManager;
        	return proxiedService ?? ((BACommandDaemon) daemonCommand.CommandDaemon).MopManager;
    	}

		return ((BACommandDaemon) daemonCommand.CommandDaemon).MopManager;
	}
		}
		#endregion
	//GENERATION: SERVICELOCATOR_END


		public int ClientId {
			get { return this.GetClientId(); }
		}
		public int SiteId {
			get { return this.GetSiteId(); }
		}
		public bool IsMBC {
			get { return this.GetIsMBC(); }
		}
		public bool IsRegistered {
			get { return this.GetIsRegistered(); }
		}
		public bool IsAuthorized {
			get { return this.GetIsAuthorized(); }
		}
		public bool IsInEvaluationPeriod {
			get { return this.GetIsInEvaluationPeriod(); }
		}
		public bool IsEvaluationExpired {
			get { return this.GetIsEvaluationExpired(); }
		}
		public bool IsEvaluationInWarningPeriod {
			get { return this.GetIsEvaluationInWarningPeriod(); }
		}
		public int DaysLeftInEvaluationPeriod {
			get { return this.GetDaysLeftInEvaluationPeriod(); }
		}

		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual int GetClientId() {
			return(int) Invoke(
					"GetClientId"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual int GetSiteId() {
			return(int) Invoke(
					"GetSiteId"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsMBC() {
			return(bool) Invoke(
					"GetIsMBC"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsRegistered() {
			return(bool) Invoke(
					"GetIsRegistered"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsAuthorized() {
			return(bool) Invoke(
					"GetIsAuthorized"
			);
		}

		//GENERATION: REMOTE_ACCESSOR_IGNORED_METHOD
		public void SubscribeToEvents(WelmeVio.BA.Licensing.UpdatedEventHandler handler) {
		Invoke(
				"SubscribeToEvents",
			new CommandParameter("handler", handler)
		);
		}
		//GENERATION: REMOTE_ACCESSOR_IGNORED_METHOD
		public void UnsubscribeFromEvents(WelmeVio.BA.Licensing.UpdatedEventHandler handler) {
		Invoke(
				"UnsubscribeFromEvents",
			new CommandParameter("handler", handler)
		);
		}

		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsInEvaluationPeriod() {
			return(bool) Invoke(
					"GetIsInEvaluationPeriod"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsEvaluationInWarningPeriod() {
			return(bool) Invoke(
					"GetIsEvaluationInWarningPeriod"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual int GetDaysLeftInEvaluationPeriod() {
			return(int) Invoke(
					"GetDaysLeftInEvaluationPeriod"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsEvaluationExpired() {
			return(bool) Invoke(
					"GetIsEvaluationExpired"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void JobComplete(WelmeVio.BA.BackupJobs.BackupJob job, WelmeVio.BA.BackupJobs.BackupJobExecution execution) {
			Invoke(
					"JobComplete",
					new CommandParameter("job", job), new CommandParameter("execution", execution)
			);
		}
	//GENERATION: CLASS_END

		public void ProcessRequestIgnoreSucecssfulResponse<TResponse>(MopRequest<TResponse> request,
	[CallerMemberName] string methodName = "<unknown>")
	where TResponse : MopResponse
		{
			Invoke(
				nameof(ProcessRequestIgnoreSucecssfulResponse),
				new CommandParameter(nameof(request), request),
				new CommandParameter(nameof(methodName), methodName));
		}

		public virtual MSPInfoType GetMSPInfo() {
			return(MSPInfoType) Invoke(
				nameof(GetMSPInfo)
			);
		}

		public virtual LicenseBuildType GetLicenseType() {
			return(LicenseBuildType) Invoke(
				nameof(GetLicenseType)
			);
		}

		public virtual MopAuthorizeResponse Authorize(string user, string pass) {
			return(MopAuthorizeResponse) Invoke(
				nameof(Authorize),
				new CommandParameter("user", user), new CommandParameter("pass", pass)
			);
		}

		public virtual MopResponse Register(MopClient client, MopSite site, int licensingEdition) {
			return(MopResponse) Invoke(
				nameof(Register),
				new CommandParameter("client", client), new CommandParameter("site", site), new CommandParameter("licensingEdition", licensingEdition)
			);
		}

		public virtual MopResponse DeRegister() {
			return(MopResponse) Invoke(
				nameof(DeRegister)
			);
		}

		public virtual bool Verify(string domainAndUser) {
			return(bool) Invoke(
				nameof(Verify),
				new CommandParameter("domainAndUser", domainAndUser)
			);
		}

		public virtual bool EvaluateKey(string key) {
			return(bool) Invoke(
				nameof(EvaluateKey),
				new CommandParameter("key", key)
			);
		}
	}
}
