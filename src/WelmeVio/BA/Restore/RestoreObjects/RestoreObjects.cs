/*
 * Groups several restore objects into one and restores them one after another. Settings such as
 * the alternate destination and backup location are pushed down to every child. Read-only details
 * come from the children: merged drive letters, the first child's backup location and controls, or
 * a "multiple" label when there is more than one child. Restore hooks each child's events just
 * before running it, re-raises them from this object, and keeps the highest TaskOutcome any child
 * reports. RestoreAsync runs the same Restore on a BackgroundWorker and turns an unhandled error
 * into a failed result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using WelmeVio.Globalization;
using static WelmeVio.Replicator.TreeReplicator;
using WelmeVio.Software;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Restore.RestoreDestination.Controls;
using WelmeVio.Traverser;
using WelmeVio.Restore;
using WelmeVio.BA.Restore.RestoreObjects.Checks;
using WelmeVio.BA.Restore.Reporting;
using System.Text;

namespace WelmeVio.BA.Restore.RestoreObjects
{
    public class RestoreObjects : IRestoreObject, IProvideRestoreDestinationControls, IProvideRestoreOptionsControl
    {
        /// <summary>
        /// These labels replace a single child's value in JobName, DestinationString and
        /// ComputerName once two or more children are held.
        /// </summary>
        [LocalizedSetting]
        static string lsMultipleJobNames = "Multiple jobs";
        [LocalizedSetting]
        static string lsMultipleDestinations = "Multiple destinations";
        [LocalizedSetting]
        static string lsMultipleComputers = "Multiple computers";

        WelmeVio.Restore.RestoreDestination.IRestoreDestination alternateDestination;
        WelmeVio.FileCatalogue.IBackupDestinationForFileCatalogues alternateBackupLocation;
        /// <summary>
        /// Aggregate outcome. It starts at TaskOutcome's default value, Restore raises it to any
        /// higher child Result, and it is set to Failed when the background run ends with an error.
        /// </summary>
        TaskOutcome result;
        /// <summary>
        /// Set by Abort and checked by Restore before each child starts, so Restore calls Abort on
        /// every later child before calling its Restore.
        /// </summary>
        bool aborted = false;
        /// <summary>
        /// The child whose Restore is running or ran last. It is volatile because Abort can read it
        /// on a different thread from the one running Restore under RestoreAsync.
        /// </summary>
        volatile IRestoreObject currentRestoreObject;
        StringBuilder logs = new StringBuilder();

        /// <summary>
        /// Children in insertion order; Restore runs them in this order, and the first-child
        /// lookups use its first entry.
        /// </summary>
        List<IRestoreObject> restoreObjects = new List<IRestoreObject>();

        public RestoreObjects()
        {
        }

        /// <summary>
        /// True when any child needs a reboot; false when there are no children.
        /// </summary>
        public bool RebootRequired => restoreObjects.Any(e => e.RebootRequired);

        #region IRestoreObject Members

        public event System.EventHandler<RestorerChangedEventArgs> RestorerChanged;
        public event WelmeVio.Activities.ProgressEventHandler progressUpdate;
        public event Action<RestoreTask> startTask;
        public event Action<RestoreTask, TaskOutcome> endTask;
        public event Action<Path, ulong> fileRestored;
        public event Action<Path, RestoreError> fileRestoreFailed;
        public event Action<Path, ulong> fileRestoring;
        public event Action<ulong> restoringOngoing;
        public event Action<ulong> downloadOngoing;
        public event EventHandler runWorkerCompleted;
        public event CheckFailedEventHandler checkFailed;
        public event EventHandler<ReportEventArgs> reportItem;
        public event WelmeVio.Restore.ZipRestorer.ChangeMediumHandler ChangeOfMediumRequired;
        void OnChangeOfMediumRequired(object sender, ChangeMediumEventArgs args)
        {
            ChangeOfMediumRequired?.Invoke(sender, args);
        }
       
        public TaskOutcome Result
        {
            get
            {
                return result;
            }
        }

        public string Log
        {
            get
            {
                return logs.ToString ();
            }
        }

        public event EventHandler<MailboxMatcherEventArgs> MailboxMatcherEvent;

        public IRestoreDestination AlternateDestination
        {
            get
            {
                return alternateDestination;
            }
            set 
            {
                this.alternateDestination = value;
                // Every current child receives the same destination; children added afterwards are
                // not updated by this setter.
                foreach (var child in restoreObjects) child.AlternateDestination = value;
            }
        }
        public string AlternateBackupPath
        {
            get
            {
                return RestoreObject.BackupLocationToBackupPath(AlternateBackupLocation);
            }
            set
            {
                // Builds a location from the path as a Local medium, passing the first child's
                // original location, or null when there are no children; assigning
                // AlternateBackupLocation also pushes that location to every child.
                AlternateBackupLocation = Sources.SourceHelper.GetDestinationFromPath(value, FileCatalogue.FileCatalogue.MediumType.Local, OriginalBackupLocation);
                // Each child then also receives the raw path, after the shared location has
                // already been set on it.
                foreach (var child in restoreObjects) child.AlternateBackupPath = value;
            }
        }
        public FileCatalogue.IBackupDestinationForFileCatalogues AlternateBackupLocation
        {
            get
            {
                return alternateBackupLocation;
            }
            set
            {
                alternateBackupLocation = value;
                foreach (var child in restoreObjects) child.AlternateBackupLocation = value;
                
            }
        }
        public FileCatalogue.IBackupDestinationForFileCatalogues OriginalBackupLocation
        {
            get 
            {
                // Returns on the first iteration: this is the first child's location, or null when
                // there are no children.
                foreach(var child in restoreObjects)
                {
                    return child.OriginalBackupLocation;
                }
                return null; 
            }
        }

        public string[] DriveLetters
        {
            get 
            {
                // Union of all children's letters without duplicates, in first-seen order:
                // children with C, D and with D, E give C, D, E.
                System.Collections.ArrayList mergedDriveLetters = new System.Collections.ArrayList();
                foreach(var child in restoreObjects)
                {
                    foreach(var driveLetter in child.DriveLetters)
                    {
                        if (!mergedDriveLetters.Contains(driveLetter)) mergedDriveLetters.Add(driveLetter);

                    }
                }
                return (string[])mergedDriveLetters.ToArray(typeof(string));
                
            }
        }

        public string DestinationString
        {
            get 
            {
                // With one child its own text is returned; with no children, indexing the empty
                // list throws ArgumentOutOfRangeException.
                if (restoreObjects.Count > 1) return lsMultipleDestinations;
                else return restoreObjects[0].DestinationString;
            }
        }
        public string JobName
        {
            get 
            {
                // Same rule as DestinationString: the placeholder for two or more children,
                // otherwise the single child's name.
                if (restoreObjects.Count > 1) return lsMultipleJobNames;
                else return restoreObjects[0].JobName;
            }
        }
        public string ComputerName
        {
            get 
            {
                if (restoreObjects.Count > 1) return lsMultipleComputers;
                else return restoreObjects[0].ComputerName;
            }
        }
        #endregion

        private void OnRestorerChanged(Restorer restorer)
        {
            // Re-raised with this object as the sender, unlike the other forwarders, which pass
            // the child's sender on.
            if (RestorerChanged != null) RestorerChanged(this, new RestorerChangedEventArgs(restorer));
        }
        private void OnReportItem(object sender, ReportEventArgs args)
        {
            if (reportItem != null) reportItem(sender, args);
        }
        private void OnSourceUnavailable(object sender, CheckFailedEventArgs args)
        {
            if (checkFailed != null) checkFailed(sender, args);
        }
        private void OnStartTask (RestoreTask obj)
        {
            if (startTask != null) startTask (obj);
        }
        private void OnEndTask (RestoreTask x1, TaskOutcome x2)
        {
            if (endTask != null) endTask (x1, x2);
        }
        private void OnFileRestored (Path obj, ulong size)
        {
            if (fileRestored != null) fileRestored (obj, size);
        }
        private void OnFileRestoreFailed (Path path, RestoreError error)
        {
            if (fileRestoreFailed != null) fileRestoreFailed (path, error);
        }

        private void OnFileRestoring(Path obj, ulong size)
        {
            if (fileRestoring != null) fileRestoring(obj, size);
        }

        private void OnRestoringOngoing(ulong size)
        {
            if (restoringOngoing != null) restoringOngoing(size);
        }
        private void OnDownloadOngoing(ulong size)
        {
            if (downloadOngoing != null) downloadOngoing(size);
        }

        private void mailboxMatcherHandler(object sender, MailboxMatcherEventArgs e)
        {
            if (this.MailboxMatcherEvent != null) MailboxMatcherEvent(sender, e);
        }

        private void restoreObject_RestorerChanged(object sender, RestorerChangedEventArgs e)
        {
            OnRestorerChanged(e.Restorer);
        }

        private void rObj_progressUpdate(object sender, WelmeVio.Activities.ProgressEventArgs args)
        {
            if (this.progressUpdate != null) progressUpdate(sender, args);
        }

        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error thrown by a child's Restore outside its own restore fails the whole run.
            if (e.Error != null)
            {
                // Replaces whatever result the children gave, and the error is reported under the
                // errors-and-warnings category before listeners are told the run is complete.
                result = TaskOutcome.Failed;
                OnReportItem(this, new ReportEventArgs(RestoreObject.lsRestoreFailedWithException, e.Error.Message, result, ReportCategoryType.ErrorsWarnings));
            }
            // Listeners receive the worker's own sender and arguments, so they can read e.Error as
            // well.
            if (runWorkerCompleted != null) runWorkerCompleted(sender, e); 
        }

        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread, so every child event that Restore forwards is
            // raised on that thread too.
            Restore();
        }
        private void rObj_fileRestored(Path obj, ulong size)
        {
            OnFileRestored(obj, size);
        }

        private void rObj_fileRestoring(Path obj, ulong size)
        {
            OnFileRestoring(obj, size);
        }

        private void rObj_restoringOngoing(ulong size)
        {
            OnRestoringOngoing(size);
        }
        private void rObj_downloadOngoing(ulong size)
        {
            OnDownloadOngoing(size);
        }
        private void rObj_endTask(RestoreTask x1, TaskOutcome x2)
        {
            OnEndTask (x1, x2);
        }

        private void rObj_startTask(RestoreTask obj)
        {
            OnStartTask (obj);
        }

        private void rObj_sourceUnavailable(object sender, CheckFailedEventArgs args)
        {
            OnSourceUnavailable(sender, args);  
        }

        private void rObj_fileRestoreFailed(Path path, RestoreError error)
        {
            OnFileRestoreFailed(path, error);
        }

        public RestoreDestinationType[] GetRestoreDestinationTypes()
        {
            foreach (var child in restoreObjects)
            {
                // Only the first child answers, and it must implement ISingleBackupRestoreObject
                // or the cast throws InvalidCastException; with no children the result is a
                // one-element array holding the default RestoreDestinationType.
                return ((ISingleBackupRestoreObject)child).GetRestoreDestinationTypes();
            }
            return new RestoreDestinationType[1];
         }
        public IRestoreDestinationControl GetRestoreDestinationControl(RestoreDestinationType type)
        {
            foreach (var child in restoreObjects)
            {
                // As in GetRestoreDestinationTypes, the first child answers; with no children an
                // EmptyRestoreDestinationControl is returned.
                return ((ISingleBackupRestoreObject)child).GetRestoreDestinationControl(type);
            }
            return new EmptyRestoreDestinationControl();
        }
        public Control GetRestoreOptionsControl()
        {
            foreach (var child in restoreObjects)
            {
                // The first child supplies the options control; with no children a new bare
                // Control is returned.
                return ((ISingleBackupRestoreObject)child).GetRestoreOptionsControl();
            }
            return new Control();
        }


        /// <summary>
        /// Sets a flag and aborts the child currently running; later children are aborted when
        /// Restore reaches them.
        /// </summary>
        public void Abort()
        {
            aborted = true;
            // Reads the volatile field once, so the null check and the Abort call act on the same
            // child.
            var running = currentRestoreObject;
            if (running != null) running.Abort();
        }

        public void AddRestoreObject(IRestoreObject obj)
        {
            // Only RestorerChanged is wired when a child is added; the restore-time events are
            // wired by Restore.
            obj.RestorerChanged += new EventHandler<RestorerChangedEventArgs>(restoreObject_RestorerChanged);
            restoreObjects.Add(obj);
        }
        public void AddRestoreObject(List<IRestoreObject> objs)
        {
            foreach (var child in objs)
            {
                child.RestorerChanged += restoreObject_RestorerChanged;
            }
            restoreObjects.AddRange (objs);
        }
        public void Restore()
        {
            foreach (var rObj in restoreObjects)
            {
                 // A child's handlers are attached right before it runs, so its events reach this
                 // object's listeners during its restore; they are not detached afterwards.
                 rObj.startTask += rObj_startTask;
                 rObj.endTask += rObj_endTask;

                 rObj.fileRestoring += rObj_fileRestoring;
                 rObj.restoringOngoing += rObj_restoringOngoing;
                 rObj.downloadOngoing += rObj_downloadOngoing;

                 rObj.fileRestored += rObj_fileRestored;
                 rObj.fileRestoreFailed += rObj_fileRestoreFailed;

                 rObj.progressUpdate += rObj_progressUpdate;
                 rObj.checkFailed += rObj_sourceUnavailable;
                 rObj.reportItem += rObj_reportItem;
                 rObj.MailboxMatcherEvent += mailboxMatcherHandler;

                 // Set before the aborted check: an Abort that arrives after the check still
                 // reaches this child through currentRestoreObject, and one that arrives before it
                 // is caught by the flag.
                 currentRestoreObject = rObj;
                 if (aborted) rObj.Abort();
                 // Runs synchronously; the next child starts only after this one returns.
                 rObj.Restore ();
                 // Keeps the highest outcome by enum value: children whose outcomes have
                 // underlying values 0, 2 and 1 leave result at the one valued 2.
                 if (rObj.Result > result) result = rObj.Result;
            }
        }

        private void rObj_reportItem(object sender, ReportEventArgs e)
        {
            OnReportItem (sender, e);
        }
        public void RestoreAsync()
        {
            // Each call creates a new worker; Restore runs in DoWork, and bg_RunWorkerCompleted
            // handles the end of the run.
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += bg_DoWork;
            bg.RunWorkerCompleted += bg_RunWorkerCompleted;
              
            bg.RunWorkerAsync();
        }
        public List<RestoreTask> GetTasks()
        {
            List<RestoreTask> tasks = new List<RestoreTask>();
            // The foreach casts each child to ISingleBackupRestoreObject, and a child that does
            // not implement it throws InvalidCastException; the children's task lists are joined
            // in child order.
            foreach (ISingleBackupRestoreObject child in restoreObjects)
            {
                tasks.AddRange(((IRestoreObject)child).GetTasks());
            }
            return tasks;
        }
        public ulong GetRestoreSize (out int items)
        {
            items = 0;
            ulong size = 0;
            // The foreach casts every child to the concrete RestoreObject class. Sizes and item
            // counts are summed: children reporting 100 with 3 items and 50 with 2 items give 150
            // and 5.
            foreach (RestoreObject restore in restoreObjects)
            {
                int itms = 0;
                size += restore.GetRestoreSize (out itms);
                items += itms;
            }
            return size;
        }

        public void LaunchMailboxMatcher()
        {
            // Each child's matcher is launched in child order; a child's MailboxMatcherEvent is
            // forwarded by this object only once Restore has attached the handler to that child.
            foreach(var rObj in restoreObjects)
            {
                rObj.LaunchMailboxMatcher();
            }
        }
    }

    /// <summary>
    /// Event data naming the Restorer that a child switched to; RestoreObjects re-raises it with
    /// itself as the sender.
    /// </summary>
    public class RestorerChangedEventArgs : EventArgs
    {
        private WelmeVio.Restore.Restorer restorer;

        public RestorerChangedEventArgs(Restorer restorer)
        {
            this.restorer = restorer;
        }

        public WelmeVio.Restore.Restorer Restorer
        {
            get { return restorer; }
        }
    }
}
