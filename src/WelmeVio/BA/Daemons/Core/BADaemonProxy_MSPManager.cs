// This file was generated via the tool 'Proxy Generator'.
// DO NOT EDIT MANUALLY. You will lose the changes made to this file when you regenerate it!

using System;
using System.Web.Hosting;
using System.Runtime.Remoting;

using WelmeVio.BA.Licensing;
using WelmeVio.MSPProxy;

using WelmeVio.BA.Daemons.Core.Commands;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.DependencyInjection;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Runtime.Remoting.Lifetime;

using Ninject;

namespace WelmeVio.BA.Daemons.Core
{
	//GENERATION: CLASS_BEGIN
	//GENERATION: SERVICELOCATOR_BEGIN (GetService)
	[System.Serializable]
	public class BADaemonProxy_MSPManager : BADaemonProxy_Base, IMSPManager
	{
		public
		BADaemonProxy_MSPManager(BADaemonProxy_Base source) : base(source) {}

		#region Service Locator
		public override object GetService(IDaemonCommand daemonCommand)
		{
	if (ExceptionCatchingProgram.IsBAService)
	{
		EventLog.LogDebugVerbose(nameof(BADaemonProxy_MSPManager), $"{System.Diagnostics.Process.GetCurrentProcess().ProcessName}: GetService() - using local instance");
		return NinjectKernel.Instance.Get<IMSPManagerApi>();
	}
	else
	{
		EventLog.LogDebugVerbose(nameof(BADaemonProxy_MSPManager), $"{System.Diagnostics.Process.GetCurrentProcess().ProcessName}: GetService() - using remote proxy");

		object proxiedService = null;
		if (redirected)
		{
                proxiedService = (FlexibleBADaemonProxy.Instance.MSPManager as BADaemonProxy_MSPManager)?.WithNoSponsorship as IMSPManager;
        	return proxiedService ?? ((BACommandDaemon) daemonCommand.CommandDaemon).MSPManager;
    	}

		return ((BACommandDaemon) daemonCommand.CommandDaemon).MSPManager;
	}
		}
		#endregion
	//GENERATION: SERVICELOCATOR_END


		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SubscribeToEvents(WelmeVio.BA.Licensing.UpdatedEventHandler updatedEventHandler) {
			LeaseManager.Instance.Register(updatedEventHandler);

			Invoke(
					"SubscribeToEvents",
					new CommandParameter("updatedEventHandler", updatedEventHandler, CommandParameterOptions.InputOutput)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void UnsubscribeFromEvents(WelmeVio.BA.Licensing.UpdatedEventHandler updatedEventHandler) {
			LeaseManager.Instance.Unregister(updatedEventHandler);

			Invoke(
					"UnsubscribeFromEvents",
					new CommandParameter("updatedEventHandler", updatedEventHandler, CommandParameterOptions.OutputOnly)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual DateTime GetLastCheckDate() {
			return(DateTime) Invoke(
					"GetLastCheckDate"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetLastCheckDate(DateTime last) {
			Invoke(
					"SetLastCheckDate",
					new CommandParameter("lastCheck", last)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetIsMSP() {
			return(bool) Invoke(
					"GetIsMSP"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetIsMSP(bool isMSP) {
			Invoke(
					"SetIsMSP",
					new CommandParameter("isMSP", isMSP)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual string GetURL() {
			return(string) Invoke(
					"GetURL"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetURL(string url) {
			Invoke(
					"SetURL",
					new CommandParameter("url", url)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual string GetClient() {
			return(string) Invoke(
					"GetClient"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetClient(string client) {
			Invoke(
					"SetClient",
					new CommandParameter("client", client)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual string GetVerifiedComputerName() {
			return(string) Invoke(
					"GetVerifiedComputerName"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetVerifiedComputerName(string verifiedComputerName) {
			Invoke(
					"SetVerifiedComputerName",
					new CommandParameter("verifiedComputerName", verifiedComputerName)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual string GetSite() {
			return(string) Invoke(
					"GetSite"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetSite(string site) {
			Invoke(
					"SetSite",
					new CommandParameter("site", site)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool GetLastCheckSuccessful() {
			return(bool) Invoke(
					"GetLastCheckSuccessful"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetLastCheckSuccessful(bool successful) {
			Invoke(
					"SetLastCheckSuccessful",
					new CommandParameter("successful", successful)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual int GetLastCheckLicensingErrorNumber() {
			return(int) Invoke(
					"GetLastCheckLicensingErrorNumber"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetLastCheckLicensingErrorNumber(int errorNumber) {
			Invoke(
					"SetLastCheckLicensingErrorNumber",
					new CommandParameter("errorNumber", errorNumber)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual string GetMSPInstallID() {
			return(string) Invoke(
					"GetMSPInstallID"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetMSPInstallID(string mspInstallID) {
			Invoke(
					"SetMSPInstallID",
					new CommandParameter("mspInstallID", mspInstallID)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual DateTime GetNextCheckDate() {
			return(DateTime) Invoke(
					"GetNextCheckDate"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetNextCheckDate(DateTime nextCheckDate) {
			Invoke(
					"SetNextCheckDate",
					new CommandParameter("nextCheckDate", nextCheckDate)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual WelmeVio.MSPProxy.MSPInfoType GetMSPInfo() {
			return(WelmeVio.MSPProxy.MSPInfoType) Invoke(
					"GetMSPInfo"
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual void SetMSPInfo(WelmeVio.MSPProxy.MSPInfoType mspInfo) {
			Invoke(
					"SetMSPInfo",
					new CommandParameter("mspInfo", mspInfo)
			);
		}
		//GENERATION: REMOTE_ACCESSOR_METHOD
		public virtual bool Verify(string domainAndUser) {
			return(bool) Invoke(
					"Verify",
					new CommandParameter("domainAndUser", domainAndUser)
			);
		}
	//GENERATION: CLASS_END
	}
}
