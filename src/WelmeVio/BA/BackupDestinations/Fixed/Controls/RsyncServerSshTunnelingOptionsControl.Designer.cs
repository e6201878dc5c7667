using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    [WelmeVio.Settings.SettingContext("Rsync options, used in the wizard when setting up an Rsync destination", "FPT_set.jpg")]
    public sealed class RsyncServerSshTunnelingOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        public ExpandableSettingControl ToExpandableControl(string helpLink) { return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.Low, helpLink); }

        public RsyncServerSshTunnelingOptionsControl() : this(null) { }

        [TargetedLocalizedSetting("domainLabel", "Text")]
        private static string lsDomainLabelText = ".tunnelhost.example";
        [TargetedLocalizedSetting("registerResultLabel", "Text")]
        private static string lsRegisterResultLabelText = "<Result>";
        [TargetedLocalizedSetting("registerErrorLinkLabel", "Text")]
        private static string lsRegisterErrorLinkLabelText = "more";
        [TargetedLocalizedSetting("registerButton", "Text")]
        private static string lsRegisterButtonText = "Register with SSH server...";
        [IgnoreTargetedLocalizedSetting("registerSuccessLabel", "Text")]
        private static string lsRegisterSuccessLabelText = "<register result>";
        [TargetedLocalizedSetting("sshUsernameTextBox", "Validator", "FieldDescription")]
        private static string lsTxtUsernameValidatorFieldDescription = "Username";
        [TargetedLocalizedSetting("localPortComboBox", "Validator", "FieldDescription")]
        private static string lsCboLocalPortValidatorFieldDescription = "Port";
        [TargetedLocalizedSetting("sshPortComboBox", "Validator", "FieldDescription")]
        private static string lsCboSshPortValidatorFieldDescription = "Port";
        [TargetedLocalizedSetting("serverTextBox", "Validator", "FieldDescription")]
        private static string lsTxtServerValidatorFieldDescription = "SSH Server";
        [TargetedLocalizedSetting("serverLabel", "Text")]
        private static string lsLblServerText = "SSH Server:";
        [TargetedLocalizedSetting("localPortLabel", "Text")]
        private static string lsLblLocalPortText = "Local Port:";
        [TargetedLocalizedSetting("sshPortLabel", "Text")]
        private static string lsLblSshPortText = "SSH Port:";
        [TargetedLocalizedSetting("sshUsernameLabel", "Text")]
        private static string lsLblUsernameText = "SSH Username:";
        [LocalizedSetting]
        private static string lsOptionsTitle = "SSH Tunneling Options";

        [LocalizedSetting]
        private static string lsRegisterSuccess = "Registration successful";
        [LocalizedSetting]
        private static string lsRegisterFailure = "Registration failed";
        [LocalizedSetting]
        private static string lsRegisterPasswordFailed = "Incorrect password";
        [LocalizedSetting]
        private static string lsPasswordDaemonOnly = "Rsync daemon only";
        [LocalizedSetting]
        private static string lsRegisterErrorTitle = "PrineRex - Rsync registration";
        [LocalizedSetting]
        private static string lsSshServerPool = "SSH Server Pool:";

        [LocalizedSetting]
        private static string vsDaemonModuleName = "When using Rsync in daemon mode, the path must start with a module name.";
        private RsyncServer setting;
        private FlowLayoutPanel registerFlowLayoutPanel;
        private Label registerResultLabel;
        private LinkLabel registerErrorLinkLabel;
        private ComboBoxWithValidator localPortComboBox;
        private Label localPortLabel;
        private Label domainLabel;
        private WelmeVio.Windows.Forms.Components.CortexButton registerButton;
        private Label serverLabel;
        private TextBoxWithValidator serverTextBox;
        private TextBoxWithValidator sshUsernameTextBox;
        private Label sshPortLabel;
        private ComboBoxWithValidator sshPortComboBox;
        private Label sshUsernameLabel;
        private PictureBox registerSuccessPictureBox;
        private TextBox registerSuccessLabel;
        private bool hasBeenRegisteredWithServer;
        private System.ComponentModel.IContainer components;

        public RsyncServerSshTunnelingOptionsControl(RsyncServer setting)
        {
            this.setting = setting;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(RsyncServerSshTunnelingOptionsControl));
            // The parameterless constructor passes null; the labels then keep their designer state.
            if (this.setting == null)
                return;

            if (string.IsNullOrEmpty(this.setting.MandatoryTunnelDomainName))
            {
                this.domainLabel.Visible = false;
            }
            else
            {
                this.domainLabel.Text = this.setting.MandatoryTunnelDomainName;
                this.domainLabel.Visible = true;
            }

            if (this.setting.TunnelServerIsPool)
            {
                this.serverLabel.Text = lsSshServerPool;
            }
        }

        public override void LoadMe()
        {
            this.Enabled = true;

            this.localPortComboBox.Text = this.setting.TunnelLocalPort.ToString();
            this.localPortComboBox.Enabled = true;
            this.serverTextBox.Text = this.setting.TunnelServerSetting;
            this.sshPortComboBox.Text = this.setting.TunnelSshPort.ToString();
            this.sshPortComboBox.Enabled = true;
            this.sshUsernameTextBox.Text = this.setting.TunnelSshUserName;
            this.registerButton.Enabled = true;

            this.hasBeenRegisteredWithServer = this.setting.HasBeenRegisteredWithTunnelServer;

            base.LoadMe();
        }

        public void SaveSettings(RsyncServer setting)
        {
            setting.TunnelLocalPort = this.getPortVal(this.localPortComboBox.Text, 8873);
            setting.TunnelServerSetting = this.serverTextBox.Text;
            setting.TunnelSshPort = this.getPortVal(this.sshPortComboBox.Text, 22);
            setting.TunnelSshUserName = this.sshUsernameTextBox.Text;
            setting.HasBeenRegisteredWithTunnelServer = this.hasBeenRegisteredWithServer;
        }

        public override void SaveMe()
        {
            this.SaveSettings(this.setting);

            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            var result = true;

            this.sshUsernameTextBox.Validator.Validators.RequireContent = true;

            var validator = new WelmeVio.Windows.Forms.Validation.Validators.HostnameOrIPv4Validator();

            if (!validator.Validate(this.serverTextBox.Text, this.serverTextBox.Validator.FieldDescription, errorStringList))
            {
                result = false;
            }

            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && result;
        }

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.serverLabel = new System.Windows.Forms.Label();
            this.sshPortLabel = new System.Windows.Forms.Label();
            this.sshUsernameLabel = new System.Windows.Forms.Label();
            this.registerButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.registerSuccessPictureBox = new System.Windows.Forms.PictureBox();
            this.registerSuccessLabel = new System.Windows.Forms.TextBox();
            this.registerFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.registerResultLabel = new System.Windows.Forms.Label();
            this.registerErrorLinkLabel = new System.Windows.Forms.LinkLabel();
            this.localPortLabel = new System.Windows.Forms.Label();
            this.localPortComboBox = new WelmeVio.BA.Windows.Forms.ComboBoxWithValidator(this.components);
            this.sshUsernameTextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.sshPortComboBox = new WelmeVio.BA.Windows.Forms.ComboBoxWithValidator(this.components);
            this.serverTextBox = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.domainLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.registerSuccessPictureBox)).BeginInit();
            this.registerFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Location = new System.Drawing.Point(15, 52);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(65, 13);
            this.serverLabel.TabIndex = 0;
            this.serverLabel.Text = "SSH Server:";
            // 
            // sshPortLabel
            // 
            this.sshPortLabel.AutoSize = true;
            this.sshPortLabel.Location = new System.Drawing.Point(15, 79);
            this.sshPortLabel.Name = "sshPortLabel";
            this.sshPortLabel.Size = new System.Drawing.Size(53, 13);
            this.sshPortLabel.TabIndex = 5;
            this.sshPortLabel.Text = "SSH Port:";
            // 
            // sshUsernameLabel
            // 
            this.sshUsernameLabel.AutoSize = true;
            this.sshUsernameLabel.Location = new System.Drawing.Point(15, 106);
            this.sshUsernameLabel.Name = "sshUsernameLabel";
            this.sshUsernameLabel.Size = new System.Drawing.Size(81, 13);
            this.sshUsernameLabel.TabIndex = 10;
            this.sshUsernameLabel.Text = "SSH Username:";
            // 
            // registerButton
            // 
            this.registerButton.BackColor = Color.FromArgb(0, 224, 223, 227);
            this.registerButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.registerButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.registerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.registerButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.registerButton.Location = new System.Drawing.Point(115, 127);
            this.registerButton.Name = "registerButton";
            this.registerButton.Size = new System.Drawing.Size(160, 23);
            this.registerButton.TabIndex = 14;
            this.registerButton.Text = "Register with SSH server...";
            this.registerButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.registerButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.registerButton.UseVisualStyleBackColor = true;
            this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
            // 
            // registerSuccessPictureBox
            // 
            this.registerSuccessPictureBox.Location = new System.Drawing.Point(3, 1);
            this.registerSuccessPictureBox.Margin = new System.Windows.Forms.Padding(3, 1, 0, 3);
            this.registerSuccessPictureBox.Name = "registerSuccessPictureBox";
            this.registerSuccessPictureBox.Size = new System.Drawing.Size(20, 20);
            this.registerSuccessPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.registerSuccessPictureBox.TabIndex = 16;
            this.registerSuccessPictureBox.TabStop = false;
            // 
            // registerSuccessLabel
            // 
            this.registerSuccessLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.registerSuccessLabel.BackColor = System.Drawing.Color.White;
            this.registerSuccessLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.registerSuccessLabel.Location = new System.Drawing.Point(5, 265);
            this.registerSuccessLabel.Multiline = true;
            this.registerSuccessLabel.Name = "registerSuccessLabel";
            this.registerSuccessLabel.ReadOnly = true;
            this.registerSuccessLabel.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.registerSuccessLabel.Size = new System.Drawing.Size(228, 35);
            this.registerSuccessLabel.TabIndex = 15;
            this.registerSuccessLabel.Text = "<register result>";
            this.registerSuccessLabel.Visible = false;
            // 
            // registerFlowLayoutPanel
            // 
            this.registerFlowLayoutPanel.Controls.Add(this.registerSuccessPictureBox);
            this.registerFlowLayoutPanel.Controls.Add(this.registerResultLabel);
            this.registerFlowLayoutPanel.Controls.Add(this.registerErrorLinkLabel);
            this.registerFlowLayoutPanel.Location = new System.Drawing.Point(281, 127);
            this.registerFlowLayoutPanel.Name = "registerFlowLayoutPanel";
            this.registerFlowLayoutPanel.Size = new System.Drawing.Size(235, 23);
            this.registerFlowLayoutPanel.TabIndex = 17;
            this.registerFlowLayoutPanel.Visible = false;
            // 
            // registerResultLabel
            // 
            this.registerResultLabel.AutoSize = true;
            this.registerResultLabel.Location = new System.Drawing.Point(23, 4);
            this.registerResultLabel.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.registerResultLabel.Name = "registerResultLabel";
            this.registerResultLabel.Size = new System.Drawing.Size(53, 13);
            this.registerResultLabel.TabIndex = 0;
            this.registerResultLabel.Text = "<Result>";
            // 
            // registerErrorLinkLabel
            // 
            this.registerErrorLinkLabel.AutoSize = true;
            this.registerErrorLinkLabel.Location = new System.Drawing.Point(76, 4);
            this.registerErrorLinkLabel.Margin = new System.Windows.Forms.Padding(0, 4, 3, 0);
            this.registerErrorLinkLabel.Name = "registerErrorLinkLabel";
            this.registerErrorLinkLabel.Size = new System.Drawing.Size(31, 13);
            this.registerErrorLinkLabel.TabIndex = 1;
            this.registerErrorLinkLabel.TabStop = true;
            this.registerErrorLinkLabel.Text = "more";
            this.registerErrorLinkLabel.Visible = false;
            this.registerErrorLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.registerErrorLinkLabel_LinkClicked);
            // 
            // localPortLabel
            // 
            this.localPortLabel.AutoSize = true;
            this.localPortLabel.Location = new System.Drawing.Point(15, 25);
            this.localPortLabel.Name = "localPortLabel";
            this.localPortLabel.Size = new System.Drawing.Size(58, 13);
            this.localPortLabel.TabIndex = 20;
            this.localPortLabel.Text = "Local Port:";
            // 
            // localPortComboBox
            // 
            this.localPortComboBox.Enabled = false;
            this.localPortComboBox.FormattingEnabled = true;
            this.localPortComboBox.Items.AddRange(new object[] {
            "873"});
            this.localPortComboBox.Location = new System.Drawing.Point(115, 21);
            this.localPortComboBox.Name = "localPortComboBox";
            this.localPortComboBox.Size = new System.Drawing.Size(76, 21);
            this.localPortComboBox.TabIndex = 19;
            this.localPortComboBox.Validator.DisableBypassOnFail = true;
            this.localPortComboBox.Validator.FieldDescription = "Port";
            this.localPortComboBox.Validator.Validators.RequireContent = true;
            this.localPortComboBox.Validator.Validators.RequireInteger = true;
            this.localPortComboBox.SelectedIndexChanged += new System.EventHandler(this.localPortComboBox_SelectedIndexChanged);
            // 
            // sshUsernameTextBox
            // 
            this.sshUsernameTextBox.Location = new System.Drawing.Point(115, 102);
            this.sshUsernameTextBox.Name = "sshUsernameTextBox";
            this.sshUsernameTextBox.Size = new System.Drawing.Size(250, 21);
            this.sshUsernameTextBox.TabIndex = 11;
            this.sshUsernameTextBox.Validator.FieldDescription = "Username";
            this.sshUsernameTextBox.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // sshPortComboBox
            // 
            this.sshPortComboBox.Enabled = false;
            this.sshPortComboBox.FormattingEnabled = true;
            this.sshPortComboBox.Items.AddRange(new object[] {
            "873"});
            this.sshPortComboBox.Location = new System.Drawing.Point(115, 75);
            this.sshPortComboBox.Name = "sshPortComboBox";
            this.sshPortComboBox.Size = new System.Drawing.Size(76, 21);
            this.sshPortComboBox.TabIndex = 6;
            this.sshPortComboBox.Validator.DisableBypassOnFail = true;
            this.sshPortComboBox.Validator.FieldDescription = "Port";
            this.sshPortComboBox.Validator.Validators.RequireContent = true;
            this.sshPortComboBox.Validator.Validators.RequireInteger = true;
            this.sshPortComboBox.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            this.sshPortComboBox.TextUpdate += new System.EventHandler(this.cboPort_TextUpdate);
            // 
            // serverTextBox
            // 
            this.serverTextBox.Location = new System.Drawing.Point(115, 48);
            this.serverTextBox.Name = "serverTextBox";
            this.serverTextBox.Size = new System.Drawing.Size(250, 21);
            this.serverTextBox.TabIndex = 1;
            this.serverTextBox.Validator.FieldDescription = "SSH Server";
            this.serverTextBox.Validator.Validators.RequireContent = true;
            this.serverTextBox.TextChanged += new System.EventHandler(this.txtServer_TextChanged);
            // 
            // domainLabel
            // 
            this.domainLabel.AutoSize = true;
            this.domainLabel.Location = new System.Drawing.Point(371, 56);
            this.domainLabel.Name = "domainLabel";
            this.domainLabel.Size = new System.Drawing.Size(91, 13);
            this.domainLabel.TabIndex = 21;
            this.domainLabel.Text = ".tunnelhost.example";
            // 
            // RsyncServerSshTunnelingOptionsControl
            // 
            this.Controls.Add(this.domainLabel);
            this.Controls.Add(this.localPortLabel);
            this.Controls.Add(this.localPortComboBox);
            this.Controls.Add(this.registerFlowLayoutPanel);
            this.Controls.Add(this.sshUsernameTextBox);
            this.Controls.Add(this.sshUsernameLabel);
            this.Controls.Add(this.registerButton);
            this.Controls.Add(this.sshPortComboBox);
            this.Controls.Add(this.sshPortLabel);
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.serverTextBox);
            this.Controls.Add(this.registerSuccessLabel);
            this.Enabled = false;
            this.Name = "RsyncServerSshTunnelingOptionsControl";
            this.Size = new System.Drawing.Size(528, 174);
            this.Load += new System.EventHandler(this.RsyncServerOptionsControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.registerSuccessPictureBox)).EndInit();
            this.registerFlowLayoutPanel.ResumeLayout(false);
            this.registerFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion        
                
        private void txtServer_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            hasBeenRegisteredWithServer = false;
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private uint getPortVal(string text, uint dflt)
        {
            uint val;
            if (!uint.TryParse(text, out val))
            {
                return dflt;
            }
            return val;
        }

        private void cboPort_TextUpdate(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void RsyncServerOptionsControl_Load(object sender, EventArgs e)
        {

        }

        private void registerButton_Click(object sender, EventArgs e)
        {
            TryRegister();
        }

        private string registerErrorMessage;

        private bool registerErrorHostKeyChangedReturned = false;
        private string registerErrorHostKeyChangedIDString = "WARNING: REMOTE HOST IDENTIFICATION HAS CHANGED!";
        private RsyncHostKeyChangedForm registerErrorHostKeyChangedForm;

        private void TryRegister()
        {
            registerErrorHostKeyChangedReturned = false;

            WelmeVio.Rsync.Options opts = new WelmeVio.Rsync.Options();            
            WelmeVio.Rsync.RsyncPackage paths = opts.SetupPackagePaths(WelmeVio.Rsync.RsyncPackage.AvailableVersions.Newest);
            WelmeVio.Rsync.RsyncSSHWrapper rsyncSSHWrapper = new WelmeVio.Rsync.RsyncSSHWrapper(paths);
            WelmeVio.Rsync.PPKey keys = new WelmeVio.Rsync.PPKey(paths);
            keys.GenerateNewKeyPair();

            string resultMsg;            

            var newRsyncServerSettings = this.setting.New();
            this.SaveSettings(newRsyncServerSettings);

            hasBeenRegisteredWithServer = newRsyncServerSettings.SendKeyToTunnelHost(keys, rsyncSSHWrapper, out resultMsg);
            HasChanged = true;

            if (hasBeenRegisteredWithServer)
            {
                registerSuccessPictureBox.Image = ResultImages.GetImage(ResultImagesType.Success);                

                registerResultLabel.Text = lsRegisterSuccess;
                registerSuccessLabel.Text = lsRegisterSuccess;

                registerErrorLinkLabel.Visible = false;
            }
            else
            {
                registerSuccessPictureBox.Image = ResultImages.GetImage(ResultImagesType.Failure);

                registerSuccessLabel.Text = lsRegisterFailure;
                registerResultLabel.Text = lsRegisterFailure;

                registerErrorMessage = resultMsg;
                registerErrorLinkLabel.Visible = true;

                if (resultMsg.Contains(registerErrorHostKeyChangedIDString))
                {
                    this.HandleHostKeyChange(keys.GetKnownHostsFilePath(), this.serverTextBox.Text);
                    registerErrorHostKeyChangedReturned = true;
                }

            }

            registerFlowLayoutPanel.Visible = true;
        }

        private bool HandleHostKeyChange(string sshHostKeyFilePath, string IPAddress)
        {
            this.registerErrorHostKeyChangedForm = new RsyncHostKeyChangedForm(sshHostKeyFilePath, IPAddress);
            this.registerErrorHostKeyChangedForm.ShowDialog(this);

            if (this.registerErrorHostKeyChangedForm.KeyDeleted)
            {
                this.TryRegister();
                return true;
            }

            return false;
        }

        private void registerErrorLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this.registerErrorHostKeyChangedReturned)
            {
                registerErrorHostKeyChangedForm.ShowDialog();  
                return;
            }            

            WelmeVio.Windows.Forms.Popups.ErrorPopup.Show(lsRegisterErrorTitle, registerErrorMessage, false, false, this);
        }

        private void localPortComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }
    }
}
