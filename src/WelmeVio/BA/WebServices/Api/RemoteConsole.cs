/*
 * Declares the remote console request and response types. The request is routed by machine id,
 * with a second route that adds a job key, and needs an authenticated session. The response echoes
 * the request and carries the generated RDP text as a string, which is sent as a .rdp file when
 * that content type is asked for.
 */
using System.ComponentModel;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	[Route("/machines/{MachineId}/remoteconsoleconnection/job/{JobToEdit}", verbs: "GET", Summary = "Remote console job edit", Notes = "Get details for how to open a remote console on the specified machine and edit the specified job.  If content type of 'text/x-baremote' is requested (e.g. through 'Accept' header or '?format' query parameter) then response will be sent as a .rdp file that can be opened on the remote machine.")]
	[Route("/machines/{MachineId}/remoteconsoleconnection", verbs: "GET", Summary = "Remote console", Notes = "Get details for how to open a remote console on the specified machine.  If content type of 'text/x-baremote' is requested (e.g. through 'Accept' header or '?format' query parameter) then response will be sent as a .rdp file that can be opened on the remote machine.")]
	[Authenticate]
	[MachineNotFoundApiResponse]
	public class RemoteConsole : IHasSelfLink, IHasMachineId, IHasRemoteHostIp, IReturn<RemoteConsoleResponse>
	{
		[MachineIdApiMember]
		public string MachineId { get; set; }
		[KnownReachableOnlyApiMember]
		public bool UseShortTimeout { get; set; }
		[KnownReachableOnlyApiMember]
		public bool KnownReachableOnly { get; set; }
		[ApiMember(Description = "Remote hostname or IP address", ParameterType = "query", DataType = "string", IsRequired = true, Verb = "GET")]
		public string RemoteHost { get; set; }
		/// <summary>
		/// Filled only by the route with a {JobToEdit} segment, and passed through unchanged to
		/// RemoteConsoleInfo.
		/// </summary>
		[ApiMember(Description = "Job key of the job to edit", ParameterType = "path", DataType = "string", IsRequired = false, Verb = "GET")]
		public string JobToEdit { get; set; }
		[Description("Link to this resource")]
		public Link Link { get; set; }
	}

	public class RemoteConsoleResponse : IHasResponseStatus, IHasBaRemoteFile
	{
		[Description("Remote console")]
		public RemoteConsole RemoteConsole { get; set; }

		/// <summary>
		/// Set from RemoteConsoleInfo.SaveToRDP, and the response is still returned when this is
		/// empty.
		/// </summary>
		[Description("Contents of the .bar file")]
		public string BaRemoteFileContents { get; set; }

		[ResponseStatusDescription] public ResponseStatus ResponseStatus { get; set; }
	}
}
