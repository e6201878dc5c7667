/*
 * Adds a self link to the account request shape for returning accounts.
 */
using WelmeVio.Globalization;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	public class Account : AccountRequest, IHasSelfLink
	{
		[Description("Link to this account")]
		public Link Link { get; set; }
	}

}
