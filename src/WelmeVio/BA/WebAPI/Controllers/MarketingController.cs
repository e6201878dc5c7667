/*
 * Reads and writes the marketing attribution settings, an email address and whether that address
 * was requested, through the injected IAttributionSettings. GET and PUT share one route and are
 * told apart by their HTTP verb attributes. GET copies both values into the API model. PUT passes
 * both fields of the request model to SaveSettings and answers with OperationResult.Success.
 */
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.Marketing;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;
using Swashbuckle.Swagger.Annotations;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class MarketingController : ApiController
    {
        #region Private Members

        /// <summary>
        /// Injected by the container; NinjectBinder binds IAttributionSettings to
        /// AttributionSettings in singleton scope, so every controller instance reads and saves
        /// through the same object.
        /// </summary>
        private readonly IAttributionSettings _attributionSettings;

        #endregion Private Members

        #region Constructors

        public MarketingController(IAttributionSettings settings)
        {
            _attributionSettings = settings;
        }

        #endregion Constructors

        #region Public Members

        /// <summary>
        /// Gets attribution settings.
        /// </summary>
        /// <returns>If successful, a json list of settings is returned.</returns>
        /// <to>
        /// <cref>ApiV1MarketingAttribution PUT</cref>
        /// </to>
        [Route("api/v1/Marketing/Attribution")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Attribution settings were retrieved successfully.", Type = typeof(Models.MOP.AttributionSettings))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Returns an OperationResult object describing the action failure.", Type = typeof(OperationResult))]
        [HttpGet]
        public IHttpActionResult GetAttributionSettings()
        {
            var model = new Models.MOP.AttributionSettings
                        {
                            EmailAddress = _attributionSettings.EmailAddress,
                            EmailAddressRequested = _attributionSettings.EmailAddressRequested
                        };
            return Ok(model);
        }

        /// <summary>
        /// Update the attribution settings.
        /// </summary>
        /// <returns>If successful, a status code 200.</returns>
        [Route("api/v1/Marketing/Attribution")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Attribution settings were saved successfully.",
            Type = typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Returns an OperationResult object describing the action failure.", Type = typeof(OperationResult))]
        [HttpPut]
        [ResponseType(typeof(Models.MOP.EvaluateResponse))]
        public IHttpActionResult SaveAttributionSettings(Models.MOP.AttributionSettings settings)
        {
            // Runs before settings is dereferenced, because a request without a body binds this
            // parameter to null.
            this.ValidateParameterNotNull(settings, nameof(settings), nameof(SaveAttributionSettings));
            // Both values are saved in one call. If a request omits one of them, the model
            // property's default value is passed in its place, not the stored value.
            _attributionSettings.SaveSettings(settings.EmailAddress, settings.EmailAddressRequested);
            return Ok(OperationResult.Success);
        }

        #endregion Public Members
    }
}
