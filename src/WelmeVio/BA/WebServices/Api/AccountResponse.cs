/*
 * Wraps a single account together with the inherited response status.
 */
using WelmeVio.Globalization;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	public class AccountResponse : HasResponseStatus
	{
		public Account Account { get; set; }
	}

}
