/*
 * Build options: the target kind, written by name, and a target path.
 */
using WelmeVio.RecoverAssist;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class RecoverAssistBuildOptions
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public BuildTargetType BuildTarget { get; set; }
		public string TargetPath { get; set; }
	}
}
