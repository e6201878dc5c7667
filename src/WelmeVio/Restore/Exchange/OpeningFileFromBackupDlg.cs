/*
 * Progress panel for extracting files from a backup, hosted in a BannerForm that ShowModal creates
 * and shows modally, so ShowModal blocks its caller until the form closes. Worker code calls
 * InitProgress first, then reports files through UpdateProgress(info) or the tracker from
 * CreateProgressTracker. The counters and the map of unfinished files are shared state guarded by
 * syncRoot. Every UI write goes through UpdateText or UpdateProgress(), which re-invoke themselves
 * on the UI thread. The Cancel button only sets Cancelled; the form stays open until EndShowingDlg
 * or OnEGRLaunched closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.Restore.Exchange
{
    public class OpeningFileFromBackupDlg : UserControl, ICancelProperty
    {
        /// <summary>
        /// Guards the counters and IncompletedFileNamesWithSize while progress reports change them.
        /// </summary>
        private object syncRoot = new object();

        public OpeningFileFromBackupDlg()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(OpeningFileFromBackupDlg));
            // With CancelEnabled true, InitProgress stops resetting once Cancelled is set.
            // BackupName starts empty so lsMainText is always formatted with a string.
            CancelEnabled = true;
            BackupName = "";
        }

        /// <summary>
        /// Null before ShowModal and again after EndShowingDlg, so callers using it as a dialog
        /// owner must check it.
        /// </summary>
        public System.Windows.Forms.IWin32Window Win32Window
        {
            get
            {
                return form;
            }
        }

        public string BackupName { get; set; }

        /// <summary>
        /// Each report is passed to UpdateProgress(info). Progress&lt;T&gt; posts reports to the
        /// synchronization context captured when it is constructed, so create the tracker on the
        /// thread where callbacks should run.
        /// </summary>
        public System.IProgress<IFileProgressInfo> CreateProgressTracker()
        {
            return new Progress<IFileProgressInfo>(UpdateProgress);
        }

        public void ShowModal(string caption, string textToShow, bool? showInTaskBar = null)
        {
            form = GetForm();
            form.Text = caption;
            if (showInTaskBar.HasValue)
                form.ShowInTaskbar = showInTaskBar.Value;
            pictureAnimateProgress.Visible = true;
            pictureAnimateProgress.Enabled = true;
            ((BannerForm) form).CancelButtonEnabled = true;
            UpdateText(textToShow);
            // ShowDialog blocks this thread until the form closes. The Cancel button does not
            // close it, so EndShowingDlg has to be called from other code while this call waits.
            form.ShowDialog();
        }

        public void UpdateText(string textToShow)
        {
            // Callable from any thread: off the UI thread it re-invokes itself through Invoke,
            // which waits until the label has been set.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(UpdateText), textToShow);
                return;
            }
            labelMessage.Text = textToShow;
        }

        private const string _lsLabelMessageText = @"Extracting          from backup...";
        [IgnoreTargetedLocalizedSetting("labelMessage", "Text")]
        private static string ignore_lsLabelMessageText = _lsLabelMessageText;

        private Form form { get; set; }
        /// <summary>
        /// The verification number equals the count of format placeholders in the string: one here,
        /// two in lsFilesCount.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsMainText = "Extracting from backup {0}...";

        public void InitProgress(int totalFiles, UInt64 totalSize)
        {
            // After a cancel request this returns without resetting anything, so the earlier
            // counters and text stay in place. It must run before the first report that names a
            // file, because it creates the dictionary that UpdateProgress(info) writes to.
            if (CancelEnabled && Cancelled)
                return;
            FileName = "";
            FileSize = 0;
            FilesTotal = totalFiles;
            SizeTotal = totalSize;
            FilesExtracted = 0;
            SizeExtracting = 0;
            SizeExtracted = 0;
            IncompletedFileNamesWithSize = new Dictionary<string, UInt64>();
            UpdateText(lsMainText.FormatWith(BackupName));
            UpdateProgress();
        }

        private string FileName { get; set; }

        private UInt64 FileSize { get; set; }

        private UInt64 SizeExtracting { get; set; }

        private UInt64 SizeExtracted { get; set; }

        private UInt64 SizeTotal { get; set; }

        private int FilesExtracted { get; set; }

        private int FilesTotal { get; set; }

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsFilesCount = " ({0} of {1})";

        [LocalizedSetting]
        private static string lsCanceling = "Canceling...";

        /// <summary>
        /// Maps each unfinished file name to its last reported size; the largest entry is the one
        /// displayed.
        /// </summary>
        private Dictionary<string, UInt64> IncompletedFileNamesWithSize { get; set; }

        public bool Cancelled { get; set; }

        #region private methods
        protected Form GetForm()
        {
            BannerForm form = new BannerForm(this, BannerFormType.OKCancel, "", "");
            form.Size = new System.Drawing.Size(500, 190);
            ((Control)form).Text = WelmeVio.Software.Software.Instance.ProductName;
            form.ShowSmallTitlePanel = true;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Cursor = Cursors.AppStarting;
            form.OnButtonClicked += new BannerForm.ButtonClickedEventHandler(form_OnButtonClicked);
            return form;
        }

        public void UpdateProgress(IFileProgressInfo info)
        {
            // A report with no usable file name (null Path or blank name) is not tracked per file.
            // Its Size is added to SizeExtracting, the downloaded total that drives the percentage
            // bar.
            var sFileName = info.Path?.FileName.ToString();
            if (!StringHelper.IsNullOrWhiteSpace(sFileName))
            {
                lock (syncRoot)
                {
                    // Completion counts the file, adds its size to the copied total and removes it
                    // from the unfinished map.
                    if (info.Completed)
                    {
                        FilesExtracted++;
                        SizeExtracted += info.Size;
                        IncompletedFileNamesWithSize.Remove(sFileName);
                    }
                    else
                    {
                        UInt64 sizeFromDictionary = 0;
                        // An unfinished report replaces the stored size, so repeated reports for
                        // one file keep only the latest size instead of adding them up.
                        if (IncompletedFileNamesWithSize.TryGetValue(sFileName, out sizeFromDictionary))
                        {
                            if (sizeFromDictionary != info.Size)
                                IncompletedFileNamesWithSize[sFileName] = info.Size;
                        }
                        else
                            IncompletedFileNamesWithSize.Add(sFileName, info.Size);
                    }
                    if (IncompletedFileNamesWithSize.Count > 0)
                    {
                        FileName = "";
                        FileSize = 0;
                        foreach (var pair in IncompletedFileNamesWithSize)
                        {
                            UInt64 size = pair.Value;
                            // The blank-name test makes the first entry win even at size zero, and
                            // a tie keeps the earlier entry. For example, with {a: 10, b: 30} the
                            // dialog shows b at 30.
                            if (size > FileSize || StringHelper.IsNullOrWhiteSpace(FileName))
                            {
                                FileName = pair.Key;
                                FileSize = size;
                            }
                        }
                    }
                    else
                    {
                        // The unfinished branch always leaves an entry in the map, so reaching
                        // here means the file just reported has completed; that file is shown.
                        FileName = sFileName;
                        FileSize = info.Size;
                    }
                }
            }
            else
                SizeExtracting += info.Size;
            UpdateProgress();
        }

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsTotalSize = "total: {0}";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsExtractedSize = "copied: {0}";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsDownloadedSize = "downloaded: {0}";

        private void UpdateProgress()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(UpdateProgress));
                return;
            }
            // Raises the total when more files complete than InitProgress announced, so neither
            // the counter nor the bar exceeds its total.
            if (FilesExtracted > FilesTotal) FilesTotal = FilesExtracted;
            bool showProgress = FilesTotal > 0;
            // The counter names the file in progress: with 2 of 5 extracted it reads " (3 of 5)",
            // and Math.Min holds it at 5 once all are done. The counter is left out when there is
            // at most one file.
            labelCurrentFile.Text = string.Format("{0} {1}{2}", FileName, FileSize > 0 ? SimpleByteSizeFormatter.FormatSize(FileSize) : "",
                                        FilesTotal > 1 ? string.Format(lsFilesCount, Math.Min(FilesExtracted + 1, FilesTotal), FilesTotal) : "");
            progressBar1.Visible = showProgress;
            if (SizeExtracting > 0 && SizeTotal > 0)
            {
                progressBar1.Maximum = 100;
                // The bar shows a byte percentage: 250 of 1000 bytes gives 25. Math.Min caps the
                // value at 100 when downloads exceed the announced total. Otherwise the bar counts
                // files, and with a total of zero it stays hidden.
                progressBar1.Value = Math.Min(Convert.ToInt32((100.0 * SizeExtracting) / SizeTotal), progressBar1.Maximum);
            }
            else
            {
                progressBar1.Maximum = FilesTotal;
                progressBar1.Value = FilesExtracted;
            }
            string sLabelSizeExtracted = "";
            // Downloaded bytes take precedence over copied bytes, so only one figure is shown.
            if (SizeExtracting > 0)
                sLabelSizeExtracted = lsDownloadedSize.FormatWith(SimpleByteSizeFormatter.FormatSize(SizeExtracting));
            else if (SizeExtracted > 0)
                sLabelSizeExtracted = lsExtractedSize.FormatWith(SimpleByteSizeFormatter.FormatSize(SizeExtracted));
            labelSizeExtracted.Text = sLabelSizeExtracted;
            labelSizeToGo.Text = SizeTotal > 0 ? lsTotalSize.FormatWith(SimpleByteSizeFormatter.FormatSize(SizeTotal)) : "";
        }

        public void EndShowingDlg()
        {
            // Checked before Invoke, so a call with no open form does nothing on any thread.
            // Clearing form afterwards makes repeated calls no-ops and lets ShowModal's ShowDialog
            // return.
            if (form == null)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(EndShowingDlg));
                return;
            }
            form.Close();
            form = null;
        }

        public void OnEGRLaunched()
        {
            OperationCompleted();
        }

        void OperationCompleted()
        {
            EndShowingDlg();
        }
        #endregion

        #region ICancelProperty Members

        public bool CancelAcknowledged { get; set; }

        public bool CancelEnabled { get; set; }

        #endregion

        #region Windows Forms code
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelSizeExtracted;
        private System.Windows.Forms.Label labelSizeToGo;
        private System.Windows.Forms.PictureBox pictureAnimateProgress;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelCurrentFile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// progressBar1 starts hidden until UpdateProgress sees a file total above zero.
        /// labelMessage's designer text is replaced through UpdateText before the form shows.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelCurrentFile = new System.Windows.Forms.Label();
            this.pictureAnimateProgress = new System.Windows.Forms.PictureBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelSizeExtracted = new System.Windows.Forms.Label();
            this.labelSizeToGo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAnimateProgress)).BeginInit();
            this.SuspendLayout();
            //
            // labelMessage
            //
            this.labelMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelMessage.Location = new System.Drawing.Point(35, 14);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(364, 27);
            this.labelMessage.TabIndex = 0;
            this.labelMessage.Text = "Extracting {0}{1} from backup...";
            //
            // labelCurrentFile
            //
            this.labelCurrentFile.AutoSize = true;
            this.labelCurrentFile.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelCurrentFile.Location = new System.Drawing.Point(35, 43);
            this.labelCurrentFile.Name = "labelCurrentFile";
            this.labelCurrentFile.Size = new System.Drawing.Size(0, 13);
            this.labelCurrentFile.TabIndex = 1;
            //
            // pictureAnimateProgress
            //
            this.pictureAnimateProgress.Image = (System.Drawing.Image)Restore.Properties.Resources.progress;
            this.pictureAnimateProgress.Location = new System.Drawing.Point(11, 13);
            this.pictureAnimateProgress.Name = "pictureAnimateProgress";
            this.pictureAnimateProgress.Size = new System.Drawing.Size(17, 17);
            this.pictureAnimateProgress.TabIndex = 2;
            this.pictureAnimateProgress.TabStop = false;
            //
            // progressBar1
            //
            this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressBar1.Location = new System.Drawing.Point(35, 59);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(364, 8);
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Visible = false;
            //
            // labelSizeExtracted
            //
            this.labelSizeExtracted.AutoSize = true;
            this.labelSizeExtracted.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelSizeExtracted.Location = new System.Drawing.Point(35, 70);
            this.labelSizeExtracted.Name = "labelSizeExtracted";
            this.labelSizeExtracted.Size = new System.Drawing.Size(0, 13);
            this.labelSizeExtracted.TabIndex = 4;
            //
            // labelSizeToGo
            //
            this.labelSizeToGo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.labelSizeToGo.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelSizeToGo.Location = new System.Drawing.Point(295, 70);
            this.labelSizeToGo.Name = "labelSizeToGo";
            this.labelSizeToGo.Size = new System.Drawing.Size(104, 16);
            this.labelSizeToGo.TabIndex = 5;
            this.labelSizeToGo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // OpeningFileFromBackupDlg
            //
            this.Controls.Add(this.labelSizeToGo);
            this.Controls.Add(this.labelSizeExtracted);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.pictureAnimateProgress);
            this.Controls.Add(this.labelCurrentFile);
            this.Controls.Add(this.labelMessage);
            this.Name = "OpeningFileFromBackupDlg";
            this.Size = new System.Drawing.Size(409, 92);
            ((System.ComponentModel.ISupportInitialize)(this.pictureAnimateProgress)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region form_OnButtonClicked
        void form_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            // Runs on the UI thread, so the label is written directly. OkToClose false keeps the
            // form open, so progress keeps updating after a cancel until EndShowingDlg closes the
            // form.
            if (e.buttonClicked == BannerFormType.OKCancel)
            {
                labelMessage.Text = lsCanceling;
                Cancelled = true;
                e.OkToClose = false;
            }
        }
        #endregion
    }
}
