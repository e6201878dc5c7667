/*
 * Limits how long a verification run may keep verifying files. Once the stopwatch started by
 * StartTimer passes the configured hours and minutes plus a four-second margin, ShouldVerifyFile
 * returns false for every further file. The limit is computed lazily on the first check and then
 * cached, so changing HoursLimit or MinutesLimit afterwards does not change it for that instance.
 * Initialize rebuilds the stopwatch and limit, which are not serialized, after construction and
 * after deserialization. An enabled scope with a zero limit is raised to one minute before
 * serialization and after deserialization.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupVerification
{
    [Serializable()]
    // Used to limit the amount of time test restore job entire should be allowed to run.
    [ClassSetting(ClassSectionType.Public)]
    public class BackupVerificationTimeLimitingScope : SettingsBase, IBackupVerificationScope
    {
        [Setting]
        private int _hoursLimit = 24;
        [Setting]
        private int _minutesLimit;
        [Setting]
        private bool _enabled;

        [NonSerialized]
        [NonSetting]
        private Stopwatch _stopwatch;

        [NonSerialized]
        [NonSetting]
        private Lazy<double> _totalMillisecondsLimit;

        public BackupVerificationTimeLimitingScope()
        {
            _enabled = false;
            Initialize(false);
        }

        public BackupVerificationTimeLimitingScope(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Until StartTimer runs, and it does nothing while the scope is disabled, the stopwatch is
        /// null and the limit is never reached.
        /// </summary>
        public bool IsTimeLimitReached => _stopwatch != null && _stopwatch.ElapsedMilliseconds > _totalMillisecondsLimit.Value;

        public int HoursLimit
        {
            get => _hoursLimit;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(HoursLimit), value, $"{nameof(HoursLimit)} must be > 0.");

                _hoursLimit = value;
            }
        }

        public int MinutesLimit
        {
            get => _minutesLimit;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(MinutesLimit), value, $"{nameof(MinutesLimit)} must be > 0.");

                // Minutes over 59 are carried into hours and replace any hours already set: 135
                // becomes 2 hours and 15 minutes. Values from 0 to 59 leave hours unchanged.
                if (value > 59)
                {
                    _hoursLimit = value / 60;
                    value = value % 60;
                }

                _minutesLimit = value;
            }
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            Initialize(true);
        }

        #region IBackupVerificationScope Members

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool ShouldVerifyFile(Path filePath)
            => !IsTimeLimitReached;

        #endregion

        public void StartTimer()
        {
            // A disabled scope never starts timing, which keeps IsTimeLimitReached false.
            if (!Enabled)
                return;

            _stopwatch = Stopwatch.StartNew();
        }

        protected override void Cleanup()
        {
            // Only on dispose is the stopwatch stopped and dropped; after that IsTimeLimitReached
            // reports false.
            if (Disposing)
            {
                _stopwatch?.Stop();
                _stopwatch = null;
            }

            base.Cleanup();
        }

        protected override void BeforeSerialization()
        {
            ValidateLimitValues();
            base.BeforeSerialization();
        }

        private double GetTotalMillisecondsLimit()
        {
            // For example, 1 hour and 30 minutes gives 90 minutes, plus 4 seconds, which is
            // 5,404,000 ms.
            var hoursMins = 60 * _hoursLimit + _minutesLimit;

            var timeSpan = TimeSpan.FromMinutes(hoursMins);
            timeSpan = timeSpan.Add(TimeSpan.FromSeconds(4));

            return timeSpan.TotalMilliseconds;
        }

        private void Initialize(Boolean deserializing)
        {
            _totalMillisecondsLimit = new Lazy<double>(() => GetTotalMillisecondsLimit());

            if (deserializing)
                ValidateLimitValues();
        }

        private void ValidateLimitValues()
        {
            // Keeps an enabled limit from being zero minutes, which would leave only the
            // four-second margin.
            if (_enabled && _minutesLimit == 0 && _hoursLimit == 0)
                _minutesLimit = 1;
        }
    }
}
