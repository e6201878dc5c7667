namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    partial class Step2MountDrives
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
#pragma warning disable CS0169
        private System.ComponentModel.IContainer components = null;
#pragma warning restore CS0169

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.borderedPanel1 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.driveMountList = new MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.DriveMountList();
            this.operationPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.operationComboBox = new System.Windows.Forms.ComboBox();
            this.folderBrowserTextBox1 = new WelmeVio.Windows.Forms.Components.FolderBrowserTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnlStepTitle.SuspendLayout();
            this.borderedPanel1.SuspendLayout();
            this.operationPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlStepTitle
            // 
            this.pnlStepTitle.Size = new System.Drawing.Size(700, 37);
            // 
            // sepStepTitle
            // 
            this.sepStepTitle.Size = new System.Drawing.Size(700, 1);
            this.sepStepTitle.SWidth = 700;
            // 
            // borderedPanel1
            // 
            this.borderedPanel1.BorderColor = System.Drawing.Color.SteelBlue;
            this.borderedPanel1.Controls.Add(this.driveMountList);
            this.borderedPanel1.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Bottom;
            this.borderedPanel1.CornerRadius = 3;
            this.borderedPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.borderedPanel1.FillClientArea = false;
            this.borderedPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.borderedPanel1.GradientColor1 = System.Drawing.Color.Red;
            this.borderedPanel1.GradientColor2 = System.Drawing.Color.Blue;
            this.borderedPanel1.GradientFill = false;
            this.borderedPanel1.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.borderedPanel1.Location = new System.Drawing.Point(10, 3);
            this.borderedPanel1.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.borderedPanel1.Name = "borderedPanel1";
            this.borderedPanel1.RectangleCorners = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners)(WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight));
            this.borderedPanel1.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)(WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left));
            this.borderedPanel1.Size = new System.Drawing.Size(680, 371);
            this.borderedPanel1.TabIndex = 4;
            // 
            // driveMountList
            // 
            this.driveMountList.AllowAutoResize = false;
            this.driveMountList.AlternateBackColor = System.Drawing.Color.Lavender;
            this.driveMountList.AlternateBackColorActive = false;
            this.driveMountList.Comparer = null;
            this.driveMountList.Controller = null;
            this.driveMountList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.driveMountList.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.driveMountList.Location = new System.Drawing.Point(1, 4);
            this.driveMountList.Margin = new System.Windows.Forms.Padding(0);
            this.driveMountList.MinSize = 31;
            this.driveMountList.Name = "driveMountList";
            this.driveMountList.NormalBackColor = System.Drawing.Color.White;
            this.driveMountList.ResizeMargin = 0;
            this.driveMountList.ScrollLocked = false;
            this.driveMountList.Size = new System.Drawing.Size(678, 363);
            this.driveMountList.Snapshot = null;
            this.driveMountList.TabIndex = 0;
            // 
            // operationPanel
            // 
            this.operationPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.operationPanel.AutoSize = true;
            this.operationPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.operationPanel.Controls.Add(this.operationComboBox);
            this.operationPanel.Controls.Add(this.folderBrowserTextBox1);
            this.operationPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.operationPanel.Location = new System.Drawing.Point(387, 380);
            this.operationPanel.Margin = new System.Windows.Forms.Padding(3, 3, 5, 3);
            this.operationPanel.Name = "operationPanel";
            this.operationPanel.Size = new System.Drawing.Size(308, 57);
            this.operationPanel.TabIndex = 1;
            // 
            // operationComboBox
            // 
            this.operationComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.operationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.operationComboBox.FormattingEnabled = true;
            this.operationComboBox.Location = new System.Drawing.Point(3, 3);
            this.operationComboBox.Margin = new System.Windows.Forms.Padding(3, 3, 5, 3);
            this.operationComboBox.Name = "operationComboBox";
            this.operationComboBox.Size = new System.Drawing.Size(300, 21);
            this.operationComboBox.TabIndex = 0;
            this.operationComboBox.SelectedIndexChanged += new System.EventHandler(this.operationComboBox_SelectedIndexChanged);
            // 
            // folderBrowserTextBox1
            // 
            this.folderBrowserTextBox1.BrowserMessage = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.Step2MountDrives.lsFolderBrowserTextBox1BrowserMessage;
            this.folderBrowserTextBox1.Location = new System.Drawing.Point(0, 30);
            this.folderBrowserTextBox1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.folderBrowserTextBox1.Name = "folderBrowserTextBox1";
            this.folderBrowserTextBox1.SetButtonVisible = true;
            this.folderBrowserTextBox1.Size = new System.Drawing.Size(307, 24);
            this.folderBrowserTextBox1.StartFolder = WelmeVio.IO.SpecialFolderType.MyComputer;
            this.folderBrowserTextBox1.TabIndex = 1;
            this.folderBrowserTextBox1.UseShortButtonName = true;
            this.folderBrowserTextBox1.ValidatorComponent.DisableBypassOnFail = true;
            this.folderBrowserTextBox1.ValidatorComponent.FieldDescription = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.Step2MountDrives.lsFolderBrowserTextBox1ValidatorComponentFieldDescription;
            this.folderBrowserTextBox1.Visible = false;
            this.folderBrowserTextBox1.BrowseCompleted += new System.EventHandler(this.folderBrowserTextBox1_BrowseCompleted);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.operationPanel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.borderedPanel1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(700, 440);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutPanel1_Paint);
            // 
            // Step2MountDrives
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Description = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.Step2MountDrives.lsDescription;
            this.Heading = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.Step2MountDrives.lsHeading;
            this.Name = "Step2MountDrives";
            this.Size = new System.Drawing.Size(700, 440);
            this.StepName = global::MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep.Step2MountDrives.lsStepName;
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.Controls.SetChildIndex(this.pnlStepTitle, 0);
            this.pnlStepTitle.ResumeLayout(false);
            this.pnlStepTitle.PerformLayout();
            this.borderedPanel1.ResumeLayout(false);
            this.operationPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private WelmeVio.Windows.Forms.Components.FolderBrowserTextBox folderBrowserTextBox1;
        private System.Windows.Forms.FlowLayoutPanel operationPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox operationComboBox;
        private MountImageWizardController controller;
		private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel borderedPanel1;
        private DriveMountList driveMountList;
        private ISelectSnapshotControl snapshotSelectionControl;
    }
}
