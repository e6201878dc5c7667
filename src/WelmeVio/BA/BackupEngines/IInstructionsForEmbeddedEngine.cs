/*
 * Read-only bundle passed to IEmbeddedEngine.SetupEngine: runtime instance, key, job name,
 * sequence number and open-file settings.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;

namespace WelmeVio.BA.BackupEngines
{
    public interface IInstructionsForEmbeddedEngine
    {
        RuntimeInstance RuntimeInstance { get; }
        string Key { get; }
        string JobName { get; }
        int SequenceNumber { get; }
        OpenFileSettings OpenFileSettings { get; }
    }
}
