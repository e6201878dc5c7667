/*
 * Activity detail reporting a status text, progress against a total, the build target, a path and
 * the status kind. Both enums are written by name.
 */
using WelmeVio.RecoverAssist;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class RecoverAssistActivityDetails : ActivityDetail
	{
		public string Status { get; set; }
		public int Progress { get; set; }
		public int Total { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public BuildTargetType Target { get; set; }
		
		public string Path { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public StatusEventArgs.StatusKindType StatusType { get; set; }
	}
}
