/*
 * Contract for an embedded engine: it exposes its destination, selections and scheme, supplies
 * settings controls, and can be skipped or set up from instructions. Execute returns report
 * sections and reports cancellation through an out flag, so callers must check both.
 */
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines
{
    public interface IEmbeddedEngine
    {
        BackupDestination Destination { get; }
        SelectionsCollection Selections { get; }
        EmbeddedScheme Scheme { get; }
        string JobKey { get; set; }
        SettingContainer[] GetEmbeddedControls();
        void CleanupEmbedded();
        bool RequiresExecution { get; }
        void Skip(ActivityCollection root);
        void SetupEngine(ActivityCollection root, IInstructionsForEmbeddedEngine instructions);
        BackupReportSection[] Execute(ActivityCollection root, out bool cancelled);
        /// <summary>
        /// Hands back the main job's file selections rather than its own Selections.
        /// </summary>
        FileSelections GetMainJobFileSelections();
        string ActivityDescription { get; set; }
    }
}
