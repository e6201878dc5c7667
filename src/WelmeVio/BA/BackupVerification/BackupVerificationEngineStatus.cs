/*
 * Holds the progress state of one verification run that an activity displays as its detail: the
 * run key, start and finish times, the file paths being processed, and the cancel flags. Start
 * resets the times. Progress and Refresh republish the state, Cancel records a cancel request and
 * disables the cancel button, and Finish stamps the finish time. Each of these methods ends by
 * assigning this object to the activity's Detail, so the display picks up the latest values. Only
 * the two cancel flags are read and written under the lock; the times and paths are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupVerification.Controls;
using WelmeVio.Logging;
using WelmeVio.Statistics;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupVerification
{
    [Serializable()]
    [ActivityDetailDisplay("WelmeVio.BA.BackupVerification.Controls.BackupVerificationStatusDisplay, WelmeVio.BA.BackupVerification")]
    [ClassSetting(ClassSectionType.Public)]
    public class BackupVerificationEngineStatus : SettingsBase, ILoggable
    {
        #region Internal Variables
        [Setting]
        private string _executionKey;
        [Setting]
        private DateTime _startTime;
        [Setting]
        private DateTime? _finishTime;
        [Setting]
        private bool _cancelButtonEnabled;
        [Setting]
        private bool _cancelRequested;
        [Setting]
        private string[] _currentFilePaths = new string[] { };
        #endregion

        #region Private Variables
        private readonly object syncLock = new object();
        #endregion

        #region Constructors
        public BackupVerificationEngineStatus() { }

        public BackupVerificationEngineStatus(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public BackupVerificationEngineStatus(string executionKey)
            : this()
        {
            _executionKey = executionKey;
        }
        #endregion

        #region Properties
        public string ExecutionKey => _executionKey;

        /// <summary>
        /// Until Finish sets the finish time, elapsed time is measured against the current UTC
        /// time; after Finish the value stops growing.
        /// </summary>
        public TimeSpan TimeElapsed => (_finishTime ?? DateTimeEx.UtcNow) - _startTime;

        public IReadOnlyList<string> CurrentFilePaths
        {
            get { return _currentFilePaths; }
        }

        public bool CancelButtonEnabled
        {
            get
            {
                lock (syncLock)
                    return _cancelButtonEnabled;
            }
            set
            {
                lock (syncLock)
                    _cancelButtonEnabled = value;
            }
        }
        #endregion

        #region Public Methods
        public void Start(Activity a)
        {
            _startTime = DateTimeEx.UtcNow;
            _finishTime = null;

            a.Detail = this;
        }

        public void Progress(Activity a, IEnumerable<string> currentFilePaths)
            => Progress(a, currentFilePaths, null);

        public virtual void Progress(Activity a, IEnumerable<string> currentFilePaths, ICloudLimiterRequestsStats requestsStats)
        {
            // The sequence is copied to an array, so later changes to the caller's collection do
            // not alter what is displayed.
            _currentFilePaths = currentFilePaths.ToArray();

            // If the button was turned back on after a cancel request, the next progress update
            // turns it off again.
            lock (syncLock)
                if (_cancelButtonEnabled && _cancelRequested)
                    _cancelButtonEnabled = false;

            a.Detail = this;
        }

        public ILogCategory LogCategory
        {
            get { return new BackupVerificationLC(); }
        }

        public void Refresh(Activity a)
        {
            a.Detail = this;
        }

        public void Finish(Activity a)
        {
            _finishTime = DateTimeEx.UtcNow;
            // Goes through the property so the write takes the lock.
            CancelButtonEnabled = false;

            a.Detail = this;
        }

        public void Cancel(Activity a)
        {
            lock (syncLock)
            {
                // Both flags change together under one lock, so Progress never sees the request
                // with the button still enabled.
                _cancelRequested = true;
                _cancelButtonEnabled = false;
            }

            a.Detail = this;
        }

        #endregion
    }
}
