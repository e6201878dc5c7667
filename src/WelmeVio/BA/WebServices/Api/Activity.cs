/*
 * Defines the authenticated GET request for a job execution's activity tree and the service that
 * answers it. ProcessGet looks the activity up in the web service's activity cache by execution
 * key and answers 404 when it is absent. Otherwise MkActivity turns the activity into a tree of
 * serialisable nodes through MkActivityNode and MkActivityProgress, then injects the self link.
 * The nested Helper switches on response caching keyed by machine id and execution key. The static
 * Link method builds a link to this route from the same fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using ServiceStack.Logging;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Common.Web;
using WelmeVio.BA.Poller;
using WelmeVio.Activities;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Logging;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Request for the activity tree of a job execution.
	/// </summary>
	[Authenticate]
	[Route("/machines/{MachineId}/backupjobs/{JobKey}/jobexecutions/{ExecutionKey}/activity", "GET", Summary="Get job execution activity", Notes="Get the activity tree for the specified job execution")]
	[MachineNotFoundApiResponse]
	[ApiResponse(HttpStatusCode.NotFound, "Activity not found")]
	public class Activity : IHasSelfLink, IHasMachineId, IReturn<ActivityResponse>
	{
		/// <summary>
		/// Machine Id of the backup machine.
		/// </summary>
		[MachineIdApiMember]
		public string MachineId { get; set; }

		/// <summary>
		/// Indicator to request using short timeout when service method will call agent.
		/// </summary>
		[UseShortTimeoutApiMember]
		public bool UseShortTimeout { get; set; }

		/// <summary>
		/// Indicator to request using only machines altready known to be reachable.
		/// </summary>
		[KnownReachableOnlyApiMember]
		public bool KnownReachableOnly { get; set; }

		/// <summary>
		/// Key of the backup job.
		/// </summary>
		[JobKeyApiMember]
		public string JobKey { get; set; }

		/// <summary>
		/// Execution key for job execution to be retrieved.
		/// </summary>
		[ExecutionKeyApiMember]
		public string ExecutionKey { get; set; }

		/// <summary>
		/// The root activity node to be retrieved, with its children.
		/// </summary>
		[Description("Root node of the activity tree")]
		public ActivityNode ActivityNode { get; set; }

		/// <summary>
		/// The link to the activity.
		/// </summary>
		[Description("Link to the activity")]
		public Link Link { get; set; }
	}

	/// <summary>
	/// Service for retrieving job execution activity trees.
	/// </summary>
	public class ActivityService : RoutableRestServiceBase<Activity, ActivityResponse>
	{
		/// <summary>
		/// Get a link to this service
		/// </summary>
		/// <param name="executionKey"></param>
		/// <param name="jobkey"></param>
		/// <param name="machineId"></param>
		/// <returns></returns>
		public static Link Link(string executionKey, string jobkey, MachineId machineId)
		{
			// Builds a throwaway request object only to get its GET link; the three fields fill
			// the route placeholders.
			return new Activity { ExecutionKey=executionKey, JobKey=jobkey, MachineId=(string)machineId }.GetLink("GET");
		}

		#region helper classes
		/// <summary>
		/// Helper for the activity service.
		/// </summary>
		public class Helper : RestServiceBase<Activity, ActivityResponse>.HelperBase
		{
			/// <summary>
			/// Caching is enabled for activities.
			/// </summary>
			public override bool CacheIsEnabled
			{
				get
				{
					// Always true, so responses for this route go through the base class's
					// caching.
					return true;
				}
			}

			/// <summary>
			/// Cache key is the machine id plus the execution key.
			/// </summary>
			/// <param name="request"></param>
			/// <returns></returns>
			protected override IEnumerable<string> GetKeyFields(Activity request)
			{
				// JobKey is not part of the key, so requests that differ only in JobKey share a
				// cache entry, matching ProcessGet, which looks up by ExecutionKey alone.
				return HelperBase.CollectKeys(request.MachineId, request.ExecutionKey);
			}

			/// <summary>
			/// Get the timestamp of the request.
			/// </summary>
			/// <param name="request">The request</param>
			/// <param name="forResponse">Whether the timestamp is required for a response to a previous request or setting a new value.</param>
			/// <returns>The last-modified timestamp of the request</returns>
			public override Maybe<DateTime> LastModified(Activity request, bool forResponse)
			{
				// Defers entirely to the base timestamp logic.
				return base.LastModified(request, forResponse);
			}
		}
		#endregion

		/// <summary>
		/// Helper for activity service
		/// </summary>
		protected override HelperBase RestServiceHelper
		{
			get
			{
				// A new Helper is created on every access, so no helper state carries over between
				// requests.
				return new Helper();
			}
		}

		private static ActivityProgress MkActivityProgress(ActivityProgressive activity)
		{
			// ProgressType is sent as the enum's name string, not its numeric value.
			return new ActivityProgress
			{
				ProgressString=activity.ToProgressString(),
				CurrentProgress=activity.CurrentProgress,
				MaxProgress=activity.MaxProgress,
				IsMaxProgressUnknown=activity.IsMaxProgressUnknown,
				ProgressType=activity.ProgressType.ToString()
			};
		}

		/// <summary>
		/// Recurses once per nesting level, so the output tree mirrors the activity tree's depth
		/// and order.
		/// </summary>
		private static ActivityNode MkActivityNode(WelmeVio.Activities.Activity activity)
		{
			var children=new List<ActivityNode>();
			// Children are gathered only from what SafeCast yields for ActivityCollection; when it
			// yields nothing, children stays an empty list, so Activities is never null.
			foreach(var collection in activity.SafeCast<ActivityCollection>())
			{
				foreach(WelmeVio.Activities.Activity childActivity in collection)
				{
					children.Add(MkActivityNode(childActivity));
				}
			}
			// Progress stays null unless SafeCast yields an ActivityProgressive; if several were
			// yielded, the last one would win.
			ActivityProgress progress=null;
			foreach(var progressiveActivity in activity.SafeCast<ActivityProgressive>())
			{
				progress=MkActivityProgress(progressiveActivity);
			}
			// Status is sent as the enum's name, matching the allowable values declared on
			// ActivityNode.
			return new ActivityNode
			{
				Description=activity.Description,
				Status=activity.Status.ToString(),
				CreateDateTime=activity.CreateDateTime,
				StartDateTime=activity.StartDateTime,
				EndDateTime=activity.EndDateTime,
				HasEnded=activity.HasEnded,
				Progress=progress,
				Activities=children
			};
		}

		/// <summary>
		/// Construct an activity data transfer object.
		/// </summary>
		/// <param name="machineId">The machine identity of the backup server</param>
		/// <param name="jobKey">The key of the backup job</param>
		/// <param name="executionKey">The key of the job execution</param>
		/// <param name="a">The activity to transfer</param>
		/// <returns>The ready-to-be-serialised data transfer object</returns>
		public static Activity MkActivity(MachineId machineId, string jobKey, string executionKey, WelmeVio.Activities.Activity a)
		{
			// InjectSelfLink runs on the already-filled object, so the link can draw on MachineId,
			// JobKey and ExecutionKey.
			return new Activity
			{
				MachineId=(string)machineId,
				JobKey=jobKey,
				ExecutionKey=executionKey,
				ActivityNode=MkActivityNode(a)
			}.InjectSelfLink();
		}

		/// <summary>
		/// Respond to a GET request
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		protected override ActivityResponse ProcessGet(Activity request)
		{
			// Only ExecutionKey drives the lookup; MachineId and JobKey from the request are
			// copied into the response but not used to find the activity.
			var a=Util.IfValid(WebService.Instance.ActivityCache).GetAnyActivityByKey(request.ExecutionKey);
			if(a==null)
			{
				// A missing activity becomes an HTTP 404 with this message instead of an empty
				// response.
				throw new HttpError(HttpStatusCode.NotFound, "activity not found");
			}
			// GetMachineId turns the request's string MachineId back into a MachineId for
			// MkActivity, which casts it to string again.
			return new ActivityResponse { Activity=MkActivity(request.GetMachineId(), request.JobKey, request.ExecutionKey, a) };
		}
	}

}
