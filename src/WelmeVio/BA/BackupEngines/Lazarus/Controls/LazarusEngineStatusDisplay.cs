/*
 * Shows an engine's current operation and volume, a running job time and a cancel button inside
 * the activity monitor. Each status object assigned through ActivityDetail refreshes the
 * operation, volume and cancel-button state. The elapsed time comes from a RunningTimeTracker
 * bound to an activity in BindActivity and told of status changes. Its two callbacks write the
 * formatted time into the time box and clear the operation box. Cancel sends the last status's
 * execution key to the daemon proxy's job service.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA.Activities;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;
using WelmeVio.Lazarus.LazarusEngine;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupEngines.Lazarus.Controls
{
	public sealed class LazarusEngineStatusDisplay : UserControl, IActivityDetail, IActivityAwareDetail, IUseBAProxy
	{
		[TargetedLocalizedSetting( "operationLabel", "Text" )]
		static string lsOperationLabelText = "Operation:";
		[TargetedLocalizedSetting( "lblVolume", "Text" )]
		static string lsLblVolumeText = "Volume:";
		[TargetedLocalizedSetting( "cancelButton", "Text" )]
		static string lsCancelButtonText = "&Cancel backup";
		[IgnoreTargetedLocalizedSetting( "runningTimeLabel", "Text" )]
		static string lsRunningTimeLabelIgnoredText = "...";
		[IgnoreTargetedLocalizedSetting( "runningTimeBox", "Text" )]
		static string lsRunningTimeBoxIgnoredText = "...";

		#region Constructors
		public LazarusEngineStatusDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			this.InitializeComponent();

			// Other initializations.
			LocalizedSettings.LocalizeControl( this, typeof( LazarusEngineStatusDisplay ) );
			// The first callback formats each elapsed TimeSpan into the time box; the second
			// clears the operation text.
			this.runningTimeTracker = new RunningTimeTracker
				(
					( TimeSpan ts ) =>
						{
							this.runningTimeBox.Text = TimeSpanFormatter.FormatTimeSpan( ts );
						},
					() =>
						{
							this.operationBox.Text = String.Empty;
						}
				);
		}
		#endregion

		#region IActivityDetail Members

		public object ActivityDetail
		{
			set
			{
				// Anything that is not a LazarusEngineStatus leaves the status null and the
				// display untouched, and a later cancel click then does nothing.
				this.status = value as LazarusEngineStatus;
				if ( this.status != null )
				{
					this.Update( this.status );
				}
			}
		}

		public FlexibleBADaemonProxy BAProxy
		{
			get
			{
				// With no proxy assigned, and also after null is assigned, the shared
				// FlexibleBADaemonProxy.Instance is used.
				if ( this.baProxy == null )
				{
					return FlexibleBADaemonProxy.Instance;
				}
				return this.baProxy;
			}
			set
			{
				this.baProxy = value;
			}
		}
		#endregion

		public void BindActivity( Activity activity, bool isRoot )
		{
			// The label wording depends on whether the bound activity is the job's root.
			this.runningTimeLabel.Text = RunningTimeTracker.GetLabelText( isRoot );
			this.runningTimeTracker.BindToActivity( activity );
		}

		public void OnActivityStatusChanged( Activity activity )
		{
			this.runningTimeTracker.NotifyActivityStatusChanged( activity );
		}

		#region Private methods
		private void Update( LazarusEngineStatus status )
		{
			this.operationBox.Text = LazarusOperations.GetDescription( status.Operation );
			this.volumeBox.Text = status.Volume;
			// The button follows the engine's own flag, so a later status can enable it again
			// after a click disabled it.
			this.cancelButton.Enabled = status.CancelButtonEnabled;
			// The engine's status carries no elapsed time, so the running-time box is driven by
			// the tracker's own ticker from the bound activity (BindActivity).
		}

		private void cancelButton_Click( object sender, EventArgs e )
		{
			if ( this.status == null )
			{
				return;
			}
			// Cancellation uses the key from the most recent status; the button is then disabled
			// to stop repeat requests.
			this.BAProxy.Jobs.CancelJobExecution( this.status.ExecutionKey );
			this.cancelButton.Enabled = false;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// Disposing the tracker with the control stops its ticker from writing to disposed
				// labels.
				this.runningTimeTracker?.Dispose();
				this.components?.Dispose();
			}

			base.Dispose( disposing );
		}
		#endregion

		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.lblVolume = new System.Windows.Forms.Label();
			this.volumeBox = new System.Windows.Forms.Label();
			this.operationBox = new System.Windows.Forms.Label();
			this.operationLabel = new System.Windows.Forms.Label();
			this.runningTimeLabel = new System.Windows.Forms.Label();
			this.runningTimeBox = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel2.Controls.Add( this.lblVolume, 0, 3 );
			this.tableLayoutPanel2.Controls.Add( this.volumeBox, 1, 3 );
			this.tableLayoutPanel2.Controls.Add( this.operationBox, 1, 4 );
			this.tableLayoutPanel2.Controls.Add( this.operationLabel, 0, 4 );
			this.tableLayoutPanel2.Controls.Add( this.runningTimeLabel, 0, 5 );
			this.tableLayoutPanel2.Controls.Add( this.runningTimeBox, 1, 5 );
			this.tableLayoutPanel2.Location = new System.Drawing.Point( 10, 5 );
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 7;
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel2.Size = new System.Drawing.Size( 337, 184 );
			this.tableLayoutPanel2.TabIndex = 66;
			// 
			// lblVolume
			// 
			this.lblVolume.AutoSize = true;
			this.lblVolume.BackColor = System.Drawing.SystemColors.Control;
			this.lblVolume.Location = new System.Drawing.Point( 0, 3 );
			this.lblVolume.Margin = new System.Windows.Forms.Padding( 0, 3, 3, 0 );
			this.lblVolume.Name = "lblVolume";
			this.lblVolume.Size = new System.Drawing.Size( 45, 13 );
			this.lblVolume.TabIndex = 69;
			this.lblVolume.Text = "Volume:";
			this.lblVolume.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// volumeBox
			// 
			this.volumeBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.volumeBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.volumeBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.volumeBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.volumeBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.volumeBox.Location = new System.Drawing.Point( 62, 2 );
			this.volumeBox.MinimumSize = new System.Drawing.Size( 123, 0 );
			this.volumeBox.Name = "volumeBox";
			this.volumeBox.Size = new System.Drawing.Size( 266, 15 );
			this.volumeBox.TabIndex = 70;
			this.volumeBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// operationBox
			// 
			this.operationBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.operationBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.operationBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.operationBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.operationBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.operationBox.Location = new System.Drawing.Point( 62, 22 );
			this.operationBox.MinimumSize = new System.Drawing.Size( 123, 0 );
			this.operationBox.Name = "operationBox";
			this.operationBox.Size = new System.Drawing.Size( 266, 15 );
			this.operationBox.TabIndex = 68;
			this.operationBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// operationLabel
			// 
			this.operationLabel.AutoSize = true;
			this.operationLabel.BackColor = System.Drawing.SystemColors.Control;
			this.operationLabel.Location = new System.Drawing.Point( 0, 23 );
			this.operationLabel.Margin = new System.Windows.Forms.Padding( 0, 3, 3, 0 );
			this.operationLabel.Name = "operationLabel";
			this.operationLabel.Size = new System.Drawing.Size( 56, 13 );
			this.operationLabel.TabIndex = 67;
			this.operationLabel.Text = "Operation:";
			this.operationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// runningTimeLabel
			// 
			this.runningTimeLabel.AutoSize = true;
			this.runningTimeLabel.BackColor = System.Drawing.SystemColors.Control;
			this.runningTimeLabel.Location = new System.Drawing.Point( 0, 43 );
			this.runningTimeLabel.Margin = new System.Windows.Forms.Padding( 0, 3, 3, 0 );
			this.runningTimeLabel.Name = "runningTimeLabel";
			this.runningTimeLabel.Size = new System.Drawing.Size( 74, 13 );
			this.runningTimeLabel.TabIndex = 72;
			this.runningTimeLabel.Text = "Job duration:";
			this.runningTimeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// runningTimeBox
			// 
			this.runningTimeBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Indicator;
			this.runningTimeBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.runningTimeBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.runningTimeBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.runningTimeBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.runningTimeBox.Location = new System.Drawing.Point( 80, 42 );
			this.runningTimeBox.MinimumSize = new System.Drawing.Size( 123, 0 );
			this.runningTimeBox.Name = "runningTimeBox";
			this.runningTimeBox.Size = new System.Drawing.Size( 266, 15 );
			this.runningTimeBox.TabIndex = 73;
			this.runningTimeBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cancelButton
			// 
			this.cancelButton.AutoSize = true;
			this.cancelButton.Location = new System.Drawing.Point( 258, 195 );
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size( 89, 23 );
			this.cancelButton.TabIndex = 71;
			this.cancelButton.Text = "&Cancel backup";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler( this.cancelButton_Click );
			// 
			// LazarusEngineStatusDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add( this.cancelButton );
			this.Controls.Add( this.tableLayoutPanel2 );
			this.Name = "LazarusEngineStatusDisplay";
			this.Size = new System.Drawing.Size( 352, 225 );
			this.tableLayoutPanel2.ResumeLayout( false );
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		#region Instance data
		readonly RunningTimeTracker runningTimeTracker;
		/// <summary>
		/// Last status received, kept so the cancel click knows which execution to cancel.
		/// </summary>
		LazarusEngineStatus status;
		FlexibleBADaemonProxy baProxy;

		System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		System.Windows.Forms.Label operationLabel;
		System.Windows.Forms.Label lblVolume;
		System.Windows.Forms.Label volumeBox;
		System.Windows.Forms.Label operationBox;
		System.Windows.Forms.Label runningTimeLabel;
		System.Windows.Forms.Label runningTimeBox;
		System.Windows.Forms.Button cancelButton;
		System.ComponentModel.IContainer components;
		#endregion
	}
}
