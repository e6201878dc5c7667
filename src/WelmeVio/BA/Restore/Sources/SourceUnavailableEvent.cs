/*
 * Carries the details of a restore source that could not be reached: its SourceInfo, the kind of
 * problem, the selections affected, and a Response that can be set on the same args object.
 */
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.Traverser.BackupSelections;
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.Restore.Sources
{
    public class SourceUnavailableEvent
    {
        public SourceUnavailableEvent()
		{
		}
    }
    public class SourceUnavailableEventArgs : EventArgs
    {

        #region Members

        private SourceInfo info;
        private ResponseType response;
        private SourceProblemType problem;
        /// <summary>
        /// Starts as an empty list, so MissingSelections is never null.
        /// </summary>
        private List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>> missingSelections = new List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>>();

        #endregion Members

        #region Constructors

        public SourceUnavailableEventArgs(SourceInfo info, SourceProblemType problem)
        {
            this.info = info;
            this.problem = problem;
        }

        public SourceUnavailableEventArgs(SourceInfo info, List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>> missingSelections, SourceProblemType problem) : this(info, problem)
        {
            // A null list keeps the empty default; a non-null list is stored by reference, not
            // copied.
            if (missingSelections != null)
            {
                this.missingSelections = missingSelections;
            }
        }

		#endregion Constructors

		#region Properties

		public List<KeyValuePair<ISingleBackupRestoreObject, ITraverserSelection>> MissingSelections
        { get { return missingSelections; } }

        public SourceInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// Info, Response and Problem all have setters; neither constructor sets Response, so it
        /// starts as ResponseType's default.
        /// </summary>
        public ResponseType Response
        {
            get { return response; }
            set { response = value; }

        }

        public SourceProblemType Problem
        {
            get { return problem; }
            set { problem = value; }

        }

        #endregion Properties
    }
}
