/*
 * Defines the authenticated ServiceStack request for POST /machines/{MachineId}/enableremoting,
 * which names the target machine, its timeout and reachability options, and the Windows
 * credentials to use. The same type also carries the result fields ScriptExecuted and ErrorOutput,
 * and RemoteEnablerResponse returns a filled-in copy in EnabledStatus next to a ResponseStatus for
 * failures.
 */
using System.ComponentModel;
using WelmeVio.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    [Authenticate]
    [Route("/machines/{MachineId}/enableremoting", "POST",
        Summary = "Enable remoting",
        Notes = "Enable PowerShell remoting on the specified machine")]
    public class RemoteEnabler : IHasMachineId, IReturn<RemoteEnablerResponse>, IReturn
    {
        [MachineIdApiMember]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }

        [ApiMember(DataType = "string", ParameterType = "query", Description = "Windows username")]
        public string Username { get; set; }

        [ApiMember(DataType = "string", ParameterType = "query", Description = "Windows domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Unlike Username and Domain, which travel in the query string, the password is declared
        /// as a body parameter.
        /// </summary>
        [ApiMember(DataType = "string", ParameterType = "body", Description = "Windows password")]
        public string Password { get; set; }
        
        /// <summary>
        /// ScriptExecuted and ErrorOutput are result fields, read from the copy returned in
        /// EnabledStatus rather than set by the caller.
        /// </summary>
        [Description("Was the script executed?")]
        public bool ScriptExecuted { get; set; }

        [Description("Errors returned - empty string means no errors")]
        public string ErrorOutput { get; set; }
    }

    public class RemoteEnablerResponse : IHasResponseStatus
    {
        [Description("Response details")]
        public RemoteEnabler EnabledStatus { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
