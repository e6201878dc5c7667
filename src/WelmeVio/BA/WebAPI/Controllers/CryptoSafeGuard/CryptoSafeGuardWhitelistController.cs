/*
 * Web API endpoints for the CryptoSafeGuard whitelist of one category, sharing a single route and
 * chosen by the Get, Post and Delete method-name convention. GET returns the category's entries
 * from the user-source whitelist. POST and DELETE hand the body's list to the whitelist service to
 * add or remove entries and reply with OperationResult.Success. A missing list gives 400 with an
 * OperationResult error. Exceptions from the service are not caught here.
 */
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.WebAPI.Configuration;
using WelmeVio.BA.WebAPI.Controllers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using WelmeVio.Ransomware.Services;
using WelmeVio.Ransomware.Whitelists;
using Swashbuckle.Swagger.Annotations;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    public class CryptoSafeGuardWhitelistController : ApiController
    {
        private const string ApiRoute = "api/v1/CryptoSafeGuard/Whitelist/{category}/Entries";
        private readonly IWhitelistService whitelistService;

        public CryptoSafeGuardWhitelistController(IWhitelistService whitelistService)
        {
            this.whitelistService = whitelistService;
        }

        [Route(ApiRoute)]
        [ResponseType(typeof(CryptoSafeGuardSettings))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard whitelist entries of the specified category.", typeof(List<string>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, WebApiConstants.OperationResultFailure, typeof(OperationResult))]
        public IHttpActionResult Get(WhitelistCategory category)
        {
            // Only the entries created on this system (the user's) are loaded, not the system
            // whitelist.
            IWhitelist whitelist = whitelistService.LoadWhitelist(WhitelistSource.User);
            // Entries come from the whitelist indexer for the category taken from the route.
            List<string> entries = whitelist[category];
            return Ok(entries);
        }

        [Route(ApiRoute)]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "CryptoSafeGuard whitelist entries of the specified category were added.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, WebApiConstants.OperationResultFailure, typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, WebApiConstants.OperationResultFailure, typeof(OperationResult))]
        public IHttpActionResult Post(WhitelistCategory category, List<string> entries)
        {
            // Null when the request has no body that binds to a list; an empty list is not
            // rejected and passes through to the service.
            if (entries == null)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, "No whitelist entries to add have been specified.",""));
            }

            // The category is passed as given; the service decides how entries are stored.
            whitelistService.AddWhitelistEntries(category, entries);
            return Ok(OperationResult.Success);
        }

        [Route(ApiRoute)]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "CryptoSafeGuard whitelist entries of the specified category were removed.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, WebApiConstants.OperationResultFailure, typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, WebApiConstants.OperationResultFailure, typeof(OperationResult))]
        public IHttpActionResult Delete(WhitelistCategory category, List<string> entries)
        {
            // Same rule as Post: a missing list gives 400, while an empty list reaches the
            // service.
            if (entries == null)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, "No whitelist entries to remove have been specified.",""));
            }

            // Entries are removed for the route's category only.
            whitelistService.RemoveWhitelistEntries(category, entries);
            return Ok(OperationResult.Success);
        }
    }
}
