/*
 * Runs MOP requests that callers pass in as delegates. Before sending, it checks that the build
 * has MOP enabled, unless the caller opts out. It then returns either nothing or a value picked
 * out of the typed response. The two-argument overload always requires MOP.
 */
namespace WelmeVio.BA.WebAPI.Services
{
	using System;
	using System.Web;

	using WelmeVio.BA.Licensing.MOP;
	using WelmeVio.BA.Licensing.MOP.API;
	using WelmeVio.BA.WebAPI.Models;
	using WelmeVio.Custom;

	public class MopService : IMopService
	{
		public object SendMopRequest<T>(Func<MopResponse> sendRequestDelegate, Func<T, object> extractPropertyDelegate) 
			where T : MopResponse
		{
			return this.SendMopRequest(sendRequestDelegate, extractPropertyDelegate, true);
		}

		public object SendMopRequest<T>(Func<MopResponse> sendRequestDelegate, Func<T, object> extractPropertyDelegate, bool requiresMopEnabled) 
			where T : MopResponse
		{
			if (requiresMopEnabled)
			{
				ValidateMopEnabled();
			}
			
			// The cast throws InvalidCastException if the delegate returns another response type,
			// while a null response passes the cast and reaches the extractor as null.
			var response = (T)sendRequestDelegate();

			return extractPropertyDelegate(response);
		}

		public void SendMopRequest(Func<MopResponse> sendRequestDelegate, bool requiresMopEnabled)
		{
			if (requiresMopEnabled)
			{
				ValidateMopEnabled();
			}

			sendRequestDelegate();
		}

		private void ValidateMopEnabled() 
		{
			if (!CustomBuild.Instance.MOPEnabled)
			{
				// The check runs before the request delegate, so a disabled build never sends the
				// request and gets status 403 instead.
				throw new HttpException(System.Net.HttpStatusCode.Forbidden.GetHashCode(), "MOP not supported");
			}
		}
    }
}
