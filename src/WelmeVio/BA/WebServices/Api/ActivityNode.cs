using System;
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.Api.Swagger;
using WelmeVio.BA.Poller;
using WelmeVio.Activities;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Node of a backup activity tree.
	/// </summary>
	public class ActivityNode
	{
		/// <summary>
		/// Activity description
		/// </summary>
		[Description("Activity description")]
		public string Description { get; set; }

		/// <summary>
		/// Activity status
		/// </summary>
		[ApiAllowableValues("ActivityStatus", typeof(ActivityStatus))]
		[Description("Activity status")]
		public string Status { get; set; }

		/// <summary>
		/// Time of creation of the activity
		/// </summary>
		[Description("Activity creation time")]
		public DateTime CreateDateTime { get; set; }

		/// <summary>
		/// Time of start of the activity
		/// </summary>
		[Description("Activity start time")]
		public DateTime StartDateTime { get; set; }

		/// <summary>
		/// Time of end of the activity
		/// </summary>
		[Description("Activity end time")]
		public DateTime EndDateTime { get; set; }

		/// <summary>
		/// Whether the activity has ended
		/// </summary>
		[Description("Has the activity ended?")]
		public bool HasEnded { get; set; }

		/// <summary>
		/// Current progress of the activity, if it's a progress-reporting activity.
		/// </summary>
		[Description("Activity progress")]
		public ActivityProgress Progress { get; set; }

		/// <summary>
		/// Child activities, if it's a collection.
		/// </summary>
		[Description("List of child activities")]
		public List<ActivityNode> Activities { get; set; }
	}

}
