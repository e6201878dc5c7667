/*
 * Finds the burner whose drive letter matches DriveLetter through the shared SolteLin engine and
 * runs disc operations on it: eject, dismount, refresh, erase or format, readiness, capacity, used
 * space and disc type. Each public operation gets its own Device from GetDevice inside a using
 * block, so no handle outlives the call. GetDevice logs through LogMessage, which raises
 * BurnerMessage. The Fire methods let subclasses raise the status, progress and write start or
 * finish events. Any exception thrown by a listener is swallowed.
 */
using System;
using System.Text;
using SolteLin.Burner;
using WelmeVio.Globalization;


namespace WelmeVio.Burner
{
    public abstract class BurnerBase : IDisposable
    {
        /// <summary>
        /// Format text logged when no device matches; {0} is the drive letter.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsNoBurner = "No burner device was found with drive letter {0}:";
        /// <summary>
        /// Logged by GetDevice when a device matches; {0} is its drive letter and {1} its
        /// description.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsUsingDevice = "Using drive {0}: - {1}";

        /// <summary>
        /// Receives every text formatted by LogMessage, including the device lookup messages from
        /// GetDevice.
        /// </summary>
        public event BurnerMessageHandler BurnerMessage;
        public event BurnerStatusHandler BurnerStatus;
        public event BurnerProgressHandler BurnerProgress;
        public event DataWriteStartHandler DataWriteStart;
        public event DataWriteFinishHandler DataWriteFinish;

		public int MaxBurnSpeedKB;
		/// <summary>
		/// Compared by plain char equality with each device's letter in GetDevice, so a letter that
		/// differs only in case does not match.
		/// </summary>
		public char DriveLetter;

		/// <summary>
		/// Runs once before the type is first used, so the LocalizedSetting strings are loaded
		/// before GetDevice formats any message.
		/// </summary>
		static BurnerBase()
        {
            LocalizedSettings.Load(typeof(BurnerBase));
        }

		/// <summary>
		/// Eject and Inject differ only in the flag passed to Device.Eject. Each opens and disposes
		/// its own device.
		/// </summary>
		public void Eject()
		{
            using (Device device = GetDevice())
                device.Eject(true);
        }
		
        public void Inject()
		{
            using (Device device = GetDevice())
                device.Eject(false);
        }

        public void Dismount()
        {
            using (Device device = GetDevice())
                device.Dismount();
        }

        public void Refresh()
        {
            using (Device device = GetDevice())
            {
                device.Refresh();
            }
        }

        /// <summary>
        /// Chooses the erase method from the media profile. Blu-ray is formatted by subtype, DVD+R,
        /// DVD+R DL and DVD+RW are formatted twice, and the two DVD-RW profiles are restarted with
        /// background format. Every other profile gets a plain Erase.
        /// </summary>
        public bool Erase()
        {
            bool result = false;
            using (Device device = GetDevice())
            {
                bool supportsFormat = (device.MediaProfile == MediaProfile.DvdPlusR
                                       || device.MediaProfile == MediaProfile.DvdPlusRDL
                                       || device.MediaProfile == MediaProfile.DvdPlusRw);

                // For BD media the switch sets result, and the chain below is skipped.
                if (device.MediaIsBD)
                {
                    // Blu-ray profiles not listed here, such as BdRom or BdRRrm, match no case, so
                    // result stays false.
                    switch (device.MediaProfile)
                    {
                        case MediaProfile.BdRe:
                            result = device.FormatBD(BDFormatType.FullFormat, BDFormatSubType.ErasePartial);
                            break;
                        case MediaProfile.BdRSrm:
                            result = device.FormatBD(BDFormatType.FullFormat, BDFormatSubType.Restart);
                            break;
                        case MediaProfile.BdRSrmPow:
                            result = device.FormatBD(BDFormatType.FullFormat, BDFormatSubType.Default);
                            break;
                    }
                }

                else if (supportsFormat)
                {
                    // The result of this quick format is not kept. Only the auto-detect format
                    // after the 15 second pause decides the return value.
                    device.Format(FormatType.DVD_Quick);
                    System.Threading.Thread.Sleep(15000);
                    result = device.Format(FormatType.AutoDetectFormatSize);
                }
                else if (device.MediaProfile == MediaProfile.DvdMinusRwRo
                    || device.MediaProfile == MediaProfile.DvdMinusRwSeq)
                {
                    result = device.Format(FormatType.RestartWithBackgroundFormat);
                }
                else
                    result = device.Erase(true);
                // Runs after every branch, whatever the result.
                device.Dismount();
            }
            return result;
        }

