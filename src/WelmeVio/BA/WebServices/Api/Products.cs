/*
 * Declares the request for listing a machine's products, which needs authentication and a site
 * permission. It also declares ProductsDetail, a machine-level summary that pairs version, edition
 * and licensing fields with the machine's products. Those products are split into active,
 * deactivated, legacy and feature lists. Each list holds the same Product DTO used by the
 * single-product endpoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Request to the list of products on the specified machine
    /// </summary>
    [AuthenticateAttribute]
    [RequiredSitePermission]
    [MachineNotFoundApiResponse]
    [Route("/machines/{MachineId}/products", "GET",
        Summary = "Get products",
        Notes = "Get details about products on the specified machine")]
    public class Products : IHasMachineId, IReturn<ProductsResponse>
    {
        /// <summary>
        /// ProductService's cache reset builds a Products request with only this field set to find
        /// the cached list for a machine.
        /// </summary>
        [MachineIdApiMember]
        public string MachineId { get; set; }
        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }
        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }
    }

    /// <summary>
    /// Carries per-machine licensing details; its version, edition and backup care properties
    /// mirror those of PingResponse, and it adds further MSP fields.
    /// </summary>
    public class ProductsDetail : IHasMachineId, IHasSiteId, IHasMachineName, IHasPrineRexVersion, IHasLicenseInfo
    {
        [Description("Machine ID")]
        public string MachineId { get; set; }

        /// <summary>
        /// Implemented explicitly, so these two flags are not public members of ProductsDetail and
        /// are reachable only through IHasMachineId.
        /// </summary>
        bool IHasMachineId.UseShortTimeout { get; set; }
        bool IHasMachineId.KnownReachableOnly { get; set; }

        [Description("Site-ID")]
        public string SiteId { get; set; }
        [Description("Machine name")]
        public string MachineName { get; set; }
        [Description("PrineRex version")]
        public string PrineRexVersion { get; set; }
        [Description("PrineRex internal version")]
        public string PrineRexInternalVersion { get; set; }
        [Description("Is this a beta version of PrineRex?")]
        public bool IsBetaVersion { get; set; }
        [Description("What edition is the installed software")]
        public String SoftwareEdition { get; set; }
        [Description("Number of days remaining for trial/backup care")]
        public int BackupCareRemaining { get; set; }
        [Description("Type of BackupCare license - Trial, BackupCare, Subscription or None")]
        [ApiAllowableValues("BackupCareRemainingType", typeof(BackupCareLicenseType))]
        public BackupCareLicenseType BackupCareRemainingType { get; set; }
        [Description("Licensed by MSP")]
        public bool IsMSP { get; set; }
        [Description("Date of the last successful MSP verification")]
        public DateTime LastCheckDateMSP { get; set; }
        [Description("Is last MSP verification successful?")]
        public bool LastCheckSuccessfulMSP { get; set; }
        [Description("MSP Client")]
        public string ClientMSP { get; set; }
        [Description("MSP Site")]
        public string SiteMSP { get; set; }
        [Description("MSP verified hostname")]
        public string VerifiedHostnameMSP { get; set; }
        [Description("MSP Installation ID")]
        public string InstallationIdMSP { get; set; }
        /// <summary>
        /// Paired with LastCheckDateMSP, this gives both the last successful and the next scheduled
        /// verification dates.
        /// </summary>
        [Description("Date of the next scheduled MSP verification")]
        public DateTime NextCheckDateMSP { get; set; }
        [Description("Expiry date of the primary product")]
        public DateTime ExpiryDatePrimaryProduct { get; set; }
        /// <summary>
        /// Each entry is a full Product DTO, with its own MachineId, key, status and link fields.
        /// </summary>
        [Description("List of active products")]
        public List<Product> ActiveProducts { get; set; }
        [Description("List of deactivated products")]
        public List<Product> DeactivatedProducts { get; set; }
        [Description("List of legacy products")]
        public List<Product> LegacyProducts { get; set; }
        [Description("List of feature products")]
        public List<Product> FeatureProducts { get; set; }
    }
}
