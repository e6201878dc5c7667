/*
 * Reads a job's CryptoSafeGuard runtime info, and gets or sets its status.
 */
using WelmeVio.Config;
using WelmeVio.Data;

namespace WelmeVio.BA.CryptoSafeGuard
{
	public interface ICryptoSafeGuardStatusFacade
	{
		CryptoSafeGuardRuntimeInfoForJob GetRuntimeInfoForJob();
		CryptoSafeGuardJobStatus JobStatus { get; set; }
	}
}
