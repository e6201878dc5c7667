/*
 * Security fixup contract: whether one is needed, the path to fix, and a grant-everyone flag.
 */
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupDestinations
{
	public interface INeedFixupForSecurity
	{
		bool IsFixupForSecurityRequired
		{
			get;
		}

		Path GetPathToFixupSecurity();

		bool IsGrantFullControlToEveryoneEnabled
		{
			get;
			set;
		}
	}
}
