/*
 * Looks up a product key through KeyInfoQuery and reports its product, organization, capability,
 * activation counts and remaining BackupCare days. ProcessGet runs the query directly and reads
 * only the first entry of the returned key list. A reported error becomes a ResponseStatus, and a
 * NotFound status is returned when there is no usable text response or no entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Collections;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using System.ComponentModel;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.WebHost.Endpoints.Extensions;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Returns product key data
    /// </summary>
    [Route("/keyinfo/{ProductKey}", "GET",
        Summary = "Return key-related data",
        Notes="Return info about the provided key.")]
    [AuthenticateAttribute()]
    public class KeyInfo : IReturn<KeyInfoResponse>
    {
        [Description("Product key to retrieve info about")]
        public string ProductKey { get; set; }
    }

    public class KeyInfoResponse: IHasResponseStatus
    {
        [Description("Product Key")]
        public string ProductKey { get; set; }

        [Description("Product Name")]
        public string ProductName { get; set; }

        [Description("Organization Name")]
        public string OrganizationName { get; set; }

        [Description("Capability")]
        public string Capability { get; set; }

        [Description("Max Activations")]
        public int MaxActivations { get; set; }

        [Description("Current Activations")]
        public int CurrentActivations { get; set; }
        
        /// <summary>
        /// Set to -1 when the key's BackupCare expiry could not be parsed.
        /// </summary>
        [Description("Number of days of BackupCare remaining for this key")]
        public int BackupCareDaysRemaining { get; set; }

        [ResponseStatusDescriptionAttribute]
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class KeyInfoService: RestServiceBase<KeyInfo, KeyInfoResponse>
    {
        protected override RestServiceBase<KeyInfo, KeyInfoResponse>.HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            /// <summary>
            /// Adds no request fields to the key list, unlike the machine-addressed services, which
            /// add their MachineId.
            /// </summary>
            protected override IEnumerable<string> GetKeyFields(KeyInfo request)
            {
                return Enumerable.Empty<string>();
            }
        }

        protected sealed override KeyInfoResponse ProcessGet(KeyInfo request)
        {
            var query = new WelmeVio.BA.WebServices.KeyInfoQuery(request.ProductKey);
            var qr = query.DoQuery();
            // Only a Text response that carries a value is read; any other content type falls
            // through to NotFound.
            if (qr.ContentType == WelmeVio.BA.WebServices.KeyInfoQuery.QueryResponse.ContentTypeEnum.Text
                && qr.Value != null)
            {
                var keyList = qr.Value;
                if (keyList.keys != null)
                {
                    // Every branch inside the loop returns, so only the first key entry is ever
                    // examined. An empty or null keys list reaches NotFound.
                    foreach (var info in keyList.keys)
                    {
                        if (info.errors != null)
                        {
                            // The first error's key and value become ErrorCode and Message; any
                            // further errors are ignored.
                            foreach (var e in info.errors)
                            {
                                return new KeyInfoResponse
                                {
                                    ProductKey = request.ProductKey,
                                    ResponseStatus = new ResponseStatus
                                    {
                                        ErrorCode = e.Key,
                                        Message = e.Value
                                    }
                                };
                            }
                            // Reached when errors is present but empty.
                            return new KeyInfoResponse
                            {
                                ProductKey = request.ProductKey,
                                ResponseStatus = new ResponseStatus
                                {
                                    ErrorCode = "UnknownError"
                                }
                            };
                        }
                        // success
                        int backupCareDaysRemaining = -1;
                        DateTime backupCareExpiry;
                        // DateTime.TryParse uses the current culture; an empty or unparsable
                        // expiry keeps the -1 default.
                        if (DateTime.TryParse(info.backupCareExpiry, out backupCareExpiry))
                        {
                            // TimeSpan.Days truncates toward zero, so a span of -29.6 days gives
                            // -29, which is negated to 29 days remaining.
                            backupCareDaysRemaining = -backupCareExpiry.SafeSubtractFromNow().Days;
                        }
                        // On success ResponseStatus stays null, and the product key reported is
                        // the one returned by the query, not the one in the request.
                        return new KeyInfoResponse
                        {
                            ProductKey = info.productKey,
                            ProductName = info.productName,
                            Capability = info.capability,
                            CurrentActivations = info.currentActivations,
                            MaxActivations = info.maxActivations,
                            OrganizationName = info.organizationName,
                            BackupCareDaysRemaining = backupCareDaysRemaining
                        };
                    }
                }
            }
            return new KeyInfoResponse
            {
                ProductKey = request.ProductKey,
                ResponseStatus = new ResponseStatus
                {
                    ErrorCode = "NotFound",
                    Message = "Not found"
                }
            };
        }
    }

}
