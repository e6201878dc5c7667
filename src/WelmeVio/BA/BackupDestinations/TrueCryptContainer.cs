/*
 * Wraps another backup destination so that backups go into an encrypted container file stored at
 * that destination, mounted as a local drive. The outer object keeps the container settings and
 * reports the mount drive as its destination path. The container location and display path come
 * from the wrapped destination. The nested action class does the work. Its destination check
 * creates the container file when it is missing. Mounting first mounts the wrapped destination and
 * then the container. Unmounting and cleanup dismount the container before handing over to the
 * wrapped destination's actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Help;
using WelmeVio.Core;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.TrueCrypt;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable, IgnoreLocalizedSettings, ClassSetting(ClassSectionType.Options)]
    public class TrueCryptContainer 
        : DecoratedDestination, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues,
          IBackupDestinationWithPassword, ISupportsEncryption, IAssignable<ISupportsEncryption>
    {
        #region Localisation
        [LocalizedSetting]
        private static string lsName = "TrueCrypt volume";
        [LocalizedSetting]
        private static string lsDescriptionLong = "Encrypted TrueCrypt volume";
        [LocalizedSetting]
        private static string lsDescriptionShort = "TrueCrypt volume";

        [LocalizedSetting]
        private static string lsContainerResizeWarningDetails = "Could not increase the TrueCrypt container size from {0} to {1}";
        #endregion

        public TrueCryptContainer(BackupDestination wrappedDestination, IHowExecuteOptions howExecuteOptions)
            : base(wrappedDestination)
        {
            HowToTestOptions = howExecuteOptions;
        }

        /// <summary>
        /// Deserialization constructor; the non-serialized mount point and cached inner reference
        /// are rebuilt in InitializeWrapped.
        /// </summary>
        public TrueCryptContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        static TrueCryptContainer()
        {
            // Loads localized replacements for the ls strings once for the type, before any
            // instance reads them.
            LocalizedSettings.Load(typeof(TrueCryptContainer));
        }

        /// <summary>
        /// Used by WithInnerDestination to make a copy that keeps this container's settings and
        /// test options but wraps a different inner destination.
        /// </summary>
        private TrueCryptContainer(TrueCryptContainer other, BackupDestination inner) 
            : this(inner, other.HowToTestOptions)
        {
            this.TrueCryptFileName = other.TrueCryptFileName;
            TrueCryptVolumeType = other.TrueCryptVolumeType;
            this.TrueCryptPassword = other.TrueCryptPassword;
            this.TrueCryptVolumeSize = other.TrueCryptVolumeSize;
            this.UseAllAvailableSpace = other.UseAllAvailableSpace;
            this.DismountAndRetry = other.DismountAndRetry;
        }

        /// <summary>
        /// Resets the non-serialized mount point to empty so that MountPoint picks a drive letter
        /// lazily. It rejects inner destinations without the container capability. It caches the
        /// inner destination as a path-bearing destination and gives this object a fresh action
        /// instance. The cast throws if the inner destination lacks the path interface.
        /// </summary>
        protected override void InitializeWrapped(Boolean deserializing)
        {
            if (null == mountPoint) mountPoint = Path.Empty;
            if (!wrappedDestination.SupportsCapability<TrueCryptDestinationCapability>())
            {
                throw new ApplicationException("TrueCryptContainer: contained destination does not support TrueCrypt.");
            }
            wrappedDestinationWithDestinationPath = (IBackupDestinationWithDestinationPath) wrappedDestination;
            myActions = new CActions(this);
        }

        [Setting]
        private string trueCryptFileName = "TrueCryptVolume.tc";

        public string TrueCryptFileName
        {
            get { return trueCryptFileName; }
            set { this.trueCryptFileName = value; }
        }

        [Setting]
        private TrueCryptVolumeType trueCryptVolumeType;

        public TrueCryptVolumeType TrueCryptVolumeType
        {
            get { return trueCryptVolumeType; }
            set { this.trueCryptVolumeType = value; }
        }

        /// <summary>
        /// Kept encrypted in settings; the password accessors of both interfaces below read and
        /// write this one field.
        /// </summary>
        [EncryptedHiddenSetting]
        private string trueCryptPassword = string.Empty;
        public string TrueCryptPassword
        {
            get { return trueCryptPassword; }
            set { this.trueCryptPassword = value; }
        }

        string IBackupDestinationWithPassword.Password
        {
            get { return TrueCryptPassword; }
            set { TrueCryptPassword = value; }
        }

        #region ISupportsEncryption Members

        string ISupportsEncryption.EncryptionPasswordOrEmpty 
        {
            get
            {
                return ((ISupportsEncryption)this).EncryptionPassword;
            }
        }

        string ISupportsEncryption.EncryptionPassword 
        {
            get { return TrueCryptPassword; }
        }

        void ISupportsEncryption.SetEncryptionPassword(string password)
        {
            TrueCryptPassword = password;
        }

        /// <summary>
        /// A container is always encrypted, so this is constant, and the password is likewise
        /// always reported as readable.
        /// </summary>
        bool ISupportsEncryption.IsEncryptionEnabled 
        {
            get { return true; }
        }

        bool ISupportsEncryption.IsEncryptionPasswordEmpty 
        {
            get { return String.IsNullOrEmpty(((ISupportsEncryption)this).EncryptionPassword); }
        }

        bool ISupportsEncryption.IsEncryptionPasswordUnableToBeRead 
        {
            get { return false; }
        }

        /// <summary>
        /// Copying encryption settings from another object is refused outright.
        /// </summary>
        void IAssignable<ISupportsEncryption>.Assign(ISupportsEncryption other)
        {
            throw new NotSupportedException();
        }

        #endregion ISupportsEncryption Members

        /// <summary>
        /// 100 × 1024³ bytes, that is 100 GiB. It sizes new containers when UseAllAvailableSpace is
        /// off and is compared with the file length of an existing container.
        /// </summary>
        [Setting]
        private ulong trueCryptVolumeSize = (ulong)100 * 1024 * 1024 * 1024;

        public UInt64 TrueCryptVolumeSize
        {
            get { return trueCryptVolumeSize; }
            set { this.trueCryptVolumeSize = value; }
        }

        /// <summary>
        /// Both are 100 MiB: the smallest container that will be created, and the free space held
        /// back when the container fills the disk.
        /// </summary>
        private static UInt64 minVolumeSize = (UInt64)100 * 1024 * 1024;
        private static UInt64 minAvailableSpaceToLeave = (UInt64)100 * 1024 * 1024;

        [Setting]
        private bool useAllAvailableSpace = true;

        public bool UseAllAvailableSpace
        {
            get { return useAllAvailableSpace; }
            set { this.useAllAvailableSpace = value; }
        }

        [Setting]
        private bool dismountAndRetry = true;

        /// <summary>
        /// When on, a failed or invisible mount leads to dismounting all volumes and one more
        /// attempt.
        /// </summary>
        public bool DismountAndRetry
        {
            get { return dismountAndRetry; }
            set { this.dismountAndRetry = value; }
        }

        [Setting]
        private bool copyTrueCryptBinaries = false;

        /// <summary>
        /// When on, cleanup copies the encryption tool's install folder next to the container.
        /// </summary>
        public bool CopyTrueCryptBinaries
        {
            get { return copyTrueCryptBinaries; }
            set { copyTrueCryptBinaries = value; }
        }

        [NonSettingAttribute]
        [NonSerialized]
        private Path mountPoint;

        /// <summary>
        /// Chooses a drive letter on first read and keeps it until the field is reset. Each free
        /// letter except A and B overwrites the previous choice, so the last letter returned wins.
        /// For example, free letters E, F and Z give Z:\.
        /// </summary>
        public Path MountPoint
        {
            get {
                if (mountPoint.IsEmpty)
                {
                    string chosenDriveLetter = "";
                    foreach (string freeLetter in Volume.GetFreeDriveLetters(Volume.DriveLetterTypes.AllLetters))
                    {
                        if (freeLetter == "A" || freeLetter == "B") continue; //Used for the floppy disks.
                        chosenDriveLetter = freeLetter;
                    }
                    mountPoint = Path.FromString(chosenDriveLetter + ":\\");
                }
                return mountPoint;
            }
        }

        [NonSettingAttribute]
        [NonSerialized]
        private IBackupDestinationWithDestinationPath wrappedDestinationWithDestinationPath;

        /// <summary>
        /// Returns a new container around innerDestination with this one's settings, leaving this
        /// instance unchanged. The action object is rebuilt so that it refers to the copy and not
        /// to this instance.
        /// </summary>
        public override IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination)
        {
            var retval = new TrueCryptContainer(this, (BackupDestination)innerDestination);
            BackupDestination inner = innerDestination as BackupDestination;
            retval.myActions = new CActions(retval);
            if (inner != null)
            {
                retval.wrappedDestination = inner;
            }
            else
            {
                throw new ApplicationException("TrueCryptContainer.WithInnerDestination: innerDestination is not a BackupDestination");
            }
            return retval;
        }

        /// <summary>
        /// Full path of the container file. It is the wrapped destination path joined with the file
        /// name, sanitized, passed through RequestTranslate and sanitized again.
        /// </summary>
        public string TrueCryptPath
        {
            get { 
                string path = System.IO.Path.Combine(wrappedDestinationWithDestinationPath.DestinationPath, this.trueCryptFileName);
                path = PathHandler.SanitizePath(path);
                path = PathHandler.SanitizePath(RequestTranslate(path));
                return path;
            }
        }

        /// <summary>
        /// The same sanitize, translate and sanitize sequence applied to the folder alone; the
        /// destination check measures free space here.
        /// </summary>
        public string TrueCryptContainerLocation
        {
            get
            {
                string retval = PathHandler.SanitizePath(wrappedDestinationWithDestinationPath.DestinationPath);
                retval = PathHandler.SanitizePath(RequestTranslate(retval));
                return retval;
            }
        }

        /// <summary>
        /// Backups are written to the mounted drive, so the destination path is the mount point.
        /// Assignments are ignored because MountPoint chooses the drive.
        /// </summary>
        public string DestinationPath 
        {
            get
            {
                return MountPoint.LogicalPath;
            }
            set
            {
                //Do nothing
            }
        }

        public string DisplayPath
        {
            get { return wrappedDestinationWithDestinationPath.DisplayPath; }
        }

        static String decorateString(String name, String baseName)
        {
            return name + " (" + baseName + ")";
        }

        /// <summary>
        /// Concurrency follows the wrapped destination. When the wrapped object is not a
        /// BackupDestination, the volume root of its path is used instead.
        /// </summary>
        public override String ConcurrencyPath
        {
            get
            {
                var bd = wrappedDestinationWithDestinationPath as BackupDestination;
                if (bd != null)
                {
                    return bd.ConcurrencyPath;
                }
                return WelmeVio.Traverser.Path.FromString(wrappedDestinationWithDestinationPath.DestinationPath).VolumeRoot.LogicalPath;
            }
        }

        /// <summary>
        /// Names and descriptions read as the container label followed by the wrapped destination's
        /// text in parentheses, e.g. "label (inner name)".
        /// </summary>
        public override String UI_Name
        {
            get { return decorateString(lsName, base.UI_Name); }
        }

        public override String UI_DescriptionLong
        {
            get { return decorateString(lsDescriptionLong, base.UI_DescriptionLong); }
        }

        public override String UI_DescriptionShort
        {
            get { return decorateString(lsDescriptionShort, base.UI_DescriptionShort); }
        }

        /// <summary>
        /// Adds the container options control to the base container when that container is a flow
        /// container. Otherwise both controls go into a new auto-resizing flow container, with the
        /// base control first.
        /// </summary>
        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            SettingContainer retval = base.UIGetWizardControl(options);
            if (retval is FlowSettingContainer)
            {
                ((FlowSettingContainer)retval).Add(
                    new BackupDestinations.Controls.TrueCryptContainerOptionsControl(this)
                    );
                return retval;
            }
            else
            {
                FlowSettingContainer container = new FlowSettingContainer();

                container.Add(
                    retval,
                    new BackupDestinations.Controls.TrueCryptContainerOptionsControl(this)
                );
                ((AutosizingSettingContainer)container).AllowAutoResize = true;
                return container;
            }
        }
        
        /// <summary>
        /// The container options control comes first, ahead of the base destination controls.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            List<ExpandableSettingControl> retval = new List<ExpandableSettingControl>();
            retval.Add(
                new BackupDestinations.Controls.TrueCryptContainerOptionsControl(this).ToExpandableControl(
                    HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination)
                )
            );
            retval.AddRange(base.UIGetDestinationControls(options));
            return retval.ToArray();
        }

        /// <summary>
        /// Each instance is bound to one container. Its wrapper is built from the install path read
        /// from BasicPreferences when the instance is constructed.
        /// </summary>
        private class CActions : DecoratedDestination.CActions
        {
            WelmeVio.TrueCrypt.TrueCryptWrapper wrapper;
            TrueCryptContainer dest;
            WelmeVio.TrueCrypt.Options options = new WelmeVio.TrueCrypt.Options();

            public CActions(TrueCryptContainer dest)
                : base(dest)
            {
                this.dest = dest;
                options.TrueCryptInstallPath = Path.FromString(BasicPreferences.GetInstance().TrueCryptInstallPath);
                wrapper = new TrueCryptWrapper(options);
            }

            /// <summary>
            /// The first character of the mount point path, e.g. 'Z' for Z:\; reading it triggers
            /// the lazy drive choice.
            /// </summary>
            private char driveLetter
            {
                get
                {
                    return dest.MountPoint.LogicalPath[0];
                }
            }

            /// <summary>
            /// Checks the wrapped destination first and then makes sure the container file exists.
            /// A missing file is created with a size worked out from free space and settings. An
            /// existing file is only compared with the configured size. Before the base check, the
            /// wrapped destination's path is replaced by its sanitized, translated form.
            /// </summary>
            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                if (checkArgs == null)
                {
                    throw new ArgumentNullException("checkArgs");
                }
                DestinationCheckSection retval;

                string thisPath = PathHandler.SanitizePath(
                    ((IBackupDestinationWithDestinationPath)dest.InnerDestination).DestinationPath);
                thisPath = PathHandler.SanitizePath(dest.RequestTranslate(thisPath));

                // When the inner check is supported, an Errors status ends the check at once.
                // Otherwise the check starts from Success.
                if (base.SupportsDestinationCheck)
                {
                    ((IBackupDestinationWithDestinationPath)dest.InnerDestination).DestinationPath = thisPath;


                    retval = base.DestinationCheck(checkArgs);
                    if (retval.Status == BackupReportStatus.Errors) return retval;
                }
                else
                {
                    retval = new DestinationCheckSection();
                    retval.Status = BackupReportStatus.Success;
                }

                // Progress is reported as 50 here and 100 at the end; the early returns below skip
                // the 100 update.
                UpdateProgressForPAN(50, DestinationActions.lsCheckingDestination, checkArgs.CheckMode);

                bool exists = false;
                // Any exception while probing the file counts as not existing and leads to a
                // create attempt.
                try { exists = File.Exists(dest.TrueCryptPath); } catch { }

                if (!exists)
                {
                    UInt64 volumeSize = dest.TrueCryptVolumeSize;
                    string path = dest.TrueCryptContainerLocation;
                    // UNC paths are passed as they are, while local paths get the \\?\ prefix for
                    // the disk statistics call.
                    if (dest.TrueCryptContainerLocation.StartsWith("\\\\"))
                    {
                        path = dest.TrueCryptContainerLocation;
                    } else
                    {
                        path = @"\\?\" + dest.TrueCryptContainerLocation;
                    }

                    UInt64 totalNumberOfBytes, totalNumberOfFreeBytes, totalNumberOfFreeBytesToCaller;
                    int resultOfGetDiskStatistics = Drive.GetDiskStatisticsWithErrorCode(path, out totalNumberOfFreeBytesToCaller, out totalNumberOfBytes, out totalNumberOfFreeBytes);

                    // A nonzero result is a Win32 error code, and its system message becomes the
                    // condition detail.
                    if (resultOfGetDiskStatistics != 0)
                    {
                        retval.Status = BackupReportStatus.Errors;
                        Win32Exception diskStatisticsError = new Win32Exception(resultOfGetDiskStatistics);
                        retval.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.CANNOT_CHECK_MEDIA_DUE_TO_SYSTEM_ERROR, diskStatisticsError.Message));
                        return retval;
                    }

                    // For example, with 50 GiB free and fill-all on, the size is 50 GiB minus 100
                    // MiB. The size is then raised to at least 100 MiB and must still fit in the
                    // free bytes.
                    if (dest.UseAllAvailableSpace)
                    {
                        volumeSize = totalNumberOfFreeBytes - minAvailableSpaceToLeave;
                    }

                    if (volumeSize < minVolumeSize)
                    {
                        volumeSize = minVolumeSize;
                    }
                    // Triggers, for example, when 100 GiB is configured on a disk with 80 GiB
                    // free, or when less than the 100 MiB minimum is free.
                    if (volumeSize > totalNumberOfFreeBytes)
                    {
                        retval.Status = BackupReportStatus.Errors;
                        retval.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TRUECRYPT_INSUFFICIENT_SPACE));
                        retval.AddUnsuccessful(thisPath);
                        return retval;
                    }

                    // The container is created at the full file path with the password and the
                    // size worked out above.
                    ErrorCode codeFromCreate 
                        = this.wrapper.Create(Path.FromString(dest.TrueCryptPath), dest.TrueCryptPassword, volumeSize);

                    // Each creation failure ends the check with an UltraCritical condition and the
                    // path marked unsuccessful. When the tool is not installed, the detail names
                    // the format tool's path.
                    if (codeFromCreate == ErrorCode.NOT_INSTALLED) 
                    {
                        String details = WelmeVio.Globalization.LocalizedEnums.ToString(codeFromCreate) + ": " + options.TrueCryptFormatPath.LogicalPath;
                        retval.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TRUECRYPT_NOT_INSTALLED, details));
                        retval.AddUnsuccessful(thisPath);
                        return retval;
                    }

                    if (codeFromCreate == ErrorCode.CONFLICTING_INSTALL)
                    {
                        String details = WelmeVio.Globalization.LocalizedEnums.ToString(codeFromCreate);
                        retval.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TRUECRYPT_CONFLICTING_INSTALL, details));
                        retval.AddUnsuccessful(thisPath);
                        return retval;
                    }

                    if (codeFromCreate != ErrorCode.SUCCESS)
                    {
                        String details = WelmeVio.Globalization.LocalizedEnums.ToString(codeFromCreate) + ": " + dest.TrueCryptPath;
                        retval.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TRUECRYPT_COULD_NOT_CREATE, details));
                        retval.AddUnsuccessful(thisPath);
                        return retval;
                    }
                } else
                {
                    // An existing container is not resized here. If the configured size exceeds
                    // the file length, only a minor warning quoting both sizes is added.
                    System.IO.FileInfo fi = new System.IO.FileInfo(dest.TrueCryptPath);
                    ulong currentTrueCryptSize = (ulong)fi.Length;
                    if (dest.TrueCryptVolumeSize > currentTrueCryptSize)
                    {
                        retval.AddCondition(new BackupCondition(
                            BackupConditionSeverity.MinorWarning, 
                            BackupConditionEnum.CONTAINER_COULD_NOT_RESIZE,
                            String.Format(lsContainerResizeWarningDetails, SimpleByteSizeFormatter.FormatSize(currentTrueCryptSize), SimpleByteSizeFormatter.FormatSize(dest.TrueCryptVolumeSize))));
                    }
                }

                // Any status up to MajorWarnings counts as success for the path, which relies on
                // the ordering of BackupReportStatus values.
                if (retval.Status <= BackupReportStatus.MajorWarnings)
                {
                    retval.AddSuccessful(thisPath);
                }
                else
                {
                    retval.AddUnsuccessful(thisPath);
                }

                UpdateProgressForPAN(100, DestinationActions.lsCompleted, checkArgs.CheckMode);
                return retval;
            }

            public override bool SupportsDestinationCheck
            {
                get { return true; }
            }

            /// <summary>
            /// Tries to dismount up to five times, logging and sleeping 10 seconds after every
            /// failure, the last one included. Whatever the outcome, it then goes on with the
            /// optional binary copy and the wrapped destination's cleanup.
            /// </summary>
            public override void CleanupDestination()
            {
                //Do our job
                for (int i = 0; i < 5; i++)
                {
                    ErrorCode code = UnmountTrueCryptVolume();
                    if (code == ErrorCode.SUCCESS)
                    {
                        break;
                    }
                    else
                    {
                        this.LogError(ErrorLevel.Error, "", string.Format("TrueCryptContainer.CleanupDestination failed to unmount due to {0}", code.ToString()));
                        Thread.Sleep(10000);
                    }
                }

                if (dest.CopyTrueCryptBinaries)
                {
                    CopyTrueCryptBinaries();
                }

                if (base.SupportsCleanup)
                {
                    base.CleanupDestination();
                }
            }

            public override bool SupportsCleanup
            {
                get { return true; }
            }

            /// <summary>
            /// Mounts the container at the chosen drive letter. With DismountAndRetry on, a failed
            /// mount or an invisible drive root leads to dismounting all volumes and one retry. A
            /// retry that reports success but still shows no drive becomes VOL_MOUNT_FAILED. With
            /// the setting off, the first result is returned even if the drive is not visible.
            /// </summary>
            public ErrorCode MountTrueCryptVolume()
            {
                ErrorCode code = wrapper.Mount(Path.FromString(dest.TrueCryptPath), dest.TrueCryptPassword, driveLetter);

                FilesystemTraverser traverser = new FilesystemTraverser(dest.MountPoint);

                if (dest.DismountAndRetry)
                {
                    if (code != ErrorCode.SUCCESS || !traverser.DirectoryExists())
                    {
                        wrapper.DismountAll();
                        code = wrapper.Mount(Path.FromString(dest.TrueCryptPath), dest.TrueCryptPassword, driveLetter);

                        if (code == ErrorCode.SUCCESS && !(new FilesystemTraverser(dest.MountPoint)).DirectoryExists())
                        {
                            code = ErrorCode.VOL_MOUNT_FAILED;
                        }
                    }
                }

                return code;
            }

            public ErrorCode UnmountTrueCryptVolume()
            {
                return wrapper.Dismount(driveLetter);
            }

            /// <summary>
            /// Does nothing if the container is already mounted. Otherwise it mounts the wrapped
            /// destination first, because the container file lives there, and stops if that fails.
            /// Each report passed in gets a condition for a failed container mount. The returned
            /// message stays null when no report is given. Unmounting is required only when the
            /// container mounted.
            /// </summary>
            protected override MountResult DoMount(MountOptions options)
            {
			    if (this.IsMounted)
			    {
				    return MountResult.GetSuccessfulResult();
			    }

                MountResult sdAction = base.DoMount(options);
                if (!sdAction.Success)
                {
                    return sdAction;
                }

                var code = MountTrueCryptVolume();

                bool success = (code == ErrorCode.SUCCESS);

                string errorMessage = null;
                foreach (var report in options.Report)
                {
                    if (code == ErrorCode.NOT_INSTALLED)
                    {
                        errorMessage = WelmeVio.Globalization.LocalizedEnums.ToString(code) + ": " + this.options.TrueCryptExePath.LogicalPath;
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TRUECRYPT_NOT_INSTALLED, errorMessage));
                    }
                    else if (code != ErrorCode.SUCCESS)
                    {
                        errorMessage = WelmeVio.Globalization.LocalizedEnums.ToString(code) + ": " + dest.TrueCryptPath;
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.TRUECRYPT_COULD_NOT_MOUNT, errorMessage));
                    }
                }

                // IsMounted tracks only the container; the wrapped destination's state is left to
                // the base actions.
                this.IsMounted = success;

                return new MountResult 
                { 
                    Success = success,
                    RequiresUnmounting = success,
                    ErrorMessage = errorMessage
                };
            }

            /// <summary>
            /// Dismounts the container only when it is marked mounted, then always unmounts the
            /// wrapped destination. IsMounted stays true only if the dismount failed, so a later
            /// call tries again. The result succeeds only when both steps did.
            /// </summary>
            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
                bool success = true;
                if (IsMounted)
                {
                    success = UnmountTrueCryptVolume() == ErrorCode.SUCCESS;
                }
                this.IsMounted = !success;

                var baseUnmountResult = base.DoUnmount(options);

                if (success && baseUnmountResult.Success)
                {
                    return UnmountResult.SuccessfulResult;
                }
                else
                {
                    return UnmountResult.ErroredResult;
                }
            }

            public override bool SupportsDestinationCapabilitiesTest
            {
                get {
                    return false;
                }
            }

            /// <summary>
            /// Replicates the whole install folder into a Bin folder under the wrapped
            /// destination's untranslated path. Parent folders are created and backup streams are
            /// not used.
            /// </summary>
            public void CopyTrueCryptBinaries()
            {
                Path sourcePath = options.TrueCryptInstallPath;
                Path destinationPath = Path.FromString(dest.wrappedDestinationWithDestinationPath.DestinationPath) / (Path.Component)"Bin";

                WelmeVio.Replicator.Options replicatorOptions = new WelmeVio.Replicator.Options();
                replicatorOptions.CreateDestinationParents = true;
                replicatorOptions.UseBackupStreams = false;
                TreeReplicator rep = new TreeReplicator(replicatorOptions, sourcePath, destinationPath);

                IHyperVGuestInfoCollector ghvgi = MountToolLib.Providers.VSS.GuestInfoCollectorFactory.NewGuestInfoCollector();
                rep.Replicate(ghvgi, true);
            }

        }
    }
}
