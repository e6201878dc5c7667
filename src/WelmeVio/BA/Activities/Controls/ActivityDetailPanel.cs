using WelmeVio.Activities;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Windows.Forms.BorderedPanels;
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.BA.Activities.Controls {
	/// <summary>
	/// Control panel to show activity details. Works in tandem with ActivitiesListView, to show detailed view of status entries.
	/// </summary>
	public class ActivityDetailPanel : UserControl, IActivityMonitor {
		[LocalizedSetting]
		private static string STR_DontKnowHowToDisplayThisData;
		[LocalizedSetting]
		private static string STR_CantGetDisplayType;
		[LocalizedSetting]
		private static string STR_CantGetDisplayTypeOrSpecifiedDisplayTypeDoesntIm;
		[LocalizedSetting]
		private static string STR_Details;
		[LocalizedSetting]
		private static string STR_CantInstantiateDisplaycontrol;

		private Hashtable detailControls;
		private FlexibleBADaemonProxy currentBADaemonProxy;
		private Activity currentActivity;
		private Control detailControl;

		private PictureBox detailsHeadingPictureBox;
		private Label detailHeadingDescriptionLabel;
		private BorderedPanel detailsHeadingBorderedPanel;
		private FlowLayoutPanel detailsHeadingFlowLayoutPanel;
		private Timer activityStatePollTimer;
		private IContainer components;

		/// <summary>
		/// Creates an instance of an ActivityDetailPanel
		/// </summary>
		public ActivityDetailPanel() {
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(ActivityDetailPanel));

			Hashtable hashtable = new Hashtable();
			// The synchronized wrapper serialises individual Hashtable calls. Enumeration still
			// needs the key snapshot used in the poll tick.
			this.detailControls = Hashtable.Synchronized(hashtable);
		}

		/// <summary>
		/// Sets the default texts and loads the localized ones
		/// </summary>
		static ActivityDetailPanel() {
			STR_DontKnowHowToDisplayThisData = "don't know how to display this data";
			STR_CantGetDisplayType = "can't get display type";
			STR_CantGetDisplayTypeOrSpecifiedDisplayTypeDoesntIm = "can't get display type or specified display type doesn't implement IActivityDetail";
			STR_Details = "details";
			STR_CantInstantiateDisplaycontrol = "can't instantiate displaycontrol";
			// The defaults are assigned before Load, so any localized values override them and the
			// defaults remain where none exist.
			LocalizedSettings.Load(typeof(ActivityDetailPanel));
		}

		#region Properties

		#region public string Heading {get; set;}

		/// <summary>
		/// Sets the heading to display above details
		/// </summary>
		public string Heading {
			get { return this.detailHeadingDescriptionLabel.Text; }
			set {
				if( string.IsNullOrEmpty(value) ) {
					this.detailHeadingDescriptionLabel.Text = string.Empty;
				} else {
					// For example, with the default text, "Nightly" becomes "Nightly - details".
					// Null or empty clears the heading instead of showing " - details".
					this.detailHeadingDescriptionLabel.Text = value + " - " + STR_Details;
				}
			}
		}

		#endregion

		#region public WelmeVio.Activities.Activity BoundActivity {get;}

		/// <summary>
		/// Gets the currently bound Activity
		/// </summary>
		public Activity BoundActivity {
			get { return currentActivity; }
		}
		#endregion

		#region public bool GroupSubActivities { get; set; }

		/// <summary>
		/// Not used
		/// </summary>
		public bool GroupSubActivities {
			get { return false; }
			set { }
		}

		#endregion

		#endregion

		#region Constructors

		#endregion

		#region IActivityMonitor implementations

		/// <summary>
		/// Bind to an activity instance, to display a more detailed view of that activity, and any of it's sub activities.
		/// </summary>
		/// <param name="activity"></param>
		public void BindToActivity( Activity activity ) {
			// Drop the previous subscription and display controls before binding, so handlers from
			// an earlier activity cannot update this panel.
			Reset();

			this.currentActivity = activity;
			//subscribe to status changes and detail changes for this activity and all sub activities
			activity.ActivityDetailChanged += new ActivityChangedEventHandler( activity_ActivityDetailChanged );
			activity.ActivityStatusChanged += new ActivityChangedEventHandler( activity_ActivityStatusChanged );

			//sets detail display in the panel
			SetSubActivityDetails( this.currentActivity );

			//display details from specified activity detail
			ShowActivityDetail( this.currentActivity.Guid );
		}
		#endregion

		/// <summary>
		/// Gets a PrineRexant daemon proxy over an IPC connection; the server and port are not used
		/// </summary>
		/// <param name="remoteServer"></param>
		/// <param name="tcpPort"></param>
		/// <returns></returns>
		static private FlexibleBADaemonProxy GetProxy(string remoteServer, int tcpPort) {
			// Both arguments are ignored, and the proxy always connects over IPC to the local
			// daemon.
			return new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new Commands.Remoting.IpcConnectionSpecification()), false);
		}


		/// <summary>
		/// Obtains a PrineRexant daemon proxy, and binds to the specified activity
		/// </summary>
		/// <param name="activityGuid"></param>
		/// <param name="remoteServer"></param>
		/// <param name="tcpPort"></param>
		public void BindToActivity( Guid activityGuid, string remoteServer, int tcpPort ) {
			// Reset runs before the new proxy is created, so the old proxy subscription is
			// released first.
			Reset();

			FlexibleBADaemonProxy proxy = GetProxy(remoteServer, tcpPort);
			//subscribe to status changes and detail changes for this activity and all sub activities
			if( proxy.ActivitySubscriptions.SubscribeToActivity(activityGuid, null, Commands.Command.StaticClientID, new ActivityChangedEventHandler( activity_ActivityStatusChanged ), null, new ActivityChangedEventHandler( activity_ActivityDetailChanged ), null ) ) {
				//ensure the activity object is fully up to date
				this.currentActivity = proxy.Activities.FetchActivityByGuid(activityGuid);
				//save the proxy for unsubscribing when we're done
				this.currentBADaemonProxy = proxy;


				// With no activity returned, the panel stays unbound: no controls are built and
				// polling is not started.
				if( this.currentActivity == null ) {
					//it's been updated since we subscribed, attempt to unsubscribe.
					Unsubscribe();
				} else {
					//sets detail display in the panel
					SetSubActivityDetails(this.currentActivity);

					//display details from specified activity detail
					ShowActivityDetail(this.currentActivity.Guid);

					//periodically re-fetch the activity's latest state so the detail view
					//stays correct even if a change notification was missed
					StartActivityStatePolling();
				}
			}
		}

		#region Activity state polling

		/// <summary>
		/// Starts (if necessary) the periodic re-check of the bound activity's state.
		/// </summary>
		private void StartActivityStatePolling() {
			// One timer is created and reused. Repeated binds restart it instead of attaching
			// another Tick handler each time.
			if( this.activityStatePollTimer == null ) {
				// Interval is in milliseconds, so 2000 gives one tick every 2 seconds. A Windows
				// Forms Timer ticks on the UI thread, so the tick handler may touch controls
				// directly.
				this.activityStatePollTimer = new Timer() { Interval = 2000 };
				this.activityStatePollTimer.Tick += new EventHandler( ActivityStatePollTimer_Tick );
			}
			this.activityStatePollTimer.Start();
		}

		/// <summary>
		/// Re-fetches the latest state of the bound activity tree from the daemon and refreshes the
		/// on-screen detail controls. Once nothing is still running it stops itself (it restarts
		/// when a new activity is bound).
		/// </summary>
		private void ActivityStatePollTimer_Tick(object sender, EventArgs e) {
			// Polling only applies to activities bound through a daemon proxy. Activities bound as
			// local objects are never re-fetched.
			if( this.currentBADaemonProxy == null || this.detailControls == null ) {
				return;
			}

			// Snapshot the keys first. OnActivityStatusChanged or setting ActivityDetail may
			// change detailControls, and the Hashtable enumerator would throw if the table changed
			// during the loop.
			ICollection keys = new ArrayList(this.detailControls.Keys);
			bool anyRunning = false;

			foreach( string key in keys ) {
				Control detailControl = this.detailControls[ key ] as Control;
				Guid guid;
				//only refresh live-progress controls, and only those keyed by a plain activity guid
				if( detailControl is IActivityAwareDetail && Guid.TryParseExact(key, "N", out guid) ) {
					//the control is keyed by a specific activity's guid, which is not necessarily
					//the bound (top-level) activity, so fetch that specific activity first
					Activity fetched = this.currentBADaemonProxy.Activities.FetchActivityByGuid(guid);
					// The fetch by the control's own guid comes first. If it returns null, the
					// bound root is fetched again and searched. If the key is not in that tree,
					// the root itself is used, so the control still receives a status.
					Activity candidate = fetched;
					if( candidate == null ) {
						Activity root = this.currentActivity != null ? this.currentBADaemonProxy.Activities.FetchActivityByGuid(this.currentActivity.Guid) : null;
						// Without a fresh root there is nothing to report, and this key does not
						// count as running.
						if( root == null ) {
							continue;
						}
						candidate = FindDescendant(root, guid) ?? root;
					}
					( (IActivityAwareDetail) detailControl ).OnActivityStatusChanged( candidate );
					//also refresh its detail data, but only when it's the activity this control
					//is keyed by, not a different one
					if( candidate.Guid == guid && candidate.Detail != null && detailControl is IActivityDetail ) {
						( (IActivityDetail) detailControl ).ActivityDetail = candidate.Detail;
					}
					// Only controls that are IActivityAwareDetail and keyed by an "N" guid can
					// keep the timer alive. If no control qualifies, the first tick stops polling.
					if( !candidate.HasEnded ) {
						anyRunning = true;
					}
				}
			}

			// Every checked activity has ended, or nothing was checked. The timer stays stopped
			// until StartActivityStatePolling is called again from a later bind.
			if( !anyRunning ) {
				//everything is finished — stop polling until the next activity attaches
				this.activityStatePollTimer.Stop();
			}
		}

		/// <summary>
		/// Returns the activity with the given guid found anywhere in the supplied activity tree,
		/// or null if it isn't there.
		/// </summary>
		private static Activity FindDescendant(Activity root, Guid guid) {
			if( root.Guid == guid ) {
				return root;
			}
			ActivityCollection coll = root as ActivityCollection;
			if( coll == null ) {
				return null;
			}
			foreach( Activity child in coll ) {
				Activity found = FindDescendant(child, guid);
				if( found != null ) {
					return found;
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		///  Frees up resources held by this member
		/// </summary>
		public void UnBind() {
			Unsubscribe();
		}

		/// <summary>
		/// Frees up resources held by this member, and releases the contained detail controls.
		/// </summary>
		public void Reset() {
			Unsubscribe();
			ResetDetail();
		}


		#region detail panel management

		#region public void ShowActivityDetail( Guid activityGuid )

		/// <summary>
		/// Displays details of the sub activity with the matching activity guid.<br/>
		/// <i>Brings the detail display control for that activity to the front </i>
		/// </summary>
		/// <param name="activityGuid"></param>
		public void ShowActivityDetail( Guid activityGuid ) {
			// The key format must be "N", 32 hex digits without hyphens, to match the keys stored
			// by SetDetail. An unknown guid does nothing.
			Control detailControl = detailControls[activityGuid.ToString("N").ToString()] as Control;
			if( detailControl != null ) {
				detailControl.BringToFront();
			}
		}
		#endregion

		/// <summary>
		/// Innards to allow a Reset() without calling Disposed(). 
		/// </summary>
		private void Unsubscribe() {
			//stop any periodic state re-checking for the previous activity
			this.activityStatePollTimer?.Stop();

			// How to detach must match how the panel was bound. A daemon subscription is cancelled
			// through the same proxy with the same handler set. A local object has its events
			// removed, which works with new delegates because delegates compare by target and
			// method.
			if( this.currentActivity != null ) {
				if( this.currentBADaemonProxy != null ) {
					this.currentBADaemonProxy.ActivitySubscriptions.UnsubscribeFromActivity(this.currentActivity.Guid, null, Commands.Command.StaticClientID, new ActivityChangedEventHandler( activity_ActivityStatusChanged ), null, new ActivityChangedEventHandler( activity_ActivityDetailChanged ), null);
				} else {
					//detach event handlers
					this.currentActivity.ActivityStatusChanged -= new ActivityChangedEventHandler( activity_ActivityStatusChanged );
					this.currentActivity.ActivityDetailChanged -= new ActivityChangedEventHandler( activity_ActivityDetailChanged );
				}
			}
			// Clearing both fields makes a repeated Unsubscribe or Reset harmless and stops the
			// poll tick from querying the daemon.
			this.currentActivity = null;
			this.currentBADaemonProxy = null;
		}
		/// <summary>
		/// Remove detail controls 
		/// </summary>
		private void ResetDetail() {
			// Only controls still parented here are removed. The map is cleared afterwards, so the
			// next bind builds fresh controls.
			foreach( Control ctrl in detailControls.Values ) {
				if( this.Controls.Contains(ctrl) )
					this.Controls.Remove(ctrl);
			}

			detailControls.Clear();
		}

		/// <summary>
		/// Sets details of the specified activity in the appropriate detail display controls.
		/// </summary>
		/// <param name="activity">An activity to display details for.</param>
		private void SetDetail( Activity activity ) {
			// The activity's description becomes the heading, and the activity itself is passed so
			// progress-aware controls can bind to it.
			SetDetail(activity.Detail, activity.Guid.ToString("N"), activity.Description, activity);
		}

		/// <summary>
		/// Sets details of an activity in the appropriate detail display controls. 
		/// <br/>
		/// If key already has an entry in the topLevelControlMap, the already instantiated control will be used.
		/// <br/>
		/// If key hasn't already been specified, a new details control is instantiated based on attributes
		/// of the detailData object.
		/// </summary>
		/// <param name="detailData">The object to display</param>
		/// <param name="key">GUID string of the activity receiving the details</param>
		/// <param name="description">A heading to the detail panel, use string.Empty to not have a heading.</param>
		/// <param name="owningActivity">The activity that owns the detailData object, used to subscribe to progress updates and completion status.</param>
		private void SetDetail( object detailData, string key, string description, Activity owningActivity ) {
			// background thread, ignore the call
			if ( this.InvokeRequired ) {
				// This overload is only acted on from the UI thread. Off-thread calls are dropped
				// silently, so callers on other threads must marshal first, as the event handlers
				// do.
				return;
			}

			//no detail? just return
			if( detailData == null ){
				return;
			}

			// Each key gets at most one display control. Later calls for the same key reuse it and
			// only replace its ActivityDetail.
			if( !this.detailControls.ContainsKey(key) ) {
				// Let the magic begin - instantiate the OPERATION DISPLAY CONTROL FOR the detailData object.
				Type detailDataType = detailData.GetType();

				//check if the detailData type is decorated with the detail display attribute
				if ( !detailDataType.IsDefined(typeof(ActivityDetailDisplayAttribute), true) ) {
					EventLog.LogEvent(EventLevel.Warning, "Activity", STR_DontKnowHowToDisplayThisData);
					return;
				}

				// Indexing [0] cannot fail here because IsDefined confirmed the attribute above.
				// Inherited attributes count, so derived detail types pick up a base type's
				// display.
				ActivityDetailDisplayAttribute activityDetailDisplayAttribute = (ActivityDetailDisplayAttribute)detailDataType.GetCustomAttributes(typeof(ActivityDetailDisplayAttribute), true)[0];

				Type operationDetailDisplayType = null;
				try {
					// Type.GetType with one argument returns null for an unknown type rather than
					// throwing; the parts are built into one assembly, so a name whose assembly
					// part is gone is looked up by its full name in the detail type's assembly.
					// The null check below covers a type found in neither, the catch malformed names.
					operationDetailDisplayType = Type.GetType(activityDetailDisplayAttribute.ActivityDetailDisplayType)
						?? detailDataType.Assembly.GetType(activityDetailDisplayAttribute.ActivityDetailDisplayType.Split(',')[0].Trim());
				} catch( Exception ) {
					EventLog.LogEvent(EventLevel.Warning, "Activity", STR_CantGetDisplayType);
					return;
				}

				// The interface is matched by its simple name only, so any interface named
				// IActivityDetail passes this check.
				if( operationDetailDisplayType == null || operationDetailDisplayType.GetInterface("IActivityDetail") == null ) {
					EventLog.LogEvent(EventLevel.Warning, "Activity", STR_CantGetDisplayTypeOrSpecifiedDisplayTypeDoesntIm);
					return;
				}

				// The field is assigned here, not a local. It keeps the most recently created
				// display control, and activity_ActivityStatusChanged relays status only to that
				// control. The display type needs a public parameterless constructor.
				detailControl = (Control)operationDetailDisplayType.GetConstructor(Type.EmptyTypes).Invoke(null);
				if( detailControl == null ) {
					EventLog.LogEvent(EventLevel.Warning, "Activity", STR_CantInstantiateDisplaycontrol);
					return;
				}

				//tell the new control about the BAProxy
				if( detailControl is IUseBAProxy ) {
					( (IUseBAProxy) detailControl ).BAProxy = this.currentBADaemonProxy;
				}

				//bind any progress updates.
				if( detailControl is IActivityAwareDetail && owningActivity != null ) {
					// The control is told whether it shows the bound top-level activity or one of
					// its sub activities.
					bool isRootActivity = this.currentActivity != null && owningActivity.Guid == this.currentActivity.Guid;
					( (IActivityAwareDetail) detailControl ).BindActivity(owningActivity, isRootActivity);
				}

				detailControl.Dock = DockStyle.Fill;
				detailControl.Visible = true;

				detailsHeadingPictureBox.Image = WelmeVio.BA.Images.CommonImages.GetImage(WelmeVio.BA.Images.CommonImagesType.MagnifyingGlass);
				this.Heading = description;

				this.Controls.Add(detailControl);
				// The key must match the "N" format used by ShowActivityDetail and the poll timer.
				// Keys that fail to parse as "N" guids are never polled.
				this.detailControls.Add(key, this.detailControl);
				// The new control is docked Fill, like the earlier ones. Bringing it to the front
				// makes it the visible one while the others stay loaded underneath.
				detailControl.BringToFront();

				((IActivityDetail)detailControl).ActivityDetail = detailData;
			} else {
				//update heading panel control
				this.Heading = description;

				//displayControl exists, set the activityDetail
				Control displayControl = (Control)this.detailControls[key];
				((IActivityDetail)displayControl).ActivityDetail = detailData;
				displayControl.BringToFront();
			}
		}

		/// <summary>
		/// Sets the details in the appropriate detail display controls, for the specified activity, and any of it's sub activities. 
		/// </summary>
		/// <param name="activity">Activity to display details for</param>
		private void SetSubActivityDetails( Activity activity ) {
			// An activity with no detail gets no control, but its sub activities are still walked.
			if( activity.Detail != null ) {
				SetDetail(activity);
			}

			if( !activity.HasSubActivities ) {
				return;
			}

			//if it's a collection, then process sub activities too
			ActivityCollection actCol = activity as ActivityCollection;
			// HasSubActivities can be true while the object is not an ActivityCollection. In that
			// case there is nothing to iterate.
			if( actCol == null ) { return; }

			foreach( Activity subActivity in actCol ) {
				//show the progress
				SetSubActivityDetails(subActivity);
			}
		}

		#endregion

		#region Disposal
		/// <summary>
		/// Ensure sub components and events are detached
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				Unsubscribe();
				// The poll timer is created outside the designer container, so it is disposed here
				// separately.
				this.activityStatePollTimer?.Dispose();
				this.components?.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion


		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.detailsHeadingPictureBox = new System.Windows.Forms.PictureBox();
			this.detailHeadingDescriptionLabel = new System.Windows.Forms.Label();
			this.detailsHeadingBorderedPanel = new WelmeVio.Windows.Forms.BorderedPanels.BorderedPanel();
			this.detailsHeadingFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.detailsHeadingPictureBox)).BeginInit();
			this.detailsHeadingBorderedPanel.SuspendLayout();
			this.detailsHeadingFlowLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// detailsHeadingPictureBox
			// 
			this.detailsHeadingPictureBox.Location = new System.Drawing.Point(3, 0);
			this.detailsHeadingPictureBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.detailsHeadingPictureBox.Name = "detailsHeadingPictureBox";
			this.detailsHeadingPictureBox.Size = new System.Drawing.Size(20, 20);
			this.detailsHeadingPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.detailsHeadingPictureBox.TabIndex = 0;
			this.detailsHeadingPictureBox.TabStop = false;
			// 
			// detailHeadingDescriptionLabel
			// 
			this.detailHeadingDescriptionLabel.AutoSize = true;
			this.detailHeadingDescriptionLabel.Location = new System.Drawing.Point(26, 3);
			this.detailHeadingDescriptionLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
			this.detailHeadingDescriptionLabel.Name = "detailHeadingDescriptionLabel";
			this.detailHeadingDescriptionLabel.Size = new System.Drawing.Size(0, 13);
			this.detailHeadingDescriptionLabel.TabIndex = 1;
			// 
			// detailsHeadingBorderedPanel
			// 
			this.detailsHeadingBorderedPanel.AutoBorderColor = true;
			this.detailsHeadingBorderedPanel.BackColor = System.Drawing.Color.White;
			this.detailsHeadingBorderedPanel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(191)))), ((int)(((byte)(191)))));
			this.detailsHeadingBorderedPanel.Controls.Add(this.detailsHeadingFlowLayoutPanel);
			this.detailsHeadingBorderedPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.detailsHeadingBorderedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.detailsHeadingBorderedPanel.Location = new System.Drawing.Point(0, 0);
			this.detailsHeadingBorderedPanel.Name = "detailsHeadingBorderedPanel";
			this.detailsHeadingBorderedPanel.RectangleEdges = ((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges)((WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.LTR | WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.B)));
			this.detailsHeadingBorderedPanel.Size = new System.Drawing.Size(564, 22);
			this.detailsHeadingBorderedPanel.TabIndex = 2;
			// 
			// detailsHeadingFlowLayoutPanel
			// 
			this.detailsHeadingFlowLayoutPanel.BackColor = System.Drawing.Color.Lavender;
			this.detailsHeadingFlowLayoutPanel.Controls.Add(this.detailsHeadingPictureBox);
			this.detailsHeadingFlowLayoutPanel.Controls.Add(this.detailHeadingDescriptionLabel);
			this.detailsHeadingFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.detailsHeadingFlowLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.detailsHeadingFlowLayoutPanel.Name = "detailsHeadingFlowLayoutPanel";
			this.detailsHeadingFlowLayoutPanel.Size = new System.Drawing.Size(564, 21);
			this.detailsHeadingFlowLayoutPanel.TabIndex = 0;
			// 
			// ActivityDetailPanel
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.detailsHeadingBorderedPanel);
			this.Name = "ActivityDetailPanel";
			this.Size = new System.Drawing.Size(564, 475);
			((System.ComponentModel.ISupportInitialize)(this.detailsHeadingPictureBox)).EndInit();
			this.detailsHeadingBorderedPanel.ResumeLayout(false);
			this.detailsHeadingFlowLayoutPanel.ResumeLayout(false);
			this.detailsHeadingFlowLayoutPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region activity event handlers
		/// <summary>
		/// Causes display details to be set/updated when an activity's detail changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void activity_ActivityDetailChanged( object sender, ActivityEventArgs args ) {
			//we're invoking on a thread, so throw it back into GUI thread
			if( this.InvokeRequired ) {
				// Invoke blocks the raising thread until the UI thread has handled the change, so
				// updates are applied in the order they were raised.
				this.Invoke(new ActivityChangedEventHandler( activity_ActivityDetailChanged ), new object[] { sender, args });
				return;
			}

			object detail = args.SafeActivity.Detail;
			string key = args.SafeActivity.Guid.ToString("N");

			SetDetail(detail, key, args.SafeActivity.Description, args.SafeActivity);
		}
		/// <summary>
		/// For receiving updates about sub activity status
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void activity_ActivityStatusChanged( object sender, ActivityEventArgs args ) {
			//we're invoking on a thread, so throw it back into GUI thread
			if( this.InvokeRequired ) {
				// This handler re-runs on the UI thread and then relays the latest bound state,
				// re-fetched when a proxy is held.
				this.Invoke(new ActivityChangedEventHandler( activity_ActivityStatusChanged ), new object[] { sender, args });
				return;
			}

			// fetch the current bound activity from the proxy when there is one, otherwise use the bound activity as is
			Activity boundActivity = this.currentBADaemonProxy != null && this.currentActivity != null ?
				this.currentBADaemonProxy.Activities.FetchActivityByGuid(this.currentActivity.Guid) :
				this.currentActivity;

			//relay the latest activity state to a live-progress detail control so it can
			//finalise itself when the activity ends
			if( this.detailControl is IActivityAwareDetail && boundActivity != null ) {
				( (IActivityAwareDetail) this.detailControl ).OnActivityStatusChanged( boundActivity );
			}
		}
		#endregion


	}

	/// <summary>
	/// Serializable so the event args can cross a remoting boundary.
	/// </summary>
	[Serializable]
	public class ActivityDisplayControlClickEventArgs : EventArgs {
		public Guid ActivityGuid;

		/// <summary>
		/// Creates an instance of ActivityDisplayControlClickEventArgs, specifying the activity this event is notifying of.
		/// </summary>
		/// <param name="activityGuid"></param>
		public ActivityDisplayControlClickEventArgs( Guid activityGuid ) {
			ActivityGuid = activityGuid;
		}
	}



}
