/*
 * Describes a drive by letter, UNC path, label, type name and total space; DriveType comes from
 * WelmeVio.Custom.
 */
using WelmeVio.Custom;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class DriveInfo
	{
		public string DriveLetter { get; set; }
		public string UNCPath { get; set; }
		public string DriveLabel { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public DriveType DriveType { get; set; }

		public ulong DriveTotalSpace { get; set; }
	}
}
