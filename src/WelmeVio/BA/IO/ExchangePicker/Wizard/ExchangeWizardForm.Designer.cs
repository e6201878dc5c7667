namespace WelmeVio.BA.IO.ExchangePicker.Wizard
{
    partial class ExchangeWizardForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeWizardForm));
            this.exchangeWizardControl1 = new WelmeVio.BA.IO.ExchangePicker.Wizard.ExchangeWizardControl();
            this.SuspendLayout();
            // 
            // exchangeWizardControl1
            // 
            this.exchangeWizardControl1.AllowMouseBack = false;
            this.exchangeWizardControl1.BackColor = System.Drawing.SystemColors.Control;
            this.exchangeWizardControl1.DescriptionVisible = false;
            this.exchangeWizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.exchangeWizardControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exchangeWizardControl1.HeaderImage = ((System.Drawing.Image)(resources.GetObject("exchangeWizardControl1.HeaderImage")));
            this.exchangeWizardControl1.HeaderImageLocation = System.Windows.Forms.DockStyle.Left;
            this.exchangeWizardControl1.HeaderPanelHeight = 25;
            this.exchangeWizardControl1.HeaderVisible = true;
            this.exchangeWizardControl1.Location = new System.Drawing.Point(0, 0);
            this.exchangeWizardControl1.Name = "exchangeWizardControl1";
            this.exchangeWizardControl1.SideBarVisible = false;
            this.exchangeWizardControl1.Size = new System.Drawing.Size(494, 318);
            this.exchangeWizardControl1.StepNumberVisible = true;
            this.exchangeWizardControl1.TabIndex = 0;
            // 
            // ExchangeWizardForm
            // 
            this.ClientSize = new System.Drawing.Size(494, 318);
            this.ControlBox = false;
            this.Controls.Add(this.exchangeWizardControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximumSize = new System.Drawing.Size(500, 350);
            this.MinimumSize = new System.Drawing.Size(500, 350);
            this.Name = "ExchangeWizardForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add Exchange server wizard";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExchangeWizardForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        private ExchangeWizardControl exchangeWizardControl1;

    }
}
