/*
 * Handles one licensed product on a machine, looked up by exact product key: GET returns it, PUT
 * activates it and DELETE deactivates it. MkProduct turns a licensing product into the Product
 * DTO, which serves as both request and response body. When the build is a beta, MkProduct
 * replaces the availability, trial and status values with beta values. PUT runs a chain of checks
 * before building a new ActivationProcess. Some outcomes come back as a normal response carrying a
 * ResponseStatus error code, and others are thrown as HttpError. The nested Helper caches
 * responses per MachineId and ProductKey and, on cache reset, also drops that machine's cached
 * product list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.Linq;
using System.Net;
using ServiceStack.Api.Swagger;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.BA.Licensing;
using WelmeVio.Globalization;
using WelmeVio.Licensing;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Request to fetch details of a specified product
    /// </summary>
    [AuthenticateAttribute]
    [MachineNotFoundApiResponse]
    [ApiResponse(HttpStatusCode.NotFound, "Product key not found")]
    [Route("/machines/{MachineId}/products/{ProductKey}", "GET",
        Summary = "Get product information",
        Notes = "Get information about a a licensed product on the machine by looking up its product key (a.k.a. license key)")]
    [Route("/machines/{MachineId}/products/{ProductKey}", "DELETE", Summary = "Deactivate a product")]
    [Route("/machines/{MachineId}/products/{ProductKey}", "PUT", Summary = "Activate a product")]
    public class Product : IHasMachineId, IHasSelfLink, IReturn<ProductResponse>
    {
        [MachineIdApiMember]
        public string MachineId { get; set; }
        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }
        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }
        /// <summary>
        /// This field and the ones through Status are filled by MkProduct when the type is used as
        /// a response.
        /// </summary>
        [Description("Can the product be activated?")]
        public bool CanBeActivated { get; set; }
        [Description("Can the product be deactivated?")]
        public bool CanBeDeactivated { get; set; }
        [Description("Is the product currently available (i.e. active or in trial)?")]
        public bool IsAvailable { get; set; }
        [Description("Is the product currently in trial?")]
        public bool IsInTrial { get; set; }
        [Description("Number of days left in trial period")]
        public int NumDaysLeft { get; set; }
        [Description("Product description")]
        public string ProductDescription { get; set; }

        [ApiMember(Description = "Product key (license key)", IsRequired = true, ParameterType = "path", DataType = "string")]
        [Description("Product key (license key)")]
        public string ProductKey { get; set; }
        
        [Description("Product type code")]
        public string ProductTypeCode { get; set; }
        
        /// <summary>
        /// Null for GET; PUT and DELETE echo the value sent in the request.
        /// </summary>
        [Description("Product capability code")]
        public int? CapabilityCode { get; set; }
        
        /// <summary>
        /// Holds the name of a ProductStatus value, produced by ToString in MkProduct.
        /// </summary>
        [Description("Product status")]
        [ApiAllowableValues("ProductStatus", typeof(ProductStatus))]
        public string Status { get; set; }
        [Description("Link to the product")]
        public Link Link { get; set; }
    }

    /// <summary>
    /// The response DTO when fetching details about a specified product
    /// </summary>
    public class ProductResponse : IHasResponseStatus
    {
        [Description("The requested product")]
        public Product Product { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Get information about the specified product
    /// </summary>
    public class ProductService : RoutableRestServiceBase<Product, ProductResponse>
    {
        /// <summary>
        /// Gives this service a two-minute timeout, built as 0 hours, 2 minutes and 0 seconds.
        /// </summary>
        protected override TimeSpan Timeout()
        {
            return new TimeSpan(0, 2, 0);
        }

        public static Product MkProduct(WelmeVio.Licensing.Product p, int? capabilityCode, MachineId machineId)
        {
            var beta = BetaVersion.Instance;

            // In a beta build, the key, description, activation flags and type code still come
            // from p, but availability, trial, days left and status come from BetaVersion.
            if (beta.IsBetaVersion)
            {
                // Expiry wins, giving Expired even during a warning period; otherwise either
                // warning period gives InWarningPeriod, and only when none applies is the status
                // NoWarning.
                var status = beta.IsBetaExpired
                    ? ProductStatus.Expired
                    : (beta.IsInBetaMajorWarningPeriod || beta.IsInBetaMinorWarningPeriod)
                        ? ProductStatus.InWarningPeriod
                        : ProductStatus.NoWarning;

                // IsAvailable and IsInTrial are both true until the beta expires.
                return new Product
                {
                    MachineId = machineId,
                    CanBeActivated = p.CanBeActivated,
                    CanBeDeactivated = p.CanBeDeactivated,
                    IsAvailable = !beta.IsBetaExpired,
                    IsInTrial = !beta.IsBetaExpired,
                    NumDaysLeft = beta.BetaDaysLeft,
                    ProductDescription = p.ProductDescription,
                    ProductKey = p.ProductKey ?? String.Empty,
                    ProductTypeCode = p.ProductType.ProductTypeCode,
                    CapabilityCode = capabilityCode,
                    Status = status.ToString()
                }.InjectSelfLink();
            }
            
            // In both branches a null ProductKey is sent as an empty string.
            return new Product
            {
                MachineId = machineId,
                CanBeActivated = p.CanBeActivated,
                CanBeDeactivated = p.CanBeDeactivated,
                IsAvailable = p.IsAvailable,
                IsInTrial = p.IsInTrial,
                NumDaysLeft = p.NumDaysLeft,
                ProductDescription = p.ProductDescription,
                ProductKey = p.ProductKey ?? String.Empty,
                ProductTypeCode = p.ProductType.ProductTypeCode,
                CapabilityCode = capabilityCode,
                Status = p.Status.ToString()
            }.InjectSelfLink();
        }
        
        #region IRestServiceHelper implementation

        protected override HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            /// <summary>
            /// Caching is on for this service, and entries are kept for the MediumShort span.
            /// </summary>
            public override bool CacheIsEnabled
            {
                get { return true; }
            }

            public override TimeSpan? CacheExpiryTimeSpan(Product request)
            {
                return CacheExpiry.MediumShort;
            }
            
            protected override IEnumerable<string> GetKeyFields(Product request)
            {
                // Both parts are needed, since one machine can hold several products with
                // different keys.
                return CollectKeys(request.MachineId, request.ProductKey);
            }

            /// <summary>
            /// When a product is deactivated, we need to remove the Products list from the cache.
            /// </summary>
            public override IEnumerable<string> KeysToRemoveOnCacheReset(Product request)
            {
                // The key comes from ProductsService's own helper with the same MachineId, so it
                // matches the key under which the product list was cached.
                yield return new ProductsService.Helper().GetCacheKey(new Products { MachineId = request.MachineId });
            }
        }

        #endregion

        protected sealed override ProductResponse ProcessGet(Product request)
        {
            // Plain string equality, so the match is case-sensitive, and the first product with
            // that key wins.
            var matchingProduct = ProductManager.GetInstance().Products.FirstOrDefault(p => p.ProductKey == request.ProductKey);
            if (matchingProduct != null)
            {
                return new ProductResponse
                {
                    Product = MkProduct(matchingProduct, null, request.GetMachineId()),
                };
            }

            throw new HttpError(HttpStatusCode.NotFound, "product not found");
        }

        /// <summary>
        /// A key counts as used only when its product is present, can no longer be activated and is
        /// not a legacy product.
        /// </summary>
        private bool ProductKeyIsAlreadyUsed(string productKey)
        {
            return ProductManager.GetInstance().Products.Any(p =>
                p.ProductKey == productKey && !p.CanBeActivated && !LicenceControlController.IsLegacyProduct(p));
        }

        protected sealed override ProductResponse ProcessPut(Product request)
        {
            // Beta builds refuse activation outright with 404.
            if (BetaVersion.Instance.IsBetaVersion)
            {
                throw new HttpError(HttpStatusCode.NotFound, "Functionality not available in beta version");
            }

            // An already used key is not an HTTP error: the response comes back normally with
            // ErrorCode AlreadyActivated.
            if (ProductKeyIsAlreadyUsed(request.ProductKey))
            {
                return new ProductResponse
                {
                    ResponseStatus = new ResponseStatus {ErrorCode = "AlreadyActivated"}
                };
            }

            // Key format is validated only when the machine is not standalone; the standalone
            // branch below checks for an existing primary key instead.
            if (!WebService.Instance.IsStandalone)
            {
                bool licenseKeyNew, licenseKeySBS;
                // The two out flags describe the key's format and are passed to the validator in
                // the order SBS, new, which is reversed from this call.
                MSPHelper.CheckLicenseKeyFormat(new[] { request.ProductKey }, out licenseKeyNew, out licenseKeySBS);
                var licenseValidator = new WelmeVio.Windows.Forms.Validation.Validators.LicenceKeyValidator(licenseKeySBS, licenseKeyNew);

                var validationErrors = new List<string>();
                if (!licenseValidator.Validate(request.ProductKey, "", validationErrors))
                {
                    // All validation messages are joined into ErrorCode; for example, two messages
                    // A and B arrive as "A, B".
                    return new ProductResponse
                    {
                        ResponseStatus = new ResponseStatus { ErrorCode = String.Join(", ", validationErrors.ToArray()) }
                    };
                }
            }

            // A standalone machine with a primary product key already set must deactivate that key
            // first, so the localized instruction is returned as the error code.
            if (WebService.Instance.IsStandalone && !String.IsNullOrEmpty(ProductManager.GetInstance().PrimaryProductKey))
            {
                return new ProductResponse
                {
                    ResponseStatus = new ResponseStatus { ErrorCode = LocalizedEnums.ToString(LangEnum.Msg_DeactivateCurrentBammLicense) }
                };
            }

            // Unlike the manual activation endpoints, each PUT builds its own ActivationProcess
            // instead of using a shared activator.
            var activationProcess = new ActivationProcess(BALicenseManager.CurrentBAProductSuite);

            activationProcess.SetAdditionalAttributes();

            // Both proxies are assigned before the product is added and Activate runs.
            activationProcess.MSPProxy = WelmeVio.BA.Licensing.MSPManager.GetInstance();
            activationProcess.MBCProxy = Licensing.MOP.MopManager.RemotableInstance;

            activationProcess.AddProduct(request.ProductKey);

            try
            {
                if (activationProcess.Activate())
                {
                    // The product is looked up again after activation, and the capability code
                    // from the request is echoed in the result.
                    var matchingProduct = ProductManager.GetInstance().Products.FirstOrDefault(p => p.ProductKey == request.ProductKey);
                    if (matchingProduct != null)
                    {
                        return new ProductResponse
                        {
                            Product = MkProduct(matchingProduct, request.CapabilityCode, request.GetMachineId()),
                        };
                    }

                    // Activation succeeded but no product with this key is listed, so an empty
                    // Product is returned instead of an error.
                    return new ProductResponse
                    {
                        Product = new Product(),
                    };
                }
            }
            catch (ActivationProcessException cpe)
            {
                // ActivationProcessException becomes a normal response carrying its message, while
                // any other exception is thrown as a 404.
                return new ProductResponse
                {
                    ResponseStatus = new ResponseStatus { ErrorCode = "Failed to activate product", Message = cpe.Message }
                };
            }
            catch (Exception e)
            {
                throw new HttpError(HttpStatusCode.NotFound, e);
            }


            // Reached when Activate returns false.
            return new ProductResponse
            {
                ResponseStatus = new ResponseStatus
                {
                    ErrorCode = "Failed to activate product"
                }
            };
        }

        protected sealed override ProductResponse ProcessDelete(Product request)
        {
            if (BetaVersion.Instance.IsBetaVersion)
            {
                throw new HttpError(HttpStatusCode.NotFound, "Functionality not available in beta version");
            }

            var deactivationProcess = new DeactivationProcess();

            var matchingProduct = ProductManager.GetInstance().Products.FirstOrDefault(p => p.ProductKey == request.ProductKey);
            if (matchingProduct != null)
            {
                // The stored activation code for this key is fetched through ActivationManager's
                // indexer and handed to the deactivation along with the product.
                var activationCode = ActivationManager.GetInstance()[request.ProductKey];

                deactivationProcess.SetAdditionalAttributes();

                deactivationProcess.AddProduct(matchingProduct, activationCode);

                if (deactivationProcess.Deactivate())
                {
                    return new ProductResponse
                    {
                        Product = MkProduct(matchingProduct, request.CapabilityCode, request.GetMachineId()),
                    };
                }
            }

            // Used both for an unknown key and for a Deactivate that returns false, so the two
            // cases cannot be told apart by status.
            throw new HttpError(HttpStatusCode.NotFound, "Failed to deactivate product");
        }
    }
}
