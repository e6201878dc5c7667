/*
 * Declares GET /accounts, the request for the list of every account, which only authenticated
 * callers with the Admin role may send.
 */
using ServiceStack.Logging;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Common.Web;

using WelmeVio.Logging;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	[Authenticate]
	[RequiredRole("Admin")]
	[Route("/accounts", "GET", Summary="Get account list", Notes="Return list of all user accounts")]
	public class AccountsRequest : IReturn<AccountsResponse> {}

}
