using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.CloudCity
{
    /// <summary>
    /// Base of the engines that back up whole volumes file by file and can add the bare-metal
    /// (VMD) image data of the system volumes to the same backup.
    /// </summary>
    public abstract class BareMetalBasedEngine : BackupEngineWithCancellation
    {
    }
}
