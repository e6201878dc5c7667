using System;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.Settings;
using WelmeVio.Commands;
using WelmeVio.Threading;

namespace WelmeVio.Activities.ActivitiesWithPostman
{
	/// <summary>
	/// This abstract class implements the postman thread to process the events.  All activities that use the postman thread should 
	/// inherit this class instead of the Activity class.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.ByKeyOnly)]
	public abstract class ActivityWithPostman : Activity
	{
		#region Internal variables

		/// <summary>Thread which serves as the "postman" to deliver events to subscribers</summary>
		[NonSerialized] private PostmanThread eventWorkerThread;
        
		#endregion

		#region Register and Deregister Event Subscribers
		/// <summary>
		/// Registers delegates as event subscribers
		/// </summary>
		/// <param name="value">A delegate that is to be called when the event fires</param>
		/// <param name="eventName">The name of the event</param>
		/// <remarks>
		/// The activity runs as its own process - can't make calls from another process.  As such, provide 
		/// the delegate from the calling process to the server process, then let the server process
		/// make the callback (if an event occurs), and route the call to the publisher, and return the event  
		/// to the thread which created the subscription.
		/// </remarks>
		private void AddEventSubscriber(ActivityChangedEventHandler value, string eventName)
		{			
				// Registration, removal and Fire each build a new PostmanPublisher from this
				// activity and the event name, so the name strings used in the accessors and the
				// On... methods must match exactly.
				eventWorkerThread.RegisterRecipient(new PostmanPublisher(this, eventName), Command.StaticClientID, value);        
		}

		/// <summary>
		/// Removes the delegate from the list of event subscribers
		/// </summary>
		/// <param name="value">A delegate that is to be called when the event fires</param>
		/// <param name="eventName">The name of the event</param>
		private void RemoveEventSubscriber(ActivityChangedEventHandler value, string eventName)
		{
				// No subscriber has ever been added, so there is no courier and nothing to remove.
				if (eventWorkerThread == null)
				{ return; }
				// Removal passes the same event name, client id and delegate as registration so
				// that it addresses the same entry.
				eventWorkerThread.DeregisterRecipient(new PostmanPublisher(this, eventName), Command.StaticClientID, value);
		}
        
		/// <summary>
		/// Registers delegates as event subscribers
		/// </summary>
		/// <param name="value">A delegate that is to be called when the event fires</param>
		/// <param name="eventName">The name of the event</param>
		/// <remarks>
		/// The activity runs as its own process - can't make calls from another process.  As such, provide 
		/// the delegate from the calling process to the server process, then let the server process
		/// make the callback (if an event occurs), and route the call to the publisher, and return the event  
		/// to the thread which created the subscription.
		/// </remarks>
		private void AddEventSubscriber(ActivityTreeChangedEventHandler value, string eventName)
		{
			eventWorkerThread.RegisterRecipient(new PostmanPublisher(this, eventName), Command.StaticClientID, value);
		}
        
		/// <summary>
		/// Removes the delegate from the list of event subscribers
		/// </summary>
		/// <param name="value">A delegate that is to be called when the event fires</param>
		/// <param name="eventName">The name of the event</param>
		private void RemoveEventSubscriber(ActivityTreeChangedEventHandler value, string eventName)
		{
			// No subscriber has ever been added, so there is no courier and nothing to remove.
			if (eventWorkerThread == null)
			{ return; }
			eventWorkerThread.DeregisterRecipient(new PostmanPublisher(this, eventName), Command.StaticClientID, value);                
		}
		#endregion

		#region Events
		/// <summary>
		/// Event raised when the status of an activity has changed
		/// </summary>
		/// <remarks>
		/// To subscribe to an event, add the delegate to this event.  When the event fires, your delegate
		/// will be called.  To unsubsribe from an event, remove the delegate from this event.
		/// </remarks>
		/// <example>
		/// <code>
		/// // This statement will add the delegate to the list of delegates subscribed
		/// // to the ActivityStatusChanged event //
		/// MyActivity.ActivityStatusChanged += new ActivityChangedEventHandler( MyActivity_StatusChanged ); 
		/// 
		/// // This statement will remove the delegate from the list of delegates subscribed //
		/// // to the ActivityStatusChanged event //
		/// MyActivity.ActivityStatusChanged -= new ActivityChangedEventHandler( MyActivity_StatusChanged );
		/// </code>
		/// </example>
		public override event ActivityChangedEventHandler ActivityStatusChanged
		{
			add
			{
				// Must run before AddEventSubscriber. It uses eventWorkerThread without a null
				// check, and only this call creates it.
				KickOffEventThread();
				AddEventSubscriber(value, "ActivityStatusChanged");
			}
			remove
			{
				// Removing the last subscriber does not stop the courier. This class disposes it
				// only in Cleanup.
				RemoveEventSubscriber(value, "ActivityStatusChanged");

			}
		}
        
