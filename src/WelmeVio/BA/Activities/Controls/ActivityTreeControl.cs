/*
 * A Windows Forms control that lists an activity and its sub-activities as stacked
 * ActivityItemControl rows and keeps them current from change events. It can bind to a local
 * Activity and subscribe to its events directly. It can also fetch a remote activity through a
 * daemon proxy over IPC, subscribe through that proxy, and poll every 2 seconds as well. Rows are
 * kept in a hashtable keyed by activity Guid, which the change handlers use to find the row to
 * refresh; a tree change rebuilds every row. Each public bind first unsubscribes from the previous
 * activity, and each event handler moves its work to the UI thread with Invoke.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using WelmeVio.Activities;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Activities.Controls
{
	public class ActivityTreeControl : UserControl, IActivityMonitor
	{
		/// <summary>
		/// Distance between the tops of consecutive rows; with the 16-pixel row height this leaves
		/// an 8-pixel gap.
		/// </summary>
		const int uiVerticalSpacing = 24;
		const int uiVerticalHeight = 16;

		/// <summary>
		/// Indent added per nesting level, applied only when sub-activities are grouped.
		/// </summary>
		const int uiHorizontalSpacing = 24;
		/// <summary>
		/// Left offset of top-level rows, and the right margin subtracted from every row's width.
		/// </summary>
		const int uiHorizontalMargin = 5;

		const int uiTopMargin = 8;

		/// <summary>
		/// Maps activity Guid to its row control; Reset replaces it with an empty table after
		/// disposing the rows.
		/// </summary>
		private Hashtable myActivityControls;
		private System.ComponentModel.Container components;

		public ActivityTreeControl()
		{
			InitializeComponent();

			this.myActivityControls = new Hashtable();
			this.groupSubActivities = true;
		}

		public Activity CurrentActivity
		{
			get { return currentActivity; }
		}
		/// <summary>
		/// Detaches by the same route the bind used: through the proxy when one is set, otherwise
		/// from the activity's own events. Both references are then nulled, which also makes any
		/// later poll tick return early.
		/// </summary>
		private void Unsubscribe()
		{
			activityTreePollTimer?.Stop();
			if (currentActivity != null)
			{
				if (currentBADaemonProxy != null)
				{
					currentBADaemonProxy.ActivitySubscriptions.UnsubscribeFromActivity(
							this.currentActivity.Guid,
							null,
							WelmeVio.Commands.Command.StaticClientID,
							new ActivityChangedEventHandler(Activity_ActivityChanged),
							new ActivityChangedEventHandler(Activity_ActivityChanged),
							null,	// Ignore Activity_ActivityDetailChanged
							new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged)
							);
				}
				else
				{
					this.currentActivity.ActivityStatusChanged -= new ActivityChangedEventHandler(Activity_ActivityChanged);
					this.currentActivity.ActivityProgressChanged -= new ActivityChangedEventHandler(Activity_ActivityChanged);
					this.currentActivity.ActivityTreeChanged -= new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged);
					this.currentActivity.ActivityDetailChanged -= new ActivityChangedEventHandler(activity_ActivityDetailChanged);
				}
			}

			this.currentActivity = null;
			this.currentBADaemonProxy = null;
		}

		/// <summary>
		/// Set by the layout to the y just past the last row plus one row height.
		/// </summary>
		private int uiInternalHeight;

		/// <summary>
		/// When true, collections get their own row and children are indented; when false, only
		/// leaves get rows, all at the same x.
		/// </summary>
		private bool groupSubActivities;

		/// <summary>
		/// Depth-first layout that advances y by 24 per row. Example with grouping on and a root
		/// with two leaves: root at (5,8), leaves at (29,32) and (29,56), and y ends at 80.
		/// Children are visited only when the collection's DisplayChildrenByDefault is set.
		/// </summary>
		private void BindToActivityRecursive(Activity activity, int x, ref int y)
		{
			if (!activity.HasSubActivities || groupSubActivities)
			{
				ActivityItemControl aic = new ActivityItemControl();

				aic.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

				aic.TabStop = false;
				// TabIndex and Tag both record the row's y, so both follow vertical order.
				aic.TabIndex = y;
				aic.DetailViewClicked += new ActivityChangedEventHandler(this.ActivityItemControl_DetailViewClicked);

				aic.BindToActivity(activity);
				aic.Location = new Point(x, y);
				// Fills the width to the right margin; at width 624 and x 29 the row is 590 wide,
				// and the right anchor keeps it stretched when the control resizes.
				aic.Size = new Size(this.Size.Width - x - uiHorizontalMargin, uiVerticalHeight);

				aic.Tag = y;

				// When a Guid occurs twice, the newer row replaces the older one in the map, and
				// only rows in the map are later added to Controls.
				if (this.myActivityControls.Contains(activity.Guid))
				{
					this.myActivityControls.Remove(activity.Guid);
				}
				this.myActivityControls.Add(activity.Guid, aic);

				y = y + uiVerticalSpacing;

				aic.UpdateDisplay(activity);
			}

			if (activity.HasSubActivities)
			{
				ActivityCollection ac = activity as ActivityCollection;
				if (ac.DisplayChildrenByDefault)
				{
					foreach (Activity subactivity in ac)
					{
						// Without grouping, children keep the parent's x, so the list is flat.
						this.BindToActivityRecursive(subactivity, (this.groupSubActivities ? (x + uiHorizontalSpacing) : x), ref y);
					}
				}
			}
		}
		/// <summary>
		/// Lays out every row from the top margin and records the height. It subscribes to local
		/// events only when asked, then adds all rows to Controls in one call.
		/// </summary>
		private void BindToActivity(Activity activity, bool subscribe)
		{
			int y = uiTopMargin;
			this.BindToActivityRecursive(activity, uiHorizontalMargin, ref y);
			Application.DoEvents();

			// For the two-leaf example y ends at 80, giving 96.
			this.uiInternalHeight = y + uiVerticalHeight;

			// Only the local public bind passes true; remote binds subscribe through the proxy,
			// and rebinds pass false so handlers are not attached twice.
			if (subscribe)
			{
				activity.ActivityStatusChanged += new ActivityChangedEventHandler(Activity_ActivityChanged);
				activity.ActivityProgressChanged += new ActivityChangedEventHandler(Activity_ActivityChanged);
				activity.ActivityTreeChanged += new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged);
				activity.ActivityDetailChanged += new ActivityChangedEventHandler(this.activity_ActivityDetailChanged);
			}

		    // Hashtable value order is not insertion order, but each row's Location is already
		    // set, so the order does not change the layout.
		    var tempValues = new Control[myActivityControls.Values.Count];
			this.myActivityControls.Values.CopyTo(tempValues, 0);
		    this.Controls.AddRange(tempValues);
		}

		delegate void RebindToActivityCallback(Activity activity);
		/// <summary>
		/// Rebuilds rows without touching subscriptions, so local or proxy subscriptions made by
		/// the original bind stay in place.
		/// </summary>
		private void RebindToActivity(Activity activity)
		{
			Reset(false);
			BindToActivity(activity, false);
		}

		public void Reset()
		{
			Reset(true);
		}
		/// <summary>
		/// The old values are enumerated before the table is replaced, so every row removed from
		/// Controls is also disposed.
		/// </summary>
		public void Reset(bool unsubscribe)
		{
			if (unsubscribe)
			{
				Unsubscribe();
			}

			ICollection oldControls = this.myActivityControls.Values;
			this.Controls.Clear();
			foreach (Control oldControl in oldControls)
			{
				oldControl.Dispose();
			}
			this.myActivityControls = new Hashtable();
		}
		public void BindToActivity(Activity activity)
		{
			Unsubscribe();

			this.currentActivity = activity;
			BindToActivity(activity, true);
		}

		private static FlexibleBADaemonProxy GetProxy(string remoteServer, int tcpPort)
		{
			// NOTE ignoring the server and port
			return new FlexibleBADaemonProxy(
				new BADaemonCommandInvoker(
					new Commands.Remoting.IpcConnectionSpecification()
				),
				false
			);
		}

		/// <summary>
		/// Order matters here: unsubscribe, fetch the snapshot, keep the proxy, build rows, then
		/// subscribe and start polling. Remote events reach the same handlers as local ones.
		/// </summary>
		public void BindToActivity(Guid activityGuid, string remoteServer, int tcpPort)
		{
			this.Unsubscribe();

			FlexibleBADaemonProxy proxy = GetProxy(remoteServer, tcpPort);

			this.currentActivity = proxy.Activities.FetchActivityByGuid(activityGuid);
			this.currentBADaemonProxy = proxy;

			BindToActivity(this.currentActivity, false);

			proxy.ActivitySubscriptions.SubscribeToActivity(
				activityGuid,
				null,
				WelmeVio.Commands.Command.StaticClientID,
				new ActivityChangedEventHandler(Activity_ActivityChanged),
				new ActivityChangedEventHandler(Activity_ActivityChanged),
				new ActivityChangedEventHandler(this.activity_ActivityDetailChanged),
				new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged)
			);

			// Fallback polling: if a subscribed change event gets lost,
			// refreshing the whole tree every 2s keeps the UI caught up.
			// The timer stops when the activity reaches a terminal state.
			StartActivityTreePolling();
		}

		/// <summary>
		/// Subscribes by key with Guid.Empty and no detail handler, so only status, progress and
		/// tree changes arrive; polling still refetches by the Guid of the fetched activity.
		/// </summary>
		public void BindToActivity(string remoteActivityKey, string remoteServer, int tcpPort)
		{
			this.Unsubscribe();

			FlexibleBADaemonProxy proxy = GetProxy(remoteServer, tcpPort);

			this.currentActivity = proxy.Activities.FetchActivityByKey(remoteActivityKey);
			this.currentBADaemonProxy = proxy;

			BindToActivity(this.currentActivity, false);

			proxy.ActivitySubscriptions.SubscribeToActivity(
				Guid.Empty,
				remoteActivityKey,
				WelmeVio.Commands.Command.StaticClientID,
				new ActivityChangedEventHandler(Activity_ActivityChanged),
				new ActivityChangedEventHandler(Activity_ActivityChanged),
				null,
				new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged)
			);

			StartActivityTreePolling();
		}

		/// <summary>
		/// The timer is created once and reused; Unsubscribe stops it, so each remote bind starts
		/// it again. A Forms timer ticks on the UI thread.
		/// </summary>
		private void StartActivityTreePolling()
		{
			if (activityTreePollTimer == null)
			{
				activityTreePollTimer = new Timer { Interval = 2000 };
				activityTreePollTimer.Tick += ActivityTreePollTimer_Tick;
			}
			activityTreePollTimer.Start();
		}

		/// <summary>
		/// Refetches the bound activity by Guid and pushes it through the change handler. It does
		/// nothing when unbound or when the fetch returns null, and stops the timer once the
		/// fetched activity has ended.
		/// </summary>
		private void ActivityTreePollTimer_Tick(object sender, EventArgs e)
		{
			if (currentBADaemonProxy == null || currentActivity == null)
			{
				return;
			}

			Activity fresh = currentBADaemonProxy.Activities.FetchActivityByGuid(currentActivity.Guid);

			if (fresh == null)
			{
				return;
			}

			// Drive the standard refresh path so the whole tree redraws.
			Activity_ActivityChanged(this, new ActivityEventArgs(fresh));

			if (fresh.HasEnded)
			{
				activityTreePollTimer.Stop();
			}
		}

		/// <summary>
		/// Affects only the next layout; changing it does not rearrange rows already shown.
		/// </summary>
		public bool GroupSubActivities
		{
			get { return this.groupSubActivities; }
			set { this.groupSubActivities = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Unsubscribe();
				activityTreePollTimer?.Dispose();
				components?.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		///	Required method for Designer support - do not modify
		///	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ActivityTreeControl
			// 
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.Name = "ActivityTreeControl";
			this.Size = new System.Drawing.Size(624, 431);
			this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ActivityTreeControl_PreviewKeyDown);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Rebuilds the rows from the sender, which must be an Activity; Invoke blocks the calling
		/// thread until the UI thread has finished.
		/// </summary>
		public void Activity_ActivityTreeChanged(object sender, ActivityTreeChangedEventArgs args)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged), sender, args);
			}
			else
			{
				this.RebindToActivity((Activity)sender);
			}
		}

		/// <summary>
		/// Marshals to the UI thread, like the other handlers.
		/// </summary>
		private void activity_ActivityDetailChanged(object sender, ActivityEventArgs args)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ActivityChangedEventHandler(activity_ActivityDetailChanged), sender, args);
				return;
			}
			// Unlike Activity_ActivityChanged, this refreshes only the changed row, not its
			// children; activities without a row are ignored.
			Activity activity = args.SafeActivity;
			if (this.myActivityControls.Contains(activity.Guid))
			{
				ActivityItemControl aic = this.myActivityControls[activity.Guid] as ActivityItemControl;
				aic.UpdateDisplay(activity);
			}
		}
		/// <summary>
		/// Refreshes the activity's row and then recurses into each child of a collection. Children
		/// are reached only through a collection that has its own row, which with grouping off is
		/// never the case. Raises HasEnded when the event is about the bound activity and it has
		/// ended.
		/// </summary>
		public void Activity_ActivityChanged(object sender, ActivityEventArgs args)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ActivityChangedEventHandler(Activity_ActivityChanged), sender, args);
			}
			else
			{
				Activity activity = args.SafeActivity;
				if (this.myActivityControls.Contains(activity.Guid))
				{
					ActivityItemControl aic = this.myActivityControls[activity.Guid] as ActivityItemControl;
					aic.UpdateDisplay(activity);

					if (activity is ActivityCollection)
					{
						foreach (Activity subactivity in (activity as ActivityCollection))
						{
							Activity_ActivityChanged(sender, new ActivityEventArgs(subactivity));
						}
					}
				}

				this.Invalidate();

				// Storing the newer object means HasEnded handlers see the ended state as the
				// sender.
				if (activity.Guid == currentActivity.Guid && activity.HasEnded)
				{
					this.currentActivity = activity;
					this.OnHasEnded();
				}
			}
		}
		public event EventHandler HasEnded;
		private void OnHasEnded()
		{
			// The sender is the ended activity, not this control.
			this.HasEnded?.Invoke(this.currentActivity, new EventArgs());
		}

		private Activity currentActivity;
		/// <summary>
		/// Selects the clicked row, clears selection on every other row, and forwards the event
		/// with the row as sender; senders that are not rows are ignored.
		/// </summary>
		public void ActivityItemControl_DetailViewClicked(object sender, ActivityEventArgs args)
		{
			ActivityItemControl aic = sender as ActivityItemControl;
			if (aic != null)
			{
				// Select only the clicked item
				foreach (ActivityItemControl control in this.myActivityControls.Values)
				{
					if (aic == control)
					{
						control.Selected = true;
					}
					else
					{
						control.Selected = false;
					}
				}

				this.OnDetailViewClicked(sender, args);
			}
		}
		public event ActivityChangedEventHandler DetailViewClicked;
		private void OnDetailViewClicked(object sender, ActivityEventArgs e)
		{
			if (this.DetailViewClicked != null)
			{
				this.DetailViewClicked(sender, e);
			}
		}

		/// <summary>
		/// Set only by remote binds; it decides the unsubscribe route and whether poll ticks do
		/// anything.
		/// </summary>
		private FlexibleBADaemonProxy currentBADaemonProxy;
		private Timer activityTreePollTimer;

		/// <summary>
		/// Marking Up as an input key makes it reach the control's key events instead of being used
		/// for focus navigation.
		/// </summary>
		private void ActivityTreeControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			Keys keyCode = e.KeyCode;
			if (keyCode == Keys.Up)
			{
				e.IsInputKey = true;
			}
		}
	}
}
