/*
 * Hook that runs a fixup on an object after it has been cloned.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface INeedFixupAfterCloning
	{
		void Fixup();
	}
}
