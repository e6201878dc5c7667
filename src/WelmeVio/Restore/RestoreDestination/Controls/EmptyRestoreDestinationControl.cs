/*
 * A zero-size placeholder user control that satisfies the restore destination control contract
 * without showing any inputs. Its only layout work is done in InitializeComponent, and Dispose
 * releases the designer container when one exists.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace WelmeVio.Restore.RestoreDestination.Controls
{
    public class EmptyRestoreDestinationControl : UserControl, IRestoreDestinationControl
    {
        private System.ComponentModel.IContainer components;

        public EmptyRestoreDestinationControl()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The container is released only on an explicit dispose (disposing is true), and the base
        /// class is always disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the control's name and a 0 by 0 size between suspend and resume, so no layout pass
        /// runs while the properties change.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // EmptyRestoreDestinationControl
            // 
            this.Name = "EmptyRestoreDestinationControl";
            this.Size = new System.Drawing.Size(0, 0);
            this.ResumeLayout(false);

        }

        #region IRestoreDestinationControl Members

        public IRestoreDestination GetRestoreDestination()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public event EventHandler<RestoreDestinationChangedEventArgs> DestinationChanged;

        #endregion
    }
}
