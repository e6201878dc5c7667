using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using IDesign.Helpers;

namespace WelmeVio.Activities
{
    /// <summary>
    ///     Holds event data for different Activities-Events
    /// </summary>
    [Serializable]
    public class ActivitiesChangedEventArgs : EventArgs
    {
        /// <summary>The Activities involved from <see cref="ActivityManager" /> point of view.</summary>
        public readonly Activity[] Activities;

        /// <summary>Is the activity added (true) or removed (false).</summary>
        public readonly bool ActivityAdded;

        /// <summary>The changed activity by itself.</summary>
        public readonly Activity ChangedActivity;

        /// <summary>Initializes a new instance of the <see cref="ActivitiesChangedEventArgs" /> class.</summary>
        /// <param name="activities">The activities.</param>
        /// <param name="activityAdded">if set to <c>true</c> [activity added].</param>
        /// <param name="changedActivity">The changed activity.</param>
        public ActivitiesChangedEventArgs(Activity[] activities, bool activityAdded, Activity changedActivity)
        {
            // The array is stored by reference, not copied, so later changes to it show through
            // these args.
            Activities = activities;
            ActivityAdded = activityAdded;
            ChangedActivity = changedActivity;
        }
    }

    /// <summary>
    ///     Holds data on for events for an <see cref="ActivityTreeItem" />" />
    /// </summary>
    [Serializable]
    public class ActivityTreeChangedEventArgs : EventArgs
    {
        /// <summary>Non-typed (primitive) value of an actual flag.</summary>
        public readonly bool ChildAdded;

        /// <summary>The activity object in question.</summary>
        public readonly Activity ChildActivity;

        /// <summary>The activity tree in question.</summary>
        public readonly ActivityCollection ParentActivity;

        /// <summary>Initializes a new instance of the <see cref="ActivityTreeChangedEventArgs" /> class.</summary>
        /// <param name="parentActivity">The parent activity.</param>
        /// <param name="childActivity">The child activity.</param>
        /// <param name="added">The added.</param>
        public ActivityTreeChangedEventArgs(ActivityCollection parentActivity, Activity childActivity, bool added)
        {
            ParentActivity = parentActivity;
            ChildActivity = childActivity;
            ChildAdded = added;
        }
    }

    /// <summary>
    ///     Holds a collection of activities
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class SponsorableActivityCollection : ActivityCollection, Runtime.Remoting.Lifetime.IRequestSponsorship
    {
        #region Construction, serialization

        /// <summary>
        ///     Constructor for creating a new <see cref="ActivityCollection" />
        /// </summary>
        /// <param name="key">The identifier (internal identifier) for this instance</param>
        /// <param name="description">The description camming from a GUI</param>
        public SponsorableActivityCollection(string key, string description) : base(key, description)
        {
        }

        /// <summary>
        ///     Constructor for deserialization
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public SponsorableActivityCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region SponsorshipRequest event

        /// <summary>
        ///     Hooks on <see cref="ActivityCollection.OnActivityTreeChanged" /> using
        ///     <see cref="ActivityCollection.OnActivityTreeChanged" />,
        ///     and calls <see cref="SponsorshipRequest" />
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        /// <param name="added">if set to <c>true</c> [added].</param>
        protected override void OnActivityTreeChanged(ActivityCollection parent, Activity child, bool added)
        {
            if (sponsorshipRequest != null)
            {
                LogEvent(Logging.EventLevel.Infrastructure,
                    "Firing SponsorshipRequest (" + sponsorshipRequest.GetInvocationList().Length + ")");
                // Every listener is invoked even if an earlier one throws; the failures come back
                // collected instead of stopping the loop.
                InvokedDelegateException[] exceptions =
                    EventsHelper.UnsafeFire(sponsorshipRequest, this,
                        new Runtime.Remoting.Lifetime.SponsorshipRequestEventArgs(child));
                if (exceptions.Length > 0)
                {
                    // Only the first failure is logged and rethrown; the others are discarded, and
                    // the base notification below is then skipped.
                    LogUnhandledException(LogCategory.ErrorOnActivityTreeChanged, exceptions[0].Exception);
                    throw exceptions[0].Exception;
                }
            }

            // Listeners for the sponsorship request run before the base tree-change notification,
            // so a remote sponsor is in place before others react to the change.
            base.OnActivityTreeChanged(parent, child, added);
        }

        /// <summary>Internal delegate</summary>
        [NonSerialized] private Runtime.Remoting.Lifetime.SponsorshipRequestEventHandler sponsorshipRequest;

        /// <summary>
        ///     Fires when a sponsorship request comes to this instance. This happens whenever an activity is added while activities
        ///     _are not_ added locally, but remotely.
        /// </summary>
        public virtual event Runtime.Remoting.Lifetime.SponsorshipRequestEventHandler SponsorshipRequest
        {
            add
            {
                LogEvent(Logging.EventLevel.Infrastructure, "someone handling SponsorshipRequest's");
                // Each remote target in the invocation list is registered with the sponsorship
                // manager before the handler is attached, so it is known by the time the first
                // request fires.
                foreach (Delegate publicListener in value.GetInvocationList())
                {
                    string method = publicListener.Method.Name;
                    // A static handler has a null Target, so it causes a NullReferenceException
                    // here and in the remove accessor.
                    string eventName = publicListener.Target.GetType().Name;
                    Runtime.Remoting.Lifetime.SponsorshipManager.RegisterIfClientCares(
                        publicListener.Target as MarshalByRefObject);
                }

                sponsorshipRequest += value;
            }

            remove
            {
                // Unregistration mirrors the add accessor, so each registered target is released
                // when its handler is removed.
                foreach (Delegate publicListener in value.GetInvocationList())
                {
                    string method = publicListener.Method.Name;
                    string eventName = publicListener.Target.GetType().Name;
                    Runtime.Remoting.Lifetime.SponsorshipManager.UnregisterIfClientCares(
                        publicListener.Target as MarshalByRefObject);
                }

                sponsorshipRequest -= value;
            }
        }

        /// <summary>
        ///     Gets the activities of this collection whose sponsorship is to be unregistered.
        /// </summary>
        /// <returns>The activities of this collection.</returns>
        public MarshalByRefObject[] GetSponseesToUnregister()
        {
            List<MarshalByRefObject> sponsees = new List<MarshalByRefObject>();
            foreach (Activity activity in this)
            {
                // The cast throws InvalidCastException for any activity that is not a
                // MarshalByRefObject.
                sponsees.Add((MarshalByRefObject)activity);
            }

            // An empty collection returns an empty array rather than null.
            return sponsees.ToArray();
        }

        #endregion
    }

