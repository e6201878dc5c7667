using System.ComponentModel;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Data transfer object for responding to a request for an activity tree.
	/// </summary>
	/// <seealso cref="Activity"/>
	public class ActivityResponse : IHasResponseStatus
	{
		/// <summary>
		/// Root node of the activity tree.
		/// </summary>
		[Description("The requested activity")]
		public Activity Activity { get; set; }

		/// <summary>
		/// Status of request.
		/// </summary>
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}

}
