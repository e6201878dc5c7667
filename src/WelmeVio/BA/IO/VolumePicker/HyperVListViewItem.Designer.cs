using System.ComponentModel;

namespace WelmeVio.BA.IO.VolumePicker
{
    /// <summary>
    /// Represents a HyperV item in a list view control.
    /// </summary>
    public partial class HyperVListViewItem
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
