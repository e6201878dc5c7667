/*
 * Declares the GET endpoint that returns one job execution summary for a machine, identified by
 * machine ID and execution key. JobSummary is both the route's request type and the payload
 * returned inside JobSummaryResponse, so one set of properties carries the route values and the
 * summary fields. JobSummaryResponse pairs that payload with a ResponseStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using WelmeVio.BA.BackupReporting;
using static WelmeVio.BA.WebServices.Api.BackupReport;
using WelmeVio.Functional;
using WelmeVio.WebServices.Api;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Callers must be authenticated and hold site permission. Not-found responses are documented
	/// for an unknown machine and for a missing summary.
	/// </summary>
	[Authenticate]
	[RequiredSitePermission]
	[MachineNotFoundApiResponse]
	[ApiResponse(HttpStatusCode.NotFound, "Job execution summary not found")]
	[Route("/machines/{MachineId}/jobsummaries/{ExecutionKey}", "GET", Summary = "Get job execution summary",
		Notes = "Get execution summary for the given execution key.")]
	public class JobSummary : IHasSelfLink, IHasMachineName, IHasMachineId, IHasSiteId,
		IReturn<JobSummaryResponse>, IReturn
	{
		[MachineIdApiMember]
		public string MachineId { get; set; }

		[Description("Site-ID")]
		public string SiteId { get; set; }

		[UseShortTimeoutApiMember]
		public bool UseShortTimeout { get; set; }

		[KnownReachableOnlyApiMember]
		public bool KnownReachableOnly { get; set; }

		[Description("Machine name")]
		public string MachineName { get; set; }

		/// <summary>
		/// Bound from the {ExecutionKey} route segment, as MachineId is bound from {MachineId}.
		/// </summary>
		[ExecutionKeyApiMember]
		public string ExecutionKey { get; set; }

		[Description("Job name")]
		public string Name { get; set; }

		/// <summary>
		/// The status is held as a string, and Swagger lists its allowed values from the
		/// BackupReportStatus type.
		/// </summary>
		[Description("Backup report status")]
		[ApiAllowableValues("BackupReportStatus", typeof (BackupReportStatus))]
		public string BackupReportStatus { get; set; }

		[Description("Backup report conditions")]
		public List<BackupCondition> BackupConditions { get; set; }

		[Description("Job description")]
		public string Description { get; set; }

		[Description("Backup size as a formatted string")]
		public string Size { get; set; }

		[Description("Backup label")]
		public string Label { get; set; }

		[Description("Start time of the backup execution")]
		public DateTime StartTime { get; set; }

		[Description("End time of the backup execution")]
		public DateTime EndTime { get; set; }

		[Description("Duration of the backup execution in format hh:mm:ss")]
		public string Duration { get; set; }

		[Description("Link to the backup execution summary")]
		public Link Link { get; set; }

		[Description("Link to the backup report")]
		public Link ReportLink { get; set; }
	}

	public class JobSummaryResponse : IHasResponseStatus
	{
		/// <summary>
		/// Because the request type is reused here, the route fields such as MachineId and
		/// ExecutionKey also appear in the returned summary.
		/// </summary>
		[Description("Backup execution summary")]
		public JobSummary JobSummary { get; set; }

		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
