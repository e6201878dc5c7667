/*
 * Declares the data shapes for managing installed software versions on a machine; no service logic
 * is here. VersionManagementInfo is both the request and the information record for three routes:
 * reading version info, reading the progress of a download by ID, and starting a download of the
 * latest version. Because it implements the async ID and status interfaces, one object can carry
 * installed, available and push-deployment versions together with the progress of an ongoing
 * operation. The response wraps one such record with the list of ongoing operation IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.ComponentModel;
using ServiceStack;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.Common;
using WelmeVio.BA.Core;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.WebServices;
using WelmeVio.Threading;
using WelmeVio.Diagnostics;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Functional.Async;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Progress record for an asynchronous operation. Progress, error fields and PercentComplete
	/// report state, and Info holds the related VersionManagementInfo.
	/// </summary>
	public class DownloadProgress : IHasAsyncStatus, IHasAsyncInfoStatus<VersionManagementInfo>
	{
		public AsyncProgressState Progress { get; set; }
		public string ErrorMessage { get; set; }
		public string ErrorCode { get; set; }
		public int PercentComplete { get; set; }
		public VersionManagementInfo Info { get; set; }

	}
	
		
	/// <summary>
	/// Fields without ApiMember attributes are output only; the request's ID and
	/// RequestedVersion/RequestedReleaseType are the inputs for the progress and download routes.
	/// </summary>
	[Authenticate]
	[Route("/machines/{MachineId}/versioninfo", "GET", Summary="Get machine version information", Notes="Get information about the PrineRex installation's installed and available versions.")]
	[Route("/machines/{MachineId}/versioninfo/{ID}", "GET", Summary="Get info on ongoing download", Notes="Get information on ongoing BA installer download from download.example")]
	[Route("/machines/{MachineId}/downloadlatestversion", "PUT", Summary="Download latest version from download.example", Notes="Downloads latest available version from download.example and updates webservice config to indicate new available version")]
	[MachineNotFoundApiResponse]
	public class VersionManagementInfo : IHasMachineId, IHasAsyncID, IHasAsyncStatus, IReturn<VersionManagementInfoResponse>
	{
		[MachineIdApiMember]
		public string MachineId { get; set; }
		
		[UseShortTimeoutApiMember]
		public bool UseShortTimeout { get; set; }

		[KnownReachableOnlyApiMember]
		public bool KnownReachableOnly { get; set; }
		
		[ApiMember(IsRequired=false, ParameterType="query", DataType="boolean", Description="Ping the machine's site to ensure that all details are up-to-date")]
		public bool Ping { get; set; }
		
		/// <summary>
		/// Filled from the path on the progress route only; empty on the plain info route.
		/// </summary>
		[ApiMember(IsRequired=false, ParameterType="path", DataType="string", Verb="GET", Description="Asynchronous ID")]
		[Description("Asynchronous ID - use to look up progress of a specific asynchronous operation")]
		public string ID { get; set; }
		
		/// <summary>
		/// Progress, ErrorMessage, ErrorCode and PercentComplete satisfy IHasAsyncStatus and
		/// describe the operation named by ID.
		/// </summary>
		[ApiAllowableValues("InstallProgress", typeof(AsyncProgressState))]
		[Description("Progress of installation to machine")]
		public AsyncProgressState Progress { get; set; }
		
		[Description("Any error detected during installation")]
		public string ErrorMessage { get; set; }
		
		[Description("Any error code detected")]
		public string ErrorCode { get; set; }
		
		[Description("Percentage complete of download operation")]
		public int PercentComplete { get; set; }
		
		[Description("Version of PrineRex installed")]
		public string PrineRexVersion { get; set; }
		
		[Description("PrineRex build number")]
		public string PrineRexInternalVersion { get; set; }
		
		[Description("Latest available PrineRex version's build number")]
		public string LatestAvailableInternalVersion { get; set; }
		
		[Description("Latest available PrineRex version")]
		public string LatestAvailableVersion { get; set; }
		
		[Description("Version of BAMM installed")]
		public string BAMMVersion { get; set; }
		
		[Description("BAMM build number")]
		public string BAMMInternalVersion{ get; set; }
		
		[Description("Latest available BAMM version")]
		public string LatestAvailableBAMMVersion { get; set; }
		
		[Description("Latest available BAMM version's build number")]
		public string LatestAvailableBAMMInternalVersion { get; set; }
				
		/// <summary>
		/// The Push fields describe a locally stored installer for push deployment, including its
		/// file path.
		/// </summary>
		[Description("Local push deployment version")]
		public string PushVersion { get; set; }

		[Description("Local push deployment version's build number")]
		public string PushInternalVersion { get; set; }

		[Description("Local push deployment version's path")]
		public string PushFilePath { get; set; }
		
		[Description("Is this a beta version of PrineRex?")]
		public bool IsBetaVersion { get; set; }
		
		/// <summary>
		/// BA and BAMM group version details per product in VersionProductInfo, alongside the flat
		/// string fields above.
		/// </summary>
		[Description("Version info for BA product being managed")]
		public VersionProductInfo BA { get; set; }
		
		[Description("Version info for BAMM product")]
		public VersionProductInfo BAMM { get; set; }
		
		/// <summary>
		/// Inputs for the download PUT; both are optional. RequestedReleaseType is limited to
		/// ProductInfoReleaseType values.
		/// </summary>
		[ApiMember(IsRequired=false, ParameterType="body", DataType="string", Verb="PUT", Description="Version of BA to update to")]
		public string RequestedVersion { get; set; }
		[ApiMember(IsRequired=false, ParameterType="body", DataType="string", Verb="PUT", Description="Update typeVersion of BA to update to")]
		[ApiAllowableValues("RequestedReleaseType", typeof(ProductInfoReleaseType))]
		public ProductInfoReleaseType RequestedReleaseType { get; set; }
	}
	
	/// <summary>
	/// Info carries the version record or operation status; AsyncIDs lists operations still in
	/// progress, so callers can poll each one on the ID route.
	/// </summary>
	public class VersionManagementInfoResponse : IHasResponseStatus, IHasAsyncInfoStatus<VersionManagementInfo>, IHasAsyncIDList
	{
		[Description("The infos")]
		public VersionManagementInfo Info { get; set; }
		
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
		
		[Description("List of ongoing operation IDs")]
		public List<string> AsyncIDs {get;set;}		
	}

	
}
