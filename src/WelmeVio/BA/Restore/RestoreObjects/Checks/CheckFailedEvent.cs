/*
 * Defines an empty CheckFailedEvent class and the arguments for a failed pre-restore check. The
 * arguments hold the source, which check failed, the missing pairs of restore object and traverser
 * selection, and a Response that handlers may write. Both constructors set info and problem, and
 * only the three-argument one can replace the missing-selection list.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.Globalization;
using WelmeVio.BA.Restore.Reporting;
using static WelmeVio.Replicator.TreeReplicator;
using WelmeVio.Traverser.BackupSelections;

namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
    public class CheckFailedEvent
    {
        public CheckFailedEvent()
        {
        }
    }
    /// <summary>
    /// Carries a failed pre-restore check to the UI, with Response settable by the handler to
    /// return the user's choice.
    /// </summary>
    public class CheckFailedEventArgs : EventArgs
    {
        private SourceInfo info;
        /// <summary>
        /// Holds the enum's default value until a handler assigns one.
        /// </summary>
        private ResponseType response;
        private CheckType problem;
        /// <summary>
        /// Starts empty, so the two-argument constructor yields an empty list rather than null.
        /// </summary>
        private List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>> missingSelections =
            new List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>>();

        public CheckFailedEventArgs (WelmeVio.BA.Restore.Sources.SourceInfo info, List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>> missingSelections, CheckType problem)
            :this (info, problem)
        {
            // A null list keeps the empty default, so MissingSelections is never null.
            if (missingSelections != null) this.missingSelections = missingSelections;
        }
        public CheckFailedEventArgs(SourceInfo info, CheckType problem)
        {
            this.info = info;
            this.problem = problem;
        }

        /// <summary>
        /// The stored list itself is returned, not a copy. Handlers' changes are seen by every
        /// holder of these arguments, and a list passed to the constructor stays shared with its
        /// caller.
        /// </summary>
        public List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>> MissingSelections { get => missingSelections; }

        public SourceInfo Info { get => info; set => info = value; }
        public ResponseType Response { get => response; set => response = value; }
        public CheckType Problem { get => problem; set => problem = value; }
    }
}
