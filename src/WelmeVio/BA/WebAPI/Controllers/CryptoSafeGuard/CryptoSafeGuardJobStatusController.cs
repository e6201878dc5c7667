/*
 * Serves the CryptoSafeGuard job status on one route in both directions: GET hands the injected
 * status facade to the mapper and returns the CryptoSafeGuardJobStatusInfo built from it, and PUT
 * writes the JobStatus value from the request body onto that same facade. The facade is the only
 * state the two actions share, and the controller keeps none of its own.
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
    /// CryptoSafeGuard JobStatus.
    /// </summary>
    public class CryptoSafeGuardJobStatusController : ApiController
    {
        #region --- Constants ---

        /// <summary>
        /// Api route.
        /// </summary>
        private const string ApiRoute = "api/v1/CryptoSafeGuard/JobStatus";

        #endregion --- Constants ---

        #region --- Fields ---

        /// <summary>
        /// Get reads from this facade and Put writes to it; it is set once in the constructor.
        /// </summary>
        private readonly ICryptoSafeGuardStatusFacade statusFacade;

        /// <summary>
        /// Turns the facade into the web API model that Get returns.
        /// </summary>
        private readonly IMapperHelper mapperHelper;

        #endregion --- Fields ---

        #region --- Constructor ---

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="statusFacade">Status facade.</param>
        public CryptoSafeGuardJobStatusController(ICryptoSafeGuardStatusFacade statusFacade, IMapperHelper mapperHelper)
        {
            this.statusFacade = statusFacade;
            this.mapperHelper = mapperHelper;
        }

        #endregion --- Constructor ---

        #region --- Methods ---

        /// <summary>
        /// Get CryptoSafeGuard job status.
        /// </summary>
        [Route(ApiRoute)]
        [ResponseType(typeof(CryptoSafeGuardJobStatusInfo))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard job status.", typeof(CryptoSafeGuardJobStatusInfo))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Get()
        {
            // The whole facade is passed to the mapper, which builds the response model from it at
            // the time of this request.
            CryptoSafeGuardJobStatusInfo jobStatusInfo = mapperHelper.Map<CryptoSafeGuardJobStatusInfo>(statusFacade);

            return Ok(jobStatusInfo);
        }

        /// <summary>
        /// Set CryptoSafeGuardEngine current job status value.
        /// </summary>
        /// <param name="status">Current job status value.</param>
        [Route(ApiRoute)]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "CryptoSafeGuard job status was updated.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Put(CryptoSafeGuardJobStatusInfo status)
        {
            // Web API leaves status null when there is no body it can bind to the model, for
            // example an empty body, so such requests stop here before the facade is touched.
            if(status == null)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, "Invalid request body.", ""));
            }

            // Only JobStatus is taken from the body, and any other values the client sends in the
            // model are not applied.
            statusFacade.JobStatus = status.JobStatus;

            return Ok(OperationResult.Success);
        }

        #endregion --- Methods ---
    }
}
