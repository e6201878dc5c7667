/*
 * Holds the stored details of one backup chain for a job: its key, owning job id, first and last
 * backup start times, revision numbers and last encryption driver version, each marked as a
 * setting for SettingsBase to keep. The id is either given to the constructor, which at once loads
 * the saved values, or built by assigning JobId. Start times are kept in UTC and handed out in
 * local time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Lazarus.LazarusEngine
{
    [Serializable, ClassSetting(ClassSectionType.MachineSetting, WelmeVio.Serialization.Stores.StoreType.System, BackupChainManager.BackupChainTempDirectory, false)]
    public class BackupChainInfo : SettingsBase
    {
        [KeySetting]
        private string _id;

        [Setting]
        private string _jobId;

		[Setting]
        private DateTime _firstBackupStartTime;

        [Setting]
        private DateTime _lastBackupStartTime;

        [Setting]
        private List<int> _backupRevisions;

		[Setting]
		private String _lastEncryptionDriverVersion;

		#region Constructors

		public BackupChainInfo()
        {
            // The list is created before any load so BackupRevisions is non-null for a new chain;
            // BackupChainManager treats an empty list as an empty chain.
            _backupRevisions = new List<int>();
        }

        public BackupChainInfo(string id)
            : this()
        {
            _id = id;
            LoadSettings();
        }

        #endregion


        #region Serialization Constructor

        public BackupChainInfo(SerializationInfo info, StreamingContext context)
			: base( info, context )
        {
        }

        #endregion

        #region Properties

        public string Id => _id;

        public string JobId
        {
            get { return _jobId; }
            // Every assignment makes a new id, so setting JobId twice gives the chain a different
            // key and file name; e.g. job "J1" gives "J1." followed by a GUID in its hyphenated D
            // form.
            set
            {
                _jobId = value;
                _id = String.Format( "{0}.{1}", _jobId, Guid.NewGuid().ToString( "D" ) );
            }
        }

        public DateTime FirstBackupStartTime
        {
            get { return _firstBackupStartTime.ToLocalTime(); }
            set { _firstBackupStartTime = value.ToUniversalTime(); }
        }

		public DateTime LastBackupStartTime
        {
            get { return _lastBackupStartTime.ToLocalTime(); }
            set { _lastBackupStartTime = value.ToUniversalTime(); }
        }

        public IList<int> BackupRevisions => _backupRevisions;

		public String LastEncryptionDriverVersion
		{
			get { return _lastEncryptionDriverVersion; }
			set { _lastEncryptionDriverVersion = value; }
		}

		#endregion

		#region Methods
        public void SaveSettings()
        {
            SaveSettingsDirectToFile();
        }

        public void LoadSettings()
        {
            LoadSettingsDirectFromFile();
        }

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization( sender );
		}
		#endregion
    }
}
