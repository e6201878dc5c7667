/*
 * Shows, in one grid, which mailbox backup options this machine can support, and lets the user
 * pick the PST format and the 2007 mailbox rights option for an ExmergeEngine. LoadMe copies the
 * engine's settings into the controls. Changing a PST radio button or the rights check box marks
 * the control changed and calls Detect. Detect builds the required feature set, has the
 * DependencyManager detect capabilities and passes the result to Update, which lays out each grid
 * row through SetRow. Detection waits until the Load event sets the loaded flag, and the detecting
 * flag keeps nested runs and panel resize handling out while a run is in progress. The manager's
 * ready state drives the dialog's OK button and the message ValidateMe reports, and SaveMe or
 * SaveToEngine writes the choices back to an engine.
 */
using System;
using WelmeVio.BA.Exmerge;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using WelmeVio.Web;
using WelmeVio.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Components;
using System.Windows.Forms;
using Ninject;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{

    /// <summary>
    /// Can be hosted in a BannerForm through ShowDialog, or wrapped as an expandable setting
    /// through ToExpandableControl; both paths rely on the same Load-triggered detection.
    /// </summary>
    [IgnoreLocalizedSettings]
    public class MailboxEngineDependencyControl : WelmeVio.Windows.Forms.Components.AutosizingSettingContainer
    {
        /// <summary>
        /// A 3-column, 16-row grid that holds every row of the control; SetRow finds controls by
        /// cell position, so the cells assigned in InitializeComponent and the row numbers used in
        /// Update must stay in step.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel pstFormatTableLayoutPanel;
        private MailboxEngineCapability exchangeCapabilityControl;
        private MailboxEngineCapability unicodeCapabilityControl;
        private System.Windows.Forms.Label exchangeWhyNotLabel;
        private System.Windows.Forms.Label unicodeWhyNotLabel;
        /// <summary>
        /// Set only in the Load handler; until then Detect returns at once, so detection never runs
        /// on a control that has not been laid out.
        /// </summary>
        private bool loaded = false;
        /// <summary>
        /// Re-entrancy guard: Detect sets it, and Update clears it in its finally block, so one
        /// flag spans the whole detect-and-layout run.
        /// </summary>
        private bool detecting = false;
        /// <summary>
        /// Non-null only while ShowDialog is running; outside that window the DependencyManager
        /// setter has no OK button to update.
        /// </summary>
        private WelmeVio.Windows.Forms.Components.BannerForm.BannerForm myForm = null;
        private System.Windows.Forms.CheckBox exbackupCheckBox;
        private MailboxEngineCapability exbackupCapabilityControl;
        private System.Windows.Forms.Label exbackupWhyNotLabel;
        private System.Windows.Forms.RadioButton exchangePSTRadioButton;
        private System.Windows.Forms.RadioButton unicodePSTRadioButton;
        private System.Windows.Forms.Label rights2007WhyNotLabel;
        private MailboxEngineCapability rights2007CapabilityControl;
        private System.Windows.Forms.CheckBox rights2007CheckBox;
        /// <summary>
        /// Stays null when the parameterless constructor is used, so Engine must be set before
        /// LoadMe or SaveMe, both of which dereference it.
        /// </summary>
        private ExmergeEngine engine;
        private LabelWithVerticalAutosize pstFormatLabel;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Panel spacerPanel;
        /// <summary>
        /// Written only by the DependencyManager setter, which stores an empty string when the
        /// manager is ready; ValidateMe reports it when the manager is not ready.
        /// </summary>
        private string whyNotReadyToGoDescription;
        private DependencyManager dependencyManager = null;
        private LabelWithVerticalAutosize rightsLabel;
        private LabelWithVerticalAutosize exchangeProblemDescriptionLabel;
        private LabelWithVerticalAutosize exmergeProblemDescriptionLabel;
        private LabelWithVerticalAutosize exbackupProblemDescriptionLabel;
        private LabelWithVerticalAutosize unicodeProblemDescriptionLabel;
        private LabelWithVerticalAutosize rights2003ProblemDescriptionLabel;
        private LabelWithVerticalAutosize rights2007ProblemDescriptionLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Localization runs after InitializeComponent, once the child controls it targets exist.
        /// </summary>
        public MailboxEngineDependencyControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(MailboxEngineDependencyControl));
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the controls are built first; the engine's
        /// values reach the controls only when LoadMe is called.
        /// </summary>
        public MailboxEngineDependencyControl(ExmergeEngine engine) : this()
        {
            this.engine = engine;
        }

        /// <summary>
        /// Assigning a new engine does not refresh the controls; call LoadMe afterwards to show its
        /// settings.
        /// </summary>
        public ExmergeEngine Engine
        {
            get { return engine; }
            set { engine = value; }
        }

        /// <summary>
        /// Created on first use, so Detect can run before any manager has been assigned.
        /// </summary>
        public DependencyManager DependencyManager
        {
            get
            {
                if (this.dependencyManager == null)
                    dependencyManager = new DependencyManager();

                return dependencyManager;
            }
            // ReadyToGo reads the field that was just assigned, so the OK button and the reason
            // text follow the new manager. The reason is cleared when ready, so ValidateMe never
            // reports a stale message.
            set
            {
                dependencyManager = value;
                if (myForm != null)
                    myForm.OKButtonEnabled = value.ReadyToGo;

                if (this.ReadyToGo)
                    this.whyNotReadyToGoDescription = "";
                else
                    this.whyNotReadyToGoDescription = value.WhyNotReadyToGoDescription;

            }

        }

        /// <summary>
        /// Goes through the DependencyManager property, so reading it creates a manager if none
        /// exists yet.
        /// </summary>
        public bool ReadyToGo
        {
            get
            {
                return this.DependencyManager.ReadyToGo;
            }
        }

        /// <summary>
        /// If the engine holds some other PST format, both radio buttons end up unchecked.
        /// </summary>
        public override void LoadMe()
        {
            exchangePSTRadioButton.Checked = (engine.PSTFormat == TargetPSTFormat.ExchangeANSI);
            unicodePSTRadioButton.Checked = (engine.PSTFormat == TargetPSTFormat.OutlookUnicode);
            // Setting Checked here raises the CheckedChanged handlers, which set HasChanged and
            // call Detect; before Load, Detect returns without doing anything.
            rights2007CheckBox.Checked = engine.DoSetMailboxRights2007;
        }

        public override void SaveMe()
        {
            // Writes to the engine held by this control, unlike SaveToEngine, which can target any
            // engine.
            SaveToEngine(engine);
        }

        /// <summary>
        /// Adds the not-ready reason to the error list. When not ready, base validation is skipped
        /// by the short circuit.
        /// </summary>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            if (!ReadyToGo)
                errorStringList.Add(this.whyNotReadyToGoDescription);

            return this.ReadyToGo && base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }

        /// <summary>
        /// AutoScroll is turned on only while the dialog is shown and is restored afterwards, even
        /// if showing throws. myForm is set only for the lifetime of the dialog, so the
        /// DependencyManager setter can enable or disable its OK button.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner) {
            bool oldAutoscroll = AutoScroll;
            AutoScroll = true;
            try {
                using (WelmeVio.Windows.Forms.Components.BannerForm.BannerForm bfd = new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm(this, BannerFormType.OKCancel, lsMailboxDependenciesFormTitle, lsCheckingMailboxDependenciesFormText)) {
                    bfd.FormBorderStyle = FormBorderStyle.FixedDialog;
                    bfd.ShowInTaskbar = false;
                    bfd.StartPosition = FormStartPosition.CenterParent;
                    bfd.Text = "PrineRex";
                    bfd.Dock = DockStyle.Fill;
                    bfd.FormBorderStyle = FormBorderStyle.Sizable;
                    // Sets the starting OK state from the current manager; after this, the
                    // DependencyManager setter keeps it current through myForm.
                    bfd.OKButtonEnabled = this.ReadyToGo;
                    myForm = bfd;

                    try {
                        DialogResult result = bfd.ShowDialog(owner);
                        // Settings are written back only when the user confirms and something was
                        // changed.
                        if (result == DialogResult.OK && HasChanged) {
                            SaveMe();
                        }
                        return result;
                    }
                    finally {
                        myForm = null;
                    }
                }
            }
            finally {
                AutoScroll = oldAutoscroll;
            }
        }

        /// <summary>
        /// Mailbox rights for older servers are always cleared, and the exbackup wrapper is always
        /// chosen. The PST format falls back to ANSI whenever the Unicode button is not checked,
        /// including when neither button is checked.
        /// </summary>
        public void SaveToEngine(ExmergeEngine saveEngine)
        {
            saveEngine.DoSetMailboxRights = false;
            saveEngine.DoSetMailboxRights2007 = rights2007CheckBox.Checked;
            saveEngine.WrapperImplementation = WrapperImplementation.ExbackupWrapper;
            saveEngine.PSTFormat = (unicodePSTRadioButton.Checked ? TargetPSTFormat.OutlookUnicode : TargetPSTFormat.ExchangeANSI);
        }

        /// <summary>
        /// Marks the control changed before redetecting, so a confirmed ShowDialog saves the new
        /// choice.
        /// </summary>
        private void ChangedRedetect()
        {
            this.HasChanged = true;
            this.Detect();
        }

        /// <summary>
        /// Lays out one capability row of the grid: the choice control sits in column 0, the
        /// provides text in column 1 and the capability control in column 2 of the same row, with
        /// the problem label in column 1 of the row below. The row below must already hold a
        /// control in column 1, or problemLabel is null.
        /// </summary>
        private void SetRow(TableLayoutPanel choicesPanel, int row, Capability capability)
        {

            this.pstFormatTableLayoutPanel.SuspendLayout();
            ButtonBase choiceControl = (choicesPanel.GetControlFromPosition(0, row) as ButtonBase);
            // Only radio buttons and check boxes are expected in column 0; any other control there
            // makes the cast to CheckBox yield null.
            bool choice = choiceControl is RadioButton ? (choiceControl as RadioButton).Checked : (choiceControl as CheckBox).Checked;

            // Example: exbackupCheckBox is disabled in InitializeComponent, so for row 7 enabled
            // is false and SetUp always receives true, whatever the check state.
            bool enabled = !(choiceControl.Enabled == false);
            choiceControl.ForeColor = (capability.IsAvailable ? SystemColors.ControlText : Color.DimGray);
            Control descriptionLabel = choicesPanel.GetControlFromPosition(1, row);
            descriptionLabel.Text = capability.ProvidesDescription;
            descriptionLabel.ForeColor = (capability.IsAvailable ? SystemColors.ControlText : Color.DimGray);
            // Column spans are reset to 1 on every call, so a span left by an earlier layout
            // cannot push cells out of place.
            choicesPanel.SetColumnSpan(descriptionLabel, 1);

            // A previous call may have moved the capability control down to column 0 of the next
            // row, so look there when column 2 is empty. This lets SetRow run again on the same
            // row after a redetect.
            Control capabilityControl = choicesPanel.GetControlFromPosition(2, row);
            if (capabilityControl == null)
                capabilityControl = choicesPanel.GetControlFromPosition(0, row + 1);
            // Brown marks a capability the user has chosen but that is not available; an unchosen,
            // unavailable one stays grey.
            capabilityControl.ForeColor = (capability.IsAvailable ? SystemColors.ControlText : (choice ? Color.Brown : Color.DimGray));
            choicesPanel.SetColumnSpan(capabilityControl, 1);

            {
                // SetUp's second argument is true when the option is chosen or when its choice
                // control is disabled.
                if ((capabilityControl is MailboxEngineCapability))
                    (capabilityControl as MailboxEngineCapability).SetUp(capability, choice || enabled == false);
            }

            // The problem text for a row always sits one row lower, for example row 5 uses the
            // label at column 1, row 6.
            Control problemLabel = choicesPanel.GetControlFromPosition(1, row + 1);

            // A chosen but unavailable capability, or one that can be reinstalled, moves the
            // capability control under the choice, indented by 29, and shows the problem text
            // beside it. Otherwise it goes back to column 2 on the same row and the problem text
            // is hidden.
            if (!capability.IsAvailable && choice)
            {
                // Example: if Unicode is chosen but not available on row 5, the capability control
                // moves to column 0 of row 6, and the problem label at column 1 of row 6 shows
                // ProblemDescription.
                capabilityControl.Margin = new Padding(29, 0, 3, 3);
                choicesPanel.SetCellPosition(capabilityControl, new TableLayoutPanelCellPosition(0, row + 1));
                choicesPanel.SetColumnSpan(descriptionLabel, 1);
                problemLabel.Text = capability.ProblemDescription;
                problemLabel.Visible = true;
                choicesPanel.SetColumnSpan(problemLabel, 1);
            }
            else if (!capability.HasReinstaller)
            {
                choicesPanel.SetCellPosition(capabilityControl, new TableLayoutPanelCellPosition(2, row));
                problemLabel.Visible = false;
                // When we change the cell we get some fancy "reflow" here, to avoid issues we did some runtime layout updates manually
                capabilityControl.Margin = new Padding(3);
            }
            else
            {
                capabilityControl.Margin = new Padding(29, 0, 3, 3);
                choicesPanel.SetCellPosition(capabilityControl, new TableLayoutPanelCellPosition(0, row + 1));
                choicesPanel.SetColumnSpan(descriptionLabel, 1);
                problemLabel.Text = capability.ProblemDescription;
                problemLabel.Visible = true;
                choicesPanel.SetColumnSpan(problemLabel, 1);
            }

            // Update passes this same panel as choicesPanel, so this suspend and resume pair
            // covers every cell change made above.
            this.pstFormatTableLayoutPanel.ResumeLayout();
        }

        /// <summary>
        /// Re-runs detection for the options currently selected and refreshes the grid. It does
        /// nothing before Load, because the controls are not yet laid out, and nothing while a
        /// detection or Update is running. Changing check boxes inside Update raises
        /// CheckedChanged, which calls Detect again.
        /// </summary>
        public void Detect() {
            if (this.detecting)
                return;

            if (!this.loaded)
                return;

            this.detecting = true;

            MailboxEngineFeatures featuresRequired = new MailboxEngineFeatures();
            // Both radio states are copied as they are; if neither button is checked, neither PST
            // format is required.
            featuresRequired.RequireUnicodePST = this.unicodePSTRadioButton.Checked;
            featuresRequired.RequireExchangePST = this.exchangePSTRadioButton.Checked;
            // Public folders are always required, whatever the user chose.
            featuresRequired.RequirePublicFolders = true;
            featuresRequired.RequireAutoMailboxRights2007 = this.rights2007CheckBox.Checked;

            // Fills the manager's Capabilities, which Update reads right after.
            this.DependencyManager.Detect(featuresRequired);

            // Passing the same manager back runs the DependencyManager setter, which refreshes the
            // OK button and the not-ready reason.
            Update(this.DependencyManager);
        }

        /// <summary>
        /// Applies a detection result to the grid. The detecting flag stays set until layout has
        /// resumed, so the panel SizeChanged handler does not resize the control for every row
        /// change. The flag is cleared in finally so a throwing SetRow cannot block later
        /// detections.
        /// </summary>
        public void Update(DependencyManager dependencyManager) {
            this.detecting = true;
            this.SuspendLayout();
            try {
                // Assigning through the property, not the field, updates the dialog's OK button
                // and the stored reason in one step.
                this.DependencyManager = dependencyManager;
                MailboxEngineCapabilities capabilities = this.DependencyManager.Capabilities;

                //PST setup Exchange/Unicode
                SetRow(pstFormatTableLayoutPanel, 1, capabilities.ExchangePST);
                // Row numbers match InitializeComponent: 1 is ANSI through Exchange, 5 is Unicode
                // through Outlook, 7 is public folders and 13 is the 2007 rights option.
                SetRow(pstFormatTableLayoutPanel, 5, capabilities.UnicodePST);

                //PublicFolders
                SetRow(pstFormatTableLayoutPanel, 7, capabilities.PublicFoldersSelection);

                // Mailbox rights
                SetRow(pstFormatTableLayoutPanel, 13, capabilities.AutomaticMailboxRightsOn2007Setting);

                // The public folders check box is disabled, so it only reports whether that
                // capability was found.
                this.exbackupCheckBox.Checked = this.DependencyManager.Capabilities.PublicFoldersSelection.IsAvailable;
            }
            finally {
                this.ResumeLayout();
                DoAutoResize();
                detecting = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Only managed disposal releases the designer container; base disposal runs in both
            // cases.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pstFormatTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.rights2007CapabilityControl = new WelmeVio.BA.BackupEngines.Exmerge.Controls.MailboxEngineCapability();
            this.pstFormatLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.exchangeCapabilityControl = new WelmeVio.BA.BackupEngines.Exmerge.Controls.MailboxEngineCapability();
            this.unicodeCapabilityControl = new WelmeVio.BA.BackupEngines.Exmerge.Controls.MailboxEngineCapability();
            this.exchangePSTRadioButton = new System.Windows.Forms.RadioButton();
            this.unicodePSTRadioButton = new System.Windows.Forms.RadioButton();
            this.exchangeWhyNotLabel = new System.Windows.Forms.Label();
            this.unicodeWhyNotLabel = new System.Windows.Forms.Label();
            this.exchangeProblemDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.exmergeProblemDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.unicodeProblemDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.rightsLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.rights2003ProblemDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.rights2007ProblemDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.rights2007CheckBox = new System.Windows.Forms.CheckBox();
            this.rights2007WhyNotLabel = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.exbackupCheckBox = new System.Windows.Forms.CheckBox();
            this.exbackupWhyNotLabel = new System.Windows.Forms.Label();
            this.exbackupCapabilityControl = new WelmeVio.BA.BackupEngines.Exmerge.Controls.MailboxEngineCapability();
            this.exbackupProblemDescriptionLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.spacerPanel = new System.Windows.Forms.Panel();
            this.pstFormatTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pstFormatTableLayoutPanel
            // 
            this.pstFormatTableLayoutPanel.AutoSize = true;
            this.pstFormatTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pstFormatTableLayoutPanel.ColumnCount = 3;
            this.pstFormatTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 41F));
            this.pstFormatTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32F));
            this.pstFormatTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27F));
            this.pstFormatTableLayoutPanel.Controls.Add(this.rights2007CapabilityControl, 2, 13);
            this.pstFormatTableLayoutPanel.Controls.Add(this.pstFormatLabel, 0, 0);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exchangeCapabilityControl, 2, 1);
            this.pstFormatTableLayoutPanel.Controls.Add(this.unicodeCapabilityControl, 2, 5);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exchangePSTRadioButton, 0, 1);
            this.pstFormatTableLayoutPanel.Controls.Add(this.unicodePSTRadioButton, 0, 5);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exchangeWhyNotLabel, 1, 1);
            this.pstFormatTableLayoutPanel.Controls.Add(this.unicodeWhyNotLabel, 1, 5);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exchangeProblemDescriptionLabel, 1, 2);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exmergeProblemDescriptionLabel, 1, 4);
            this.pstFormatTableLayoutPanel.Controls.Add(this.unicodeProblemDescriptionLabel, 1, 6);
            this.pstFormatTableLayoutPanel.Controls.Add(this.rightsLabel, 0, 10);
            this.pstFormatTableLayoutPanel.Controls.Add(this.rights2003ProblemDescriptionLabel, 1, 12);
            this.pstFormatTableLayoutPanel.Controls.Add(this.rights2007ProblemDescriptionLabel, 1, 14);
            this.pstFormatTableLayoutPanel.Controls.Add(this.rights2007CheckBox, 0, 13);
            this.pstFormatTableLayoutPanel.Controls.Add(this.rights2007WhyNotLabel, 1, 13);
            this.pstFormatTableLayoutPanel.Controls.Add(this.linkLabel1, 2, 15);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exbackupCheckBox, 0, 7);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exbackupWhyNotLabel, 1, 7);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exbackupCapabilityControl, 2, 7);
            this.pstFormatTableLayoutPanel.Controls.Add(this.exbackupProblemDescriptionLabel, 1, 8);
            this.pstFormatTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.pstFormatTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.pstFormatTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.pstFormatTableLayoutPanel.Name = "pstFormatTableLayoutPanel";
            this.pstFormatTableLayoutPanel.RowCount = 16;
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pstFormatTableLayoutPanel.Size = new System.Drawing.Size(523, 147);
            this.pstFormatTableLayoutPanel.TabIndex = 0;
            this.pstFormatTableLayoutPanel.SizeChanged += new System.EventHandler(this.pstFormatTableLayoutPanel_SizeChanged);
            this.pstFormatTableLayoutPanel.Resize += new System.EventHandler(ResizeHandler);
            // 
            // rights2007CapabilityControl
            // 
            this.rights2007CapabilityControl.AutoSize = true;
            this.rights2007CapabilityControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.rights2007CapabilityControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rights2007CapabilityControl.Location = new System.Drawing.Point(384, 102);
            this.rights2007CapabilityControl.MinimumSize = new System.Drawing.Size(100, 0);
            this.rights2007CapabilityControl.Name = "rights2007CapabilityControl";
            this.rights2007CapabilityControl.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.rights2007CapabilityControl.Size = new System.Drawing.Size(100, 17);
            this.rights2007CapabilityControl.TabIndex = 21;
            this.rights2007CapabilityControl.InstallButtonClicked += new System.EventHandler<WelmeVio.BA.BackupEngines.Exmerge.Controls.RequirementInstallRequestEventArgs>(this.actionButton_Click);
            this.rights2007CapabilityControl.HelpLinkClicked += new EventHandler (this.linkLabel_Click);
            // 
            // pstFormatLabel
            // 
            this.pstFormatLabel.Autoresize = true;
            this.pstFormatLabel.AutoSize = true;
            this.pstFormatLabel.Location = new System.Drawing.Point(3, 0);
            this.pstFormatLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.pstFormatLabel.Marginh = 0;
            this.pstFormatLabel.MinimumHeight = 0;
            this.pstFormatLabel.Name = "pstFormatLabel";
            this.pstFormatLabel.Size = new System.Drawing.Size(66, 13);
            this.pstFormatLabel.TabIndex = 0;
            this.pstFormatLabel.Text = "PST Format:";
            this.pstFormatLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // exchangeCapabilityControl
            // 
            this.exchangeCapabilityControl.AutoSize = true;
            this.exchangeCapabilityControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.exchangeCapabilityControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exchangeCapabilityControl.Location = new System.Drawing.Point(384, 19);
            this.exchangeCapabilityControl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.exchangeCapabilityControl.MinimumSize = new System.Drawing.Size(100, 0);
            this.exchangeCapabilityControl.Name = "exchangeCapabilityControl";
            this.exchangeCapabilityControl.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.exchangeCapabilityControl.Size = new System.Drawing.Size(100, 17);
            this.exchangeCapabilityControl.TabIndex = 3;
            this.exchangeCapabilityControl.InstallButtonClicked += new System.EventHandler<WelmeVio.BA.BackupEngines.Exmerge.Controls.RequirementInstallRequestEventArgs>(this.actionButton_Click);
            this.exchangeCapabilityControl.HelpLinkClicked += new EventHandler (this.linkLabel_Click);
            // 
            // unicodeCapabilityControl
            // 
            this.unicodeCapabilityControl.AutoSize = true;
            this.unicodeCapabilityControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.unicodeCapabilityControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unicodeCapabilityControl.Location = new System.Drawing.Point(384, 39);
            this.unicodeCapabilityControl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.unicodeCapabilityControl.MinimumSize = new System.Drawing.Size(100, 0);
            this.unicodeCapabilityControl.Name = "unicodeCapabilityControl";
            this.unicodeCapabilityControl.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.unicodeCapabilityControl.Size = new System.Drawing.Size(100, 17);
            this.unicodeCapabilityControl.TabIndex = 4;
            this.unicodeCapabilityControl.InstallButtonClicked += new System.EventHandler<WelmeVio.BA.BackupEngines.Exmerge.Controls.RequirementInstallRequestEventArgs>(this.actionButton_Click);
            this.unicodeCapabilityControl.HelpLinkClicked += new EventHandler (this.linkLabel_Click);
            // 
            // exchangePSTRadioButton
            // 
            this.exchangePSTRadioButton.AutoSize = true;
            this.exchangePSTRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.exchangePSTRadioButton.Location = new System.Drawing.Point(15, 19);
            this.exchangePSTRadioButton.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.exchangePSTRadioButton.Name = "exchangePSTRadioButton";
            this.exchangePSTRadioButton.Size = new System.Drawing.Size(148, 17);
            this.exchangePSTRadioButton.TabIndex = 15;
            this.exchangePSTRadioButton.TabStop = true;
            this.exchangePSTRadioButton.Text = "ANSI PST using Exchange";
            this.exchangePSTRadioButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.exchangePSTRadioButton.UseVisualStyleBackColor = true;
            this.exchangePSTRadioButton.CheckedChanged += new System.EventHandler(this.exchangePSTRadioButton_CheckedChanged);
            this.exchangePSTRadioButton.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // unicodePSTRadioButton
            // 
            this.unicodePSTRadioButton.AutoSize = true;
            this.unicodePSTRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.unicodePSTRadioButton.Location = new System.Drawing.Point(15, 39);
            this.unicodePSTRadioButton.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.unicodePSTRadioButton.Name = "unicodePSTRadioButton";
            this.unicodePSTRadioButton.Size = new System.Drawing.Size(152, 17);
            this.unicodePSTRadioButton.TabIndex = 16;
            this.unicodePSTRadioButton.TabStop = true;
            this.unicodePSTRadioButton.Text = "Unicode PST using Outlook";
            this.unicodePSTRadioButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.unicodePSTRadioButton.UseVisualStyleBackColor = true;
            this.unicodePSTRadioButton.CheckedChanged += new System.EventHandler(this.unicodePSTRadioButton_CheckedChanged);
            // 
            // exchangeWhyNotLabel
            // 
            this.exchangeWhyNotLabel.AutoSize = true;
            this.exchangeWhyNotLabel.Location = new System.Drawing.Point(217, 20);
            this.exchangeWhyNotLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 0);
            this.exchangeWhyNotLabel.Name = "exchangeWhyNotLabel";
            this.exchangeWhyNotLabel.Size = new System.Drawing.Size(43, 13);
            this.exchangeWhyNotLabel.TabIndex = 5;
            this.exchangeWhyNotLabel.Text = "<why>";
            // 
            // unicodeWhyNotLabel
            // 
            this.unicodeWhyNotLabel.AutoSize = true;
            this.unicodeWhyNotLabel.Location = new System.Drawing.Point(217, 40);
            this.unicodeWhyNotLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 0);
            this.unicodeWhyNotLabel.Name = "unicodeWhyNotLabel";
            this.unicodeWhyNotLabel.Size = new System.Drawing.Size(43, 13);
            this.unicodeWhyNotLabel.TabIndex = 6;
            this.unicodeWhyNotLabel.Text = "<why>";
            // 
            // exchangeProblemDescriptionLabel
            // 
            this.exchangeProblemDescriptionLabel.Autoresize = true;
            this.exchangeProblemDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.exchangeProblemDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.exchangeProblemDescriptionLabel.Location = new System.Drawing.Point(217, 36);
            this.exchangeProblemDescriptionLabel.Marginh = 0;
            this.exchangeProblemDescriptionLabel.MinimumHeight = 0;
            this.exchangeProblemDescriptionLabel.Name = "exchangeProblemDescriptionLabel";
            this.exchangeProblemDescriptionLabel.Size = new System.Drawing.Size(161, 0);
            this.exchangeProblemDescriptionLabel.TabIndex = 11;
            this.exchangeProblemDescriptionLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // exmergeProblemDescriptionLabel
            // 
            this.exmergeProblemDescriptionLabel.Autoresize = true;
            this.exmergeProblemDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.exmergeProblemDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.exmergeProblemDescriptionLabel.Location = new System.Drawing.Point(217, 36);
            this.exmergeProblemDescriptionLabel.Marginh = 0;
            this.exmergeProblemDescriptionLabel.MinimumHeight = 0;
            this.exmergeProblemDescriptionLabel.Name = "exmergeProblemDescriptionLabel";
            this.exmergeProblemDescriptionLabel.Size = new System.Drawing.Size(161, 0);
            this.exmergeProblemDescriptionLabel.TabIndex = 11;
            this.exmergeProblemDescriptionLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // unicodeProblemDescriptionLabel
            // 
            this.unicodeProblemDescriptionLabel.Autoresize = true;
            this.unicodeProblemDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.unicodeProblemDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.unicodeProblemDescriptionLabel.Location = new System.Drawing.Point(217, 56);
            this.unicodeProblemDescriptionLabel.Marginh = 0;
            this.unicodeProblemDescriptionLabel.MinimumHeight = 0;
            this.unicodeProblemDescriptionLabel.Name = "unicodeProblemDescriptionLabel";
            this.unicodeProblemDescriptionLabel.Size = new System.Drawing.Size(161, 0);
            this.unicodeProblemDescriptionLabel.TabIndex = 11;
            this.unicodeProblemDescriptionLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // rightsLabel
            // 
            this.rightsLabel.Autoresize = true;
            this.rightsLabel.AutoSize = true;
            this.rightsLabel.Location = new System.Drawing.Point(3, 83);
            this.rightsLabel.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
            this.rightsLabel.Marginh = 0;
            this.rightsLabel.MinimumHeight = 0;
            this.rightsLabel.Name = "rightsLabel";
            this.rightsLabel.Size = new System.Drawing.Size(96, 13);
            this.rightsLabel.TabIndex = 0;
            this.rightsLabel.Text = "Set mailbox rights:";
            this.rightsLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // rights2003ProblemDescriptionLabel
            // 
            this.rights2003ProblemDescriptionLabel.Autoresize = true;
            this.pstFormatTableLayoutPanel.SetColumnSpan(this.rights2003ProblemDescriptionLabel, 2);
            this.rights2003ProblemDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.rights2003ProblemDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.rights2003ProblemDescriptionLabel.Location = new System.Drawing.Point(217, 99);
            this.rights2003ProblemDescriptionLabel.Marginh = 0;
            this.rights2003ProblemDescriptionLabel.MinimumHeight = 0;
            this.rights2003ProblemDescriptionLabel.Name = "rights2003ProblemDescriptionLabel";
            this.rights2003ProblemDescriptionLabel.Size = new System.Drawing.Size(303, 0);
            this.rights2003ProblemDescriptionLabel.TabIndex = 11;
            this.rights2003ProblemDescriptionLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // rights2007ProblemDescriptionLabel
            // 
            this.rights2007ProblemDescriptionLabel.Autoresize = true;
            this.pstFormatTableLayoutPanel.SetColumnSpan(this.rights2007ProblemDescriptionLabel, 2);
            this.rights2007ProblemDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.rights2007ProblemDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.rights2007ProblemDescriptionLabel.Location = new System.Drawing.Point(217, 122);
            this.rights2007ProblemDescriptionLabel.Marginh = 0;
            this.rights2007ProblemDescriptionLabel.MinimumHeight = 0;
            this.rights2007ProblemDescriptionLabel.Name = "rights2007ProblemDescriptionLabel";
            this.rights2007ProblemDescriptionLabel.Size = new System.Drawing.Size(303, 0);
            this.rights2007ProblemDescriptionLabel.TabIndex = 11;
            this.rights2007ProblemDescriptionLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // rights2007CheckBox
            // 
            this.rights2007CheckBox.AutoSize = true;
            this.rights2007CheckBox.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rights2007CheckBox.Location = new System.Drawing.Point(15, 102);
            this.rights2007CheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.rights2007CheckBox.Name = "rights2007CheckBox";
            this.rights2007CheckBox.Size = new System.Drawing.Size(106, 17);
            this.rights2007CheckBox.TabIndex = 20;
            this.rights2007CheckBox.Text = "for 2007 servers";
            this.rights2007CheckBox.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rights2007CheckBox.UseVisualStyleBackColor = true;
            this.rights2007CheckBox.CheckedChanged += new System.EventHandler(this.rights2007CheckBox_CheckedChanged);
            // 
            // rights2007WhyNotLabel
            // 
            this.rights2007WhyNotLabel.AutoSize = true;
            this.rights2007WhyNotLabel.Location = new System.Drawing.Point(217, 103);
            this.rights2007WhyNotLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.rights2007WhyNotLabel.Name = "rights2007WhyNotLabel";
            this.rights2007WhyNotLabel.Size = new System.Drawing.Size(43, 13);
            this.rights2007WhyNotLabel.TabIndex = 22;
            this.rights2007WhyNotLabel.Text = "<why>";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(384, 128);
            this.linkLabel1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(111, 13);
            this.linkLabel1.TabIndex = 23;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Refresh requirements";
            this.linkLabel1.Click += new System.EventHandler(this.RefreshHandler);
            // 
            // exbackupCheckBox
            // 
            this.exbackupCheckBox.AutoSize = true;
            this.exbackupCheckBox.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.exbackupCheckBox.Enabled = false;
            this.exbackupCheckBox.Location = new System.Drawing.Point(15, 59);
            this.exbackupCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 0);
            this.exbackupCheckBox.Name = "exbackupCheckBox";
            this.exbackupCheckBox.Size = new System.Drawing.Size(168, 17);
            this.exbackupCheckBox.TabIndex = 12;
            this.exbackupCheckBox.Text = "Public Folders using Exbackup";
            this.exbackupCheckBox.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.exbackupCheckBox.UseVisualStyleBackColor = true;
            // 
            // exbackupWhyNotLabel
            // 
            this.exbackupWhyNotLabel.AutoSize = true;
            this.exbackupWhyNotLabel.Location = new System.Drawing.Point(217, 60);
            this.exbackupWhyNotLabel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 0);
            this.exbackupWhyNotLabel.Name = "exbackupWhyNotLabel";
            this.exbackupWhyNotLabel.Size = new System.Drawing.Size(43, 13);
            this.exbackupWhyNotLabel.TabIndex = 14;
            this.exbackupWhyNotLabel.Text = "<why>";
            // 
            // exbackupCapabilityControl
            // 
            this.exbackupCapabilityControl.AutoSize = true;
            this.exbackupCapabilityControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.exbackupCapabilityControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exbackupCapabilityControl.Location = new System.Drawing.Point(384, 59);
            this.exbackupCapabilityControl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.exbackupCapabilityControl.MinimumSize = new System.Drawing.Size(100, 0);
            this.exbackupCapabilityControl.Name = "exbackupCapabilityControl";
            this.exbackupCapabilityControl.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.exbackupCapabilityControl.Size = new System.Drawing.Size(100, 17);
            this.exbackupCapabilityControl.TabIndex = 13;
            this.exbackupCapabilityControl.InstallButtonClicked += new System.EventHandler<WelmeVio.BA.BackupEngines.Exmerge.Controls.RequirementInstallRequestEventArgs>(this.actionButton_Click);
            this.exbackupCapabilityControl.HelpLinkClicked += new EventHandler (this.linkLabel_Click);
            // 
            // exbackupProblemDescriptionLabel
            // 
            this.exbackupProblemDescriptionLabel.Autoresize = true;
            this.exbackupProblemDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.exbackupProblemDescriptionLabel.ForeColor = System.Drawing.Color.Brown;
            this.exbackupProblemDescriptionLabel.Location = new System.Drawing.Point(217, 76);
            this.exbackupProblemDescriptionLabel.Marginh = 0;
            this.exbackupProblemDescriptionLabel.MinimumHeight = 0;
            this.exbackupProblemDescriptionLabel.Name = "exbackupProblemDescriptionLabel";
            this.exbackupProblemDescriptionLabel.Size = new System.Drawing.Size(161, 0);
            this.exbackupProblemDescriptionLabel.TabIndex = 11;
            this.exbackupProblemDescriptionLabel.SizeChanged += new System.EventHandler(this.ResizeHandler);
            // 
            // spacerPanel
            // 
            this.spacerPanel.Location = new System.Drawing.Point(0, 0);
            this.spacerPanel.Name = "spacerPanel";
            this.spacerPanel.Size = new System.Drawing.Size(200, 100);
            this.spacerPanel.TabIndex = 0;
            // 
            // MailboxEngineDependencyControl
            // 
            this.AllowAutoResize = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pstFormatTableLayoutPanel);
            this.Name = "MailboxEngineDependencyControl";
            this.Size = new System.Drawing.Size(523, 186);
            this.Load += new System.EventHandler(this.MailboxEngineDependencyControl_Load);
            this.pstFormatTableLayoutPanel.ResumeLayout(false);
            this.pstFormatTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// A button tagged with a capability control opens that control's options instead of
        /// installing anything. Otherwise the requirement from the event is installed and detection
        /// runs again, so the grid shows the new state.
        /// </summary>
        private void actionButton_Click(object sender, RequirementInstallRequestEventArgs e)
        {
            // Senders other than a CortexButton, and buttons whose Tag is not a capability
            // control, fall through to installing the requirement.
            CortexButton button = sender as CortexButton;

            if (button != null)
            {
                MailboxEngineCapability correctControl = button.Tag as MailboxEngineCapability;

                if (correctControl != null)
                {
                    correctControl.ShowOptions(actionButton_Click, linkLabel_Click);
                    return;
                }
            }

            e.Requirement.Install(this);
            this.Detect();
        }

        /// <summary>
        /// A capability control opens its options. A requirement control opens its install link
        /// when the requirement is possible and its impossible link otherwise.
        /// </summary>
        private void linkLabel_Click(object sender, EventArgs e)
        {
            {
                MailboxEngineCapability correctControl = sender as MailboxEngineCapability;

                if (correctControl != null)
                {
                    correctControl.ShowOptions(actionButton_Click, linkLabel_Click);
                    return;
                }
            }

            {
                MailboxEngineRequirement requirementControl = sender as MailboxEngineRequirement;
                if (requirementControl == null)
                    return;

                Requirement requirement = requirementControl.Requirement;
                if (requirement == null)
                    return;

                string helpTopic = requirement.Possible ? requirement.InstallLink : requirement.ImpossibleLink;

                if (helpTopic.ToLower().StartsWith("http://"))
                {
                    WebAddress linkAddress = new WebAddress(helpTopic);
                    linkAddress.ShowInBrowser(this);
                }
                else
                {
                    HelpFile.DisplayTopic(helpTopic);
                }
            }
        }

        /// <summary>
        /// Detection is held back until Load, and then runs once here.
        /// </summary>
        private void MailboxEngineDependencyControl_Load(object sender, EventArgs e)
        {
            this.loaded = true;
            this.Detect();
        }

        private void RefreshHandler(object sender, EventArgs e)
        {
            // Reruns detection without setting HasChanged, because refreshing does not change any
            // saved choice.
            this.Detect();
        }

        private void rights2007CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Marks the control changed so a confirmed dialog saves the new rights setting, then
            // shows the new requirements.
            this.HasChanged = true;
            this.Detect();
        }

        /// <summary>
        /// Both radio buttons raise CheckedChanged when the choice switches. Reacting only to the
        /// button that became checked means one switch triggers one detection.
        /// </summary>
        private void unicodePSTRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.unicodePSTRadioButton.Checked)
            {
                this.HasChanged = true;
                this.Detect();
            }
        }

        /// <summary>
        /// Mirrors the Unicode handler, so switching from Unicode to ANSI also triggers just one
        /// detection.
        /// </summary>
        private void exchangePSTRadioButton_CheckedChanged(object sender, EventArgs e) {
            if (this.exchangePSTRadioButton.Checked) {
                this.HasChanged = true;
                this.Detect();
            }
        }

        /// <summary>
        /// Wraps this control as an expandable setting and takes its title from the options title
        /// string of ExchangeDirectoryOptionsControl.
        /// </summary>
        public ExpandableSettingControl ToExpandableControl() {
            return ExpandableSettingControl.Create(this, ExchangeDirectoryOptionsControl.lsOptionsTitle, true, PositionPriority.MediumHigh, null);
        }

        private void ResizeHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resizing is skipped during Update, which resizes once itself when it finishes.
        /// </summary>
        private void pstFormatTableLayoutPanel_SizeChanged(object sender, EventArgs e) {
            if (!detecting)
                DoAutoResize();
        }

        //Targeted translations
        [TargetedLocalizedSetting("exbackupWhyNotLabel", "Text")]
        private static string lsExbackupWhyNotLabelText = "<why>";

        /// <summary>
        /// Each entry pairs a control field name and a property with default text, and each default
        /// matches the Text that InitializeComponent sets.
        /// </summary>
        [TargetedLocalizedSetting("exbackupCheckBox", "Text")]
        private static string lsExbackupCheckBoxText = "Public Folders using Exbackup";

        [TargetedLocalizedSetting("linkLabel1", "Text")]
        private static string lsLinkLabel1Text = "Refresh requirements";

        [TargetedLocalizedSetting("rights2007WhyNotLabel", "Text")]
        private static string lsRights2007WhyNotLabelText = "<why>";

        [TargetedLocalizedSetting("rights2007CheckBox", "Text")]
        private static string lsRights2007CheckBoxText = "for 2007 servers";

        [TargetedLocalizedSetting("rightsLabel", "Text")]
        private static string lsRightsLabelText = "Set mailbox rights:";

        [TargetedLocalizedSetting("unicodeWhyNotLabel", "Text")]
        private static string lsUnicodeWhyNotLabelText = "<why>";
        
        [TargetedLocalizedSetting("exchangeWhyNotLabel", "Text")]
        private static string lsExchangeWhyNotLabelText = "<why>";
        
        [TargetedLocalizedSetting("unicodePSTRadioButton", "Text")]
        private static string lsUnicodePSTRadioButtonText = "Unicode PST using Outlook";
        
        [TargetedLocalizedSetting("exchangePSTRadioButton", "Text")]
        private static string lsExchangePSTRadioButtonText = "ANSI PST using Exchange";

        [TargetedLocalizedSetting("pstFormatLabel", "Text")]
        private static string lsPstFormatLabelText = "PST Format:";

        //New translations
        [LocalizedSetting]
        private static string lsMailboxDependenciesFormTitle = "Mailbox dependencies";
        /// <summary>
        /// Passed with the title above to the BannerForm constructor in ShowDialog.
        /// </summary>
        [LocalizedSetting]
        private static string lsCheckingMailboxDependenciesFormText = "Checking mailbox dependencies";

    }
}
