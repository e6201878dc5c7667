/*
 * Exposes the contact-support endpoints: a GET that returns the configured support email, a POST
 * that starts sending contact details through the diagnostics sender on a background task, and a
 * POST to /cancel that stops the send and reports progress. Every request takes the sender from
 * DiagnosticsSenderContainer.Instance, so all requests work on the same sender and its Progress.
 * POST refuses to start while Progress.InProgress is set, and Cancel returns that Progress mapped
 * to the API model.
 */
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Custom;
using WelmeVio.Diagnostics;
using WelmeVio.Globalization;
using Swashbuckle.Swagger.Annotations;
using ContactSupportProgress = WelmeVio.BA.WebAPI.Models.ContactSupportProgress;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class ContactSupportController : ApiController
    {
        /// <summary>
        /// Shared by all three actions; Cancel appends "/cancel", so both POST actions sit under
        /// this prefix.
        /// </summary>
        const string ApiRoute = "api/v1/ContactSupport";

        [LocalizedSetting]
        private static string lsOperationIsAlreadyInProgress =
            "Previous operation is not completed yet. Please wait until it will finish.";

        [LocalizedSetting]
        private static string lsFailToCancel = "Cancel failed, there is no ongoing operation to cancel.";


        /// <summary>
        /// Runs once, before the type is first used, so LocalizedSettings.Load for this type has
        /// run before any action returns one of the messages marked [LocalizedSetting].
        /// </summary>
        static ContactSupportController()
        {
            LocalizedSettings.Load(typeof(ContactSupportController));
        }

        /// <summary>
        /// Gets support contact information. Can contact support post </to/operation/ContactSupport> operation
        /// </summary>
        /// <returns>Support contact information</returns>
        [Route(ApiRoute)]
        [ResponseType(typeof(ContactSupportSetup))]
        [SwaggerResponse(HttpStatusCode.OK, "Returns support email taken from CustomBuild.",
            typeof(ContactSupportSetup))]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Get()
        {
            return Ok(new ContactSupportSetup { SupportEmail = CustomBuild.Instance.SupportEmailAddress });
        }

        /// <summary>
        /// Contact support operation. 
        /// Status operation <cref>GET ApiV1ContactSupport</cref>
        /// Cancel operation <cref>POST ApiV1ContactSupportCancel</cref>
        /// </summary>
        /// <param name="details">Provided contact details along with diagnostics collection summary</param>
        /// <returns>OK if started</returns>
        [HttpPost]
        [Route(ApiRoute)]
        [SwaggerResponse(HttpStatusCode.OK, "Message was sent to support.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
            "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Post(ContactSupportDetails details)
        {
            // A missing body binds details to null; the request is rejected with 400 and error
            // code -1 before the sender is touched.
            if (details == null)
            {
                return Content(HttpStatusCode.BadRequest,
                    OperationResult.Error(-1, $"Invalid request body."));
            }


            var diagnosticsSender = DiagnosticsSenderContainer.Instance.DiagnosticsSender;

            if (diagnosticsSender.Progress.InProgress)
            {
                return Content(HttpStatusCode.BadRequest,
                    OperationResult.Error(-1, lsOperationIsAlreadyInProgress));
            }

            // The send runs on the thread pool and 200 is returned at once, so the 200 only means
            // the send was started; its state is kept on the sender's Progress, which Cancel
            // returns.
            Task.Run(() => diagnosticsSender.ContactSupport(details));
            return Ok(OperationResult.Success);
        }

        /// <summary>
        /// Cancel contact support operation.
        /// Starts <cref>POST ApiV1ContactSupport</cref> operation
        /// Gets the status of support operation <cref>GET ApiV1ContactSupport</cref>
        /// </summary>
        /// <returns>Operation status</returns>
        [HttpPost]
        [Route(ApiRoute + "/cancel")]
        [ResponseType(typeof(ContactSupportProgress))]
        public IHttpActionResult Cancel()
        {
            var diagnosticsSender = DiagnosticsSenderContainer.Instance.DiagnosticsSender;
            // Cancel() is always called, and InProgress is read only when it returns false. A 400
            // therefore comes only when nothing was cancelled and nothing is running; if Cancel()
            // returns false while an operation is still in progress, the caller still gets 200
            // with the current progress.
            if (!diagnosticsSender.Cancel() && !diagnosticsSender.Progress.InProgress)
            {
                return Content(HttpStatusCode.BadRequest,
                    OperationResult.Error(-1, lsFailToCancel));
            }

            return Ok(MapperHelper.Map<ContactSupportProgress>(diagnosticsSender.Progress));
        }
    }
}
