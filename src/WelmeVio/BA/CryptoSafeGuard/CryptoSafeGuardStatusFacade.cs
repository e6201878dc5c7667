using System.Linq;
using WelmeVio.Config;

namespace WelmeVio.BA.CryptoSafeGuard
{
	/// <summary>
	/// The CryptoSafeGuard status the Web API shows and sets: the job status kept in the product's
	/// configuration and the live scan entries of the runtime registry.
	/// </summary>
	public class CryptoSafeGuardStatusFacade : ICryptoSafeGuardStatusFacade
	{
		/// <summary>The entry of the scan started last; an empty entry (not scanning) when no scan has run.</summary>
		public CryptoSafeGuardRuntimeInfoForJob GetRuntimeInfoForJob()
		{
			return CryptoSafeGuardRuntimeInfo.Instance.CryptoSafeGuardRuntimeInfoForJobs.Values.OrderByDescending(info => info.ScanStartDateTime).FirstOrDefault() ?? new CryptoSafeGuardRuntimeInfoForJob();
		}

		public CryptoSafeGuardJobStatus JobStatus
		{
			get { return ProductConfig.CryptoSafeGuardJobStatus; }
			set { ProductConfig.CryptoSafeGuardJobStatus = value; }
		}
	}
}
