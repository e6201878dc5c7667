// Stand-in for the restore session of the Windows VSS wrapper (WelmeVio.VSSWrapper): with no
// writers on this machine, a restore has no writer to tell, so the files are restored as plain
// files.
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.VSSInterop;

namespace WelmeVio.VSSWrapper
{
    public class BackupComponentsRestore : IVssRestore
    {
        public BackupComponentsRestore(string backupComponentsDocument, IEnumerable<string> writerMetadataDocuments, IVssSelections selections,
            int gatherWriterMetadataTimeoutMs, int operationTimeoutMs)
        {
        }

        public event WriterFailureHandler OnWriterFailure { add { } remove { } }

        public event WriterComponentFailureHandler OnWriterComponentFailure { add { } remove { } }

        /// <summary>
        /// No writer takes part, so this is a plain file restore.
        /// </summary>
        public bool IsVssRestore { get { return false; } }

        public IEnumerable<IBackedUpComponent> BackedUpComponents { get { return Enumerable.Empty<IBackedUpComponent>(); } }

        public WriterMetadataCollection GetWriterMetadata()
        {
            return new WriterMetadataCollection();
        }

        public void SetSelections(IVssSelections selections)
        {
        }

        public void AddNewTarget(IComponentWithType component, IFileDesc fileDesc, string alternatePath)
        {
        }

        public void PreRestore()
        {
        }

        public void SetFileRestoreStatus(IComponentInstance component, VssSuccessStatus succeeded)
        {
        }

        public void PostRestore()
        {
        }

        public void Dispose()
        {
        }
    }
}
