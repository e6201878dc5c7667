/*
 * Base scheme model. Its UISelector is set to the runtime class name, which lets
 * BackupSchemeConverter pick the subclass.
 */
namespace WelmeVio.BA.WebAPI.Models
{
	[Newtonsoft.Json.JsonConverter(typeof(BackupSchemeConverter))]
	public class BackupScheme
	{
		public BackupScheme()
		{
			UISelector = this.GetType().Name;
		}
		public string ImageUri { get; set; }
		public string UISelector { get; set; }
	}
}
