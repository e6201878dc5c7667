/*
 * Declares the GET request and response shapes for a machine's configured mail server status. The
 * response carries a MailServerStatus object, an ErrorMessage that is empty when no error
 * occurred, and the usual ResponseStatus.
 */
using System.ComponentModel;
using System.Linq;
using System.Web;
using WelmeVio.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Request status of configured mail server
    /// </summary>
    [Route("/machines/{MachineId}/notifications/mailserverstatus", "GET",
    Summary = "Get mail server setup status",
    Notes = "Get status for configured mail server")]
    public class MailServerStatus : IHasMachineId, IReturn<MailServerStatusResponse>
    {
        [MachineIdApiMember()]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember()]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember()]
        public bool KnownReachableOnly { get; set; }

        [ApiMember(Description = "Is mail server enabled?", IsRequired = true,
            ParameterType = "body", DataType = "boolean", Verb = "GET")]
        [Description("Is mail server enabled?")]
        public bool Enabled { get; set; }

    }

    /// <summary>
    /// Response to a mail server status request
    /// </summary>
    public class MailServerStatusResponse : IHasResponseStatus
    {
        /// <summary>
        /// Reuses the request type as the status payload, so its Enabled flag is the status field
        /// carried back.
        /// </summary>
        [Description("Mail server status")]
        public MailServerStatus MailServerStatus { get; set; }

        [Description("Error message from status check. Empty if no error.")]
        public string ErrorMessage { get; set; }

        [ResponseStatusDescriptionAttribute]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
