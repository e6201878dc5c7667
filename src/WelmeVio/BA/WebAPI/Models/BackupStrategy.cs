/*
 * Describes a named backup strategy with a title, a description, an image and a URI for its job
 * prototype.
 */
namespace WelmeVio.BA.WebAPI.Models
{
	public class BackupStrategy
	{
		public string Name { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string BackupJobPrototypeUri { get; set; }
		public string ImageUri { get; set; }
	}
}
