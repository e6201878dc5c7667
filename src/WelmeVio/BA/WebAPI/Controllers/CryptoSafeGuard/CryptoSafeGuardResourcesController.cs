/*
 * Returns the CryptoSafeGuard resources through one GET route. It passes the injected resource
 * provider to the mapper and sends back the CryptoSafeGuardResources model built from it. The
 * controller holds no state beyond its two injected dependencies, which are set in the
 * constructor.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    /// <summary>
    /// CryptoSafeGuard Resources.
    /// </summary>
    public class CryptoSafeGuardResourcesController : ApiController
    {
        #region --- Constants ---

        /// <summary>
        /// Api route.
        /// </summary>
        private const string ApiRoute = "api/v1/CryptoSafeGuard/Resources";

        #endregion --- Constants ---

        #region --- Fields ---

        /// <summary>
        /// Mapper helper.
        /// </summary>
        private readonly IMapperHelper mapperHelper;

        /// <summary>
        /// CryptoSafeGuard resource provider.
        /// </summary>
        private readonly ICryptoSafeGuardResourceProvider resourceProvider;

        #endregion --- Fields ---

        #region --- Init / Clean Up ---

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="resourceProvider">CryptoSafeGuard resource provider.</param>
        public CryptoSafeGuardResourcesController(ICryptoSafeGuardResourceProvider resourceProvider, IMapperHelper mapperHelper)
        {
            // Both dependencies are stored as given, and the controller does not check them for
            // null.
            this.resourceProvider = resourceProvider;
            this.mapperHelper = mapperHelper;
        }

        #endregion --- Init / Clean Up ---

        #region --- Methods ---

        /// <summary>
        /// Get CryptoSafeGuard resources.
        /// </summary>
        [Route(ApiRoute)]
        [ResponseType(typeof(CryptoSafeGuardResources))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard resources.", typeof(CryptoSafeGuardResources))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Get()
        {
            // The whole provider object goes to the mapper, which builds the response model from
            // it when this request runs. No request parameters affect the result.
            CryptoSafeGuardResources resources = mapperHelper.Map<CryptoSafeGuardResources>(resourceProvider);

            // On success this returns 200 with the model. A failure inside the provider or the
            // mapping is left to the framework, and the attributes document that case as a 500
            // with an OperationResult.
            return Ok(resources);
        }

        #endregion --- Methods ---
    }
}
