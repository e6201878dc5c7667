/*
 * Burns files or a directory to the drive with a given letter, or erases it, using a BinaryMagic
 * MCDBControl. The caller sets the public fields, calls SetUpBurner, then Burn or Erase.
 * SetUpBurner configures the controller, selects the device, queues the content, hooks the done
 * events and, outside Burn mode, imports the last session. Burn and Erase block the caller,
 * pumping Windows Forms messages every 100 ms until a done handler sets a flag. While a burn runs,
 * a 200 ms timer polls the blocks written and raises ProgressChanged.
 */
using System;
using System.Text;
using System.Windows.Forms;
using IDesign.Helpers;

namespace WelmeVio.Burner
{
    [Serializable]
    public class MagicBurner
    {
        #region Variables

        /// <summary>
        /// The public fields are read only by SetUpBurner, so changes made after it have no effect
        /// on the queued burn.
        /// </summary>
        public string VolumeLabel = String.Empty;
        public string BurnFile = String.Empty;
        public string BurnDirectory = String.Empty;
        /// <summary>
        /// Used only when BurnFile and BurnDirectory are both null or empty.
        /// </summary>
        public string[] BurnFileList = new string[] { };
        public BurnMode Mode = BurnMode.Burn;
        /// <summary>
        /// When null, no speed is sent to the controller.
        /// </summary>
        public int? WriteSpeed = null;

        private BinaryMagic.MCDBControl McdbController;
        /// <summary>
        /// Started only once Burn's controller call succeeds, and stopped by the write-done
        /// handler.
        /// </summary>
        System.Timers.Timer progressTimer = new System.Timers.Timer(200);
        /// <summary>
        /// Set by the write-done handler and polled by Burn's wait loop, which then returns
        /// successful.
        /// </summary>
        private bool completed = false;
        private bool successful = false;
        /// <summary>
        /// Set by the erase-done handler to end Erase's wait loop.
        /// </summary>
        private bool eraseCompleted = false;
        /// <summary>
        /// Set only at the end of SetUpBurner. Burn and Erase throw until it is true.
        /// </summary>
        bool isSetUp;
        private char driveLetter;

        #endregion

        public MagicBurner(char driveLetter)
        {
            this.McdbController = new BinaryMagic.MCDBControl();
            this.driveLetter = driveLetter;
            progressTimer.Elapsed += new System.Timers.ElapsedEventHandler(progressTimer_Elapsed);
        } 

        /// <summary>
        /// Order matters: the controller is configured and the device selected first. ClearAll then
        /// empties any earlier content before the new content is queued. Handlers are attached
        /// before SetMode imports a session.
        /// </summary>
        public void SetUpBurner()
        {
            this.SetUpMcdbController();

            McdbController.ClearAll();

            this.SetContentToBurn();

            this.SetUpEvents();

            SetMode();

            isSetUp = true;
        }

        /// <summary>
        /// Returns the controller's write result. Returns false at once, without waiting, when the
        /// controller's Burn call fails.
        /// </summary>
        public bool Burn()
        {
            if (!this.isSetUp)
                throw new ApplicationException("Call SetUpBurner before calling burn");

            this.completed = false;
            
            System.Threading.Thread.Sleep(20000);
            this.McdbController.Prepare();
            if (this.McdbController.Burn())
            {
                this.progressTimer.Start();
                // DoEvents keeps the UI responsive. The loop ends only when OnWriteDone sets
                // completed.
                while (!this.completed)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                return this.successful;
            }
            return false;
        }

        /// <summary>
        /// Returns whether the erase was started. A non-erasable disc gives false with no wait.
        /// Otherwise the loop waits for OnEraseDone, whose Failed flag does not affect the result.
        /// </summary>
        public bool Erase()
        {
            if (!this.isSetUp)
                throw new ApplicationException("Call SetUpBurner before calling burn");

            this.eraseCompleted = false;

            bool isSuccessful = false;

            if (this.McdbController.Erasable())
            {
                isSuccessful = this.McdbController.EraseDisc(true);
                while (isSuccessful && !this.eraseCompleted)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }
            return isSuccessful;
        }

