using System;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using WelmeVio.Serialization.UnRemoting;
using WelmeVio.Settings;

namespace WelmeVio.Activities
{
	/// <summary>
	/// A Collection of Activity objects.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ActivityCollection : Activity, IEnumerable
	{
		#region Instance Data
		/// <summary>
		/// Only the list is persisted; the key table is rebuilt from it in OnDeserialization.
		/// </summary>
		[Setting]
		private ArrayList subActivityList;
		
		/// <summary>
		/// Lookup by key that mirrors subActivityList; every add must go into both so the two stay
		/// in step.
		/// </summary>
		[NonSerialized]
		private Hashtable subActivityHash;
		#endregion
		#region Properties
        /// <summary>
        /// Stored only; nothing in this class reads it to decide what is shown.
        /// </summary>
        [Setting]
        private bool displayChildrenByDefault;

        public bool DisplayChildrenByDefault
        {
            get
            {
                return this.displayChildrenByDefault;
            }
            set
            {
                this.displayChildrenByDefault = value;
            }
        }
		/// <summary>
		/// An index-based accessor to this collection.
		/// </summary>
		public virtual Activity this[int index]
		{
			// Throws ArgumentOutOfRangeException for an index outside 0..NumSubActivities-1.
			get
			{
				return (Activity)subActivityList[index];
			}
		}

		/// <summary>
		/// A key-based accessor to this collection.
		/// </summary>
		public virtual Activity this[string key]
		{
			get
			{
				// Hashtable returns null rather than throwing when the key is absent.
				return (Activity) subActivityHash[key];
			}
		}
		#endregion

		#region Constructor
		#pragma warning disable CS1573 // Parameter 'displayChildrenByDefault' has no matching param tag in the XML comment for 'ActivityCollection.ActivityCollection(string, string, bool)' (but other parameters do)

		/// <summary>
		/// Constructs an ActivityCollection object.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		public ActivityCollection(string key, string description) : this(key, description, true)
		{
		}
		#endregion
		/// <summary>
		/// Constructs an ActivityCollection object.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		/// 
		
		public ActivityCollection(string key, string description, bool displayChildrenByDefault) : base(key, description) {
            // Set before BuildLists so the flag is in place before any child can be added.
            this.displayChildrenByDefault = displayChildrenByDefault;
			BuildLists(null);
		}
		#pragma warning restore CS1573

		#region Metadata
		/// <summary>
		/// Whether or not this ActivityCollection has SubActivities.
		/// </summary>
		public override bool HasSubActivities {
			get { return (subActivityList.Count > 0); }
		}

		/// <summary>
		/// The number of SubActivities that this ActivityCollection has.
		/// </summary>
		public override int NumSubActivities {
			get { return subActivityList.Count; }
		}
		#endregion

		#region Methods
		#region Collection methods
		/// <summary>
		/// Returns an ActivityCollection that was added to this collection.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		public virtual ActivityCollection AddActivityCollection(string key, string description)
		{
			// The new child always gets displayChildrenByDefault = true through the two-argument
			// constructor.
			return (ActivityCollection) AddActivity(new ActivityCollection(key, description));
		}

		/// <summary>
		/// Returns an ActivityAtomic that was added to this collection.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		public virtual ActivityAtomic AddActivityAtomic(string key, string description)
		{
			return (ActivityAtomic) AddActivity(new ActivityAtomic(key, description));
		}

		/// <summary>
		/// Returns an ActivityProgressive that was added to this collection.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		/// <param name="type">The type of activity being described.</param>
		public virtual ActivityProgressive AddActivityProgressive(string key, string description, ProgressType type)
		{
			return (ActivityProgressive) AddActivity(new ActivityProgressive(key, description, type));
		}

		/// <summary>
		/// Adds a child and wires its events so changes anywhere below bubble up through this
		/// collection.
		/// </summary>
		internal Activity AddActivity(Activity activity)
		{
			// Runs before either store is touched, so a duplicate key leaves both the list and the
			// table unchanged.
			CheckKeyUniqueness(activity.Key);

			subActivityList.Add(activity);
			// Hashtable.Add also throws on a null key, but by then the child is already in the
			// list.
			subActivityHash.Add(activity.Key, activity);

			// Children raise the internal events, which this collection re-raises as its own, so a
			// listener on the root hears about every level.
			activity.InternalActivityStatusChanged += new ActivityChangedEventHandler(Activity_ActivityStatusChanged);
			activity.InternalActivityProgressChanged += new ActivityChangedEventHandler(Activity_ActivityProgressChanged);
			activity.InternalActivityDetailChanged += new ActivityChangedEventHandler(Activity_ActivityDetailChanged);
			activity.InternalActivityTreeChanged += new ActivityTreeChangedEventHandler(Activity_ActivityTreeChanged);
            // Raised only after the child is stored and wired, so a handler can already find it by
            // key.
            this.OnActivityTreeChanged(this, activity, true);
			return (activity);
		}
		#endregion

		#region Event Handling
		private void Activity_ActivityStatusChanged(object sender, ActivityEventArgs args)
		{
			// Forwards the safe copy, so subscribers higher up see the same snapshot the child
			// produced.
			this.OnActivityStatusChanged(args.SafeActivity);
		}

		private void Activity_ActivityProgressChanged(object sender, ActivityEventArgs args)
		{
			this.OnActivityProgressChanged(args.SafeActivity);
		}

		private void Activity_ActivityDetailChanged(object sender, ActivityEventArgs args)
		{
			this.OnActivityDetailChanged(args.SafeActivity);
		}

		private void Activity_ActivityTreeChanged(object sender, ActivityTreeChangedEventArgs args)
		{
            // Keeps the original parent and child rather than this collection, so the root learns
            // where in the tree the change happened.
            this.OnActivityTreeChanged(args.ParentActivity, args.ChildActivity, args.ChildAdded);
		}
		#endregion

		#region Enumerator
		/// <summary>
		/// Gets an enumerator that enumerates over this collection.
		/// </summary>
		/// <returns>An IEnumerator for a foreach loop.</returns>
		public virtual IEnumerator GetEnumerator()
		{
			return subActivityList.GetEnumerator();
		}
		#endregion

		#region Clone
		/// <summary>
		/// Clones this ActivityCollection instance to create a new ActivityCollection.
		/// </summary>
		/// <returns>A new Activity that has clones of the child Activity instances assigned to it.</returns>
		public override Activity Clone()
		{
			// The base copy gets a new identity and none of the source's listeners, so neither it
			// nor a cloned child stays wired to the original tree. It still shares the child list
			// and table with the source; BuildLists below replaces them so the copy gets its own.
			ActivityCollection newActivityCollection = (ActivityCollection) base.Clone();
			// Passing the source deep-copies each child and re-wires its events to the clone
			// rather than the source.
			newActivityCollection.BuildLists(this);
			return (newActivityCollection);
		}
		#endregion

		/// <summary>
		/// Initializes all ArrayLists and Hashtables.
		/// </summary>
		/// <remarks>
		/// Used by the constructor and by the Clone method to initialize a new ActivityCollection.
		/// </remarks>
		/// <param name="from">The ActivityCollection from which to initialize the lists.</param>
		private void BuildLists(ActivityCollection from)
		{
			// Both stores are synchronized wrappers so children can be added from several threads.
			subActivityList = ArrayList.Synchronized(new ArrayList());
			subActivityHash = Hashtable.Synchronized(new Hashtable());

			if (from != null)
			{
				// Enumerates the source's list while writing to this instance's new list, so the
				// two never overlap.
				foreach (Activity activity in from)
				{
					// Each child is cloned and added through AddActivity, so the copy keeps unique
					// keys and gets its own event wiring.
					AddActivity(activity.Clone());
				}
			}
		}
		/// <summary>
		/// Method to be called when this type is deserialized.
		/// </summary>
		/// <remarks>
		/// Normally, Hashtables are built by the constructors of their contained objects.
		/// This is less useful during deserealization since the state of this object cannot
		/// be manifest in its constructor.  Because of this, consider the application to be
		/// obligated to rebuild non-synchronized data structures during deserialization.
		/// </remarks>
		/// <param name="sender">The object that initiated the callback. The functionality for this parameter is not yet implemented.</param>
		public override void OnDeserialization(object sender)
		{
			// Base state is restored first so the children found below belong to a complete
			// object.
			base.OnDeserialization (sender);
			// The table is NonSerialized, so after deserialization it is always null here and must
			// be recreated.
			if (subActivityHash == null)
			{
				subActivityHash = Hashtable.Synchronized(new Hashtable());
			}
			// Null entries are purged before keys are read, since activity.Key on a null entry
			// would throw.
			while (subActivityList.Contains(null))
			{
				subActivityList.Remove(null);
			}
			foreach (Activity activity in subActivityList)
			{
				// Indexer assignment, not Add, so a repeated key keeps the last entry instead of
				// throwing.
				subActivityHash[activity.Key] = activity;
			}
		}

		private void CheckKeyUniqueness(string key)
		{
			if (subActivityHash.ContainsKey(key))
			{
				throw new ArgumentException("An activity with the key \"" + key + "\" already exists. Keys must be unique within this ActivityCollection.", "key");
			}
		}

		#region Deserialize
		/// <summary>
		/// Constructs an ActivityCollection object during deserialization.
		/// </summary>
		/// <param name="info">The place to get the values from during deserialization.</param>
		/// <param name="context">The context being used during deserialization.</param>
		public ActivityCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion

		#region ToString
		/// <summary>
		/// Returns a string representation of this ActivityCollection.
		/// </summary>
		/// <returns>A string representation of this ActivityCollection.</returns>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder(GetCollectionBaseString());
			stringBuilder.AppendLine();
			foreach(string childString in GetChildStrings())
			{
				stringBuilder.AppendLine(childString);
			}
			return stringBuilder.ToString();
		}

		internal string GetCollectionBaseString()
		{
			return (base.ToString() + ":");
		}

		private ArrayList GetChildStrings()
		{
			ArrayList al = new ArrayList();
			return (GetChildStrings(al, 0));
		}

		internal ArrayList GetChildStrings(ArrayList al, int level)
		{
			// Produces level + 1 tabs, e.g. level 0 gives one tab and level 2 gives three.
			string tabs = "\t".PadLeft(level + 1, '\t');
			foreach(Activity activity in subActivityList)
			{
				// Nested collections print only their own header here and then recurse one level
				// deeper for their children.
				if (activity is ActivityCollection)
				{
					ActivityCollection ac = activity as ActivityCollection;
					al.Add(tabs + ac.GetCollectionBaseString());
					ac.GetChildStrings(al, level + 1);
				}
				else
				{
					al.Add(tabs + activity.ToString());
				}
			}
			return al;
		}
		#endregion
		#endregion
	}
}
