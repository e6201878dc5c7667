using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WelmeVio.BA.Help;
using WelmeVio.BA.Restore;
using WelmeVio.PrineRex.Diagnostics.UI;
using WelmeVio.PrineRex.Windows.Menus;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.SupportedApplications;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Popups;
using PrineRexRestore.Controls;
using PrineRexRestore.Data;
using WelmeVio.Activities;
using WelmeVio.Traverser;

namespace PrineRexRestore
{
    public class MainForm : Form
    {
        private WelmeVio.Windows.Forms.Components.CortexButton saveFileListButton;
        private System.Windows.Forms.ToolStripButton btnRestoreReports;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedMenuItem borderedMenuItem2;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedMenuItem borderedMenuItem1;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedMenuItem settingsMenuItem;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton helpToolStripButton;
        private PrineRexRestore.Controls.RestoreTree.RestoreTreeDetails restoreTreeDetails1;
        private System.Windows.Forms.Panel panel1;
        private PrineRexRestore.Data.RestoreUIDataProvider ruidp;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel headerMainPanel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripLabel cataloguesLoadedLabel;
        private PrineRexRestore.Controls.SelectJobController selectController;
        private PrineRexRestore.Controls.SearchAllFilterController searchController;
        private MainFormController controller;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel browseDirectoryHeadingPanel;
        private WelmeVio.Windows.Forms.Components.CortexButton searchForVersionsButton;
        private WelmeVio.Windows.Forms.Components.CortexButton restoreToButton;
        private System.Windows.Forms.ImageList browseFolderImageList;
        private System.Windows.Forms.ImageList imageList2;
        private PrineRexRestore.Controls.BackupSelection.SelectJobControl selectJobControl1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem findCataloguesToolStripMenuItem;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel browseDirectoryPanel;
        private PrineRexRestore.Controls.RestoreTree.RestoreDirectoryTree browseDirectoryTree;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel browseFolderDetailHeadingPanel;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel browseFileDetailPanel;
        private System.Windows.Forms.Label browseFolderHeadingLabel;
        private System.Windows.Forms.Label browseFolderDetailHeadingLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage browserTabPage;
        private System.Windows.Forms.TabPage searchTabPage;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel browseFolderDetailBorderPanel;
        private System.Windows.Forms.SplitContainer BrowserSplitContainer;
        private PrineRexRestore.Controls.SearchAll.SearchResultsControl searchResultsControl1;
        private PrineRexRestore.Controls.SearchAll.SearchAllFilterControl searchAllFilterControl1;
        private System.Windows.Forms.Panel pnl_SearchAllControlContainer;
        private WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel SearchAllResultsHeaderPanel;
        private System.Windows.Forms.Label lbl_searchallheader;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton clearToolStripButton;
        private System.ComponentModel.IContainer components;

        // Global flag to prevent application from continuously automatically searching and opening catalogue for the related JOB from registry key
        // from being triggered. It only needs to selected backup once on opening the application
        bool backupAutoSelected = false;

        #region acquire handles in code to display available menu items/panels for launch from settings menu

        public MainForm(string[] args)
        {
            controller = MainFormController.Instance;
            controller.Args = args;
            ruidp = new RestoreUIDataProvider(MainFormController.PasswordPrompterInstance);
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof (MainForm));
            controller.Owner = this;
            controller.selectionsChanged += this.controller_selectionsChanged;
            cataloguesLoadedLabel.Text = controller.GetBackupLoadedString();
            controller.repositoryUpdated += this.controller_repositoryUpdated;
            browseFolderHeadingLabel.Text = lsFoldersForNoBackupSelected;

            // Wire up our user controls to our transaction controller
            selectController = new SelectJobController(controller.RUIDP);
            selectController.SelectedBackupChanged += SJController_SelectedBackupChanged;
            selectJobControl1.Controller = selectController;
            restoreTreeDetails1.Controller = selectController;
            browseDirectoryTree.FileDetailListView = restoreTreeDetails1.ListView;
            browseDirectoryTree.Controller = selectController;

            // Some initialisation for the Global Seach function
            searchController = new SearchAllFilterController(controller.RUIDP);
            searchController.SearchResultsUpdated += searchController_SearchResultsUpdated;
            searchAllFilterControl1.Controller = searchController;
            searchResultsControl1.Controller = searchController;
            controller.RestoreMode = RestoreModeType.Browse;
            
            this.FormClosed += this.MainForm_FormClosed;
            browseDirectoryTree.ErrorPopulatingDirectoryTree += browseDirectoryTree_ErrorPopulatingDirectoryTree;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if(selectController != null)
            {
                selectController.Dispose();
            }
            base.Dispose(disposing);
        }

