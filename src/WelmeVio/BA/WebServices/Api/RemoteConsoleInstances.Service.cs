/*
 * Answers GET with the number of remote consoles opened, as reported by the shared WebService
 * instance. The request's machine id is used only for cache keys and links, and the count is
 * fetched without it.
 */
using System.Collections.Generic;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	public class RemoteConsoleInstancesService : RoutableRestServiceBase<RemoteConsoleInstances, RemoteConsoleInstancesResponse>
	{
		#region service functions

		public static Link Link(MachineId machineId)
		{
			// Converts the MachineId value to its string form for the request.
			return new RemoteConsoleInstances {MachineId = (string)machineId}.GetLink("GET");
		}

		#endregion

		protected override HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}

		protected sealed override RemoteConsoleInstancesResponse ProcessGet(RemoteConsoleInstances request)
		{
			var service = WebService.Instance;
			var numRemoteConsole = service.GetNumberOfRemoteConsolesOpened();
			return new RemoteConsoleInstancesResponse { NumberOfRemoteConsole = numRemoteConsole };
		}

		#region helpers

		public class Helper : HelperBase
		{
			protected override IEnumerable<string> GetKeyFields(RemoteConsoleInstances request)
			{
				return CollectKeys(request.MachineId);
			}
		}

		#endregion
	}
}
