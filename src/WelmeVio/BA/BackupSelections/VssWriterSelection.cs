using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.Replicator;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// A whole VSS writer chosen for backup; kept in VssSelections.
    /// </summary>
    [Serializable]
    public class VssWriterSelection : IBackupSelection, IVssSelection
    {
        private Guid writerId;
        private bool includeFiles = true;

        public VssWriterSelection(Guid writerId)
        {
            this.writerId = writerId;
        }

        public Guid WriterId
        {
            get { return writerId; }
        }

        public bool IncludeFiles
        {
            get { return includeFiles; }
            set { includeFiles = value; }
        }

        /// <summary>
        /// Hyper-V and Exchange writers need their own capability, every other writer the
        /// capability for other VSS applications.
        /// </summary>
        public static bool IsWriterBackupLicensed(Guid writerId, out BACapabilities missingCapability)
        {
            BACapabilities capability;
            if (writerId == VssFactory.VssApplicationSupport.WriterGuids.HyperV)
                capability = BACapabilities.HyperVVSS;
            else if (writerId == VssFactory.VssApplicationSupport.WriterGuids.Exchange)
                capability = BACapabilities.ExchangeVSS;
            else
                capability = BACapabilities.OtherVSS;

            bool licensed = BALicenseManager.GetInstance().HasCapability(true, capability);
            missingCapability = licensed ? BACapabilities.None : capability;
            return licensed;
        }

        public bool HasActiveSelections()
        {
            return true;
        }

        /// <summary>
        /// The writer is looked for when the snapshot is taken, so nothing is tested here.
        /// </summary>
        public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock = false)
        {
            conditions = new BackupCondition[0];
            return true;
        }

        public override bool Equals(object obj)
        {
            VssWriterSelection other = obj as VssWriterSelection;
            return other != null && other.writerId == writerId;
        }

        public override int GetHashCode()
        {
            return writerId.GetHashCode();
        }

        public override string ToString()
        {
            return writerId.ToString();
        }
    }
}
