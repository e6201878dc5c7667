using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    public partial class WinImageEngine
    {
        /// <summary>
        /// The state of one image run: where it goes, what it takes and under which job.
        /// </summary>
        protected partial class Instructions
        {
            private WinImageEngine engine;

            public BackupDestination Destination;
            public GenericMedium Medium;
            public string MediumIdPath;
            public string targetPath = string.Empty;
            public BackupMethod BackupMethod;
            public BackupMode BackupMode;
            public bool EjectAfterBackup_Scheme;
            public bool EjectAfterBackup_Destination;

            public VolumeSelections VolumeSelections;
            public FileSelections FileSelections;
            public FileExclusionSelections FileExclusionSelections;
            public SystemSelections SystemSelections;
            public VssSelections VssSelections;

            private Lazy<IVssExpandedSelections> expandedVssSelections;
            private Lazy<IEnumerable<string>> vssFiles;
            private List<IComponentWithCaption> implicitlyAddedComponents = new List<IComponentWithCaption>();
            private ClusterSharedVolumeCollection csvCollection;
            private Dictionary<Traverser.Path, WriterMetadata.Component> possiblyMissingFilesDict;

            private RuntimeInstance runtimeInstance;
            private string jobName;
            private string key;
            private int sequenceNumber;
            private OpenFileSettings openFileSettings;

            public Instructions(WinImageEngine engine, string key)
            {
                this.engine = engine;
                this.key = key;
            }

            /// <summary>
            /// Conditions found while the instructions are set up go to the engine's reports.
            /// </summary>
            private Reports report
            {
                get { return engine.BackupReports; }
            }

            private string category
            {
                get { return engine.LogCategory.Category; }
            }
        }
    }
}
