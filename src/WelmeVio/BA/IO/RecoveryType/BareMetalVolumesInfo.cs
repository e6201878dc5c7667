/*
 * Process-wide singleton, created lazily on first use of Instance, that holds the shared bare
 * metal results as wait-once value objects. These are the required volume set, the reason bare
 * metal cannot be used, and two flags. Producers set these objects, and consumers wait on them or
 * subscribe to them. IsBareMetalVolume waits up to five minutes for the volume set before
 * answering.
 */
using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.IO;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Helpers;
using WelmeVio.SupportedApplications;
using WelmeVio.Software;
using WelmeVio.Globalization;

using WelmeVio.BA.IO.HyperVGuest;
using System.Threading;

namespace WelmeVio.BA.IO.RecoveryType
{
    public class BareMetalVolumesInfo
    {
        private BareMetalVolumesInfo()
        {

        }

        public static BareMetalVolumesInfo Instance
        {
            get { return instance.Value; }
        }

        public BareMetalRequiredVolumesInfo BareMetalRequiredVolumes
        {
            get { return _bareMetalRequiredVolumes; }
        }

        public BareMetalVolumesInfoObject<string> BareMetalCannotBeUsedReason
        {
            get { return _bareMetalCannotBeUsedReason; }
        }

        public bool IsBareMetalCannotBeUsedReasonRequired
        {
            // CompareExchange with equal new and comparand values writes 1 only where the field
            // already holds 1, so it acts as an atomic read of the current value.
            get { return Interlocked.CompareExchange(ref _bareMetalCannotBeUsedReasonRequired, 1, 1) == 1; }
            set
            {
                if (value)
                {
                    // Each branch swaps only from the opposite value, so setting the same value
                    // twice leaves the field unchanged.
                    Interlocked.CompareExchange(ref _bareMetalCannotBeUsedReasonRequired, 1, 0);
                }
                else
                {
                    Interlocked.CompareExchange(ref _bareMetalCannotBeUsedReasonRequired, 0, 1);
                }
            }
        }

        public bool IsBareMetalVolume(WelmeVio.Traverser.Path volumePath)
        {
            // On timeout, or when the set came back empty (which the override reports as false),
            // every volume is treated as required and true is returned.
            if (BareMetalRequiredVolumes.WaitForValueFiveMins())
            {
                // Only the volume root without its trailing separator is looked up, so every path
                // on the same volume gives the same answer.
                string pathToCheck = WelmeVio.IO.PathHandler.RemoveTrailingDirectorySeparator(volumePath.VolumeRoot.NormalPath);
                return BareMetalRequiredVolumes.Value.Contains(pathToCheck);
            }
            else
            {
                return true;
            }
        }

        public BareMetalVolumesInfoObject<bool> BareMetalNewImplUsed
        {
            get { return _bareMetalNewImplUsed; }
        }

        public BareMetalVolumesInfoObject<bool> BareMetalNewImplFailed
        {
            get { return _bareMetalNewImplFailed; }
        }

        private static readonly Lazy<BareMetalVolumesInfo> instance = new Lazy<BareMetalVolumesInfo>(() => { return new BareMetalVolumesInfo(); });

        private int _bareMetalCannotBeUsedReasonRequired = 0;
        private BareMetalRequiredVolumesInfo _bareMetalRequiredVolumes = new BareMetalRequiredVolumesInfo();
        private BareMetalVolumesInfoObject<string> _bareMetalCannotBeUsedReason = new BareMetalVolumesInfoObject<string>(null);

        private BareMetalVolumesInfoObject<bool> _bareMetalNewImplUsed = new BareMetalVolumesInfoObject<bool>(false);
        private BareMetalVolumesInfoObject<bool> _bareMetalNewImplFailed = new BareMetalVolumesInfoObject<bool>(false);
    }
}
