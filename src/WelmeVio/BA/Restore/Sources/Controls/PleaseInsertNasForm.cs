/*
 * Shows a dialog that asks the user to reconnect to a NAS holding a backup needed for a restore,
 * and turns the button pressed into a ResponseType. The caller passes SetSourceInfo a SourceInfo
 * whose Location must be a NAS. SetSourceInfo loads that NAS into the embedded options control and
 * puts its server name in the label. The caller then shows the form through
 * ISourceRetrieverForm.ShowDialog and reads ResultResponse. GetSourceInfo has the control save
 * before it returns the same SourceInfo object.
 */
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.Restore.Sources.Controls
{
    public class PleaseInsertNasForm : BannerForm, ISourceRetrieverForm
    {
        #region Localized Settings

        /// <summary>
        /// These strings are internal so that PleaseInsertTapeForm can reuse them for its own
        /// title, text, description, and OK and Custom button captions.
        /// </summary>
        [TargetedLocalizedSetting("Title")]
        internal static string lsTitle = "Looking for backup...";
        [TargetedLocalizedSetting("Text")]
        internal static string lsText = "PrineRex - Restore";
        [TargetedLocalizedSetting("OKButtonText")]
        internal static string lsOKButtonText = "&Retry";
        [TargetedLocalizedSetting("Description")]
        internal static string lsDescription = "Please locate and connect to the required backup";
        [TargetedLocalizedSetting("CustomButtonText")]
        internal static string lsCustomButtonText = "&Abort restore";
        [TargetedLocalizedSetting("CancelButtonText")]
        internal static string lsCancelButtonText = "&Skip";
        [IgnoreTargetedLocalizedSetting("insertDriveLabel", "Text")]
        private static string lsInsertDriveLabelText = "Please connect to the NAS  or select another path containing this backup.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsInsertDriveMessage = "Please connect to the NAS {0} or select another path containing this backup.";

        #endregion Localized Settings

        private NASOptionsControl nasOptionsControl1;
        private Label insertDriveLabel;

        /// <summary>
        /// Only the button handler sets this; until a button is handled it holds the default value
        /// of ResponseType.
        /// </summary>
        private ResponseType resultResponse;
        public ResponseType ResultResponse { get { return resultResponse; } }

        private SourceInfo info;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public PleaseInsertNasForm()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(PleaseInsertNasForm));
        }

        /// <summary>
        /// originalDestination is not used; the result is the object given to SetSourceInfo, or
        /// null if SetSourceInfo was never called.
        /// </summary>
        public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
        {
            nasOptionsControl1.SaveMe();
            return info;
        }

        public void SetSourceInfo(SourceInfo info)
        {
            // info is stored before the type check, so it stays set even when the method throws
            // below; a null info fails on the next line.
            this.info = info;
            NAS new_nas = info.Location as NAS;
            if(new_nas != null)
            {
                this.nasOptionsControl1.Setting = new_nas;
                this.nasOptionsControl1.LoadMe();
                this.insertDriveLabel.Text = String.Format(PleaseInsertNasForm.lsInsertDriveMessage, new_nas.ServerName);
            }
            else
            {
                throw new ApplicationException("Attempted to load a non NAS destination into the InsertNasForm");
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.nasOptionsControl1 = new NASOptionsControl();
            this.insertDriveLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // nasOptionsControl1
            // 
            this.nasOptionsControl1.Enabled = false;
            this.nasOptionsControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nasOptionsControl1.Location = new System.Drawing.Point(15, 105);
            this.nasOptionsControl1.Name = "nasOptionsControl1";
            this.nasOptionsControl1.NTFSPreferred = false;
            this.nasOptionsControl1.Size = new System.Drawing.Size(475, 186);
            this.nasOptionsControl1.TabIndex = 0;
            // 
            // insertDriveLabel
            // 
            this.insertDriveLabel.Location = new System.Drawing.Point(15, 75);
            this.insertDriveLabel.Name = "insertDriveLabel";
            this.insertDriveLabel.Size = new System.Drawing.Size(475, 30);
            this.insertDriveLabel.TabIndex = 1;
            this.insertDriveLabel.Text = "Please connect to the NAS {0} or select another path containing this backup.";
            // 
            // PleaseInsertNasForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ButtonSelection = ((BannerFormType)(((BannerFormType.OK | BannerFormType.Custom) 
            | BannerFormType.Cancel)));
            this.CancelButtonText = "&Skip";
            this.ClientSize = new System.Drawing.Size(500, 334);
            this.Controls.Add(this.nasOptionsControl1);
            this.Controls.Add(this.insertDriveLabel);
            this.CustomButtonText = "&Abort restore";
            this.Description = "Please locate and connect to the required backup";
            this.Name = "PleaseInsertNasForm";
            this.OKButtonText = "&Retry";
            this.Text = "PrineRex - Restore";
            this.Title = "Looking for backup...";
            this.OnButtonClicked += new BannerForm.ButtonClickedEventHandler(this.PleaseInsertNasForm_OnButtonClicked);
            this.Controls.SetChildIndex(this.insertDriveLabel, 0);
            this.Controls.SetChildIndex(this.nasOptionsControl1, 0);
            this.ResumeLayout(false);

        }
        #endregion

        System.Windows.Forms.DialogResult ISourceRetrieverForm.ShowDialog(System.Windows.Forms.IWin32Window owner)
        {
            return base.ShowDialog(owner);
        }

        /// <summary>
        /// When OK fails ValidateMe, OkToClose is set to false on the ref argument, so the dialog
        /// stays open and resultResponse keeps its previous value; Custom maps to Abort and Cancel
        /// maps to Skip.
        /// </summary>
        private void PleaseInsertNasForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            if (e.buttonClicked == BannerFormType.OK)
            {
                if (ValidateMe())
                {
                    resultResponse = ResponseType.Retry;
                }
                else
                {
                    e.OkToClose = false;
                }

            }
            if (e.buttonClicked == BannerFormType.Custom)
            {
                resultResponse = ResponseType.Abort;
            }
            if (e.buttonClicked == BannerFormType.Cancel)
            {
                resultResponse = ResponseType.Skip;
            }
        }
    }
}
