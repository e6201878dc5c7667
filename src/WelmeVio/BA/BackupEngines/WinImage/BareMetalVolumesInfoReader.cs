/*
 * Runs a one-time background detection of the volumes that bare metal recovery needs and stores
 * the results in a shared BareMetalVolumesInfo container. StartDetection marks the container's
 * volume state as in progress, starts a worker thread and sends it one request.
 * OnGetRequiredVolumes takes the worker's answer, stops the worker and stores the volumes and the
 * implementation flag in the container. When the container asks for it, the callback also picks a
 * localized reason why bare metal recovery cannot be used, or null when it can.
 */
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.BA.WinImage;
using WelmeVio.Globalization;
using WelmeVio.Text;
using System;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    public class BareMetalVolumesInfoReader
    {
        [LocalizedSetting]
        private static string lsBmrNotAvailableVolumesNotDetected = "Bare metal recovery is not available because the critical system volumes could not be detected.";
        [LocalizedSetting]
        private static string lsBmrNotAvailableNotNtfs = "Bare metal recovery is not available because one or more of your volumes are not NTFS-formatted.";
        /// <summary>
        /// The {0} slot receives the worker's error message when the reason is built.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification]
        private static string lsBmrNotAvailableGeneric = "Bare metal recovery is not available because of the error - {0}";

        static BareMetalVolumesInfoReader()
        {
            // A static constructor runs before the type is first used, so these message fields are
            // loaded before any callback formats them.
            LocalizedSettings.Load(typeof(BareMetalVolumesInfoReader));
        }

        private readonly Object _infoContainerLock = new Object();
        private readonly BareMetalVolumesInfo _infoContainer;

        public BareMetalVolumesInfoReader(BareMetalVolumesInfo infoContainer)
        {
            _infoContainer = infoContainer;
        }

        /// <summary>
        /// Detection runs at most once per container; the state check is repeated inside the lock
        /// so concurrent callers start only one worker.
        /// </summary>
        public void StartDetection(bool ignoreCheckServices)
        {
            if (_infoContainer.BareMetalRequiredVolumes.State != BareMetalVolumesInfoObjectState.None)
                return;

            lock (_infoContainerLock)
            {
                if (_infoContainer.BareMetalRequiredVolumes.State != BareMetalVolumesInfoObjectState.None)
                    return;

                // The state leaves None inside the lock before the worker starts, so any later
                // caller returns at one of the two checks above.
                _infoContainer.BareMetalRequiredVolumes.ChangeStateToInProgress();

                getRequiredVolumesWorkerThread = new GetRequiredVolumesThread(Guid.NewGuid().ToString());
                getRequiredVolumesWorkerThread.OnRequestComplete += OnGetRequiredVolumes;
                getRequiredVolumesWorkerThread.Start();

                // ignoreCheckServices is passed through unchanged; the other request arguments are
                // fixed.
                getRequiredVolumesWorkerThread.Request(new GetRequiredVolumesRequest(true, false, false, ignoreCheckServices));
            }
        }

        private GetRequiredVolumesThread getRequiredVolumesWorkerThread;
        private void OnGetRequiredVolumes(object sender, GetRequiredVolumesCompleteEventArgs args)
        {
            // The worker serves a single request, so it is unsubscribed and stopped as soon as it
            // answers.
            getRequiredVolumesWorkerThread.OnRequestComplete -= OnGetRequiredVolumes;
            getRequiredVolumesWorkerThread.Kill();
            getRequiredVolumesWorkerThread = null;

            _infoContainer.BareMetalNewImplUsed.Value = args.usedNewImpl;

            // The volumes are stored whether or not a reason is needed, so readers of the
            // container get them in both cases.
            _infoContainer.BareMetalRequiredVolumes.Value = args.requiredVolumes;

            if (_infoContainer.IsBareMetalCannotBeUsedReasonRequired)
            {
                // The reason is marked in progress before any branch below assigns its value.
                _infoContainer.BareMetalCannotBeUsedReason.ChangeStateToInProgress();

                // A reported error takes precedence over the volume checks; an empty volume set
                // means detection failed rather than that volumes are unsupported.
                if (!String.IsNullOrEmpty(args.errorMessage))
                {
                    _infoContainer.BareMetalCannotBeUsedReason.Value = StringHelper.FormatWith(lsBmrNotAvailableGeneric, args.errorMessage);
                }
                else
                {
                    if (args.requiredVolumes.IsEmpty)
                    {
                        _infoContainer.BareMetalCannotBeUsedReason.Value = lsBmrNotAvailableVolumesNotDetected;
                    }
                    else if (BareMetalUpgrade.Instance.IsBareMetalPossible(args.requiredVolumes) == false)
                    {
                        // IsBareMetalPossible computes its answer once and caches it in the
                        // singleton until Clear is called, so later detections reuse the first
                        // result.
                        _infoContainer.BareMetalCannotBeUsedReason.Value = lsBmrNotAvailableNotNtfs;
                    }
                    else
                    {
                        // Null means bare metal recovery is available.
                        _infoContainer.BareMetalCannotBeUsedReason.Value = null;
                    }
                }
            }
        }
    }
}
