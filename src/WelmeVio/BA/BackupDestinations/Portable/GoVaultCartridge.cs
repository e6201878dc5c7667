/*
 * Declares an empty internal abstract base that only subclasses can construct.
 */
namespace WelmeVio.BA.BackupDestinations.Portable
{
    internal abstract class GoVaultCartridge
    {
        protected GoVaultCartridge()
        {
        }
    }
}
