/*
 * A modal banner dialog that shows a NAS location from a backup source in an embedded options
 * control, so the user can retry, skip or abort. SetSourceInfo must come first: it stores the
 * SourceInfo and loads its NAS into the control, and throws for any other location type. The
 * button handler records the user's choice in ResultResponse. After the dialog closes,
 * GetSourceInfo calls SaveMe on the control and returns the same stored SourceInfo.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.FileCatalogue;

#endregion

namespace PrineRexRestore.Sources.Controls
{
    #region Internal classes

    /// <summary>
    /// Lets callers load a source, show the dialog and read back both the chosen response and the
    /// source.
    /// </summary>
    public interface ISourceRetrieverForm : IDisposable
    {
        SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination);
        void SetSourceInfo(SourceInfo info);

        // result of the form after it is closed
        ResponseType ResultResponse { get; }

        DialogResult ShowDialog(IWin32Window owner);
    }

  

    #endregion

    public class PleaseInsertNasForm : BannerForm, ISourceRetrieverForm
    {
        //attempt at localization of hardcoded stuff
        [TargetedLocalizedSetting(new string[] { "Title" })]
        private static string lsTitle = "Looking for backup...";

        [TargetedLocalizedSetting(new string[] { "Text" })]
        private static string lsText = "PrineRex - Restore";

        [TargetedLocalizedSetting(new string[] { "OKButtonText" })]
        private static string lsOKButtonText = "&Retry";

        [TargetedLocalizedSetting(new string[] { "Description" })]
        private static string lsDescription = "Please locate and connect to the required backup";

        [TargetedLocalizedSetting(new string[] { "CustomButtonText" })]
        private static string lsCustomButtonText = "&Abort restore";

        [TargetedLocalizedSetting(new string[] { "CancelButtonText" })]
        private static string lsCancelButtonText = "&Skip";

        [TargetedLocalizedSetting(new string[] { "insertDriveLabel", "Text" })]
        private static string lsInsertDriveLabelText = "Please connect to the NAS {0} or select another path containing this backup.";

        private NASOptionsControl nasOptionsControl1;
        private Label insertDriveLabel;
        private System.ComponentModel.IContainer components;

        public PleaseInsertNasForm()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so that the controls being localized already exist.
            LocalizedSettings.LocalizeControl(this, typeof(PleaseInsertNasForm));
        }



        /// <summary>
        /// Keeps its default value until a handled button is clicked, so closing the dialog any
        /// other way leaves it unchanged.
        /// </summary>
        private ResponseType resultResponse;
        public ResponseType ResultResponse
        {
            get
            {
                return resultResponse;
            }
        }

        /// <summary>
        /// Stays null until SetSourceInfo is called, and GetSourceInfo then returns null.
        /// </summary>
        SourceInfo info;

        /// <summary>
        /// The originalDestination argument is not used; the result is whatever SetSourceInfo
        /// stored, after the control's SaveMe has run.
        /// </summary>
        public SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues originalDestination)
        {
            this.nasOptionsControl1.SaveMe();

            return info;
        }

        public void SetSourceInfo(SourceInfo info)
        {
            this.info = info;

            // The as-cast yields null for any non-NAS location, which leads to the exception
            // below; a null info fails here with a NullReferenceException instead.
            NAS nas = info.Location as NAS;
            if (nas != null)
            {
                // The NAS is assigned to the control before LoadMe is called.
                this.nasOptionsControl1.Setting = nas;
                this.nasOptionsControl1.LoadMe();
            }
            else
            {
                throw new ApplicationException("Attempted to load a non NAS destination into the InsertNasForm");
            }
        }



        #region Dispose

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

        #endregion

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
            this.insertDriveLabel.Text = lsInsertDriveLabelText;
            // 
            // PleaseInsertNasForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.BtnOkCancelCustom;
            this.CancelButtonText = lsCancelButtonText;
            this.ClientSize = new System.Drawing.Size(500, 334);
            this.Controls.Add(this.nasOptionsControl1);
            this.Controls.Add(this.insertDriveLabel);
            this.CustomButtonText = lsCustomButtonText;
            this.Description = lsDescription;
            this.Name = "PleaseInsertNasForm";
            this.OKButtonText = lsOKButtonText;
            this.Text = lsText;
            this.Title = lsTitle;
            this.OnButtonClicked += new BannerForm.ButtonClickedEventHandler(this.PleaseInsertNasForm_OnButtonClicked);
            this.Controls.SetChildIndex(this.insertDriveLabel, 0);
            this.Controls.SetChildIndex(this.nasOptionsControl1, 0);
            this.ResumeLayout(false);

        }

        #endregion





        // Records whether the user chose to retry, abort or skip
        private void PleaseInsertNasForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            // OK is labelled Retry, and Retry is recorded only when the base form's validation
            // passes.
            if (e.buttonClicked == BannerFormType.Ok)
            {
                if (base.ValidateMe())
                {
                    resultResponse = ResponseType.Retry;
                }
                else
                {
                    // Keeps the dialog open and leaves resultResponse unchanged, so the user can
                    // correct the settings and press OK again.
                    e.OkToClose = false; // validation failed                    
                }
            }

            // The custom button is labelled "Abort restore", so it maps to Abort, which aborts
            // the whole restore.
            if (e.buttonClicked == BannerFormType.Custom)
            {
                resultResponse = ResponseType.Abort;
            }

            // Cancel is labelled Skip, so it maps to Skip.
            if (e.buttonClicked == BannerFormType.Cancel)
            {
                resultResponse = ResponseType.Skip;
            }
        }



        /// <summary>
        /// Implemented explicitly so interface callers reach the standard Form.ShowDialog with the
        /// given owner.
        /// </summary>
        DialogResult ISourceRetrieverForm.ShowDialog(IWin32Window e)
        {
            return this.ShowDialog(e);
        }
    }
}
