/*
 * Exposes one GET endpoint that returns the CryptoSafeGuard run status. The status facade itself
 * is handed to the mapper helper, which builds the CryptoSafeGuardRunStatusInfo response, so the
 * fields returned depend entirely on that mapping.
 */
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using Swashbuckle.Swagger.Annotations;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    public class CryptoSafeGuardRunStatusController : ApiController
    {
        /// <summary>
        /// The API route for the CryptoSafeGuardRunStatusController.
        /// </summary>
        private const string ApiRoute = "api/v1/CryptoSafeGuard/RunStatus";

        private readonly ICryptoSafeGuardStatusFacade statusFacade;
        private readonly IMapperHelper mapperHelper;

        public CryptoSafeGuardRunStatusController(ICryptoSafeGuardStatusFacade statusFacade, IMapperHelper mapperHelper)
        {
            this.statusFacade = statusFacade;
            this.mapperHelper = mapperHelper;
        }

        [Route(ApiRoute)]
        [ResponseType(typeof(CryptoSafeGuardRunStatusInfo))]
        [Swashbuckle.Swagger.Annotations.SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard run status.", typeof(CryptoSafeGuardRunStatusInfo))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Get()
        {
            // The mapping runs on every request, so each response reflects the facade's state at
            // the time of the call.
            return Ok(mapperHelper.Map<CryptoSafeGuardRunStatusInfo>(statusFacade));
        }
    }
}
