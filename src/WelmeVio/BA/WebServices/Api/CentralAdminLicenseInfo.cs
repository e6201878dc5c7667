using System.ComponentModel;
using WelmeVio.BA.Licensing;
using WelmeVio.Licensing;
using WelmeVio.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Response DTO holding licensing information.
    /// </summary>
    public class CentralAdminLicenseInfoResponse : IHasResponseStatus
    {
        /// <summary>
		/// Is the machine licensed (or receiving a trial) for MultiSite Manager?
        /// </summary>
        [Description(@"Is the machine licensed for MultiSite Manager - either via a license, or a trial")]
        public bool IsLicensed { get; set; }

        /// <summary>
		/// Number of days remaining until any MultiSite Manager license/trial expiry.
        /// </summary>
        [Description(@"Number of days remaining until MultiSite Manager license/trial expiry")]
        public int LicenseDaysRemaining { get; set; }

        /// <summary>
		/// The kind of license, Beta/Trial/License
        /// </summary>
        [Description(@"The kind of license - Beta, Trial or License")]
        public BAMMLicenseKind LicenseKind { get; set; }

        /// <summary>
		/// The machine product key (or empty if none).
        /// </summary>
        [Description(@"MultiSite Manager product key (empty if none)")]
        public string ProductKey { get; set; }

        /// <summary>
        /// Response status
        /// </summary>
        /// <returns>Response status DTO</returns>
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
	/// Service for CentralAdminLicenseInfo
    /// </summary>
    [Authenticate]
	[Route("/centraladminlicenseinfo", "GET", Summary = "Check MultiSite Manager license", Notes = "Check whether the machine is licensed for MultiSite Manager.")]
	public class CentralAdminLicenseInfo : IReturn<CentralAdminLicenseInfoResponse>
    {
    }

	/// <summary>
	/// Implementation of CentralAdmin licensing REST service.
	/// </summary>
	public class CentralAdminLicenseService : RestServiceBase<CentralAdminLicenseInfo, CentralAdminLicenseInfoResponse>
	{
		/// <summary>
		/// A properly typed and configured helper class
		/// </summary>
		protected override HelperBase RestServiceHelper { get { return new Helper(); } }

		/// <summary>
		/// Gets handler for <see cref="CentralAdminLicenseInfo" />.  Gets information about MultiSite Manager license status.
		/// </summary>
		/// <param name="request">Request</param>
		/// <returns>Response</returns>
		protected sealed override CentralAdminLicenseInfoResponse ProcessGet(CentralAdminLicenseInfo request)
		{
			int daysRemaining;
			BackupCareLicenseType cat;
            // -1 marks no licence. It stays -1 when the licence type matches none of the cases
            // below, so IsLicensed is then false.
            int expiryDays = -1;
            // The product key is never filled in here, so callers always receive an empty string.
            string productKey = string.Empty;
            BAMMLicenseKind licenseKind=BAMMLicenseKind.None;
            bool isLicensedOrTrial = false;
            // In a beta build, the beta days left take the place of any product licence check.
            if (BetaVersion.Instance.IsBetaVersion)
            {
                licenseKind = BAMMLicenseKind.Beta;
                expiryDays = BetaVersion.Instance.BetaDaysLeft;
            }
            else
            {
                var pm = BAProductManager.GetInstance();
                pm.GetBackupCareExpiry (out daysRemaining, out cat);
                switch(cat)
                {
                    // Pro and Care licences both count as a full licence.
                    case BackupCareLicenseType.Subscription:
                    case BackupCareLicenseType.BackupCare:
                        licenseKind=BAMMLicenseKind.License;
                        expiryDays=daysRemaining;
                        break;
                    case BackupCareLicenseType.Trial:
                        licenseKind=BAMMLicenseKind.Trial;
                        expiryDays=daysRemaining;
                        break;
                }
            }
            // A non-negative day count is not enough by itself; the service-wide licence or trial
            // flag must also hold.
            isLicensedOrTrial = expiryDays >= 0 && WebService.Instance.IsLicensedOrTrial;
            return new CentralAdminLicenseInfoResponse { IsLicensed=isLicensedOrTrial, LicenseDaysRemaining=expiryDays, LicenseKind=licenseKind, ProductKey=productKey };
        }

		/// <summary>
		/// Derived service helper class
		/// </summary>
		public class Helper: HelperBase
        {
			/// <summary>
			/// Gets the key fields for the request for use generating the <see cref="RestServiceCache" />..
			/// </summary>
			/// <param name="request">Request</param>
			/// <returns>Keys</returns>
            protected override System.Collections.Generic.IEnumerable<string> GetKeyFields (CentralAdminLicenseInfo request)
            {
                // There are no key fields, so every request shares one cache entry.
                return System.Linq.Enumerable.Empty<string>();
            }
        }
    }
}