		#endregion acquire handles in code to display available menu items/panels for launch from settings menu

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.browseFolderImageList = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.searchForVersionsButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findCataloguesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.browseDirectoryPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.browseDirectoryTree = new PrineRexRestore.Controls.RestoreTree.RestoreDirectoryTree();
            this.browseDirectoryHeadingPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.browseFolderHeadingLabel = new System.Windows.Forms.Label();
            this.browseFileDetailPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.browseFolderDetailBorderPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.restoreTreeDetails1 = new PrineRexRestore.Controls.RestoreTree.RestoreTreeDetails();
            this.browseFolderDetailHeadingPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.browseFolderDetailHeadingLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.browserTabPage = new System.Windows.Forms.TabPage();
            this.selectJobControl1 = new PrineRexRestore.Controls.BackupSelection.SelectJobControl();
            this.searchTabPage = new System.Windows.Forms.TabPage();
            this.searchAllFilterControl1 = new PrineRexRestore.Controls.SearchAll.SearchAllFilterControl();
            this.BrowserSplitContainer = new System.Windows.Forms.SplitContainer();
            this.pnl_SearchAllControlContainer = new System.Windows.Forms.Panel();
            this.SearchAllResultsHeaderPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.lbl_searchallheader = new System.Windows.Forms.Label();
            this.searchResultsControl1 = new PrineRexRestore.Controls.SearchAll.SearchResultsControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.cataloguesLoadedLabel = new System.Windows.Forms.ToolStripLabel();
            this.headerMainPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.saveFileListButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.borderedMenuItem2 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedMenuItem();
            this.borderedMenuItem1 = new WelmeVio.Windows.Forms.BorderedPanels.BorderedMenuItem();
            this.settingsMenuItem = new WelmeVio.Windows.Forms.BorderedPanels.BorderedMenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.restoreToButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.clearToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.helpToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.btnRestoreReports = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1.SuspendLayout();
            this.browseDirectoryPanel.SuspendLayout();
            this.browseDirectoryHeadingPanel.SuspendLayout();
            this.browseFileDetailPanel.SuspendLayout();
            this.browseFolderDetailBorderPanel.SuspendLayout();
            this.browseFolderDetailHeadingPanel.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.browserTabPage.SuspendLayout();
            this.searchTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BrowserSplitContainer)).BeginInit();
            this.BrowserSplitContainer.Panel1.SuspendLayout();
            this.BrowserSplitContainer.Panel2.SuspendLayout();
            this.BrowserSplitContainer.SuspendLayout();
            this.pnl_SearchAllControlContainer.SuspendLayout();
            this.SearchAllResultsHeaderPanel.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.headerMainPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // browseFolderImageList
            // 
            this.browseFolderImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("browseFolderImageList.ImageStream")));
            this.browseFolderImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.browseFolderImageList.Images.SetKeyName(0, "folder.png");
            this.browseFolderImageList.Images.SetKeyName(1, "harddisk.png");
            this.browseFolderImageList.Images.SetKeyName(2, "document.png");
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "document.png");
            this.imageList2.Images.SetKeyName(1, "folder_closed.png");
            this.imageList2.Images.SetKeyName(2, "view.png");
            this.imageList2.Images.SetKeyName(3, "calendar.png");
            // 
            // searchForVersionsButton
            // 
            this.searchForVersionsButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.searchForVersionsButton.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
            this.searchForVersionsButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.searchForVersionsButton.Enabled = false;
            this.searchForVersionsButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.searchForVersionsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.searchForVersionsButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.searchForVersionsButton.Location = new System.Drawing.Point(196, 595);
            this.searchForVersionsButton.Name = "searchForVersionsButton";
            this.searchForVersionsButton.Size = new System.Drawing.Size(170, 25);
            this.searchForVersionsButton.TabIndex = 49;
            this.searchForVersionsButton.Text = "Search for other versions";
            this.searchForVersionsButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.searchForVersionsButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.searchForVersionsButton.UseVisualStyleBackColor = true;
            this.searchForVersionsButton.Visible = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1058, 24);
            this.menuStrip1.TabIndex = 58;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.Visible = false;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.findCataloguesToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // findCataloguesToolStripMenuItem
            // 
            this.findCataloguesToolStripMenuItem.Name = "findCataloguesToolStripMenuItem";
            this.findCataloguesToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.findCataloguesToolStripMenuItem.Text = "Find catalogues...";
            this.findCataloguesToolStripMenuItem.Click += new System.EventHandler(this.findCataloguesToolStripMenuItem_Click);
            // 
            // browseDirectoryPanel
            // 
            this.browseDirectoryPanel.BackColor = System.Drawing.Color.Transparent;
            this.browseDirectoryPanel.BorderColor = System.Drawing.Color.SteelBlue;
            this.browseDirectoryPanel.Controls.Add(this.browseDirectoryTree);
            this.browseDirectoryPanel.Controls.Add(this.browseDirectoryHeadingPanel);
            this.browseDirectoryPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
            this.browseDirectoryPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseDirectoryPanel.FillClientArea = false;
            this.browseDirectoryPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseDirectoryPanel.GradientColor1 = System.Drawing.Color.Red;
            this.browseDirectoryPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.browseDirectoryPanel.GradientFill = false;
            this.browseDirectoryPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.browseDirectoryPanel.Location = new System.Drawing.Point(0, 0);
            this.browseDirectoryPanel.Name = "browseDirectoryPanel";
            this.browseDirectoryPanel.Size = new System.Drawing.Size(379, 530);
            this.browseDirectoryPanel.TabIndex = 59;
            // 
            // browseDirectoryTree
            // 
            this.browseDirectoryTree.BackColor = System.Drawing.Color.White;
            this.browseDirectoryTree.BorderColor = System.Drawing.Color.SteelBlue;
            this.browseDirectoryTree.Controller = null;
            this.browseDirectoryTree.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Bottom;
            this.browseDirectoryTree.CornerRadius = 3;
            this.browseDirectoryTree.DirectoryPickerController = null;
            this.browseDirectoryTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseDirectoryTree.FileDetailListView = null;
            this.browseDirectoryTree.FillClientArea = false;
            this.browseDirectoryTree.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseDirectoryTree.GradientColor1 = System.Drawing.Color.Red;
            this.browseDirectoryTree.GradientColor2 = System.Drawing.Color.Blue;
            this.browseDirectoryTree.GradientFill = false;
            this.browseDirectoryTree.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.browseDirectoryTree.Location = new System.Drawing.Point(0, 22);
            this.browseDirectoryTree.Name = "browseDirectoryTree";
            this.browseDirectoryTree.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.browseDirectoryTree.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
            this.browseDirectoryTree.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.browseDirectoryTree.Size = new System.Drawing.Size(379, 508);
            this.browseDirectoryTree.TabIndex = 48;
            // 
            // browseDirectoryHeadingPanel
            // 
            this.browseDirectoryHeadingPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.browseDirectoryHeadingPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.browseDirectoryHeadingPanel.BorderColor = System.Drawing.Color.SteelBlue;
            this.browseDirectoryHeadingPanel.Controls.Add(this.browseFolderHeadingLabel);
            this.browseDirectoryHeadingPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
            this.browseDirectoryHeadingPanel.CornerRadius = 3;
            this.browseDirectoryHeadingPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.browseDirectoryHeadingPanel.FillClientArea = false;
            this.browseDirectoryHeadingPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseDirectoryHeadingPanel.GradientColor1 = System.Drawing.Color.Red;
            this.browseDirectoryHeadingPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.browseDirectoryHeadingPanel.GradientFill = false;
            this.browseDirectoryHeadingPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.browseDirectoryHeadingPanel.Location = new System.Drawing.Point(0, 0);
            this.browseDirectoryHeadingPanel.Name = "browseDirectoryHeadingPanel";
            this.browseDirectoryHeadingPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight;
            this.browseDirectoryHeadingPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.browseDirectoryHeadingPanel.Size = new System.Drawing.Size(379, 22);
            this.browseDirectoryHeadingPanel.TabIndex = 47;
            // 
            // browseFolderHeadingLabel
            // 
            this.browseFolderHeadingLabel.AutoSize = true;
            this.browseFolderHeadingLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseFolderHeadingLabel.Location = new System.Drawing.Point(5, 3);
            this.browseFolderHeadingLabel.Name = "browseFolderHeadingLabel";
            this.browseFolderHeadingLabel.Size = new System.Drawing.Size(70, 16);
            this.browseFolderHeadingLabel.TabIndex = 0;
            this.browseFolderHeadingLabel.Text = "Folders for";
            // 
            // browseFileDetailPanel
            // 
            this.browseFileDetailPanel.BorderColor = System.Drawing.Color.SteelBlue;
            this.browseFileDetailPanel.Controls.Add(this.browseFolderDetailBorderPanel);
            this.browseFileDetailPanel.Controls.Add(this.browseFolderDetailHeadingPanel);
            this.browseFileDetailPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
            this.browseFileDetailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseFileDetailPanel.FillClientArea = false;
            this.browseFileDetailPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseFileDetailPanel.GradientColor1 = System.Drawing.Color.Red;
            this.browseFileDetailPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.browseFileDetailPanel.GradientFill = false;
            this.browseFileDetailPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.browseFileDetailPanel.Location = new System.Drawing.Point(0, 0);
            this.browseFileDetailPanel.Name = "browseFileDetailPanel";
            this.browseFileDetailPanel.Size = new System.Drawing.Size(394, 530);
            this.browseFileDetailPanel.TabIndex = 60;
            // 
            // browseFolderDetailBorderPanel
            // 
            this.browseFolderDetailBorderPanel.BorderColor = System.Drawing.Color.SteelBlue;
            this.browseFolderDetailBorderPanel.Controls.Add(this.restoreTreeDetails1);
            this.browseFolderDetailBorderPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Bottom;
            this.browseFolderDetailBorderPanel.CornerRadius = 3;
            this.browseFolderDetailBorderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseFolderDetailBorderPanel.FillClientArea = false;
            this.browseFolderDetailBorderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseFolderDetailBorderPanel.GradientColor1 = System.Drawing.Color.Red;
            this.browseFolderDetailBorderPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.browseFolderDetailBorderPanel.GradientFill = false;
            this.browseFolderDetailBorderPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.browseFolderDetailBorderPanel.Location = new System.Drawing.Point(0, 22);
            this.browseFolderDetailBorderPanel.Name = "browseFolderDetailBorderPanel";
            this.browseFolderDetailBorderPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
            this.browseFolderDetailBorderPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.browseFolderDetailBorderPanel.Size = new System.Drawing.Size(394, 508);
            this.browseFolderDetailBorderPanel.TabIndex = 62;
            // 
            // restoreTreeDetails1
            // 
            this.restoreTreeDetails1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.restoreTreeDetails1.DPController = null;
            this.restoreTreeDetails1.Location = new System.Drawing.Point(1, 0);
            this.restoreTreeDetails1.Name = "restoreTreeDetails1";
            this.restoreTreeDetails1.Size = new System.Drawing.Size(392, 504);
            this.restoreTreeDetails1.TabIndex = 0;
            // 
            // browseFolderDetailHeadingPanel
            // 
            this.browseFolderDetailHeadingPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.browseFolderDetailHeadingPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.browseFolderDetailHeadingPanel.BorderColor = System.Drawing.Color.SteelBlue;
            this.browseFolderDetailHeadingPanel.Controls.Add(this.browseFolderDetailHeadingLabel);
            this.browseFolderDetailHeadingPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
            this.browseFolderDetailHeadingPanel.CornerRadius = 4;
            this.browseFolderDetailHeadingPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.browseFolderDetailHeadingPanel.FillClientArea = false;
            this.browseFolderDetailHeadingPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseFolderDetailHeadingPanel.GradientColor1 = System.Drawing.Color.Red;
            this.browseFolderDetailHeadingPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.browseFolderDetailHeadingPanel.GradientFill = false;
            this.browseFolderDetailHeadingPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.browseFolderDetailHeadingPanel.Location = new System.Drawing.Point(0, 0);
            this.browseFolderDetailHeadingPanel.Name = "browseFolderDetailHeadingPanel";
            this.browseFolderDetailHeadingPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight;
            this.browseFolderDetailHeadingPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.browseFolderDetailHeadingPanel.Size = new System.Drawing.Size(394, 22);
            this.browseFolderDetailHeadingPanel.TabIndex = 47;
            // 
            // browseFolderDetailHeadingLabel
            // 
            this.browseFolderDetailHeadingLabel.AutoSize = true;
            this.browseFolderDetailHeadingLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseFolderDetailHeadingLabel.Location = new System.Drawing.Point(6, 3);
            this.browseFolderDetailHeadingLabel.Name = "browseFolderDetailHeadingLabel";
            this.browseFolderDetailHeadingLabel.Size = new System.Drawing.Size(85, 16);
            this.browseFolderDetailHeadingLabel.TabIndex = 0;
            this.browseFolderDetailHeadingLabel.Text = "Folder details";
            // 
            // tabControl
            // 
            this.tabControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.tabControl.Controls.Add(this.browserTabPage);
            this.tabControl.Controls.Add(this.searchTabPage);
            this.tabControl.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabControl.ImageList = this.imageList2;
            this.tabControl.Location = new System.Drawing.Point(6, 36);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(251, 551);
            this.tabControl.TabIndex = 61;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // browserTabPage
            // 
            this.browserTabPage.BackColor = System.Drawing.Color.White;
            this.browserTabPage.Controls.Add(this.selectJobControl1);
            this.browserTabPage.ImageIndex = 1;
            this.browserTabPage.Location = new System.Drawing.Point(4, 23);
            this.browserTabPage.Name = "browserTabPage";
            this.browserTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.browserTabPage.Size = new System.Drawing.Size(243, 524);
            this.browserTabPage.TabIndex = 0;
            this.browserTabPage.Text = "Browse";
            this.browserTabPage.UseVisualStyleBackColor = true;
            // 
            // selectJobControl1
            // 
            this.selectJobControl1.AutoSize = true;
            this.selectJobControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.selectJobControl1.BackColor = System.Drawing.Color.White;
            this.selectJobControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selectJobControl1.Location = new System.Drawing.Point(3, 3);
            this.selectJobControl1.Name = "selectJobControl1";
            this.selectJobControl1.Size = new System.Drawing.Size(237, 518);
            this.selectJobControl1.TabIndex = 57;
            // 
            // searchTabPage
            // 
            this.searchTabPage.BackColor = System.Drawing.Color.White;
            this.searchTabPage.Controls.Add(this.searchAllFilterControl1);
            this.searchTabPage.ImageIndex = 2;
            this.searchTabPage.Location = new System.Drawing.Point(4, 23);
            this.searchTabPage.Name = "searchTabPage";
            this.searchTabPage.Size = new System.Drawing.Size(243, 524);
            this.searchTabPage.TabIndex = 1;
            this.searchTabPage.Text = "File search";
            // 
            // searchAllFilterControl1
            // 
            this.searchAllFilterControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchAllFilterControl1.Location = new System.Drawing.Point(0, 0);
            this.searchAllFilterControl1.Name = "searchAllFilterControl1";
            this.searchAllFilterControl1.Size = new System.Drawing.Size(243, 524);
            this.searchAllFilterControl1.TabIndex = 0;
            // 
            // BrowserSplitContainer
            // 
            this.BrowserSplitContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.BrowserSplitContainer.Location = new System.Drawing.Point(263, 57);
            this.BrowserSplitContainer.Name = "BrowserSplitContainer";
            this.BrowserSplitContainer.Panel1.Controls.Add(this.browseDirectoryPanel);
            this.BrowserSplitContainer.Panel2.Controls.Add(this.browseFileDetailPanel);
            this.BrowserSplitContainer.Size = new System.Drawing.Size(780, 530);
            this.BrowserSplitContainer.SplitterDistance = 379;
            this.BrowserSplitContainer.SplitterWidth = 7;
            this.BrowserSplitContainer.TabIndex = 62;
            // 
            // pnl_SearchAllControlContainer
            // 
            this.pnl_SearchAllControlContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnl_SearchAllControlContainer.Controls.Add(this.SearchAllResultsHeaderPanel);
            this.pnl_SearchAllControlContainer.Controls.Add(this.searchResultsControl1);
            this.pnl_SearchAllControlContainer.Location = new System.Drawing.Point(263, 57);
            this.pnl_SearchAllControlContainer.Name = "pnl_SearchAllControlContainer";
            this.pnl_SearchAllControlContainer.Size = new System.Drawing.Size(776, 510);
            this.pnl_SearchAllControlContainer.TabIndex = 63;
            this.pnl_SearchAllControlContainer.Visible = false;
            // 
            // SearchAllResultsHeaderPanel
            // 
            this.SearchAllResultsHeaderPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SearchAllResultsHeaderPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.SearchAllResultsHeaderPanel.BorderColor = System.Drawing.Color.SteelBlue;
            this.SearchAllResultsHeaderPanel.Controls.Add(this.lbl_searchallheader);
            this.SearchAllResultsHeaderPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
            this.SearchAllResultsHeaderPanel.CornerRadius = 3;
            this.SearchAllResultsHeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.SearchAllResultsHeaderPanel.FillClientArea = false;
            this.SearchAllResultsHeaderPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SearchAllResultsHeaderPanel.GradientColor1 = System.Drawing.Color.Red;
            this.SearchAllResultsHeaderPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.SearchAllResultsHeaderPanel.GradientFill = false;
            this.SearchAllResultsHeaderPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.SearchAllResultsHeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.SearchAllResultsHeaderPanel.Name = "SearchAllResultsHeaderPanel";
            this.SearchAllResultsHeaderPanel.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.TopRight;
            this.SearchAllResultsHeaderPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Top | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.SearchAllResultsHeaderPanel.Size = new System.Drawing.Size(776, 22);
            this.SearchAllResultsHeaderPanel.TabIndex = 49;
            // 
            // lbl_searchallheader
            // 
            this.lbl_searchallheader.AutoSize = true;
            this.lbl_searchallheader.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_searchallheader.Location = new System.Drawing.Point(5, 4);
            this.lbl_searchallheader.Name = "lbl_searchallheader";
            this.lbl_searchallheader.Size = new System.Drawing.Size(86, 14);
            this.lbl_searchallheader.TabIndex = 0;
            this.lbl_searchallheader.Text = "Search Results";
            // 
            // searchResultsControl1
            // 
            this.searchResultsControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.searchResultsControl1.BorderColor = System.Drawing.Color.SteelBlue;
            this.searchResultsControl1.Controller = null;
            this.searchResultsControl1.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.Bottom;
            this.searchResultsControl1.CornerRadius = 3;
            this.searchResultsControl1.FillClientArea = false;
            this.searchResultsControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.searchResultsControl1.GradientColor1 = System.Drawing.Color.Red;
            this.searchResultsControl1.GradientColor2 = System.Drawing.Color.Blue;
            this.searchResultsControl1.GradientFill = false;
            this.searchResultsControl1.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.searchResultsControl1.Location = new System.Drawing.Point(0, 22);
            this.searchResultsControl1.Name = "searchResultsControl1";
            this.searchResultsControl1.RectangleCorners = WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomLeft | WelmeVio.Windows.Forms.BorderedPanels.RectangleCorners.BottomRight;
            this.searchResultsControl1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Left | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Right | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.searchResultsControl1.Size = new System.Drawing.Size(776, 488);
            this.searchResultsControl1.TabIndex = 48;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.cataloguesLoadedLabel,
            this.clearToolStripButton,
            this.helpToolStripButton,
            this.btnRestoreReports});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1050, 25);
            this.toolStrip1.TabIndex = 64;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // cataloguesLoadedLabel
            // 
            this.cataloguesLoadedLabel.ForeColor = System.Drawing.Color.DimGray;
            this.cataloguesLoadedLabel.Margin = new System.Windows.Forms.Padding(6, 1, 6, 2);
            this.cataloguesLoadedLabel.Name = "cataloguesLoadedLabel";
            this.cataloguesLoadedLabel.Size = new System.Drawing.Size(131, 22);
            this.cataloguesLoadedLabel.Text = "cataloguesLoadedLabel";
            // 
            // headerMainPanel
            // 
            this.headerMainPanel.BackColor = System.Drawing.Color.FromArgb(33, 101, 173);
            this.headerMainPanel.BorderColor = System.Drawing.Color.Black;
            this.headerMainPanel.Controls.Add(this.label2);
            this.headerMainPanel.Controls.Add(this.borderedMenuItem2);
            this.headerMainPanel.Controls.Add(this.borderedMenuItem1);
            this.headerMainPanel.Controls.Add(this.settingsMenuItem);
            this.headerMainPanel.Controls.Add(this.label1);
            this.headerMainPanel.Controls.Add(this.pictureBox1);
            this.headerMainPanel.CornerHeightReduction = WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
            this.headerMainPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerMainPanel.FillClientArea = false;
            this.headerMainPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerMainPanel.GradientColor1 = System.Drawing.Color.Red;
            this.headerMainPanel.GradientColor2 = System.Drawing.Color.Blue;
            this.headerMainPanel.GradientFill = false;
            this.headerMainPanel.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.headerMainPanel.Location = new System.Drawing.Point(0, 0);
            this.headerMainPanel.Name = "headerMainPanel";
            this.headerMainPanel.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.Bottom;
            this.headerMainPanel.Size = new System.Drawing.Size(1058, 35);
            this.headerMainPanel.TabIndex = 66;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Right;
            this.label2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(371, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(220, 34);
            this.label2.TabIndex = 72;
            this.label2.Text = "PrineRex Restore Console";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label2.Visible = false;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(320, 34);
            this.label1.TabIndex = 68;
            this.label1.Text = "PrineRex Restore Console";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.pnl_SearchAllControlContainer);
            this.panel1.Controls.Add(this.BrowserSplitContainer);
            this.panel1.Controls.Add(this.tabControl);
            this.panel1.Controls.Add(this.saveFileListButton);
            this.panel1.Controls.Add(this.searchForVersionsButton);
            this.panel1.Controls.Add(this.restoreToButton);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Location = new System.Drawing.Point(3, 38);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1052, 629);
            this.panel1.TabIndex = 67;
            // 
            // saveFileListButton
            // 
            this.saveFileListButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.saveFileListButton.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
            this.saveFileListButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.saveFileListButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.saveFileListButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.saveFileListButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.saveFileListButton.Location = new System.Drawing.Point(11, 595);
            this.saveFileListButton.Name = "saveFileListButton";
            this.saveFileListButton.Size = new System.Drawing.Size(177, 25);
            this.saveFileListButton.TabIndex = 65;
            this.saveFileListButton.Text = "List backed up files";
            this.saveFileListButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.saveFileListButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.saveFileListButton.UseVisualStyleBackColor = true;
            this.saveFileListButton.Visible = false;
            this.saveFileListButton.Click += new System.EventHandler(this.saveFileListButton_Click);
            // 
            // borderedMenuItem2
            // 
            this.borderedMenuItem2.Autosize = true;
            this.borderedMenuItem2.BackColor = System.Drawing.Color.FromArgb(44, 86, 156);
            this.borderedMenuItem2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.borderedMenuItem2.BorderWidth = 3;
            this.borderedMenuItem2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.borderedMenuItem2.Dock = System.Windows.Forms.DockStyle.Right;
            this.borderedMenuItem2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.borderedMenuItem2.FontLabel = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.borderedMenuItem2.ForeColor = System.Drawing.Color.White;
            this.borderedMenuItem2.Image = global::PrineRexRestore.Properties.Resources.restore1;
            this.borderedMenuItem2.ImageSize = 24;
            this.borderedMenuItem2.Key = "0";
            this.borderedMenuItem2.KeyboardFocusEnabled = true;
            this.borderedMenuItem2.Location = new System.Drawing.Point(591, 0);
            this.borderedMenuItem2.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
            this.borderedMenuItem2.Name = "borderedMenuItem2";
            this.borderedMenuItem2.NormalBorderColor = System.Drawing.Color.Transparent;
            this.borderedMenuItem2.NormalColor = System.Drawing.Color.Transparent;
            this.borderedMenuItem2.NormalTextColor = System.Drawing.Color.White;
            this.borderedMenuItem2.Padding = new System.Windows.Forms.Padding(3);
            this.borderedMenuItem2.RollOverColor = System.Drawing.Color.FromArgb(75, 124, 205);
            this.borderedMenuItem2.SelectedBorderColor = System.Drawing.Color.LightGray;
            this.borderedMenuItem2.SelectedColor = System.Drawing.Color.FromArgb(44, 86, 156);
            this.borderedMenuItem2.SelectedTextColor = System.Drawing.Color.White;
            this.borderedMenuItem2.Size = new System.Drawing.Size(116, 34);
            this.borderedMenuItem2.TabIndex = 71;
            this.borderedMenuItem2.TabStop = false;
            this.borderedMenuItem2.Target = WelmeVio.PrineRex.Windows.Menus.MenuItemType.Restore;
            this.borderedMenuItem2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.borderedMenuItem2.TextLabel = "NTBackup";
            this.borderedMenuItem2.Visible = false;
            // 
            // borderedMenuItem1
            // 
            this.borderedMenuItem1.Autosize = true;
            this.borderedMenuItem1.BackColor = System.Drawing.Color.FromArgb(44, 86, 156);
            this.borderedMenuItem1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.borderedMenuItem1.BorderWidth = 3;
            this.borderedMenuItem1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.borderedMenuItem1.Dock = System.Windows.Forms.DockStyle.Right;
            this.borderedMenuItem1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.borderedMenuItem1.FontLabel = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.borderedMenuItem1.ForeColor = System.Drawing.Color.White;
            this.borderedMenuItem1.Image = global::PrineRexRestore.Properties.Resources.VistaImaging;
            this.borderedMenuItem1.ImageSize = 24;
            this.borderedMenuItem1.Key = "0";
            this.borderedMenuItem1.KeyboardFocusEnabled = true;
            this.borderedMenuItem1.Location = new System.Drawing.Point(707, 0);
            this.borderedMenuItem1.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
            this.borderedMenuItem1.Name = "borderedMenuItem1";
            this.borderedMenuItem1.NormalBorderColor = System.Drawing.Color.Transparent;
            this.borderedMenuItem1.NormalColor = System.Drawing.Color.Transparent;
            this.borderedMenuItem1.NormalTextColor = System.Drawing.Color.White;
            this.borderedMenuItem1.Padding = new System.Windows.Forms.Padding(3);
            this.borderedMenuItem1.RollOverColor = System.Drawing.Color.FromArgb(75, 124, 205);
            this.borderedMenuItem1.SelectedBorderColor = System.Drawing.Color.LightGray;
            this.borderedMenuItem1.SelectedColor = System.Drawing.Color.FromArgb(44, 86, 156);
            this.borderedMenuItem1.SelectedTextColor = System.Drawing.Color.White;
            this.borderedMenuItem1.Size = new System.Drawing.Size(117, 34);
            this.borderedMenuItem1.TabIndex = 70;
            this.borderedMenuItem1.TabStop = false;
            this.borderedMenuItem1.Target = WelmeVio.PrineRex.Windows.Menus.MenuItemType.Restore;
            this.borderedMenuItem1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.borderedMenuItem1.TextLabel = "WinImage";
            this.borderedMenuItem1.Visible = false;
            // 
            // settingsMenuItem
            // 
            this.settingsMenuItem.Autosize = true;
            this.settingsMenuItem.BackColor = System.Drawing.Color.FromArgb(44, 86, 156);
            this.settingsMenuItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.settingsMenuItem.BorderWidth = 3;
            this.settingsMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
            this.settingsMenuItem.Dock = System.Windows.Forms.DockStyle.Right;
            this.settingsMenuItem.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.settingsMenuItem.FontLabel = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.settingsMenuItem.ForeColor = System.Drawing.Color.White;
            this.settingsMenuItem.Image = global::PrineRexRestore.Properties.Resources.sqlrestore2;
            this.settingsMenuItem.ImageSize = 24;
            this.settingsMenuItem.Key = "0";
            this.settingsMenuItem.KeyboardFocusEnabled = true;
            this.settingsMenuItem.Location = new System.Drawing.Point(824, 0);
            this.settingsMenuItem.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
            this.settingsMenuItem.Name = "settingsMenuItem";
            this.settingsMenuItem.NormalBorderColor = System.Drawing.Color.Transparent;
            this.settingsMenuItem.NormalColor = System.Drawing.Color.Transparent;
            this.settingsMenuItem.NormalTextColor = System.Drawing.Color.White;
            this.settingsMenuItem.Padding = new System.Windows.Forms.Padding(3);
            this.settingsMenuItem.RollOverColor = System.Drawing.Color.FromArgb(75, 124, 205);
            this.settingsMenuItem.SelectedBorderColor = System.Drawing.Color.LightGray;
            this.settingsMenuItem.SelectedColor = System.Drawing.Color.FromArgb(44, 86, 156);
            this.settingsMenuItem.SelectedTextColor = System.Drawing.Color.White;
            this.settingsMenuItem.Size = new System.Drawing.Size(79, 34);
            this.settingsMenuItem.TabIndex = 69;
            this.settingsMenuItem.TabStop = false;
            this.settingsMenuItem.Target = WelmeVio.PrineRex.Windows.Menus.MenuItemType.Restore;
            this.settingsMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.settingsMenuItem.TextLabel = "SQL";
            this.settingsMenuItem.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBox1.Image = global::PrineRexRestore.Properties.Resources.Logo;
            this.pictureBox1.Location = new System.Drawing.Point(903, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(155, 34);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 67;
            this.pictureBox1.TabStop = false;
            // 
            // restoreToButton
            // 
            this.restoreToButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.restoreToButton.BackColor = System.Drawing.Color.FromArgb(0, 240, 240, 240);
            this.restoreToButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.restoreToButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.restoreToButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.restoreToButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.restoreToButton.Image = ((System.Drawing.Image)(resources.GetObject("restoreToButton.Image")));
            this.restoreToButton.Location = new System.Drawing.Point(917, 595);
            this.restoreToButton.Name = "restoreToButton";
            this.restoreToButton.Size = new System.Drawing.Size(125, 25);
            this.restoreToButton.TabIndex = 43;
            this.restoreToButton.Text = "&Restore to...";
            this.restoreToButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.restoreToButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.restoreToButton.UseVisualStyleBackColor = true;
            this.restoreToButton.Click += new System.EventHandler(this.restoreToButton_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripButton2.Image = global::PrineRexRestore.Properties.Resources.scrolls_run;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(92, 22);
            this.toolStripButton2.Text = "Load backups";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // clearToolStripButton
            // 
            this.clearToolStripButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clearToolStripButton.Image = global::PrineRexRestore.Properties.Resources.error2;
            this.clearToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearToolStripButton.Name = "clearToolStripButton";
            this.clearToolStripButton.Size = new System.Drawing.Size(52, 22);
            this.clearToolStripButton.Text = "Clear";
            this.clearToolStripButton.Visible = false;
            this.clearToolStripButton.Click += new System.EventHandler(this.clearToolStripButton_Click);
            // 
            // helpToolStripButton
            // 
            this.helpToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.helpToolStripButton.Image = global::PrineRexRestore.Properties.Resources.help2;
            this.helpToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpToolStripButton.Name = "helpToolStripButton";
            this.helpToolStripButton.Size = new System.Drawing.Size(52, 22);
            this.helpToolStripButton.Text = "Help";
            this.helpToolStripButton.Click += new System.EventHandler(this.helpToolStripButton_Click);
            // 
            // btnRestoreReports
            // 
            this.btnRestoreReports.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnRestoreReports.Image = global::PrineRexRestore.Properties.Resources.RestoreReports16;
            this.btnRestoreReports.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRestoreReports.Margin = new System.Windows.Forms.Padding(0, 1, 20, 2);
            this.btnRestoreReports.Name = "btnRestoreReports";
            this.btnRestoreReports.Size = new System.Drawing.Size(109, 22);
            this.btnRestoreReports.Text = "Restore Reports";
            this.btnRestoreReports.Click += new System.EventHandler(this.btnRestoreReports_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1058, 669);
            this.Controls.Add(this.headerMainPanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(800, 680);
            this.Name = "MainForm";
            this.Text = "PrineRex Restore";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.browseDirectoryPanel.ResumeLayout(false);
            this.browseDirectoryHeadingPanel.ResumeLayout(false);
            this.browseDirectoryHeadingPanel.PerformLayout();
            this.browseFileDetailPanel.ResumeLayout(false);
            this.browseFolderDetailBorderPanel.ResumeLayout(false);
            this.browseFolderDetailHeadingPanel.ResumeLayout(false);
            this.browseFolderDetailHeadingPanel.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.browserTabPage.ResumeLayout(false);
            this.browserTabPage.PerformLayout();
            this.searchTabPage.ResumeLayout(false);
            this.BrowserSplitContainer.Panel1.ResumeLayout(false);
            this.BrowserSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.BrowserSplitContainer)).EndInit();
            this.BrowserSplitContainer.ResumeLayout(false);
            this.pnl_SearchAllControlContainer.ResumeLayout(false);
            this.SearchAllResultsHeaderPanel.ResumeLayout(false);
            this.SearchAllResultsHeaderPanel.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.headerMainPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#region event handlers

        private void findCataloguesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MainFormController.Instance.ShowLoadCataloguesForm();
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab.Name == "searchTabPage")
            {
                this.searchAllFilterControl1.ShowControl();
                this.pnl_SearchAllControlContainer.Visible = true;
                this.BrowserSplitContainer.Visible = false;
                MainFormController.Instance.RestoreMode = RestoreModeType.Search;
                this.searchAllFilterControl1.Focus();
                
            }
            else
            {
                this.searchAllFilterControl1.HideControl();
                this.pnl_SearchAllControlContainer.Visible = false;
                this.BrowserSplitContainer.Visible = true;
                MainFormController.Instance.RestoreMode = RestoreModeType.Browse;
            }
        }

        private void restoreToButton_Click(object sender, EventArgs e)
        {
            MainFormController.Instance.Restore();
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            this.controller.ShowLoadCataloguesForm();
        }

        #region Controller event handlers
        private void controller_repositoryUpdated(object sender, EventArgs e)
        {
            cataloguesLoadedLabel.Text = controller.GetBackupLoadedString();
            var catsLoaded = controller.RUIDP.NumberOfCatalogs > 0;
            clearToolStripButton.Visible = catsLoaded;
        }

        #region SelectJobController event handlers

        private void SJController_SelectedBackupChanged(object sender, EventArgs e)
        {
            saveFileListButton.Visible = false;
            if (!selectController.BackupAvailable)
            {
                browseFolderHeadingLabel.Text = lsFoldersForNoBackupSelected;
                return;
            }
            browseFolderHeadingLabel.Text = string.Format(lsFoldersFor, selectController.SelectedJobName,
                                                                  selectController.SelectedDateTimeString);
            saveFileListButton.Visible = true;
        }

        #endregion

        #endregion

        private void MainForm_Shown(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                if (controller.HasExecutionKeys)
                {
                    controller.CataloguesLoadKnown(int.MaxValue);
                    if (!backupAutoSelected)
                    {
                        var catalms =
                            selectController.FindMetadata(controller.RUIDP.JobToSelect_KeyValuePair.Key);
                        foreach (CatalogueMetadata metadata in catalms)
                        {
                            selectJobControl1.SelectJob(metadata.JobName, metadata.JobRunTime);
                        }
                        backupAutoSelected = true;
                    }
                }
                else
                {
                    controller.CataloguesLoadKnown(int.MaxValue);
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            var restoreUISettings = RestoreUISettings.Instance;
            if (restoreUISettings.ShowSplashScreen && WelcomeScreenForm.WelcomeScreenAvailable)
            {
                var ws = new WelcomeScreenForm();
                ws.ShowDialog();
                if (ws.NeverShow)
                {
                    restoreUISettings.ShowSplashScreen = false;
                    restoreUISettings.SaveSettings();
                }
            }
        }

        #region SearchController event handlers
        private void searchController_SearchResultsUpdated(object sender, EventArgs e)
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new EventHandler(this.searchController_SearchResultsUpdated), new object[]{sender, e});
                return;
            }
            lbl_searchallheader.Text = string.Format(lsSearchResultsText, searchController.FilesFound.ToString());
        }
        #endregion

        private void controller_selectionsChanged(object sender, EventArgs e)
        {
            restoreToButton.Enabled = controller.IsRestoreAllowed;
        }
        #endregion event handlers

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            browseDirectoryTree.ErrorPopulatingDirectoryTree -= browseDirectoryTree_ErrorPopulatingDirectoryTree;
            controller.ClearCatalogues();
        }

        private void browseDirectoryTree_ErrorPopulatingDirectoryTree(Exception exception)
        {
            ErrorPopup.Show(lsLabel2Text, lsCannotLocatebackup + "\n\n" + exception.Message, false);

        }

        private void clearToolStripButton_Click(object sender, EventArgs e)
        {
            controller.ClearCatalogues();
        }

        private void helpToolStripButton_Click(object sender, EventArgs e)
        {
            var troubleShootingForm = new TroubleShootingForm { HelpUrl = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.restoreTab) };
            troubleShootingForm.Show();
        }

        private void MainForm_FormClosed(object sender, 
            FormClosedEventArgs e)
        {
            if(selectController!=null)
            {
                selectController.CleanUpTemporaryFiles();
            }
        }

        private void saveFileListButton_Click(object sender, EventArgs e)
        {
            var dialogFileName = string.Empty;
            string defaultFileName;

            if (string.IsNullOrEmpty(selectController.FileCatalogue.JobName))
            {
                defaultFileName = lsSaveFileListButtonText;
            }
            else
            {
                defaultFileName = selectController.FileCatalogue.JobName;
            }
            
            defaultFileName = PathHandler.SanitizePath( defaultFileName );

            const string defaultExt = "txt";
            const string filter = "Text files (*.txt)|*.txt";

            if (WindowsInfo.Instance.IsCoreOnly)
            {
                var dialog = new ComDlg32
                                 {
                                     FileName = defaultFileName,
                                     Title = lsSaveFileDialogText,
                                     DefaultExt = defaultExt,
                                     Filter = filter
                                 };

                if (dialog.ShowSaveFileDialog() == DialogResult.OK)
                {
                    dialogFileName = dialog.FileName;
                }
                else
                {
                    return;
                }
            }
            else
            {
                using (var dialog = new SaveFileDialog
                                        {
                                            FileName = defaultFileName,
                                            Title = lsSaveFileDialogText,
                                            DefaultExt = defaultExt,
                                            Filter = filter
                                        })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        dialogFileName = dialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            bool success = true;
            Exception error = null;

            try
            {
                using (var squ = new ProgressPopup())
                {
                    squ.ProgressState.CancelEnabled = false;
                    squ.ProgressState.ProgressEnabled = false;
                    squ.Title = lsGenerateFileListProgressBarText;
                    squ.DisplayAndRun(
                        (args, progressState) =>
                        selectController.SaveBackedUpFilesList(Path.FromString(dialogFileName)), "",
                        Owner);

                    if (squ.Error != null)
                    {
                        error = squ.Error;
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                success = false;
            }

            if (success)
            {
                using (var popup = new SuccessPopup(string.Format(lsFileListGenerationSuccessText, dialogFileName)))
                {
                    popup.ShowDialog();
                }
                return;
            }

            using (var err = new ErrorPopup(error.Message))
            {
                err.ShowDialog();
            }
        }

        private void btnRestoreReports_Click(object sender, EventArgs e)
        {
            string binPath = BasicPreferences.GetInstance().InstallationPath;
            string path = System.IO.Path.Combine(binPath, "RestoreReportViewer.exe");
            Process.Start(path, string.Empty);
        }

        #region LocalizedSettings

        //If the verification fails, please fix by invoking WelmeVio.Globalization.Verifier.GenerateTargetedLocalizedSettingAttribute(Type) method, replacing old strings with newly generated one.

        //Translators - do not edit the locations/syntax of the string.Format placeholders {0} etc.

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("btnRestoreReports", "Text")]
        static string lsBtnRestoreReportsText = "Restore Reports";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("saveFileListButton", "Text")]
        static string lsSaveFileListButtonText = "List backed up files";

        //Translators - do not localize this comment, it will not be displayed.
        [IgnoreTargetedLocalizedSetting("toolStrip1", "Text")]
        static string lsToolStrip1Text = "toolStrip1";

        //Translators - do not localize this comment, it will not be displayed.
        [IgnoreTargetedLocalizedSetting("menuStrip1", "Text")]
        static string lsMenuStrip1Text = "menuStrip1";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("Text")]
        static string lsText = "PrineRex Restore";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("helpToolStripButton", "Text")]
        static string lsHelpToolStripButtonText = "Help";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("clearToolStripButton", "Text")]
        static string lsClearToolStripButtonText = "Clear";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("toolStripButton2", "Text")]
        static string lsToolStripButton2Text = "Load backups";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("settingsMenuItem", "TextLabel")]
        static string lsSettingsMenuItemTextLabel = "SQL";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("borderedMenuItem1", "TextLabel")]
        static string lsBorderedMenuItem1TextLabel = "WinImage";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("borderedMenuItem2", "TextLabel")]
        static string lsBorderedMenuItem2TextLabel = "NTBackup";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("restoreToButton", "Text")]
        static string lsRestoreToButtonText = "&Restore to...";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("label1", "Text")]
        static string lsLabel1Text = "PrineRex Restore Console";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("label2", "Text")]
        static string lsLabel2Text = "PrineRex Restore Console";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("cataloguesLoadedLabel", "Text")]
        static string lsCataloguesLoadedLabelText = "cataloguesLoadedLabel";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("lbl_searchallheader", "Text")]
        static string lsLbl_searchallheaderText = "Search Results";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("searchTabPage", "Text")]
        static string lsSearchTabPageText = "File search";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("browserTabPage", "Text")]
        static string lsBrowserTabPageText = "Browse";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("browseFolderDetailHeadingLabel", "Text")]
        static string lsBrowseFolderDetailHeadingLabelText = "Folder details";

        //Translators - do not localize this comment, it will not be displayed.
        [IgnoreTargetedLocalizedSetting("browseFolderHeadingLabel", "Text")]
        static string lsBrowseFolderHeadingLabelText = "Folders for";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("findCataloguesToolStripMenuItem", "Text")]
        static string lsFindCataloguesToolStripMenuItemText = "Find catalogues...";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("fileToolStripMenuItem", "Text")]
        static string lsFileToolStripMenuItemText = "File";

        //Translators - do not localize this comment, it will not be displayed.
        [TargetedLocalizedSetting("searchForVersionsButton", "Text")]
        static string lsSearchForVersionsButtonText = "Search for other versions";



        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        static string lsFoldersForNoBackupSelected =  "Contents of - No backup selected";

        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsFoldersFor = "Contents of {0} - {1}";

        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsSearchResultsText = "Search results - {0} files found";

        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsFileListGenerationSuccessText = "A list of backed up files has been successfully saved in {0}";

        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        static string lsSaveFileDialogText = "Save the list of backed up files in";

        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        static string lsGenerateFileListProgressBarText = "Saving backed up file list";

        //Translators - do not localize this comment, it will not be displayed.
        [LocalizedSetting]
        static string lsCannotLocatebackup = "Unable to locate the backup. Please check that the backup medium is attached and the VHD or ZIP file is available.";
        #endregion LocalizedSettings
    }
}
