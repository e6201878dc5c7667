using System;
using System.Collections;
using System.Drawing.Printing;


namespace WelmeVio.Drawing.Printing
{
	public class SelectPrintersControl : System.Windows.Forms.UserControl
	{
        System.Windows.Forms.CheckedListBox lstPrinters;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private PrintingLibrary printingLibrary;
		#region Constructor/Destructor

		public SelectPrintersControl ()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #endregion
        #region Public Methods

        public void Initialise(PrintingLibrary printingLibrary)
		{
			this.printingLibrary = printingLibrary;

			// Work on a copy so the removals below leave the library's own selection list
			// unchanged.
			ArrayList selectedPrinters = (ArrayList) printingLibrary.SelectedPrinters.Clone();

			lstPrinters.Items.Clear();

			// Installed printers are listed first, each ticked only if it is still in the
			// remaining selection.
			foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters) {
				int ix = lstPrinters.Items.Add (printer);
                if (selectedPrinters.Contains(printer)) {
                    lstPrinters.SetItemChecked(ix, true);
                    //Remove it immediately, because some printers may be equal. So this may mess up
                    //the contains test if this selected printer is not in the list.
                    selectedPrinters.Remove(printer);
                }
                else {
                    lstPrinters.SetItemChecked(ix, false);
                }
			}
            //Printers in selected printers that were not in the installed printers.
            foreach (string printer in selectedPrinters) {
                // Anything left in the copy was chosen earlier but is no longer installed; it is
                // appended ticked so the choice is kept.
                int ix = lstPrinters.Items.Add(printer);
                lstPrinters.SetItemChecked(ix, true);
            }
        }

        public void SaveSettings()
        {
            // Copies the ticked printers into the library's selection, then persists the library's
            // current state as the default.
            printingLibrary.SelectedPrinters.Clear();
            foreach (string printer in lstPrinters.CheckedItems) {
                printingLibrary.SelectedPrinters.Add(printer);
            }
            printingLibrary.SaveToDefaults();
        }
        #endregion

        #region Dispose

        protected override void Dispose (bool disposing)
        {
            if (disposing && components != null)
                components.Dispose ();

            base.Dispose (disposing);
        }
        #endregion


        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lstPrinters = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // lstPrinters
            // 
            this.lstPrinters.CheckOnClick = true;
            this.lstPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPrinters.FormattingEnabled = true;
            this.lstPrinters.Location = new System.Drawing.Point(0, 0);
            this.lstPrinters.Name = "lstPrinters";
            this.lstPrinters.Size = new System.Drawing.Size(382, 214);
            this.lstPrinters.TabIndex = 0;
            // 
            // SelectPrintersControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lstPrinters);
            this.Name = "SelectPrintersControl";
            this.Size = new System.Drawing.Size(382, 214);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
