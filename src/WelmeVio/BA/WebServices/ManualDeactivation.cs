/*
 * Exposes an authenticated GET endpoint that deactivates one product by key and returns the text
 * of the deactivation request file, so that text can be carried to another machine. ProcessGet
 * calls SaveDeactivationRequestFile. That helper looks up the product and its activation code,
 * runs a DeactivationProcess into the temporary work directory, reads the produced file back and
 * deletes it. Every failure inside the helper becomes an empty string, which ProcessGet turns into
 * a 400 error with a localized deactivation-failure message.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.ComponentModel;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.Net;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.WebServices;
using WelmeVio.Globalization;
namespace WelmeVio.BA.WebServices
{
    /// <summary>
    /// Requests without an authenticated session are refused before ProcessGet runs.
    /// </summary>
    [ServiceStack.ServiceInterface.Authenticate]
    [Route("/manualdeactivation/{ProductKey}", "GET",
                Summary = "Manual Deactivation",
                Notes = "Do the deactivation and generate the file for manual deactivation.  If content type of 'text/x-badeactivate' is requested (e.g. through 'Accept' header or '?format' query parameter) then response will be sent as a .xml file that can be opened on the remote machine.")]
    public class ManualDeactivation : IReturn<ManualDeactivationResponse>
    {
        [Description("Product key to deactivate")]
        public string ProductKey { get; set; }
    }
    public class ManualDeactivationResponse : ServiceStack.ServiceInterface.ServiceModel.IHasResponseStatus, IHasDeactivationFile
    {
        [Description("Contents of the deactivation request file")]
        public string BaDeactivationRequestFileContents { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }
    public class ManualDeactivationService : RestServiceBase<ManualDeactivation, ManualDeactivationResponse>
    {
        /// <summary>
        /// Returns the request file text plus a trailing line break, or an empty string when the
        /// key matches no product, BeginDeactivate returns false, or any step throws.
        /// </summary>
        protected string SaveDeactivationRequestFile(string productKey)
        {
            try
            {
                string workDir = BasicPreferences.GetInstance().TemporaryWorkDirectory;
                // The key comparison is ordinal and case-sensitive, so a key that differs only in
                // case finds no product.
                var product =
                    ProductManager.GetInstance().Products.FirstOrDefault(p => p.ProductKey == productKey);

                if (product != null)
                {
                    var activationCode = ActivationManager.GetInstance()[productKey];
                    DeactivationProcess jobDeactivation = new DeactivationProcess();
                    jobDeactivation.SetAdditionalAttributes();

                    jobDeactivation.AddProduct(product, activationCode);

                    string filename;
                    // BeginDeactivate reports the name of the file it wrote inside workDir through
                    // filename, and that file is read only when it returns true.
                    if(jobDeactivation.BeginDeactivate(workDir, out filename))
                    {
                        // Upgrade protection is cleared as soon as deactivation has begun and
                        // before the file is read, so a later read failure still leaves it
                        // cleared.
                        ProductManager.GetInstance().UpgradeProtectionExpiry = DateTime.MinValue;

                        string fullPath = Path.Combine(workDir, filename);
                        StringBuilder output = new StringBuilder(File.ReadAllText(fullPath));
                        output.AppendLine();

                        try
                        {
                            File.Delete(fullPath);
                        } 
                        catch
                        { 
                            // ignore failure to delete the file - it's only of worry and we'll succeed.
                        }

                        return output.ToString();
                    }

                }
                
            }
            catch (Exception ex)
            {
                // The exception is logged at verbose debug level and then falls through to the
                // empty-string result.
                EventLog.LogError(ErrorLevel.DebugVerbose, "ManualDeactivation", "", "Failed to create deactivation file", ex);
            }

            return string.Empty;
        }

        protected sealed override ManualDeactivationResponse ProcessGet(ManualDeactivation request)
        {
            ManualDeactivationResponse response = new ManualDeactivationResponse
            {
                BaDeactivationRequestFileContents = SaveDeactivationRequestFile(request.ProductKey)
            };
            // An empty result is the helper's only failure signal, so it is mapped to 400 Bad
            // Request rather than returned as an empty file.
            if (string.IsNullOrEmpty(response.BaDeactivationRequestFileContents))
            {
                throw new HttpError(HttpStatusCode.BadRequest, LocalizedEnums.ToString(LangEnum.Deactivation_Failure));
            }

            return response;
        }
    }
}
