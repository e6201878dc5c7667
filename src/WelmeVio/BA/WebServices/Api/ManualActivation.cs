/*
 * Produces an offline activation request for one product key and returns its text. ProcessGet
 * calls SaveActivationRequestFile, which loads the key into the activator shared through
 * BAMMActivation.Instance. BeginActivate then writes a request file into the temporary work
 * directory, and the helper reads it back and deletes it. Every failure inside that helper is
 * logged and turned into an empty string. ProcessGet answers an empty string with HTTP 400 and the
 * localized activation failure text.
 */
using System;
using System.ComponentModel;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.IO;
using System.Net;
using System.Text;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Request for Manual activation of specified product.
    /// </summary>
    [AuthenticateAttribute]
    [Route("/manualactivation/{ProductKey}", "GET",
        Summary = "Manual Activation",
        Notes = "Get the file for manual activation.  If content type of 'text/x-baactivate' is requested (e.g. through 'Accept' header or '?format' query parameter) then response will be sent as a .xml file that can be opened on the remote machine.")]
    public class ManualActivation : IReturn<ManualActivationResponse>
    {
        [Description("Product key to activate")]
        public string ProductKey { get; set; }
    }

    /// <summary>
    /// The Response DTO for manual activation of specified product.
    /// </summary>
    public class ManualActivationResponse : IHasResponseStatus, IHasActivationFile
    {
        [Description("Contents of the activation request file")]
        public string BaActivationRequestFileContents { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Provides info required for manual activation of the specified product.
    /// </summary>
    public class ManualActivationService : RestServiceBase<ManualActivation, ManualActivationResponse>
    {
        /// <summary>
        /// Saves the file into temporary location.
        /// </summary>
        protected string SaveActivationRequestFile(string productKey)
        {
            try
            {
                var stTempLocation = Preferences.BasicPreferences.GetInstance().TemporaryWorkDirectory;

                var activationProcess = BAMMActivation.Instance.Activator;

                // The activator is shared, so its product list is cleared first; otherwise keys
                // added by earlier calls would also end up in this request file.
                activationProcess.ClearProducts();
                activationProcess.AddProduct(productKey);
                activationProcess.SetAdditionalAttributes();

                string stDestinationFileName;
                // BeginActivate reports success and gives back only a file name, which is joined
                // to the temp directory below.
                if (activationProcess.BeginActivate(stTempLocation, out stDestinationFileName))
                {
                    var stDestinationFile = Path.Combine(stTempLocation, stDestinationFileName);
                    var result = new StringBuilder(File.ReadAllText(stDestinationFile));
                    // The appended line break means a successful read never yields an empty
                    // string, so ProcessGet can treat empty as failure even when the file itself
                    // is empty.
                    result.AppendLine();

                    try
                    {
                        // A failed delete is ignored; the contents already read are still
                        // returned.
                        File.Delete(stDestinationFile);
                    }
                    catch
                    {
                    }

                    return result.ToString();
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Major, "ManualActivation", "",
                    "Failed to create activation file", e);
            }

            // Reached when BeginActivate returns false or after an exception has been logged.
            return String.Empty;
        }

        protected sealed override ManualActivationResponse ProcessGet(ManualActivation request)
        {
            var result = new ManualActivationResponse
            {
                BaActivationRequestFileContents = SaveActivationRequestFile(request.ProductKey)
            };

            if (String.IsNullOrEmpty(result.BaActivationRequestFileContents))
            {
                throw new HttpError(HttpStatusCode.BadRequest, LocalizedEnums.ToString(LangEnum.Activation_Failure));
            }

            return result;
        }
    }
}