		/// <summary>
		/// Event raised when the progress of an activity has changed
		/// </summary>
		/// <remarks>
		/// To subscribe to an event, add the delegate to this event.  When the event fires, your delegate
		/// will be called.  To unsubsribe from an event, remove the delegate from this event.
		/// </remarks>
		/// <example>
		/// <code>
		/// // This statement will add the delegate to the list of delegates subscribed
		/// // to the ActivityProgressChanged event //
		/// MyActivity.ActivityProgressChanged += new ActivityChangedEventHandler( MyActivity_ProgressChanged ); 
		/// 
		/// // This statement will remove the delegate from the list of delegates subscribed //
		/// // to the ActivityProgressChanged event //
		/// MyActivity.ActivityProgressChanged -= new ActivityChangedEventHandler( MyActivity_ProgressChanged );
		/// </code>
		/// </example>
		public override event ActivityChangedEventHandler ActivityProgressChanged
		{
			add
			{
				KickOffEventThread();
				AddEventSubscriber(value, "ActivityProgressChanged");
			}
			remove
			{
				RemoveEventSubscriber(value, "ActivityProgressChanged");
			}
		}

        
		/// <summary>
		/// Event raised when the details of an activity have changed
		/// </summary>
		/// <remarks>
		/// To subscribe to an event, add the delegate to this event.  When the event fires, your delegate
		/// will be called.  To unsubsribe from an event, remove the delegate from this event.
		/// </remarks>
		/// <example>
		/// <code>
		/// // This statement will add the delegate to the list of delegates subscribed
		/// // to the ActivityDetailChanged event //
		/// MyActivity.ActivityDetailChanged += new ActivityChangedEventHandler( MyActivity_DetailChanged ); 
		/// 
		/// // This statement will remove the delegate from the list of delegates subscribed //
		/// // to the ActivityDetailChanged event //
		/// MyActivity.ActivityDetailChanged -= new ActivityChangedEventHandler( MyActivity_DetailChanged );
		/// </code>
		/// </example>
		public override event ActivityChangedEventHandler ActivityDetailChanged
		{
			add
			{
				KickOffEventThread();
				AddEventSubscriber(value, "ActivityDetailChanged");
			}
			remove
			{
				RemoveEventSubscriber(value, "ActivityDetailChanged");
			}
		}
        
		/// <summary>
		/// Event raised when an activity has been added to or removed from the heirarchy
		/// </summary>
		/// <remarks>
		/// To subscribe to an event, add the delegate to this event.  When the event fires, your delegate
		/// will be called.  To unsubsribe from an event, remove the delegate from this event.
		/// </remarks>
		/// <example>
		/// <code>
		/// // This statement will add the delegate to the list of delegates subscribed
		/// // to the ActivityTreeChanged event //
		/// MyActivity.ActivityTreeChanged += new ActivityTreeChangedEventHandler( MyActivity_TreeChanged ); 
		/// 
		/// // This statement will remove the delegate from the list of delegates subscribed //
		/// // to the ActivityTreeChanged event //
		/// MyActivity.ActivityTreeChanged -= new ActivityTreeChangedEventHandler( MyActivity_TreeChanged );
		/// </code>
		/// </example>
		public override event ActivityTreeChangedEventHandler ActivityTreeChanged
		{
			add
			{
				KickOffEventThread();
				AddEventSubscriber(value, "ActivityTreeChanged");
			}
			remove
			{
				RemoveEventSubscriber(value, "ActivityTreeChanged");
			}
		}
		#endregion
        #region Constructors

		/// <summary>
		/// This constructor creates a new ActivityWithPostman from the settings
		/// stored in the configuration settings.
		/// </summary>
		/// <param name="key">A key which will be used to find all of the
		/// settings for this ActivityWithPostman</param>
		/// <param name="description">An description of the purpose of this ActivityWithPostman</param>
		/// <remarks>
		/// This constructor uses the ClassSettingAttribute to determine what
		/// section of the configuration settings store contains the settings
		/// for this ActivityWithPostman.
		/// </remarks>
		protected ActivityWithPostman(string key, string description) : base(key, description)
		{
		}
        #endregion
       
		#region Methods
		
		/// <summary>
		/// This function is called whenever the status of the activity is changed.  It properly notifies any subscribers about the event
		/// </summary>
		/// <param name="activity">The activity that changed</param>
		protected override void OnActivityStatusChanged(Activity activity)
		{
			ActivityEventArgs activityEventArgs = new ActivityEventArgs(activity);
			// Local subscribers are notified through the base class first, and then the event is
			// queued for the courier. Both paths receive the same args instance.
			FireActivityStatusChanged(activityEventArgs, true);
			Fire("ActivityStatusChanged", activityEventArgs);
		}

		/// <summary>
		/// This function is called whenever the progress information is changed.  It properly notifies any subscribers about the event
		/// </summary>
		/// <param name="activity">The activity that changed</param>
		protected override void OnActivityProgressChanged(Activity activity)
		{
			ActivityEventArgs activityEventArgs = new ActivityEventArgs(activity);
			FireActivityProgressChanged(activityEventArgs, true);
			Fire("ActivityProgressChanged", activityEventArgs);
		}

