/*
 * Handles a POST asking a machine to refresh its license information. MSP-licensed machines are
 * re-verified with the current Windows user name. All others start an asynchronous
 * upgrade-protection query, whose Finished event writes the resulting expiry into the
 * ProductManager singleton. The response is returned before that query completes, and responses
 * merged from several machines collapse into one empty response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WelmeVio.BA.Licensing;
using WelmeVio.Licensing;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    #region Request

    /// <summary>
    /// Request updated license data from BA server
    /// </summary>
    [Route("/machines/{MachineId}/licensecheck", "POST",
        Summary = "Request updated license data from BA server",
        Notes = "Requests the machine update its license info from the BA license server")]
    [AuthenticateAttribute()]
    public class LicenseCheck : IHasMachineId, IReturn<LicenseCheckResponse>
    {
        [MachineIdApiMember()]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember()]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember()]
        public bool KnownReachableOnly { get; set; }
    }
    #endregion

    #region Response

    public class LicenseCheckResponse : IHasResponseStatus
    {
        [ResponseStatusDescriptionAttribute]
        public ResponseStatus ResponseStatus { get; set; }
    }

    #endregion

    #region Service
    public class LicenseCheckService: RoutableRestServiceBase<LicenseCheck, LicenseCheckResponse>
    {
        public static Link Link()
        {
            return new LicenseCheck().GetLink();
        }

        protected override RestServiceBase<LicenseCheck, LicenseCheckResponse>.HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            protected override IEnumerable<string> GetKeyFields(LicenseCheck request)
            {
                // MachineId is the only key field.
                return CollectKeys(request.MachineId);
            }
        }

        /// <summary>
        /// May run after ProcessPost has already returned. A Date result becomes the new expiry and
        /// an Error result sets DateTime.MinValue; any other content type leaves the stored expiry
        /// unchanged.
        /// </summary>
        private void OnQueryFinished(object sender, WelmeVio.BA.WebServices.UpgradeProtectionQuery.ResponseEventArgs args)
        {
            var qr = args.Response;

            if (qr.ContentType == WelmeVio.BA.WebServices.UpgradeProtectionQuery.QueryResponse.ContentTypeEnum.Date)
            {
                ProductManager.GetInstance().UpgradeProtectionExpiry = qr.Date;
            }
            else
            if (qr.ContentType == WelmeVio.BA.WebServices.UpgradeProtectionQuery.QueryResponse.ContentTypeEnum.Error)
            {
                ProductManager.GetInstance().UpgradeProtectionExpiry = DateTime.MinValue;
            }
        }

        protected override LicenseCheckResponse ProcessPost(LicenseCheck request)
        {
            // If the machine is licensed as a MSP then everything is a success here.
            if (WelmeVio.BA.Licensing.MSPHelper.GetInfo().IsMSP == true)
            {
                WelmeVio.BA.Licensing.MSPHelper.Verify(WelmeVio.SupportedApplications.WindowsInfo.Instance.FullUserName);
            }
            else
            {
                var query = new WelmeVio.BA.WebServices.UpgradeProtectionQuery();
                // The handler is attached before DoQueryAsync starts, so a fast completion still
                // reaches OnQueryFinished.
                query.Finished += new EventHandler<WelmeVio.BA.WebServices.UpgradeProtectionQuery.ResponseEventArgs>(OnQueryFinished);
                query.DoQueryAsync();
            }
            // Returned without waiting for the query, so a success here only means the check was
            // started.
            return new LicenseCheckResponse();
        }
        
        /// <summary>
        /// Ignores the individual machine responses and returns a single empty response.
        /// </summary>
        protected override Functional.Maybe<AccumulateResponsesDelegate> AccumulateResponsesFunc()
        {
            return Functional.Maybe<AccumulateResponsesDelegate>
                .Just(
                    new AccumulateResponsesDelegate(
                        (request, responses) => new LicenseCheckResponse()));
        }
    }
    #endregion
}
