/*
 * Wraps a list of accounts together with the inherited response status.
 */
using System.Collections.Generic;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	public class AccountsResponse : HasResponseStatus
	{
		public List<Account> Accounts { get; set; }
	}

}
