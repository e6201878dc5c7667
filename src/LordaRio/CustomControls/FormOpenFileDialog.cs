using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CustomControls.Controls;
using CustomControls.OS;
using LordaRio.UI;
using System.Drawing;
using CustomControls;

namespace CustomControls
{
    /// <summary>
    /// FormOpenFileDialog dérivé de OpenFileDialogEx.<br/>
    /// Cette classe ajoute une case à cocher au contrôle d'affichage des fichiers.
    /// </summary>
    public class FormOpenFileDialog : OpenFileDialogEx
    {
        #region Members
        /// <summary>
        /// Stays zero until the FileComboBoxHandle event stores a handle. OnPaint moves the
        /// checkbox only when this handle's class name matches, so until then the checkbox keeps
        /// its designed place.
        /// </summary>
        IntPtr _fileComboBoxHandle;
        /// <summary>
        /// Backing delegate for CheckStateChanged. It is null while nobody is subscribed.
        /// </summary>
        private CheckedChanged _checkStateChanged;
        #endregion

        #region Events
        private System.ComponentModel.IContainer components;
        #endregion
        #region Checkbox

        // CHECK BOX STUFF

        /// <summary>
        /// The checkbox that will be placed and maintained on the dialog box.
        /// </summary>
        private CheckBox cbAutoStart;

        /// <summary>
        /// Wrapper around the call to external API GetWindowsRect. This function will get the size of the specified windows.
        /// </summary>
        /// <param name="hwnd">Handle to the windows</param>
        /// <param name="rectangle">Rectangle that will receive the measures</param>
        /// <returns>True if success</returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool GetWindowRect(IntPtr hwnd, ref Rect rectangle);

        [DllImport("user32.dll")]
        static extern bool ScreenToClient(IntPtr hWnd, ref UGFolderBrowser.POINT lpPoint);
        /// <summary>
        /// This constructor builds the dialog and, if requested, places the
        /// auto start checkbox on it.
        /// </summary>
        /// <param name="mainFormHandle">The main form handle (used to open the project editor when the user want to select another project)</param>
        /// <param name="showAutoStartCheckBox">True : the autostart checkbox is enable, false : the auto start is disable</param>
        public FormOpenFileDialog(IntPtr mainFormHandle, bool showAutoStartCheckBox)
        {
            MainFormHandle = mainFormHandle;
            InitializeComponent();
            if (showAutoStartCheckBox)
            {
                // The control is made exactly as tall as the checkbox, so the added area holds one
                // row (17 px at the designed size, though AutoSize may change it).
                Controls.Add(cbAutoStart);
                // Set the position for the auto show check box on the dialog box
                Height = cbAutoStart.Height;
                // The handle is tracked only when the checkbox is shown. Without the checkbox
                // there is nothing to align.
                FileComboBoxHandle += _SetSelectFileComboBoxHandle;
            }

        }

        /// <summary>
        /// Called when a Paint event must be produced. <br/>
        /// Update the position of the checkbox so it's aligned on the file name control (horizontal).
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Check that the handle is correct and refer to the right control
            StringBuilder className = new StringBuilder(256);
            Win32.GetClassName(_fileComboBoxHandle, className, className.Capacity);
            // This check guards against a handle that is still zero or points to another window.
            // In those cases the checkbox is left where it is.
            if (className.ToString().ToLower() == "comboboxex32")
            {
                Rect controlRect = new Rect();

                // Get windows information about the control used to show the file/directory names
                GetWindowRect(_fileComboBoxHandle, ref controlRect);

                // Convert the screen position to a client position (client = dialog file window)
                UGFolderBrowser.POINT point = new UGFolderBrowser.POINT();
                // Only the top-left corner of the file name box is needed.
                point.X = controlRect.left;
                point.Y = controlRect.top;
                // Converts the point in place into this control's client coordinates. Only X is
                // used later, and Y stays at 0 so the checkbox remains on the top row.
                ScreenToClient(Handle, ref point);

                // Set the checkbox position
                cbAutoStart.Location = new Point(point.X, 0);
            }
            // The base paint runs after the checkbox has been repositioned.
            base.OnPaint(e);
        }

