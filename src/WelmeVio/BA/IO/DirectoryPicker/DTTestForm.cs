/*
 * Shows a directory picker over the machine's logical drives in a test window, with an
 * estimate-size button, a label and a save button. Both constructors build a
 * DirectoryPickerController from a RootFilesystemTraverser, give it to the picker, then call
 * InitializeComponent and localize the form, and last keep the picker's inner tree view. The first
 * constructor also sets the global network selections, while the second preloads the file
 * selections it is given. Saving reads the file selections back through that tree view's
 * controller and prints them to the console.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.IO.DirectoryPicker {
    [IgnoreLocalizedSettings]
    public class DTTestForm : Form {

        /// <summary>
        /// Builds a controller over the logical drives, including global network selections. It is
        /// assigned before InitializeComponent, so the picker already has its controller when it is
        /// laid out.
        /// </summary>
        public DTTestForm() {
            this.dirPicker = new WelmeVio.BA.IO.DirectoryPicker.DirectoryPicker();

            // The cast throws InvalidCastException if the global selections instance does not
            // implement IDriveInfoProvider. The same traverser is then also set as the
            // controller's DriveInfoProvider.
            RootFilesystemTraverser traverser = RootFilesystemTraverser.ForLogicalDrives((WelmeVio.IO.IDriveInfoProvider)GlobalSelections.GlobalSelections.Instance);
            var pickerController = new DirectoryPickerController( traverser, VssApplicationSupport.MetadataCollection, false) {
                                                                                                                                GlobalNetworkSelections = GlobalSelections.GlobalSelections.Instance,
                                                                                                                                DriveInfoProvider = traverser
                                                                                                                                };


            this.dirPicker.Controller = pickerController;
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof (DTTestForm));
            // Keeps the picker's inner tree so that Save reads selections through the tree's
            // controller. That is the same controller given to the picker.
            cTreeView = this.dirPicker.directoryTreeView;
        }

        /// <summary>
        /// Loads the given file selections into the controller before the picker receives it. No
        /// global network selections are set in this overload.
        /// </summary>
        public DTTestForm(FileSelections fileSelections) {
            RootFilesystemTraverser traverser = RootFilesystemTraverser.ForLogicalDrives((WelmeVio.IO.IDriveInfoProvider)GlobalSelections.GlobalSelections.Instance);
            var pickerController = new DirectoryPickerController(traverser, VssApplicationSupport.MetadataCollection, false) {
                                                                                                                                     DriveInfoProvider = traverser
                                                                                                                                 };
            // Set before the controller reaches the picker, so the views first see these
            // selections.
            pickerController.Selections.FileSelections = fileSelections;


            // The object initializer sets Controller straight after construction, so the order
            // matches the first constructor: the controller is in place before layout.
            this.dirPicker = new WelmeVio.BA.IO.DirectoryPicker.DirectoryPicker() {Controller = pickerController};
            InitializeComponent();

            // Called after InitializeComponent, so the controls it is given already exist.
            LocalizedSettings.LocalizeControl(this, typeof (DTTestForm));
            cTreeView = this.dirPicker.directoryTreeView;
        }

        /// <summary>
        /// Each default matches the text that InitializeComponent sets on the same control, for
        /// example saveButton with "Save".
        /// </summary>
        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "DTTestForm";

        [TargetedLocalizedSetting("sizeButton", "Text")]
        protected static string lsSizeButtonText = "Estimate Size";

        [TargetedLocalizedSetting("sizeLabel", "Text")]
        protected static string lsSizeLabelText = "label1";

        [TargetedLocalizedSetting("saveButton", "Text")]
        protected static string lsSaveButtonText = "Save";



        /// <summary>
        /// components is created in InitializeComponent, so it is still null if a constructor
        /// throws before that call. The null-conditional call covers that case.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.sizeButton = new CortexButton();
            this.sizeLabel = new Label();
            this.saveButton = new CortexButton();
            this.SuspendLayout();
            // 
            // sizeButton
            // 
            this.sizeButton.Location = new System.Drawing.Point(42, 662);
            this.sizeButton.Name = "sizeButton";
            this.sizeButton.Size = new System.Drawing.Size(88, 23);
            this.sizeButton.TabIndex = 1;
            this.sizeButton.Text = "Estimate Size";
            this.sizeButton.UseVisualStyleBackColor = true;
            this.sizeButton.Click += new System.EventHandler(this.sizeButton_Click);
            // 
            // sizeLabel
            // 
            this.sizeLabel.AutoSize = true;
            this.sizeLabel.Location = new System.Drawing.Point(136, 667);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(35, 13);
            this.sizeLabel.TabIndex = 2;
            this.sizeLabel.Text = "label1";
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(531, 661);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 3;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // dirPicker
            // 
            this.dirPicker.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.dirPicker.Location = new System.Drawing.Point(12, 12);
            this.dirPicker.Name = "dirPicker";
            this.dirPicker.Size = new System.Drawing.Size(718, 626);
            this.dirPicker.TabIndex = 4;
            // 
            // DTTestForm
            // 
            this.ClientSize = new System.Drawing.Size(748, 713);
            this.Controls.Add(this.dirPicker);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.sizeButton);
            this.Name = "DTTestForm";
            this.Text = "DTTestForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        #endregion
        /// <summary>
        /// Points to the same tree view object the picker holds. The form does not create it.
        /// </summary>
        private CustomTreeView cTreeView;
        private CortexButton sizeButton;
        private Label sizeLabel;
        private DirectoryPicker dirPicker;
        private CortexButton saveButton;
        private System.ComponentModel.IContainer components;


        void SizeLabelUpdate(object sender, SizeUpdateEventArgs args) {
        }

        private void sizeButton_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Writes the current file selections to the console as the string from ToNTBackupString.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e) {
            var fileSelections = new WelmeVio.BA.BackupSelections.FileSelections();
            fileSelections = this.cTreeView.Controller.Selections.FileSelections;
            // Throws NullReferenceException if the controller's FileSelections is null.
            string resp = fileSelections.ToNTBackupString();

            Console.WriteLine(resp);
        }
    }
}
