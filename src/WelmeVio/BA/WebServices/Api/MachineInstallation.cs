using WelmeVio.BA.Licensing;
using WelmeVio.IO;
using WelmeVio.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Service for installations
	/// </summary>
	[Authenticate]
	[Route("/uploadfile", "POST", Summary = @"Upload a file", Notes = @"Uploads a file to the machine")]
	[Route("/installfile/{SiteControllerUpdate}", "POST", Summary = @"Install the file", Notes = @"Installs a previously uploaded file")]
	[Route("/heartbeat", "GET", Summary = @"Check service heartbeat", Notes = @"Immediately returns an empty response. Use for monitoring service presence.")]
	public class MachineInstallation : IReturn<MachineInstallationResponse>
	{
		/// <summary>
		/// Gets or sets the name of the file to retreive installation info of.
		/// </summary>
		/// <value>The name of the file to get install info of.</value>
		[ApiMember(Description = @"Filename of file being processed", ParameterType = "body", DataType = "string")]
		public string Filename { get; set; }

		/// <summary>
		/// Gets or sets the Username.
		/// </summary>
		/// <value>The Username.</value>
		[ApiMember(Description = @"Username for installation", ParameterType = "body", DataType = "string", Verb="POST")]
		public string Username { get; set; }

		/// <summary>
		/// Gets or sets the Domain.
		/// </summary>
		/// <value>The Domain.</value>
		[ApiMember(Description = @"Domain for username for installation", ParameterType = "body", DataType = "string", Verb="POST")]
		public string Domain { get; set; }

		/// <summary>
		/// Gets or sets the Password.
		/// </summary>
		/// <value>The Password.</value>
		[ApiMember(Description = @"Password for installation", ParameterType = "body", DataType = "string", Verb="POST")]
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the is site controller update.
		/// </summary>
		/// <value>Whether this is a site controller update.</value>
		[ApiMember(Description = @"Is this a site controller update? Also used to distinguish a /uploadfile POST (if null)", ParameterType = "body", DataType = "string", Verb="POST")]
		public bool? SiteControllerUpdate { get; set; }
	}

	/// <summary>
	/// Response DTO for Machine name based installation response.
	/// </summary>
	public class MachineInstallationResponse : IHasResponseStatus
	{
		/// <summary>
		/// Response status
		/// </summary>
		/// <returns>Response status DTO</returns>
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
