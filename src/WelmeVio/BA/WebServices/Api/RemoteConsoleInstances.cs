/*
 * Declares the authenticated request for a machine's remote console count, and the response that
 * carries the count and the status.
 */
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	[Authenticate]
	public class RemoteConsoleInstances : IHasSelfLink, IHasMachineId, IReturn<RemoteConsoleInstancesResponse>
	{
		public string MachineId { get; set; }
		public bool UseShortTimeout { get; set; }
		public bool KnownReachableOnly { get; set; }
		public Link Link { get; set; }
	}

	public class RemoteConsoleInstancesResponse : IHasResponseStatus
	{
		/// <summary>
		/// Taken directly from GetNumberOfRemoteConsolesOpened.
		/// </summary>
		public int NumberOfRemoteConsole { get; set; }
		public ResponseStatus ResponseStatus { get; set; }
	}
}
