namespace WelmeVio.Restore.RestoreDestination.Controls.Exchange
{
    partial class SpecificServerDestinationControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            serverNameLabel = new WelmeVio.Windows.Forms.Components.LabelWithShortening( components );
            toolTip1 = new System.Windows.Forms.ToolTip( components );
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            serverSelectButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            linkRemoteUser = new System.Windows.Forms.LinkLabel();
            linkHowToConnect = new System.Windows.Forms.LinkLabel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // serverNameLabel
            // 
            serverNameLabel.AutoSize = true;
            serverNameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            serverNameLabel.Location = new System.Drawing.Point( 0, 5 );
            serverNameLabel.Margin = new System.Windows.Forms.Padding( 0, 5, 0, 0 );
            serverNameLabel.Name = "serverNameLabel";
            serverNameLabel.Size = new System.Drawing.Size( 196, 18 );
            serverNameLabel.TabIndex = 0;
            serverNameLabel.Text = "No server selected";
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoScroll = true;
            tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
            tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
            tableLayoutPanel1.Controls.Add( serverNameLabel, 0, 0 );
            tableLayoutPanel1.Controls.Add( serverSelectButton, 1, 0 );
            tableLayoutPanel1.Controls.Add( linkRemoteUser, 0, 2 );
            tableLayoutPanel1.Controls.Add( linkHowToConnect, 0, 1 );
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
            tableLayoutPanel1.Margin = new System.Windows.Forms.Padding( 0 );
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle() );
            tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
            tableLayoutPanel1.Size = new System.Drawing.Size( 299, 73 );
            tableLayoutPanel1.TabIndex = 1;
            // 
            // serverSelectButton
            // 
            serverSelectButton.AutoSize = true;
            serverSelectButton.BackColor = System.Drawing.Color.FromArgb( ((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))) );
            serverSelectButton.DialogResult = System.Windows.Forms.DialogResult.None;
            serverSelectButton.Dock = System.Windows.Forms.DockStyle.Fill;
            serverSelectButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            serverSelectButton.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            serverSelectButton.ForeColor = System.Drawing.SystemColors.ControlText;
            serverSelectButton.Location = new System.Drawing.Point( 196, 0 );
            serverSelectButton.Margin = new System.Windows.Forms.Padding( 0 );
            serverSelectButton.Name = "serverSelectButton";
            serverSelectButton.Size = new System.Drawing.Size( 103, 23 );
            serverSelectButton.TabIndex = 1;
            serverSelectButton.Text = "Select Server...";
            serverSelectButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            serverSelectButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            serverSelectButton.UseVisualStyleBackColor = true;
            serverSelectButton.Click += new System.EventHandler( serverSelectButton_Click );
            // 
            // linkRemoteUser
            // 
            linkRemoteUser.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan( linkRemoteUser, 2 );
            linkRemoteUser.Location = new System.Drawing.Point( 0, 36 );
            linkRemoteUser.Margin = new System.Windows.Forms.Padding( 0 );
            linkRemoteUser.Name = "linkRemoteUser";
            linkRemoteUser.Size = new System.Drawing.Size( 0, 13 );
            linkRemoteUser.TabIndex = 3;
            linkRemoteUser.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( linkRemoteUser_LinkClicked );
            // 
            // linkHowToConnect
            // 
            linkHowToConnect.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan( linkHowToConnect, 2 );
            linkHowToConnect.Location = new System.Drawing.Point( 0, 23 );
            linkHowToConnect.Margin = new System.Windows.Forms.Padding( 0 );
            linkHowToConnect.Name = "linkHowToConnect";
            linkHowToConnect.Size = new System.Drawing.Size( 0, 13 );
            linkHowToConnect.TabIndex = 2;
            linkHowToConnect.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( linkHowToConnect_LinkClicked );
            // 
            // SpecificServerDestinationControl
            // 
            BackColor = System.Drawing.Color.Transparent;
            Controls.Add( tableLayoutPanel1 );
            Margin = new System.Windows.Forms.Padding( 0 );
            Name = "SpecificServerDestinationControl";
            Size = new System.Drawing.Size( 299, 73 );
            tableLayoutPanel1.ResumeLayout( false );
            tableLayoutPanel1.PerformLayout();
            ResumeLayout( false );
        }

        #endregion

        private WelmeVio.Windows.Forms.Components.LabelWithShortening serverNameLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private WelmeVio.Windows.Forms.Components.CortexButton serverSelectButton;
        private System.Windows.Forms.LinkLabel linkHowToConnect;
        private System.Windows.Forms.LinkLabel linkRemoteUser;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
