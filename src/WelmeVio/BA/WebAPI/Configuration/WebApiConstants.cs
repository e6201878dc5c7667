/*
 * Shared Swagger response text for failures returned as OperationResult.
 */
namespace WelmeVio.BA.WebAPI.Configuration
{
    public class WebApiConstants
    {
        public const string OperationResultFailure = "Returns an OperationResult object describing the action failure.";
    }
}
