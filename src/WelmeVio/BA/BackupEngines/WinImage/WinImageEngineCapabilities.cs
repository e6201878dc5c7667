using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.BackupEngines.WinImage {
    public partial class WinImageEngineCapabilities {
        /// <summary>
        /// Whole volumes, system state, bare metal and VSS applications; files, folders and
        /// exclusions only where the engine backs up files and folders.
        /// </summary>
        private void setupSelections() {
            if (this.SupportsFilesAndFolders) {
                this.SetupSelections(
                    SelectionTypeEnum.Image_Volume,
                    SelectionTypeEnum.Files_Local,
                    SelectionTypeEnum.Files_Exclusion,
                    SelectionTypeEnum.System_SystemState,
                    SelectionTypeEnum.System_BareMetal,
                    SelectionTypeEnum.VSS_HyperV,
                    SelectionTypeEnum.VSS_Writers_Complete,
                    SelectionTypeEnum.VSS_Writers_Granular);
            }
            else {
                this.SetupSelections(
                    SelectionTypeEnum.Image_Volume,
                    SelectionTypeEnum.System_SystemState,
                    SelectionTypeEnum.System_BareMetal,
                    SelectionTypeEnum.VSS_HyperV,
                    SelectionTypeEnum.VSS_Writers_Complete);
            }
        }
    }
}
