using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections {
    /// <summary>
    /// Runtime valid and invalid lists are not persisted and stay null until TestRuntimeSelections
    /// runs.
    /// </summary>
    [ClassSetting(ClassSectionType.BackupSetting)]
    [Serializable]
    public abstract class BackupSelectionsBase : SettingsBase, ISelectionsBase {
        private const string STR_MustCallTestRuntimeSelectionsBeforeFetchingValid = "Must call TestRuntimeSelections before fetching ValidRuntimeSelections or InvalidRuntimeSelections";

        [NonSetting] private ArrayList invalidRuntimeSelections;
        [NonSetting] private ArrayList validRuntimeSelections;
        [Setting] protected ArrayList selections;

        public int NumSelections { get { return selections.Count; } }

        public virtual bool HasActiveSelections { get {
            foreach (IBackupSelection selection in selections) {
                if (selection.HasActiveSelections())
                    return true;
            }
            return false;
        }}

        /// <summary>
        /// It returns an ICollection that contains all the selections stored.
        /// We use ICollection strictly to hide the implementation. Selections are collection themselves.
        /// </summary>
        public ICollection Selections {
            get { return selections; }
            // Copies the supplied collection, so later changes to it are not seen here.
            set { selections = new ArrayList(value); }
        }

        /// <summary>
        /// If TestRuntimeSelections has been called first, this property will return a collection of 
        /// IBackupSelection objects that were invalid (the path didn't exist, for example) during the
        /// backup process.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown when TestRunTimeSelections hasn't been called</exception>
        public ArrayList InvalidRuntimeSelections { get {
            // With no active selection an empty list is returned even if the test was never run.
            if (!HasActiveSelections)
                return new ArrayList();
            if (invalidRuntimeSelections == null)
                throw new NotSupportedException(STR_MustCallTestRuntimeSelectionsBeforeFetchingValid);
            return invalidRuntimeSelections;
        }}

        /// <summary>
        /// If TestRuntimeSelections has been called first, returns it's result, otherwise returns Selections.
        /// </summary>
        public ICollection CurrentSelections { get {
            // Falls back to every stored selection, active or not, when no test has run yet.
            return (validRuntimeSelections == null) ?
                Selections :
                ValidRuntimeSelections;
        }}

        /// <summary>
        /// If TestRuntimeSelections has been called first, this property will return
        /// a collection of IBackupSelection objects that were valid (the path existed,
        /// for example) during the backup proceess.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown when TestRuntimeSelections hasn't been called</exception>
        public virtual ArrayList ValidRuntimeSelections { get {
            if (!HasActiveSelections)
                return new ArrayList();
            if (validRuntimeSelections == null)
                throw new NotSupportedException(STR_MustCallTestRuntimeSelectionsBeforeFetchingValid);
            return validRuntimeSelections;
        }}

        protected BackupSelectionsBase() {
            selections = new ArrayList();
        }

        public BackupSelectionsBase(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Tests whether or not each of the registered selections is OK at runtime.
        /// </summary>
        /// <param name="conditions">The stated problems that arise from the test.</param>
        public void TestRuntimeSelections(out BackupCondition[] conditions, bool callerCanBlock = false) {
            // Each call rebuilds both lists, so earlier results are discarded.
            validRuntimeSelections = new ArrayList();
            invalidRuntimeSelections = new ArrayList();
            var backupConditions = new ArrayList();

            BackupCondition[] _conditions;
            foreach (IBackupSelection selection in selections) {
                // Inactive selections land in neither list and add no conditions.
                if (selection.HasActiveSelections()) {
                    if (selection.TestRuntimeSelection(out _conditions, callerCanBlock))
                        validRuntimeSelections.Add(selection);
                    else
                        invalidRuntimeSelections.Add(selection);

                    backupConditions.AddRange(_conditions);
                }
            }

            conditions = (BackupCondition[]) backupConditions.ToArray(typeof(BackupCondition));
        }

        public virtual void AddSelection(IBackupSelection selection) {
            // Removing before adding moves an equal existing entry to the end instead of keeping
            // two copies.
            if (selections.Contains(selection))
                selections.Remove(selection);

            selections.Add(selection);
        }

        public virtual void RemoveSelection(IBackupSelection selection) {
            if (!selections.Contains(selection))
                return;

            selections.Remove(selection);
        }

        public void ClearSelections() {
            selections = new ArrayList();
        }

        /// <summary>
        /// Uses each selection's Equals, so for volumes the test is a case-insensitive name match.
        /// </summary>
        public virtual bool Contains(IBackupSelection selection) {
            return selections.Contains(selection);
        }
    }
}
