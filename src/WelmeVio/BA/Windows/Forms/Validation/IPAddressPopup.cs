/*
 * Dialog that shows an IP address and lets the user edit a suggested NETBIOS name to replace it.
 * The suggestion label is rebuilt from a format string holding the address. Result returns
 * whatever is in the name box, whichever button closed the dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.Data.Legacy;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Globalization;
using WelmeVio.Software;
using WelmeVio.BA.Help;

namespace WelmeVio.BA.Windows.Forms.Validation
{
    /// <summary>
    /// Prompts to replace an IP address in a network path with a NETBIOS name.
    /// </summary>
    public class IPAddressPopup : BannerForm
    {
        [TargetedLocalizedSetting("informationLabel", "Text")]
        protected static string lsInformationLabelText = "NTBackup cannot recognise IP addresses and will not back up from them.";

        [TargetedLocalizedSetting("suggestionLabel", "Text")]
        protected static string lsSuggestionLabelText = "Replace IP address <ipaddress> with NETBIOS name:";

        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Replace IP address with NETBIOS name?";

        [TargetedLocalizedSetting("Text")]
        protected static string lsText = "PrineRex - Network paths";

        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle = "IP address in network path";

        /// <summary>
        /// The format has one placeholder, {0}, filled with the IP address.
        /// </summary>
        [LocalizedSettingVerification(1)]
        [LocalizedSetting()]
        protected static string lsSuggestionLabel = "Replace IP address {0} with NETBIOS name:";



        private Label informationLabel;
        private Label suggestionLabel;
        private TextBox NETBIOSNameTextBox;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public IPAddressPopup(string IPAddress, string NETBIOSname)
        {
            InitializeComponent();

            // Localize:
            LocalizedSettings.LocalizeControl(this, typeof(IPAddressPopup));
            LocalizedSettings.LocalizeControl(this, typeof(IPAddressPopup));

            // Set after localization so the formatted address is not overwritten.
            suggestionLabel.Text = String.Format(lsSuggestionLabel, IPAddress);
            NETBIOSNameTextBox.Text = NETBIOSname;
        }

        public string Result
        {
            // Callers should check the dialog result, since this returns the edited text even
            // after Cancel.
            get { return NETBIOSNameTextBox.Text; }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.informationLabel = new System.Windows.Forms.Label();
            this.suggestionLabel = new System.Windows.Forms.Label();
            this.NETBIOSNameTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // informationLabel
            // 
            this.informationLabel.AutoSize = true;
            this.informationLabel.Location = new System.Drawing.Point(25, 70);
            this.informationLabel.Name = "informationLabel";
            this.informationLabel.Size = new System.Drawing.Size(357, 13);
            this.informationLabel.TabIndex = 2006;
            this.informationLabel.Text = "NTBackup cannot recognise IP addresses and will not back up from them.";
            // 
            // suggestionLabel
            // 
            this.suggestionLabel.AutoSize = true;
            this.suggestionLabel.Location = new System.Drawing.Point(25, 100);
            this.suggestionLabel.Name = "suggestionLabel";
            this.suggestionLabel.Size = new System.Drawing.Size(266, 13);
            this.suggestionLabel.TabIndex = 2007;
            this.suggestionLabel.Text = "Replace IP address <ipaddress> with NETBIOS name:";
            // 
            // NETBIOSNameTextBox
            // 
            this.NETBIOSNameTextBox.Location = new System.Drawing.Point(295, 96);
            this.NETBIOSNameTextBox.Name = "NETBIOSNameTextBox";
            this.NETBIOSNameTextBox.Size = new System.Drawing.Size(145, 21);
            this.NETBIOSNameTextBox.TabIndex = 2008;
            // 
            // IPAddressPopup
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancel | WelmeVio.Windows.Forms.Components.BannerFormType.Help;
            this.ClientSize = new System.Drawing.Size(454, 171);
            this.Controls.Add(this.NETBIOSNameTextBox);
            this.Controls.Add(this.informationLabel);
            this.Controls.Add(this.suggestionLabel);
            this.Description = "Replace IP address with NETBIOS name?";
            this.MaximumSize = new System.Drawing.Size(460, 203);
            this.MinimumSize = new System.Drawing.Size(460, 203);
            this.Name = "IPAddressPopup";
            this.Text = "PrineRex - Network paths";
            this.Title = "IP address in network path";
            this.Controls.SetChildIndex(this.suggestionLabel, 0);
            this.Controls.SetChildIndex(this.informationLabel, 0);
            this.Controls.SetChildIndex(this.NETBIOSNameTextBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }
}
