/*
 * Records one rapidly recovered guest as an embedded settings section. It holds the original and
 * new ids and names, the source job and its start time, the configuration directory, the guest's
 * files, the mount service, the recovery time and the destination the guest came from.
 * DestinationCheckerForVMRR reads MountService and NewGuestName from the entries it finds in
 * VMRRManager settings. Most values are plain get/set pairs. The mount service and the file list
 * have no setters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Text;
using MountToolLib.Services;

namespace WelmeVio.Restore.HyperV
{
    [Serializable]
    [ClassSetting(ClassSectionType.EmbeddedSection)]
    public class RapidlyRecoveredGuestInfo : SettingsBase
    {
        [Setting]
        private string _originalGuestId;

        /// <summary>
        /// Starts as an empty string; the other string fields start as null until they are set.
        /// </summary>
        [Setting]
        private string _newGuestId = String.Empty;

        [Setting]
        private string _originalGuestName;

        [Setting]
        private string _newGuestName;

        [Setting]
        private string _jobName;

        [Setting]
        private DateTime _backupStartDateTime;

        [Setting]
        private string _configurationDirectory;

        /// <summary>
        /// Created by the field initializer and never replaced through a property, so callers fill
        /// it through GuestFiles.
        /// </summary>
        [Setting]
        private List<String> _guestFiles = new List<String>();

        /// <summary>
        /// Set only by the constructor. DestinationCheckerForVMRR scans its CurrentMountList to
        /// detect destinations in use.
        /// </summary>
        [Setting]
        private EmbeddedMountToolService _mountService;

        [Setting]
        private DateTime _recoveredDateTime;

        [Setting]
        private BackupDestination _recoveredFromDestination;

        /// <summary>
        /// The recovery time is stamped with the local clock here; the RecoveredDateTime setter can
        /// overwrite it later.
        /// </summary>
        public RapidlyRecoveredGuestInfo(EmbeddedMountToolService mountService)
        {
            _mountService = mountService;
            _recoveredDateTime = DateTime.Now;
        }

        /// <summary>
        /// Field initializers still run before the base constructor, so _newGuestId and _guestFiles
        /// have their defaults before base(info, context) executes.
        /// </summary>
        public RapidlyRecoveredGuestInfo(SerializationInfo info, StreamingContext context) : base(info,context)
        { }

        public string OriginalGuestId
        {
            get
            {
                return _originalGuestId;
            }
            set
            {
                _originalGuestId = value;
            }
        }

        public string NewGuestId
        {
            get
            {
                return _newGuestId;
            }
            set
            {
                _newGuestId = value;
            }
        }

        public string OriginalGuestName
        {
            get
            {
                return _originalGuestName;
            }
            set
            {
                _originalGuestName = value;
            }
        }

        public string NewGuestName
        {
            get
            {
                return _newGuestName;
            }
            set
            {
                _newGuestName = value;
            }
        }

        /// <summary>
        /// The property name differs from its backing field, _jobName.
        /// </summary>
        public string BackupJobName
        {
            get
            {
                return _jobName;
            }
            set
            {
                _jobName = value;
            }
        }

        public DateTime BackupStartDateTime
        {
            get
            {
                return _backupStartDateTime;
            }
            set
            {
                _backupStartDateTime = value;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect this record.
        /// </summary>
        public IList<String> GuestFiles
        {
            get
            {
                return _guestFiles;
            }
        }

        public string ConfigurationDirectory
        {
            get { return _configurationDirectory; }
            set
            {
                _configurationDirectory = value;
            }
        }

        public EmbeddedMountToolService MountService
        {
            get
            {
                return _mountService;
            }
        }

        public DateTime RecoveredDateTime
        {
            get
            {
                return _recoveredDateTime;
            }
            set
            {
                _recoveredDateTime = value;
            }
        }

        public BackupDestination RecoveredFromDestination
        {
            get
            {
                return _recoveredFromDestination;
            }
            set
            {
                _recoveredFromDestination = value;
            }
        }
    }
}