    /// <summary>
    ///     Holds subscription event data for <see cref="Helpers.DynamicSubscriber" />
    /// </summary>
    [Serializable]
    public class SubscriptionEventArgs : EventArgs
    {
        /// <summary>The publisher of events</summary>
        public readonly object Publisher;

        /// <summary>The subscribed eventname</summary>
        public readonly string EventName;

        /// <summary>The subscriber that subscribed</summary>
        public readonly Delegate Subscriber;

        private bool isSubscribed;

        /// <summary>
        ///     Is the subscriber subscribed
        /// </summary>
        /// <value><c>true</c> if this instance is subscribed; otherwise, <c>false</c>.</value>
        public bool IsSubscribed
        {
            get { return isSubscribed; }
            set { isSubscribed = value; }
        }

        ///<summary>
        ///     Constructor
        ///</summary>
        ///<param name="publisher">Publisher of events for the event subscription</param>
        ///<param name="eventName">Subscribed event name</param>
        ///<param name="subscriber">Subscriber that subscribed to the event</param>
        public SubscriptionEventArgs(object publisher, string eventName, Delegate subscriber)
        {
            Publisher = publisher;
            EventName = eventName;
            Subscriber = subscriber;
            // A subscription starts out unsubscribed; the handler that receives these args sets
            // IsSubscribed to report the outcome.
            isSubscribed = false;
        }
    }

    /// <summary>Provides evendata for a progress event.</summary>
    public class ProgressEventArgs : EventArgs
    {
        private bool cancelled;

        private int progressPercent;

        private string progressString;

        ///<summary>Constructor</summary>
        ///<param name="progressPercent">The percentage that was finished, as an integer</param>
        ///<param name="progressString">What occurred while there was progress.</param>
        public ProgressEventArgs(int progressPercent, string progressString)
        {
            this.progressPercent = progressPercent;
            // progressString is stored as given and may be null; only the one-argument constructor
            // guarantees an empty string.
            this.progressString = progressString;
        }

        ///<summary>Constructor</summary>
        ///<param name="progressPercent">The percentage that was finished, as an integer</param>
        public ProgressEventArgs(int progressPercent) : this(progressPercent, string.Empty)
        {
        }

        /// <summary>The percentage that was finished, as an integer</summary>
        public int ProgressPercent
        {
            get { return progressPercent; }
        }

        /// <summary>What occurred while there was progress.</summary>
        public string ProgressString
        {
            get { return progressString; }
        }

        /// <summary>If true, cancels whatever process fired the ProcessPart.Increments()</summary>
        public bool Cancelled
        {
            get { return cancelled; }
            // Settable so a handler can ask the process that raised the event to stop; the process
            // must read it back after firing.
            set { cancelled = value; }
        }
    }

    /// <summary>
    ///     Represents a part of a progress.
    /// </summary>
    public class ProgressPart
    {
        private long progressCounter;

        private long progressStep;

        private ProgressState progressState;

        private int progressMaximum;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="percentToUse">The percent span of the total progress</param>
        /// <param name="totalIncrements">Total amount of increments that will be done</param>
        /// <param name="progressState">Progress state that this part belongs to</param>
        public ProgressPart(int percentToUse, long totalIncrements, ProgressState progressState)
        {
            // Integer division: 250 increments over 10 percent gives a step of 25, so every 25
            // Increment calls add one percent; any remainder is dropped. A percentToUse of zero
            // throws DivideByZeroException.
            progressStep = totalIncrements / percentToUse;
            this.progressState = progressState;
            // The maximum is fixed at construction from the state's current progress, so a part
            // must be created only after earlier parts have advanced the shared state.
            progressMaximum = progressState.Progress + percentToUse;
        }

        /// <summary>
        ///     Call this method when an increment is done; the progress state advances by one percent
        ///     each time a step's worth of increments is reached, up to this part's maximum.
        /// </summary>
        public void Increment()
        {
            // Once the part has used its whole percent span, further increments are ignored, so a
            // part never pushes progress into the span of the next part.
            if (progressState.Progress >= progressMaximum)
                return;

            progressCounter++;

            // When totalIncrements is smaller than percentToUse the step is zero, and every
            // increment then adds one percent until the maximum is reached.
            if (progressCounter >= progressStep)
            {
                progressState.Progress++;
                progressCounter = 0;
            }
        }

        /// <summary>
        ///     Call when the process belonging to this part is done.
        /// </summary>
        public void Complete()
        {
            // Sets progress to the maximum so that dropped remainders from the step division never
            // leave the total short of this part's span.
            progressState.Progress = progressMaximum;
        }
    }
}