		/// <summary>
		/// This function is called whenever the details of this activity are changed.  It properly notifies any subscribers about the event.
		/// </summary>
		/// <param name="activity">The activity that changed</param>
		protected override void OnActivityDetailChanged(Activity activity)
		{
			ActivityEventArgs activityEventArgs = new ActivityEventArgs(activity);
			FireActivityDetailChanged(activityEventArgs, true);
			Fire("ActivityDetailChanged", activityEventArgs);
		}
        
		/// <summary>
		/// This function is called whenever a child activity is added or removed. Is notifies all subscribers of the event.
		/// </summary>
		/// <param name="parent">The parent activity of the child that changed</param>
		/// <param name="child">The child activity that was added or removed</param>
		/// <param name="added">If true it means the child was added; if false it was removed</param>
		protected override void OnActivityTreeChanged(ActivityCollection parent, Activity child, bool added)
		{
			// The same ordering as the other change handlers applies here: local notification
			// first, then delivery through the courier.
			ActivityTreeChangedEventArgs activityEventArgs = new ActivityTreeChangedEventArgs(parent, child, added);
			FireActivityTreeChanged(activityEventArgs, true);
			Fire("ActivityTreeChanged", activityEventArgs);
		}
        
		/// <summary>
		/// This function will send a notification of an event to the event's subscribers.
		/// </summary>
		/// <param name="eventName">The name of the event which is firing</param>
		/// <param name="args">Details of the event</param>
		/// <remarks>
		/// This function should only be called from a class that inherits this one.
		/// This function will typically be called from the event trigger functions.
		/// </remarks>
		private void Fire(string eventName, EventArgs args)
		{
			// Attempt to prevent automatic destruction
			System.Runtime.Remoting.Lifetime.ILease myLease = (System.Runtime.Remoting.Lifetime.ILease) GetLifetimeService();
			// GetLifetimeService may return null, and only an active lease is renewed.
			if (myLease != null && myLease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Active)
			{
				// Renewing by the initial lease time on every event keeps an activity that keeps
				// reporting changes from expiring under remoting while it works. This runs before
				// the early returns below, so it happens even when there are no subscribers.
				myLease.Renew(myLease.InitialLeaseTime);
			}

			// An empty name would build a publisher that no registration uses, so nothing is
			// delivered.
			if (string.IsNullOrEmpty(eventName))
			{ return; }
			// No subscriber has ever been added, so there is no courier and nothing to deliver.
			if (eventWorkerThread == null)
			{ return; }
			eventWorkerThread.Deliver(new PostmanDelivery(new PostmanPublisher(this, eventName), this, args));

		}
		#endregion

		/// <summary>
		/// Private function to create the thread as references to this object start to be created.
		/// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void KickOffEventThread()
        {
            // Synchronized so that two concurrent subscriptions cannot both see a missing or
            // stopped courier and start two threads. A courier that has stopped accepting requests
            // is replaced rather than reused.
            if (eventWorkerThread == null || !eventWorkerThread.IsAcceptingRequests)
            {
                // The old courier is kept so the replacement can be built from it. A first
                // subscription has none and starts fresh, as does a deserialized copy, because the
                // field is non-serialized.
                PostmanThread pt = eventWorkerThread;
                if (pt == null)
                {
                    // The thread name carries the activity key so couriers of different activities
                    // can be told apart.
                    eventWorkerThread = new PostmanThread("Activity: " + Key);
                }
                else
                {
                    eventWorkerThread = new PostmanThread(pt);    
                }
                // Set before Start so the new thread has this timeout from its first run. If the
                // courier later stops accepting requests, the check above replaces it on the next
                // subscription.
                eventWorkerThread.InactivityBeforeKillTimeout = TimeSpan.FromMinutes(5);
                eventWorkerThread.Start();
                // Waits in 50 ms steps until the thread is running, so the registration that
                // follows in the add accessor reaches a live courier.
                while (!eventWorkerThread.IsAlive)
                {
                    Thread.Sleep(50);
                }
            }            
        }

		/// <summary>
		/// Override the cleanup of this object to assure that the thread has finished.
		/// </summary>
		protected override void Cleanup()
		{
			// try/finally so base.Cleanup runs even if disposing the courier throws.
			try
			{
				if (eventWorkerThread != null)
				{
					eventWorkerThread.Dispose();
				}
			}
			finally
			{
				base.Cleanup();
			}
		}
        
		/// <summary>
		/// This is the constructor used when this object is being restored via serialization - as per the ISerializable inteface.
		/// </summary>
		/// <param name="info">The serialized data</param>
		/// <param name="context">Context specific data</param>
		public ActivityWithPostman(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#region Static methods
		/// <summary>
		/// Resets the default settings
		/// </summary>
		public static void ResetDefaults()
		{
		}
		#endregion
	}
}
