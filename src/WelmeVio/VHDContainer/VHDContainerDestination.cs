using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Core.CapabilitiesManagement;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.WMI;
using MountToolLib;
using MountToolLib.Mountables;
using MountToolLib.Providers.Mountable.VHDMountable;

namespace WelmeVio.VHDContainer
{
    /// <summary>
    /// Decorator that keeps the wrapped destination's backups inside one virtual disk file (the
    /// container, VHDContainerFileName in the wrapped destination's folder): mounting the
    /// destination creates the container when missing (its size set, or all the free space where
    /// the destination's capability says so) and mounts it at a free drive letter, which is then
    /// this destination's path.
    /// </summary>
    [Serializable, IgnoreLocalizedSettings, ClassSetting(ClassSectionType.Options)]
    public class VHDContainerDestination : DecoratedDestination, IBackupDestinationWithDestinationPath
    {
        /// <summary>
        /// The container's file name in the wrapped destination's folder.
        /// </summary>
        public const string VHDContainerFileName = "VHDContainer.vhdx";

        [LocalizedSetting]
        private static string lsName = "VHD container";
        [LocalizedSetting]
        private static string lsDescription = "Virtual disk container";

        [Setting]
        private ulong containerSize;

        [Setting]
        private bool useAllAvailableSpace;

        [NonSetting]
        [NonSerialized]
        private MountableDrive mountable;

        static VHDContainerDestination()
        {
            LocalizedSettings.Load(typeof(VHDContainerDestination));
        }

        /// <summary>
        /// The container's size and use of all free space come from the wrapped destination's
        /// VHDContainerDestinationCapability.
        /// </summary>
        public VHDContainerDestination(BackupDestination wrappedDestination)
            : base(wrappedDestination)
        {
            VHDContainerDestinationCapability capability;
            if (CapabilityRegistry<object>.GetCapability(wrappedDestination, out capability))
            {
                this.containerSize = capability.DefaultContainerSize;
                this.useAllAvailableSpace = capability.AutomaticallyUseAllAvailableSpace;
            }
        }

        public VHDContainerDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ulong ContainerSize
        {
            get { return this.containerSize; }
            set { this.containerSize = value; }
        }

        public bool UseAllAvailableSpace
        {
            get { return this.useAllAvailableSpace; }
            set { this.useAllAvailableSpace = value; }
        }

        private IBackupDestinationWithDestinationPath WrappedWithPath
        {
            get { return (IBackupDestinationWithDestinationPath)wrappedDestination; }
        }

        /// <summary>
        /// The folder on the wrapped destination that holds the container.
        /// </summary>
        public string ContainerPath
        {
            get { return RequestTranslate(WrappedWithPath.DestinationPath); }
        }

        public string ContainerFile
        {
            get { return System.IO.Path.Combine(ContainerPath, VHDContainerFileName); }
        }

        /// <summary>
        /// Where the mounted container is exposed; empty while it is not mounted. Setting it is
        /// ignored: the mount picks the place.
        /// </summary>
        public string DestinationPath
        {
            get { return mountable != null && mountable.IsMounted ? mountable.ExposedPath : string.Empty; }
            set { }
        }

        public string DisplayPath
        {
            get { return WrappedWithPath.DisplayPath; }
        }

        public override IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination)
        {
            var retval = new VHDContainerDestination((BackupDestination)innerDestination);
            retval.containerSize = this.containerSize;
            retval.useAllAvailableSpace = this.useAllAvailableSpace;
            return retval;
        }

        public override string UI_Name
        {
            get { return lsName + " (" + base.UI_Name + ")"; }
        }

        public override string UI_DescriptionLong
        {
            get { return lsDescription + " (" + base.UI_DescriptionLong + ")"; }
        }

        public override string UI_DescriptionShort
        {
            get { return lsName + " (" + base.UI_DescriptionShort + ")"; }
        }

        protected override void InitializeWrapped(bool deserializing)
        {
            myActions = new CActions(this);
        }

        private class CActions : DecoratedDestination.CActions
        {
            private readonly VHDContainerDestination dest;

            public CActions(VHDContainerDestination dest)
                : base(dest)
            {
                this.dest = dest;
            }

            /// <summary>
            /// Mounts the wrapped destination, then the container on it (made first when missing).
            /// </summary>
            protected override MountResult DoMount(MountOptions options)
            {
                if (this.IsMounted)
                    return MountResult.GetSuccessfulResult();

                MountResult wrappedResult = base.DoMount(options);
                if (!wrappedResult.Success)
                    return wrappedResult;

                BackupConditionEnum failure = BackupConditionEnum.VHDCONTAINER_COULD_NOT_MOUNT;
                try
                {
                    var creator = new CombinedVHDMountable();
                    if (!creator.IsApiAvailable)
                        throw new RealSCSINotInstalledException();
                    if (!System.IO.File.Exists(dest.ContainerFile))
                    {
                        failure = BackupConditionEnum.VHDCONTAINER_COULD_NOT_CREATE;
                        ulong size = dest.UseAllAvailableSpace ? Drive.GetDiskFreeSpace(dest.ContainerPath) : dest.ContainerSize;
                        if (size == 0)
                        {
                            failure = BackupConditionEnum.VHDCONTAINER_INSUFFICIENT_SPACE;
                            throw new ApplicationException(string.Format("No space for a container at {0}", dest.ContainerPath));
                        }
                        creator.CreateDynamicVHD(dest.ContainerFile, size);
                        creator.CreateSinglePartition(dest.ContainerFile);
                        failure = BackupConditionEnum.VHDCONTAINER_COULD_NOT_MOUNT;
                    }

                    var mountable = (MountableDrive)MountToolConfiguration.Instance.GetMountableForSingleVHD(dest.ContainerFile);
                    string letter = WmiWin32Volume.GetLastAvailableDriveLetter();
                    if (!string.IsNullOrEmpty(letter))
                        mountable.MountedDriveLetter = new DriveLetter(letter[0]);
                    MountToolConfiguration.Instance.Mount(mountable, false, false);
                    dest.mountable = mountable;
                }
                catch (Exception e)
                {
                    if (e is RealSCSINotInstalledException)
                        failure = BackupConditionEnum.VHDCONTAINER_REALSCSI_NOT_INSTALLED;
                    foreach (var report in options.Report)
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, failure, dest.ContainerFile + ": " + e.Message, string.Empty));
                    return MountResult.GetErroredResult(e.Message);
                }

                this.IsMounted = true;
                return new MountResult { Success = true, RequiresUnmounting = true };
            }

            /// <summary>
            /// Unmounts the container, then the wrapped destination it lies on.
            /// </summary>
            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
                bool success = true;
                if (dest.mountable != null)
                {
                    try
                    {
                        MountToolConfiguration.Instance.Unmount(dest.mountable, false);
                        dest.mountable = null;
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                }
                this.IsMounted = !success;

                UnmountResult wrappedResult = base.DoUnmount(options);
                return success && wrappedResult.Success ? UnmountResult.SuccessfulResult : UnmountResult.ErroredResult;
            }
        }
    }
}
