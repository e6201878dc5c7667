/*
 * Runs the validators named in a request and returns one result per validator. If the factory
 * builds fewer or more validators than were named, a 404 lists the requested names instead.
 * Otherwise each validator checks the whole request in turn.
 */
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;

namespace WelmeVio.BA.WebAPI.Controllers
{
    [RoutePrefix("api/v1/Validation")]
    public class ValidationController : ApiController
    {
        [ResponseType(typeof(IEnumerable<ValidationResult>))]
        public IHttpActionResult Post(ValidationRequest request)
        {
            var validators = ModelValidatorFactory.Instance.Create(request.ValidatorsRequired);
            // Only the counts are compared, not which names were resolved.
            if (validators.Count != request.ValidatorsRequired.Count)
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1,
                    $"Some or all validators in ({String.Join(",", request.ValidatorsRequired)}) not found", ""));
            }

            var results = new List<ValidationResult>();
            foreach (var validator in validators)
            {
                var result = validator.Validate(request);
                results.Add(result);
            }

            return Ok(results);
        }
    }
}
