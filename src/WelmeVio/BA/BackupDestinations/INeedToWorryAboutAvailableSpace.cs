/*
 * Declares a single parameterless check that answers whether enough space is available.
 */
namespace WelmeVio.BA.BackupDestinations
{
    public interface INeedToWorryAboutAvailableSpace
    {
        bool IsThereEnoughSpaceAvailable();
    }
}