        private void _SetSelectFileComboBoxHandle(object sender, myEventArgs args)
        {
            // This handle is the one OnPaint checks and measures.
            _fileComboBoxHandle = args.CheckBoxHandle;
        }

        #endregion Checkbox

        #region Interface implementations

        #region Properties

        /// <summary>
        /// Add and remove are lock-free, so subscribers can change from any thread without losing
        /// each other's handlers.
        /// </summary>
        public event CheckedChanged CheckStateChanged
        {
            add
            {
                // Delegates are immutable, so each attempt builds a new combined list from a
                // snapshot. The CompareExchange stores it only if the field still holds that
                // snapshot, and otherwise the loop retries with the value another thread wrote.
                var current = _checkStateChanged;
                CheckedChanged snapshot;
                do
                {
                    snapshot = current;
                    var updated = (CheckedChanged)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange(ref _checkStateChanged, updated, snapshot);
                }
                while (current != snapshot);
            }
            remove
            {
                // Same retry loop for removal. Removing a handler that is not subscribed leaves
                // the list unchanged, and removing the last one sets the field to null.
                var current = _checkStateChanged;
                CheckedChanged snapshot;
                do
                {
                    snapshot = current;
                    var updated = (CheckedChanged)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange(ref _checkStateChanged, updated, snapshot);
                }
                while (current != snapshot);
            }
        }
        #endregion Properties

        /// <summary>
        /// Called when the state of the checkbox has change. The event is redirected to the user.
        /// </summary>
        /// <param name="sender">The sender (checkbox)</param>
        /// <param name="e">Event args (not used)</param>
        private void cbAutoStart_CheckedChanged(object sender, EventArgs e)
        {
            // Call the user event to indicate that the check state was modified
            if (_checkStateChanged != null)
            {
                // Subscribers receive only the new checked state, not the sender or EventArgs.
                _checkStateChanged(cbAutoStart.Checked);
            }
        }

        #region Methods

        /// <summary>
        /// Reset the check state of the checkbox (not checked)
        /// </summary>
        public void ResetCheckState()
        {
            // CheckedChanged is raised only when the state actually changes, so subscribers are
            // notified with false only if the box was checked.
            cbAutoStart.Checked = false;
        }
        #endregion Methods

        #endregion Interface implementations

        #region Delegates

        /// <summary>
        /// Called when the check state of the checkbox has changed
        /// </summary>
        /// <param name="isChecked">Check state of the checkbox</param>
        public delegate void CheckedChanged(Boolean isChecked);
        #endregion Delegates

        #region Private Methods

        /// <summary>
        /// Wrapper around dispose (alias of dispose)
        /// </summary>
        /// <param name="disposing">True :call to the managed and unmanaged resources to release, 
        /// false : disposes only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose, not from the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the form and initialize the members.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbAutoStart = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbAutoStart
            // 
            this.cbAutoStart.AutoSize = true;
            this.cbAutoStart.Location = new System.Drawing.Point(190, 0);
            this.cbAutoStart.Name = "cbAutoStart";
            this.cbAutoStart.Size = new System.Drawing.Size(202, 17);
            this.cbAutoStart.TabIndex = 0;
            this.cbAutoStart.Text = "Start recovery of the file &automatically";
            this.cbAutoStart.UseVisualStyleBackColor = true;
            this.cbAutoStart.CheckedChanged += new System.EventHandler(this.cbAutoStart_CheckedChanged);
            // 
            // FormOpenFileDialog
            // 
            this.Name = "FormOpenFileDialog";
            this.Size = new System.Drawing.Size(509, 25);
            this.StartLocation = AddonWindowLocation.Bottom;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Private Methods
    }
}
