/*
 * Presents a support dialog that wraps a SendInfoControl and sends its contents when the Send (OK)
 * button is pressed. The constructor localizes the form and leaves Send disabled. PrefillFields
 * passes the console-locked condition to the control and decides whether Send is enabled, and the
 * control's checkbox event re-evaluates that. Clicking Send validates and sends without closing
 * the form, while Cancel closes and disposes it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.PrineRex.ConsoleLock;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.PrineRex.Diagnostics.UI
{
    public class SendDiagnosticsForm : BannerForm
    {
        [TargetedLocalizedSetting(nameof(OKButtonText))]
        private static string lsOKButtonText = "&Send";
        [LocalizedSetting]
        private static string lsText = "Support";

        public SendDiagnosticsForm()
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(SendDiagnosticsForm));
            LocalizedSettings.Load(typeof(SendDiagnosticsForm));

            Text               = Software.Software.Instance.GetWindowTitle(lsText);
            // Stays disabled until PrefillFields or a checkbox change enables it.
            OKButtonEnabled    = false;
            
            sendInfoControl1.IncludeDiagnosticsCheckboxChanged += includeDiagnosticsCheckbox_Changed;
                 
        }

        public void PrefillFields(ConsoleLockedCondition lockedCondition)
        {
            sendInfoControl1.PrefillFields(lockedCondition);
            // With the scheduler down, Send stays disabled unless diagnostics are included; for
            // any other condition it is enabled.
            OKButtonEnabled = lockedCondition != ConsoleLockedCondition.SchedulerDown;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
        private SendInfoControl sendInfoControl1;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.sendInfoControl1 = new WelmeVio.PrineRex.Diagnostics.UI.SendInfoControl();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Location = new System.Drawing.Point(0, 33);
            this.pnlContent.Size = new System.Drawing.Size(439, 394);
            // 
            // sendInfoControl1
            // 
            this.sendInfoControl1.BackColor = System.Drawing.Color.White;
            this.sendInfoControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sendInfoControl1.Location = new System.Drawing.Point(0, 33);
            this.sendInfoControl1.Name = "sendInfoControl1";
            this.sendInfoControl1.Size = new System.Drawing.Size(439, 394);
            this.sendInfoControl1.TabIndex = 2007;
            // 
            // SendDiagnosticsForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok_Cancel;
            this.ClientSize = new System.Drawing.Size(439, 463);
            this.Controls.Add(this.sendInfoControl1);
            this.Name = "SendDiagnosticsForm";
            this.OKButtonText = "&Send";
            this.TitlePanelVisible = false;
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.SendDiagnosticsForm_OnButtonClicked);
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.sendInfoControl1, 0);
            this.ResumeLayout(false);

        }

        private void SendDiagnosticsForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            if (e.buttonClicked == BannerFormType.Ok)
            {
                // Keeps the form open after Send, whether validation fails or the send goes ahead.
                e.OkToClose = false;

                if (!sendInfoControl1.ValidateMe())
                    return; //don't send if any of the fields are invalid

                sendInfoControl1.Send();
            }

            if (e.buttonClicked == BannerFormType.Cancel)
            {
                Close();
                Dispose();
            }
        }

        #endregion

        private void includeDiagnosticsCheckbox_Changed(object sender, bool includeDiagnostics)
        {
            // Example: SchedulerDown with the box unticked gives false || false, so Send is
            // disabled; ticking the box enables it.
            OKButtonEnabled = includeDiagnostics || sendInfoControl1.ConsoleLockedCondition != ConsoleLockedCondition.SchedulerDown;
        }
    }
}
