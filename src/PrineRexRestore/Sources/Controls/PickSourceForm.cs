/*
 * Shows a banner dialog that offers three backup-source buttons (local, network and rsync) with a
 * Cancel selection. The constructor builds the controls first and then localizes them. The
 * attributed static strings below supply localized text for the form and for each button.
 */
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;

namespace PrineRexRestore.Sources.Controls
{
    public class PickSourceForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
    {
        /// <summary>
        /// Each default value repeats the English text that InitializeComponent assigns. A missing
        /// translation therefore leaves the same wording as the designer.
        /// </summary>
        [TargetedLocalizedSetting("Title")]
        static string lsTitle = "Backup sources";
        [TargetedLocalizedSetting("Text")]
        static string lsText = "PrineRex - Restore";
        [TargetedLocalizedSetting("Description")]
        static string lsDescription = "Select a backup source";
        [TargetedLocalizedSetting("cortexButton3", "Text")]
        static string lsCortexButton3Text = "Rsync servers";
        [TargetedLocalizedSetting("cortexButton2", "Text")]
        static string lsCortexButton2Text = "Network paths including NAS";
        [TargetedLocalizedSetting("cortexButton1", "Text")]
        static string lsCortexButton1Text = "Local paths including HDD, REV and Quikstor";

        public PickSourceForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the buttons named in the two-argument attributes
            // already exist when their text is replaced.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(PickSourceForm));
        }

        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PickSourceForm));
            this.cortexButton1 = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.cortexButton2 = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.cortexButton3 = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.SuspendLayout();
            // 
            // cortexButton1
            // 
            this.cortexButton1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.cortexButton1.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cortexButton1.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.cortexButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cortexButton1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cortexButton1.Image = ((System.Drawing.Image)(resources.GetObject("cortexButton1.Image")));
            this.cortexButton1.Location = new System.Drawing.Point(26, 75);
            this.cortexButton1.Name = "cortexButton1";
            this.cortexButton1.Size = new System.Drawing.Size(288, 30);
            this.cortexButton1.TabIndex = 2;
            this.cortexButton1.Text = "Local paths including HDD, REV and Quikstor";
            this.cortexButton1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cortexButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cortexButton1.UseVisualStyleBackColor = true;
            // 
            // cortexButton2
            // 
            this.cortexButton2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.cortexButton2.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cortexButton2.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.cortexButton2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cortexButton2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cortexButton2.Image = ((System.Drawing.Image)(resources.GetObject("cortexButton2.Image")));
            this.cortexButton2.Location = new System.Drawing.Point(26, 110);
            this.cortexButton2.Name = "cortexButton2";
            this.cortexButton2.Size = new System.Drawing.Size(288, 30);
            this.cortexButton2.TabIndex = 2;
            this.cortexButton2.Text = "Network paths including NAS";
            this.cortexButton2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cortexButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cortexButton2.UseVisualStyleBackColor = true;
            // 
            // cortexButton3
            // 
            this.cortexButton3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.cortexButton3.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cortexButton3.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.cortexButton3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cortexButton3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cortexButton3.Image = ((System.Drawing.Image)(resources.GetObject("cortexButton3.Image")));
            this.cortexButton3.Location = new System.Drawing.Point(26, 145);
            this.cortexButton3.Name = "cortexButton3";
            this.cortexButton3.Size = new System.Drawing.Size(288, 30);
            this.cortexButton3.TabIndex = 2;
            this.cortexButton3.Text = "Rsync servers";
            this.cortexButton3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cortexButton3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cortexButton3.UseVisualStyleBackColor = true;
            // 
            // PickSourceForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Cancel;
            this.ClientSize = new System.Drawing.Size(340, 228);
            this.Controls.Add(this.cortexButton3);
            this.Controls.Add(this.cortexButton2);
            this.Controls.Add(this.cortexButton1);
            this.Description = "Select a backup source";
            this.Name = "PickSourceForm";
            this.Text = "PrineRex - Restore";
            this.Title = "Backup sources";
            this.Controls.SetChildIndex(this.cortexButton1, 0);
            this.Controls.SetChildIndex(this.cortexButton2, 0);
            this.Controls.SetChildIndex(this.cortexButton3, 0);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The Name values given these buttons in InitializeComponent match the control names used
        /// in the localization attributes.
        /// </summary>
        private WelmeVio.Windows.Forms.Components.CortexButton cortexButton1;
        private WelmeVio.Windows.Forms.Components.CortexButton cortexButton2;
        private WelmeVio.Windows.Forms.Components.CortexButton cortexButton3;

    }
}
