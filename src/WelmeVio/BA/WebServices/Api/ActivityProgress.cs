using System;
using System.ComponentModel;
using ServiceStack.Api.Swagger;
using WelmeVio.Activities;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Current progress of an activity.
	/// </summary>
	public class ActivityProgress
	{
		/// <summary>
		/// Activity progress formatted as a human-readable string.
		/// </summary>
		[Description("Activity progress formatted as a human-readable string")]
		public string ProgressString { get; set; }

		/// <summary>
		/// Activity's current progress.
		/// </summary>
		[Description("Activity current progress")]
		public double CurrentProgress { get; set; }

		/// <summary>
		/// Activity's maximum progress value, if known.
		/// </summary>
		[Description("Activity maximum progress, if known")]
		public double MaxProgress { get; set; }

		/// <summary>
		/// Indicator to show if maximum progress is unknown.
		/// </summary>
		[Description("Is maximum progress known?")]
		public bool IsMaxProgressUnknown { get; set; }

		/// <summary>
		/// Type of progression.
		/// </summary>
		[ApiAllowableValues("ProgressType", typeof(ProgressType))]
		[Description("Type of progress")]
		public string ProgressType { get; set; }
	}
}
