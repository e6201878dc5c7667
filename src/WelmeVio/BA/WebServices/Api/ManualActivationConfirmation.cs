/*
 * Completes an offline activation from the text of a confirmation file sent in the POST body.
 * ProcessPost writes that text to a temporary file and closes it. It then passes the file's path
 * to CompleteActivate on the activator shared through BAMMActivation.Instance and deletes the
 * file. A false result or any exception ends in HTTP 400 with the localized activation failure
 * text. On success the response body is empty and the status code alone signals success.
 */
using System;
using System.IO;
using System.Net;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.Globalization;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Request for Manual activation confirmation
    /// </summary>
    [AuthenticateAttribute]
    [Route("/manualactivationconfirmation", "POST",
        Summary = "Process XML file issued by the PrineRex web activation.",
        Notes = "This action is using BA manual activation at the stage where the specified file is taken as a web confirmation of the license activation process.")]
    public class ManualActivationConfirmation : IReturn<ManualActivationConfirmationResponse>
    {
        /// <summary>
        /// The content of the confirmation file
        /// </summary>
        [ApiMember(DataType = "string", IsRequired = true, ParameterType = "body", Verb = "POST",
            Description = "The content of the confirmation file")]
        public string ConfirmationFileContent { get; set; }
    }

    /// <summary>
    /// The Response DTO for manual activation confirmation.
    /// </summary>
    public class ManualActivationConfirmationResponse : IHasResponseStatus
    {
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Provides info required for manual activation confirmation
    /// </summary>
    public class ManualActivationConfirmationService : RestServiceBase<ManualActivationConfirmation, ManualActivationConfirmationResponse>
    {
        protected sealed override ManualActivationConfirmationResponse ProcessPost(ManualActivationConfirmation request)
        {
            var result = new ManualActivationConfirmationResponse();

            var _confirmationFileContent = request.ConfirmationFileContent;
            var stTempConfirmationFile = WelmeVio.IO.PathHandler.GetTempFileName("MAC01");

            // The using block closes the writer, so the whole content is flushed before
            // CompleteActivate reads the file.
            using (var streamWriter = new StreamWriter(stTempConfirmationFile))
            {
                streamWriter.Write(_confirmationFileContent);
            }

            var activationProcess = BAMMActivation.Instance.Activator;

            try
            {
                var response = activationProcess.CompleteActivate(stTempConfirmationFile);

                try
                {
                    // The file is deleted right after CompleteActivate returns, before its result
                    // is checked; a failed delete is ignored.
                    File.Delete(stTempConfirmationFile);
                }
                catch
                {
                }

                if (!response)
                {
                    // This HttpError is thrown inside the try, so the handler below catches it and
                    // throws a new HttpError built from its message.
                    throw new HttpError(HttpStatusCode.BadRequest, LocalizedEnums.ToString(LangEnum.Activation_Failure));
                }
            }
            catch (Exception ex)
            {
                // Every failure path leaves through here as a 400 whose extra text is the caught
                // exception's message.
                throw new HttpError(HttpStatusCode.BadRequest, LocalizedEnums.ToString(LangEnum.Activation_Failure), ex.Message);
            }

            return result;
        }
    }
}
