/*
 * Directory-name filter fixed to the "System Volume Information" folder name.
 */
namespace WelmeVio.Traverser {
	[System.Serializable]
	public class IgnoreSystemVolumeInformationFolderFilter : IgnoreDirectoryNameFilter {
		public IgnoreSystemVolumeInformationFolderFilter ()
			: base(new Path.Component("System Volume Information"))
		{
		}
	}
}
