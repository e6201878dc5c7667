using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// One VSS component (and the components below it) chosen for backup; kept in VssSelections.
    /// </summary>
    [Serializable]
    public class VssComponentSelection : IBackupSelection, IVssSelection, IComponent
    {
        private Guid writerId;
        private string logicalPath;
        private string componentName;
        private bool includeFiles = true;
        [NonSerialized] private ComponentError error;

        public VssComponentSelection(Guid writerId, string logicalPath, string componentName)
        {
            this.writerId = writerId;
            this.logicalPath = logicalPath ?? string.Empty;
            this.componentName = componentName;
        }

        public VssComponentSelection(IComponent component)
            : this(component.WriterId, component.LogicalPath, component.ComponentName)
        {
        }

        public Guid WriterId
        {
            get { return writerId; }
        }

        public string LogicalPath
        {
            get { return logicalPath; }
        }

        public string ComponentName
        {
            get { return componentName; }
        }

        public ComponentError Error
        {
            get { return error; }
            set { error = value; }
        }

        public bool IncludeFiles
        {
            get { return includeFiles; }
            set { includeFiles = value; }
        }

        public bool HasActiveSelections()
        {
            return true;
        }

        /// <summary>
        /// The component is looked for when the snapshot is taken, so nothing is tested here.
        /// </summary>
        public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock = false)
        {
            conditions = new BackupCondition[0];
            return true;
        }

        public override bool Equals(object obj)
        {
            IComponent other = obj as VssComponentSelection;
            return other != null && ComponentUtil.AreSame(this, other);
        }

        public override int GetHashCode()
        {
            return writerId.GetHashCode() ^ (componentName ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        /// <summary>
        /// writer/name/logical path: the form the web API reads back into a selection.
        /// </summary>
        public override string ToString()
        {
            return writerId + "/" + componentName + "/" + logicalPath;
        }
    }
}
