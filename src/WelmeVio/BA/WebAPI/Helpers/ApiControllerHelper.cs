using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;

namespace WelmeVio.BA.WebAPI.Helpers
{
	/// <summary>
	/// Extension helpers for Web API controllers.
	/// </summary>
	public static class ApiControllerHelper
	{
		/// <summary>
		/// Returns null instead of throwing when the controller, request, context or principal is
		/// missing.
		/// </summary>
		public static IIdentity GetRequestIdentity(this ApiController controller)
		{
			if (controller == null)
				return null;
			var request = controller.Request;
			if (request == null)
				return null;
			var context = request.GetRequestContext();
			return context?.Principal?.Identity;
		}

		public static void ValidateParameterNotNull<T>(this ApiController controller, T parameter, string parameterName, [CallerMemberName] string methodName = "<unknown>") where T:class
		{
			// We don't want to instantiate a lots of exceptions on an API, we could use a more efficient exception here...,
			// But since the API must check the parameters anyway due to security, I won't focus on performance here.
			if (parameter == null)
			{
				// HttpException with 400 reports the null parameter with its type, its name and
				// the calling method, which CallerMemberName fills in.
				throw new HttpException(400,$"The required parameter '[{typeof (T)}] {parameterName}' is null in controller method '{controller.GetType()}.{methodName}'");
			}
		}
	}
}
