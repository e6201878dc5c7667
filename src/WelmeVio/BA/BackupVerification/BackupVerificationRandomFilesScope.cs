/*
 * Decides at random, file by file, whether a file is verified, so that on average
 * PercentageToVerify percent of files are checked. A new instance starts disabled at 100 percent.
 * The random generator is not serialized, so Initialize creates it again after construction and
 * after deserialization.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupVerification
{
    [Serializable()]
    // Used to limit (randomly) the files that may be verfied to a specified percentage
    [ClassSetting(ClassSectionType.Public)]
    public class BackupVerificationRandomFilesScope : SettingsBase, IBackupVerificationScope
    {
        [Setting]
        private Boolean _enabled;
        [Setting]
        private Int32 _percentageToVerify;

        [NonSetting]
        [NonSerialized]
        private Random _rng;

        public BackupVerificationRandomFilesScope()
        {
            _enabled = false;
            _percentageToVerify = 100;
            Initialize(false);
        }

        public BackupVerificationRandomFilesScope(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Int32 PercentageToVerify
        {
            get { return _percentageToVerify; }
            set { _percentageToVerify = value; }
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

        /// <summary>
        /// Next(1, 101) yields 1 to 100 inclusive. With 30 percent, a file is chosen when the draw
        /// is 1 to 30, about 30 times in 100. A value of 100 always passes, and 0 or less never
        /// does.
        /// </summary>
        public bool ShouldVerifyFile(Path filePath)
            => _rng.Next(1, 101) <= _percentageToVerify;

        #endregion

        private void Initialize(Boolean deserializing)
        {
            // Seeded from the tick count, so each instance draws a different sequence.
            _rng = new Random(Environment.TickCount);
        }
    }
}