        public bool IsDiscInserted()
        {
            using (Device device = GetDevice())
            {
                // Both checks must pass: the unit reports 0 and the medium reports Ready.
                // Otherwise false.
                if (device.UnitReady == 0 && device.MediumReady == MediumReady.Ready)
                    return true;
                
                return false;
            }
        }

        public long MediaCapacity()
        {
            // Capacity in sectors times 2048 bytes; for example, 2,295,104 sectors give
            // 4,700,372,992 bytes.
            using (Device device = GetDevice())
                return device.MediaCapacity * (device.MediaIsDVD ? 2048L : 2048L);
        }

        public long UsedSpace()
        {
            using (Device device = GetDevice())
            {
                long result;
                // Used by the non-DVD+RW branch: with capacity 1000 sectors and 400 free, the
                // result is 600 × 2048 = 1,228,800 bytes.
                long blockSize = (device.MediaIsDVD ? 2048L : 2048L);
                if (device.MediaProfile == MediaProfile.DvdPlusRw)
                {
                    // For DVD+RW the size comes from the file-system image loaded from the last
                    // complete track, not from the capacity and free-space counters.
                    using (DataDisc disc = SolteLin.Burner.Library.CreateDataDisc())
                    {
                        disc.Device = device;
                        int track = GetLastCompleteTrack(device);
                        disc.LoadFromDisc(track);
                        result = disc.ImageSizeInBytes;
                    }
                }
                else
                    result = (device.MediaCapacity - device.MediaFreeSpace) * blockSize;

                return result;
            }
        }

        public DiscType GetDiscType()
        {
            using (Device device = GetDevice())
            {
                MediaProfile profile = device.MediaProfile;
                // Several profiles map to one value: both DVD-RW profiles give DvdMinusRw, and
                // both dual-layer DVD-R profiles give DvdMinusRDL. Any unlisted profile gives
                // Unknown.
                switch (profile)
                {
                    case MediaProfile.CdRom: return DiscType.CdRom;
                    case MediaProfile.CdR: return DiscType.CdR;
                    case MediaProfile.CdRw: return DiscType.CdRw;
                    case MediaProfile.DvdRom: return DiscType.DvdRom;
                    case MediaProfile.DvdMinusRSeq: return DiscType.DvdMinusR;
                    case MediaProfile.DvdRam: return DiscType.DvdRamRw;
                    case MediaProfile.DvdMinusRwRo: return DiscType.DvdMinusRw;
                    case MediaProfile.DvdMinusRwSeq: return DiscType.DvdMinusRw;
                    case MediaProfile.DvdMinusRDLSeq: return DiscType.DvdMinusRDL;
                    case MediaProfile.DvdMinusRDLJump: return DiscType.DvdMinusRDL;
                    case MediaProfile.DvdPlusRw: return DiscType.DvdPlusRw;
                    case MediaProfile.DvdPlusR: return DiscType.DvdPlusR;
                    case MediaProfile.DvdPlusRDL: return DiscType.DvdPlusRDL;
                    case MediaProfile.BdRom: return DiscType.BdRom;
                    case MediaProfile.BdRSrm: return DiscType.BdRSrm;
                    case MediaProfile.BdRRrm: return DiscType.BdRRrm;
                    case MediaProfile.BdRe: return DiscType.BdRe;
                    case MediaProfile.BdRSrmPow: return DiscType.BdRSrmPow;
                    default: return DiscType.Unknown;
                }
            }
        }