        private void SetUpMcdbController()
        {
            this.McdbController.AuthorizationKey = "<MCDB_AUTHORIZATION_KEY>";
            this.McdbController.AuthorizationName = "<MCDB_AUTHORIZATION_NAME>";
            this.McdbController.BurnProof = true;
            // 33554432 bytes is 32 × 1024 × 1024, that is 32 MiB.
            this.McdbController.CacheSize = 33554432;
            this.McdbController.FinalizeDisc = false;
            this.McdbController.JolietFS = true;
            this.McdbController.MCDBVersion = "1.40 REGTD (Date:Sep 28 2007, 01:38:14)";
            this.McdbController.PerformCloseTrackOnly = false;
            this.McdbController.PerformOPC = false;
            this.McdbController.PostGapSize = 0;
            this.McdbController.ReplaceFile = false;
            this.McdbController.TestWrite = false;
            this.McdbController.UDFBridge = true;
            // The same value is passed as both arguments.
            if (this.WriteSpeed.HasValue)
                this.McdbController.DeviceSpeed(this.WriteSpeed.Value, this.WriteSpeed.Value);
            this.McdbController.VolumeID = this.VolumeLabel;
            
            //Set the burn device  - this must be last because it invokes an event
            SetDeviceByDriveLetter(this.driveLetter);
        }

        private void SetDeviceByDriveLetter(char driveLetter)
        {
            // Passes the first UTF-8 byte of the letter; for 'E' that is 69.
            McdbController.SelectDeviceByLetter(Encoding.UTF8.GetBytes(driveLetter.ToString())[0]);
        }

        private void SetUpEvents()
        {
            this.McdbController.OnEraseDone += new BinaryMagic.DoneEvent(McdbController_OnEraseDone);
            this.McdbController.OnWriteDone += new BinaryMagic.DoneEvent(McdbController_OnWriteDone);
            this.McdbController.OnVerifyDone += new BinaryMagic.VerifyDoneEvent(McdbController_OnVerifyDone);
        }

        private void SetContentToBurn()
        {
            //this calls the first to be true
            if (!String.IsNullOrEmpty(BurnFile))
            {
                // Only the first non-empty source is queued, placed at the disc root "\\". If none
                // is set, nothing is queued.
                McdbController.InsertFile("\\", BurnFile);
            }
            else if (!String.IsNullOrEmpty(BurnDirectory))
            {
                McdbController.InsertDir("\\", BurnDirectory, "*.*", true, false);
            }
            else if (BurnFileList != null && BurnFileList.Length > 0)
            {
                foreach (string file in BurnFileList)
                {
                    McdbController.InsertFile("\\", file);
                }
            }
        }

        private void SetMode()
        {
            // In any mode other than Burn, the latest session on the disc is imported at the root
            // so the new session keeps the existing files.
            if (this.Mode != BurnMode.Burn)
            {
                //This is the add session section

                int sessions = McdbController.SessionsOnDisc();

                // With 3 sessions this imports index 2, the latest one counted from zero.
                if (sessions > 0)//there has to be some sessions to import
                    McdbController.ImportSession(sessions - 1, "\\");

            }
        }

        private void GetProgress(out long progress, out long max)
        {
            // Both counts are blocks of 2048 bytes: 1000 of 5000 blocks give 2,048,000 of
            // 10,240,000 bytes.
            max = McdbController.ImageSize() * 2048L;
            progress = McdbController.BlocksWritten() * 2048L;
        }

        #region Event Handlers

        void McdbController_OnVerifyDone(int DeviceId, int FileId, bool Failed)
        {
        }

        void McdbController_OnWriteDone(int DeviceId, bool Failed)
        {
            // successful is set before completed, so Burn's loop sees the final result once it
            // exits.
            this.successful = !Failed;
            this.completed = true;
            this.progressTimer.Stop();
            long progress;
            long max;
            GetProgress(out progress, out max);
            // Reports max of max so listeners end at 100% even if the last timer poll was lower.
            OnProgressChange(max, max);
        }

        void McdbController_OnEraseDone(int DeviceId, bool Failed)
        {
            this.eraseCompleted = true;
        }

        void progressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped while polling and restarted after, so slow polls do not overlap.
            this.progressTimer.Stop();
            long progress;
            long max;
            GetProgress(out progress, out max);
            OnProgressChange(progress, max);
            this.progressTimer.Start();
        }

        
        #endregion

        #region Event Firers

        public event BurnerStatusHandler StatusChanged;

        public void OnStatusChanged(string status)
        {
            try
            {
                if (this.StatusChanged != null)
                    this.StatusChanged(status);
            }
            catch { }
        }

        public event BurnerProgressHandler ProgressChanged;

        /// <summary>
        /// Any exception from raising the event is caught and dropped, so progress reporting never
        /// interrupts the timer or the write-done handler.
        /// </summary>
        public void OnProgressChange(long bytesBurnt, long totalBytes)
        {
            try
            {
                if (this.ProgressChanged != null)
                    EventsHelper.UnsafeFire(this.ProgressChanged, bytesBurnt, totalBytes);
            }
            catch { }
        }

        #endregion
    }
}
