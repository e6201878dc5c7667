/*
 * A user control that shows an activity's tree, docked on the left, beside a detail panel that
 * fills the rest, with a splitter between them. Binding resets both views and then binds both to
 * the same activity. Clicking an entry in the tree shows that activity's details in the panel.
 * HasEnded forwards to the tree control.
 */
using WelmeVio.Activities;
using Activity = WelmeVio.Activities.Activity;
using WelmeVio.BA.Activities;
using WelmeVio.Globalization;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeVio.BA.Activities.Controls
{
	public class ActivityMonitor : UserControl, IActivityMonitor
	{
		private ActivityDetailPanel activityDetailPanel;
		private ActivityTreeControl activityTreeControl;
		private Splitter splitter;
		private IContainer components;

		public ActivityMonitor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ActivityMonitor));
		}

		public bool GroupSubActivities
		{
			// This reads and writes only the tree's setting. The detail panel keeps its own value,
			// which InitializeComponent sets to false.
			get { return activityTreeControl.GroupSubActivities; }
			set { activityTreeControl.GroupSubActivities = value; }
		}

		public Activity CurrentActivity
		{
			get { return activityTreeControl.CurrentActivity; }
		}

		private void CheckSize()
		{
		}

		private void Unsubscribe()
		{
			activityDetailPanel.UnBind();
			activityTreeControl.Reset();
		}

		/// <summary>
		/// Only the detail panel's bound activity is checked, so binding again to that Guid does
		/// nothing.
		/// </summary>
		private bool AlreadyMonitoringThisActivity(Guid activityGuid)
		{
			if (activityDetailPanel.BoundActivity != null
				&& activityDetailPanel.BoundActivity.Guid == activityGuid)
				return true;
			return false;
		}

		public void Reset()
		{
			activityDetailPanel.Reset();

			activityTreeControl.Reset();
		}

		public void BindToActivity(Guid activityGuid, string remoteServer, int tcpPort)
		{
			if (AlreadyMonitoringThisActivity(activityGuid))
				return;

			// Clears whatever was shown before, so the tree and panel never mix two activities.
			Reset();

			activityDetailPanel.BindToActivity(activityGuid, remoteServer, tcpPort);

			activityDetailPanel.SuspendLayout();
			activityTreeControl.BindToActivity(activityGuid, remoteServer, tcpPort);
			activityDetailPanel.ResumeLayout();
		}

		public void BindToActivity(Activity activity)
		{
			// A null activity throws here, before anything is reset.
			if (AlreadyMonitoringThisActivity(activity.Guid))
				return;

			Reset();

			activityDetailPanel.BindToActivity(activity);

			activityDetailPanel.SuspendLayout();
			activityTreeControl.BindToActivity(activity);
			activityDetailPanel.ResumeLayout();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Releases the panel binding and resets the tree before the designer components
				// are disposed.
				Unsubscribe();
			}

			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.splitter = new System.Windows.Forms.Splitter();
			this.activityDetailPanel = new WelmeVio.BA.Activities.Controls.ActivityDetailPanel();
			this.activityTreeControl = new WelmeVio.BA.Activities.Controls.ActivityTreeControl();
			this.SuspendLayout();
			// 
			// splitter
			// 
			this.splitter.BackColor = System.Drawing.Color.DimGray;
			this.splitter.Location = new System.Drawing.Point(285, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(2, 515);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			// 
			// activityDetailPanel
			// 
			this.activityDetailPanel.BackColor = System.Drawing.Color.White;
			this.activityDetailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.activityDetailPanel.GroupSubActivities = false;
			this.activityDetailPanel.Heading = "";
			this.activityDetailPanel.Location = new System.Drawing.Point(287, 0);
			this.activityDetailPanel.Name = "activityDetailPanel";
			this.activityDetailPanel.Size = new System.Drawing.Size(337, 515);
			this.activityDetailPanel.TabIndex = 0;
			this.activityDetailPanel.TabStop = false;
			// 
			// activityTreeControl
			// 
			this.activityTreeControl.AutoScroll = true;
			this.activityTreeControl.BackColor = System.Drawing.Color.White;
			this.activityTreeControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.activityTreeControl.GroupSubActivities = true;
			this.activityTreeControl.Location = new System.Drawing.Point(0, 0);
			this.activityTreeControl.Name = "activityTreeControl";
			this.activityTreeControl.Size = new System.Drawing.Size(285, 515);
			this.activityTreeControl.TabIndex = 1;
			this.activityTreeControl.TabStop = false;
			this.activityTreeControl.DetailViewClicked += new WelmeVio.Activities.ActivityChangedEventHandler(this.activityTreeControl_Click);
			// 
			// ActivityMonitor
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.Controls.Add(this.activityDetailPanel);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.activityTreeControl);
			this.Name = "ActivityMonitor";
			this.Size = new System.Drawing.Size(624, 515);
			this.ResumeLayout(false);

		}

		private void activityTreeControl_Click(object sender, WelmeVio.Activities.ActivityEventArgs e)
		{
			// The panel switches to the clicked activity by Guid and takes its description as the
			// heading. The tree's binding stays unchanged.
			activityDetailPanel.ShowActivityDetail(e.SafeActivity.Guid);
			activityDetailPanel.Heading = e.SafeActivity.Description;
		}

		public event EventHandler HasEnded
		{
			// Handlers are attached directly to the tree control's event, not stored on this
			// control.
			add { activityTreeControl.HasEnded += value; }
			remove { activityTreeControl.HasEnded -= value; }
		}
	}
}