        /// <summary>
        /// Walks the engine's device list and returns the first device whose letter equals
        /// DriveLetter. The caller owns that device and must dispose it, which every caller here
        /// does with using.
        /// </summary>
        protected Device GetDevice()
        {
            Device result = null;

            // The enumerator is disposed when the loop ends, but the matched device is not,
            // because it is returned.
            using (DeviceEnumerator devices = hpcdeEngine.Engine.GetDevices())
            {
                for (Int32 i = 0; i < devices.Count; ++i)
                {
                    Device device = devices.GetItem(i);
                    
                    if(device != null)
                    {
                        if (device.DriveLetter == DriveLetter)
                        {
                            result = device;
                            break;
                        }
                        else
                            device.Dispose();
                    }
                }
            }

            if(result != null)
            {
                LogMessage(lsUsingDevice, result.DriveLetter, result.Description);
                return result;
            }
            else
            {
                LogMessage(lsNoBurner, DriveLetter);
                // Throws after logging, so callers never get null. Every public operation
                // therefore throws NoDriveException when the letter matches no device.
                throw new NoDriveException();
            }
        }

        /// <summary>
        /// Returns the last track number, lowered by one when the disc is incomplete or empty.
        /// Returns 0 when ReadDiskInfo fails.
        /// </summary>
        protected int GetLastCompleteTrack(Device oDevice)
        {
            int result = 0;
            DiskInfo diskInfo = new DiskInfo();
            if (oDevice.ReadDiskInfo(diskInfo))
            {
                result = diskInfo.LastTrack;
                // For example, LastTrack 3 on an incomplete disc gives 2, leaving out the open
                // track. On a closed disc it stays 3.
                if (DiskStatus.Incomplete == diskInfo.StatusOfDisk || DiskStatus.Empty == diskInfo.StatusOfDisk)
                    --result;
            }
            return result;
        }
        
        protected void LogMessage(string s, params object[] args)
        {
            // The text is a String.Format pattern, so a literal brace in it must be doubled or
            // Format throws.
            FireBurnerMessage(String.Format(s, args));
        }

        protected string GetSystemErrorMessage(int iErrorCode)
        {
            StringBuilder sbuf = new StringBuilder(512);
            // Asks the system for the text of the error code; language 0 lets the system choose.
            // The character count returned is not used, so a failed lookup gives an empty string.
            int result = Kernel32.FormatMessage((int)Kernel32.FormatMessageFlags.FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, iErrorCode, 0, sbuf, sbuf.Capacity, IntPtr.Zero);
            return sbuf.ToString();
        }

        /// <summary>
        /// Lets subclasses check whether anyone listens before working out progress values.
        /// </summary>
        protected bool HasBurnerProgressHandler()
        {
            return (BurnerProgress != null);
        }

        protected bool HasBurnerStatusHandler()
        {
            return (BurnerStatus != null);
        }

        protected void FireBurnerMessage(string message)
        {
            // A listener's exception is caught and dropped, so a faulty handler cannot stop the
            // operation that raised the event; the same holds for the other Fire methods.
            try
            {
                if (BurnerMessage != null)
                    BurnerMessage(message);
            }
            catch {}
        }

        protected void FireBurnerStatus(string status)
        {
            try
            {
                if (BurnerStatus != null)
                    BurnerStatus(status);
            }
            catch { }
        }

        protected void FireBurnerProgress(long bytesBurnt, long totalBytes)
        {
            try
            {
                if (this.BurnerProgress != null)
                    this.BurnerProgress(bytesBurnt, totalBytes);
            }
            catch {}
        }

        protected void FireDataWriteStart(long totalBytes)
        {
            try
            {
                if (this.DataWriteStart != null)
                    this.DataWriteStart(totalBytes);
            }
            catch { }
        }

        protected void FireDataWriteFinish()
        {
            try
            {
                if (this.DataWriteFinish != null)
                    this.DataWriteFinish();
            }
            catch { }
        }

		protected void burner_OnProgress(long progress, long maximum)
		{
			long actualProgress = progress;
			// Clamps progress to the maximum: progress 5200 with maximum 5000 is reported as 5000
			// of 5000.
			if (actualProgress > maximum)
				actualProgress = maximum;

			this.FireBurnerProgress(actualProgress, maximum);
		}

		#region IDisposable Members

		public void Dispose()
		{

		}

		#endregion

    }
}
