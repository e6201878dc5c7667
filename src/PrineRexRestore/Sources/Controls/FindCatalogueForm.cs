/*
 * Dialog through which the user loads backup catalogues via a shared MainFormController, and which
 * stays in step with that controller while open. The constructor localizes texts, stores the
 * controller, sets the clear button and count label from its current state, and subscribes to
 * repositoryUpdated; Dispose removes that subscription. The load-all and load-last-N handlers
 * close the dialog with OK, while the tape and browse handlers keep it open and show a success
 * tick. Clearing shows a message and hides the tick, and each repository update refreshes the
 * label and clear button and hides the message. While the count box has focus, the form's accept
 * button is swapped so Enter runs the last-N load.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using PrineRexRestore.Sources;

namespace PrineRexRestore.Sources.Controls
{
    /// <summary>
    /// Dialog for loading backup catalogues through the shared controller; stays in sync with it by
    /// listening for repository updates.
    /// </summary>
    public class FindCatalogueForm : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
    {
        /// <summary>
        /// These static strings are the localization defaults; each attribute names the control and
        /// property that LocalizeControl overwrites.
        /// </summary>
        [TargetedLocalizedSetting("Title")]
        static string lsTitle = "Load backups";
        /// <summary>
        /// One-argument attributes target a property of the form itself, such as Title, Text and
        /// Description, while the two-argument ones name a child control first.
        /// </summary>
        [TargetedLocalizedSetting("Text")]
        static string lsText = "PrineRex - Restore";
        [TargetedLocalizedSetting("Description")]
        static string lsDescription = "Select backups to restore";
        [TargetedLocalizedSetting("backupsLoadedLabel", "Text")]
        static string lsBackupsLoadedLabelText = "0 backups loaded";
        [TargetedLocalizedSetting("clearSucceededLabel", "Text")]
        static string lsClearSucceededLabelText = "Backups successfully cleared";
        [TargetedLocalizedSetting("clearButton", "Text")]
        static string lsClearButtonText = "Clear loaded backups";
        [TargetedLocalizedSetting("loadAllButton", "Text")]
        static string lsLoadAllButtonText = "Load all known backups";
        [TargetedLocalizedSetting("browseButton", "Text")]
        static string lsBrowseButtonText = "Browse for backups";
        [TargetedLocalizedSetting("loadLastXButton", "Text")]
        static string lsLoadLastXButtonText = "Load known backups - last:";
        [TargetedLocalizedSetting("loadFromTapeButton", "Text")]
        static string lsLoadFromTapeButtonText = "Load backups from tape";

        /// <summary>
        /// The controller must not be null, since its catalogue count is read before anything else
        /// uses it.
        /// </summary>
        public FindCatalogueForm(MainFormController controller)
        {
            InitializeComponent();
            // Must run after InitializeComponent, since it sets text on controls that only exist
            // once the designer code has built them.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(FindCatalogueForm));
            this.controller = controller;
            // Clear is only enabled when there is at least one catalogue to clear.
            clearButton.Enabled = (controller.RUIDP.NumberOfCatalogs == 0) ? false : true;
            // Reads the controller field rather than the parameter, so it has to follow the
            // assignment above.
            SetBackupsLoadedLabelText();

            // The handler keeps a reference to this form, so it is removed again when the form is
            // disposed.
            controller.repositoryUpdated += new EventHandler(controller_repositoryUpdated);
        }

        void controller_repositoryUpdated(object sender, EventArgs e)
        {
            // Repository updates may be raised off the UI thread; the handler re-enters itself on
            // the UI thread before touching controls.
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the thread that raised the event waits until the UI
                // thread has finished this update.
                Invoke(new EventHandler(controller_repositoryUpdated), sender, e);
                // Without this return the rest of the body would also run on the raising thread
                // and touch controls there.
                return;
            }
            SetBackupsLoadedLabelText();
            // Same rule as in the constructor: with 0 catalogues the button is disabled, and with
            // 1 or more it is enabled.
            clearButton.Enabled = (controller.RUIDP.NumberOfCatalogs > 0) ? true : false;
            // Any repository change makes an earlier "cleared" message stale, so it is hidden.
            clearSucceededLabel.Visible = false;
        }

        private void SetBackupsLoadedLabelText()
        {
            // The designer default "0 backups loaded" is replaced here at construction, so the
            // shown text always comes from the controller.
            backupsLoadedLabel.Text = controller.GetBackupLoadedString();
        }

        /// <summary>
        /// Assigned once in the constructor, and used again in Dispose to unsubscribe.
        /// </summary>
        MainFormController controller;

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
            if (disposing && (controller != null))
            {
                // A new delegate for the same instance and method compares equal to the one added,
                // so this removes the original subscription.
                controller.repositoryUpdated -= new EventHandler(controller_repositoryUpdated);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindCatalogueForm));
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.loadLastXButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.browseButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.loadAllButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.clearButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.clearSucceededLabel = new System.Windows.Forms.Label();
            this.backupsLoadedLabel = new System.Windows.Forms.Label();
            this.backupsLoadedSuccessPictureBox = new System.Windows.Forms.PictureBox();
            this.buttonLoadPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.loadFromTapeButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.backupsLoadedSuccessPictureBox)).BeginInit();
            this.buttonLoadPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Size = new System.Drawing.Size(330, 222);
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.numericUpDown1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numericUpDown1.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown1.Location = new System.Drawing.Point(258, 113);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(38, 22);
            this.numericUpDown1.TabIndex = 2010;
            this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown1.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown1.Enter += new System.EventHandler(this.numericUpDown1_Enter);
            this.numericUpDown1.Leave += new System.EventHandler(this.numericUpDown1_Leave);
            // 
            // loadLastXButton
            // 
            this.loadLastXButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.loadLastXButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.loadLastXButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.loadLastXButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.loadLastXButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loadLastXButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.loadLastXButton.Image = ((System.Drawing.Image)(resources.GetObject("loadLastXButton.Image")));
            this.loadLastXButton.Location = new System.Drawing.Point(3, 39);
            this.loadLastXButton.Name = "loadLastXButton";
            this.loadLastXButton.Size = new System.Drawing.Size(276, 30);
            this.loadLastXButton.TabIndex = 2009;
            this.loadLastXButton.Text = "Load known backups - last:";
            this.loadLastXButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.loadLastXButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.loadLastXButton.UseVisualStyleBackColor = true;
            this.loadLastXButton.Click += new System.EventHandler(this.loadLastXButton_Click);
            // 
            // browseButton
            // 
            this.browseButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.browseButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.browseButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.browseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseButton.Image = ((System.Drawing.Image)(resources.GetObject("browseButton.Image")));
            this.browseButton.Location = new System.Drawing.Point(3, 111);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(276, 30);
            this.browseButton.TabIndex = 2007;
            this.browseButton.Text = "Browse for backups";
            this.browseButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.browseButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // loadAllButton
            // 
            this.loadAllButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.loadAllButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.loadAllButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.loadAllButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.loadAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loadAllButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.loadAllButton.Image = ((System.Drawing.Image)(resources.GetObject("loadAllButton.Image")));
            this.loadAllButton.Location = new System.Drawing.Point(3, 3);
            this.loadAllButton.Name = "loadAllButton";
            this.loadAllButton.Size = new System.Drawing.Size(276, 30);
            this.loadAllButton.TabIndex = 2008;
            this.loadAllButton.Text = "Load all known backups";
            this.loadAllButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.loadAllButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.loadAllButton.UseVisualStyleBackColor = true;
            this.loadAllButton.Click += new System.EventHandler(this.loadAllButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.clearButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.clearButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.clearButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.clearButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clearButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.clearButton.Image = ((System.Drawing.Image)(resources.GetObject("clearButton.Image")));
            this.clearButton.Location = new System.Drawing.Point(3, 159);
            this.clearButton.Margin = new System.Windows.Forms.Padding(3, 15, 3, 3);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(276, 30);
            this.clearButton.TabIndex = 2007;
            this.clearButton.Text = "Clear loaded backups";
            this.clearButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.clearButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // clearSucceededLabel
            // 
            this.clearSucceededLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.clearSucceededLabel.AutoSize = true;
            this.clearSucceededLabel.Location = new System.Drawing.Point(69, 192);
            this.clearSucceededLabel.Name = "clearSucceededLabel";
            this.clearSucceededLabel.Size = new System.Drawing.Size(144, 13);
            this.clearSucceededLabel.TabIndex = 2011;
            this.clearSucceededLabel.Text = "Backups successfully cleared" +
    "";
            this.clearSucceededLabel.Visible = false;
            // 
            // backupsLoadedLabel
            // 
            this.backupsLoadedLabel.AutoSize = true;
            this.backupsLoadedLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.backupsLoadedLabel.Location = new System.Drawing.Point(114, 290);
            this.backupsLoadedLabel.Name = "backupsLoadedLabel";
            this.backupsLoadedLabel.Size = new System.Drawing.Size(105, 13);
            this.backupsLoadedLabel.TabIndex = 2012;
            this.backupsLoadedLabel.Text = "0 backups loaded";
            // 
            // backupsLoadedSuccessPictureBox
            // 
            this.backupsLoadedSuccessPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.backupsLoadedSuccessPictureBox.Image = global::PrineRexRestore.Properties.Resources.Success16;
            this.backupsLoadedSuccessPictureBox.Location = new System.Drawing.Point(95, 286);
            this.backupsLoadedSuccessPictureBox.Name = "backupsLoadedSuccessPictureBox";
            this.backupsLoadedSuccessPictureBox.Size = new System.Drawing.Size(20, 20);
            this.backupsLoadedSuccessPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.backupsLoadedSuccessPictureBox.TabIndex = 2013;
            this.backupsLoadedSuccessPictureBox.TabStop = false;
            this.backupsLoadedSuccessPictureBox.Visible = false;
            // 
            // buttonLoadPanel
            // 
            this.buttonLoadPanel.Controls.Add(this.loadAllButton);
            this.buttonLoadPanel.Controls.Add(this.loadLastXButton);
            this.buttonLoadPanel.Controls.Add(this.loadFromTapeButton);
            this.buttonLoadPanel.Controls.Add(this.browseButton);
            this.buttonLoadPanel.Controls.Add(this.clearButton);
            this.buttonLoadPanel.Controls.Add(this.clearSucceededLabel);
            this.buttonLoadPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.buttonLoadPanel.Location = new System.Drawing.Point(25, 70);
            this.buttonLoadPanel.Name = "buttonLoadPanel";
            this.buttonLoadPanel.Size = new System.Drawing.Size(282, 210);
            this.buttonLoadPanel.TabIndex = 2014;
            this.buttonLoadPanel.WrapContents = false;
            // 
            // loadFromTapeButton
            // 
            this.loadFromTapeButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.loadFromTapeButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.loadFromTapeButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.loadFromTapeButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.loadFromTapeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loadFromTapeButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.loadFromTapeButton.Image = ((System.Drawing.Image)(resources.GetObject("loadFromTapeButton.Image")));
            this.loadFromTapeButton.Location = new System.Drawing.Point(3, 75);
            this.loadFromTapeButton.Name = "loadFromTapeButton";
            this.loadFromTapeButton.Size = new System.Drawing.Size(276, 30);
            this.loadFromTapeButton.TabIndex = 2007;
            this.loadFromTapeButton.Text = "Load backups from tape";
            this.loadFromTapeButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.loadFromTapeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.loadFromTapeButton.UseVisualStyleBackColor = true;
            this.loadFromTapeButton.Click += new System.EventHandler(this.loadFromTapeButton_Click);
            // 
            // FindCatalogueForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok;
            this.ClientSize = new System.Drawing.Size(330, 351);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.buttonLoadPanel);
            this.Controls.Add(this.backupsLoadedLabel);
            this.Controls.Add(this.backupsLoadedSuccessPictureBox);
            this.Description = "Select backups to restore";
            this.Name = "FindCatalogueForm";
            this.Text = "PrineRex - Restore";
            this.Title = "Load backups";
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.backupsLoadedSuccessPictureBox, 0);
            this.Controls.SetChildIndex(this.backupsLoadedLabel, 0);
            this.Controls.SetChildIndex(this.buttonLoadPanel, 0);
            this.Controls.SetChildIndex(this.numericUpDown1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.backupsLoadedSuccessPictureBox)).EndInit();
            this.buttonLoadPanel.ResumeLayout(false);
            this.buttonLoadPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private WelmeVio.Windows.Forms.Components.CortexButton loadFromTapeButton;

        /// <summary>
        /// Holds the form's AcceptButton while the count box has focus, so Leave can put it back.
        /// </summary>
        private IButtonControl oldAcceptButton;

        private void loadAllButton_Click(object sender, EventArgs e)
        {
            buttonLoadPanel.Enabled = false;
            // int.MaxValue asks for every known catalogue, including deleted ones, with no count
            // limit.
            controller.CataloguesLoadKnownAndDeleted(int.MaxValue);
            // Setting DialogResult closes the modal dialog; the panel stays disabled so no second
            // load can start first.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void loadLastXButton_Click(object sender, EventArgs e)
        {
            buttonLoadPanel.Enabled = false;
            // The count box is bounded to 1 to 999, so the cast to int cannot overflow or go below
            // one.
            controller.CataloguesLoadKnown((int)numericUpDown1.Value);
            // Set only after the load call returns, so the dialog reports OK after the load has
            // run.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void loadFromTapeButton_Click(object sender, EventArgs e)
        {
            // The panel is disabled during the call so no second load can start; unlike the
            // load-known paths, the dialog stays open afterwards so more can be loaded.
            buttonLoadPanel.Enabled = false;
            controller.LoadCataloguesFromTapeDrives();
            // Shown whenever the call returns normally, whatever it loaded; if the call throws,
            // neither this line nor the re-enable below runs.
            backupsLoadedSuccessPictureBox.Visible = true;
            buttonLoadPanel.Enabled = true;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            buttonLoadPanel.Enabled = false;
            // Passes int.MaxValue, the largest int, as the count, as the load-all path does.
            controller.CataloguesBrowseAndLoad(int.MaxValue);
            backupsLoadedSuccessPictureBox.Visible = true;
            buttonLoadPanel.Enabled = true;
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // The panel is not disabled here; the clear button's own enabled state is refreshed by
            // the repository-update handler.
            controller.ClearCatalogues();
            // Shown after the call returns, so a repositoryUpdated raised on the UI thread during
            // the clear, which hides this label, does not leave it hidden.
            clearSucceededLabel.Visible = true;
            // The success tick belongs to the previous load, so it is hidden once catalogues are
            // cleared.
            backupsLoadedSuccessPictureBox.Visible = false;
        }

        /// <summary>
        /// Bounded to 1 to 999, starting at 5 and stepping by 5, so one press of the up arrow turns
        /// 5 into 10.
        /// </summary>
        private NumericUpDown numericUpDown1;
        private WelmeVio.Windows.Forms.Components.CortexButton loadLastXButton;
        private WelmeVio.Windows.Forms.Components.CortexButton browseButton;
        private WelmeVio.Windows.Forms.Components.CortexButton loadAllButton;
        private WelmeVio.Windows.Forms.Components.CortexButton clearButton;
        private Label clearSucceededLabel;
        private PictureBox backupsLoadedSuccessPictureBox;
        private FlowLayoutPanel buttonLoadPanel;
        private Label backupsLoadedLabel;

        /// <summary>
        /// While the count box has focus, Enter runs the "last X" load instead of the form's usual
        /// accept button.
        /// </summary>
        private void numericUpDown1_Enter(object sender, EventArgs e)
        {
            // Change the accept button
            oldAcceptButton = AcceptButton;
            // With this accept button, typing 20 and pressing Enter runs loadLastXButton_Click,
            // which calls CataloguesLoadKnown(20) and closes the dialog.
            AcceptButton = loadLastXButton;
        }

        /// <summary>
        /// Restores whatever was saved on the last Enter, which may be null, in which case the form
        /// is left with no accept button.
        /// </summary>
        private void numericUpDown1_Leave(object sender, EventArgs e)
        {
            // Revert the accept button
            AcceptButton = oldAcceptButton;
        }
    }
}
