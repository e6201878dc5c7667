/*
 * Serves GET /accounts by converting every account from WebService.Instance through
 * AccountService.MkAccount, so listed accounts match single-account responses.
 */
using System;
using System.Linq;
using ServiceStack.Logging;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Common.Web;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	class AccountsService : RestServiceBase<AccountsRequest, AccountsResponse>
	{
		protected override AccountsResponse ProcessGet(AccountsRequest request)
		{
			var service=WebService.Instance;
			var response=new AccountsResponse();
			// If this fails, the error is logged at debug level and an AccountsResponse without
			// Accounts set is returned instead of an error.
			try
			{
				response.Accounts=(from AccountInfo a in service.ListAllAccounts()
				                   select AccountService.MkAccount(a, service)).ToList();
			}
			catch(Exception e)
			{
				EventLog.LogDebug("AccountService", "Account listing failed", e.ToString());
			}
			return response;
		}

		public static Link Link()
		{
			return new AccountsRequest().GetLink();
		}
	}

}
