/*
 * Lists the engine types that a dependent job can work with.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.BackupEngines
{
    public interface IEngineCapabilitiesForDependentJob
    {
        IEnumerable<BackupEngineType> SupportedBackupEngineTypes { get; }
    }
}
