/*
 * Activity detail naming the volume being handled and the operation under way.
 */
using WelmeVio.BA.BackupDestinations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeVio.BA.WebAPI.Models
{
	public class VolumeBackupActivityDetails : ActivityDetail
	{
		public string Volume { get; set; }
		public string Operation { get; set; }
	}
}
