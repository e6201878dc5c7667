namespace WelmeVio.BA.BackupDestinations.Controls
{
    partial class DestinationTesterBaseControl
    {
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Timer timerTest;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerTest = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerTest
            // 
            this.timerTest.Interval = 1000;
            this.timerTest.Tick += new System.EventHandler(this.timerTest_Tick);
            // 
            // DestinationTesterBaseControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DestinationTesterBaseControl";
            this.Size = new System.Drawing.Size(161, 30);
            this.ResumeLayout(false);
        }
    }
}
