using System;

namespace WelmeVio.Scheduling.Flexible.Specification {
	/// <summary>
	/// a collection of DayMinuteSpecification objects
	/// </summary>
	[Serializable()]
	public class DayMinuteSpecificationCollection : DayMinuteSpecification, System.Collections.IList {
		#region internal members
		/// <summary>
		/// adds <paramref name="value"/> to the list
		/// </summary>
		/// <param name="value"><paramref name="value"/> to add</param>
		/// <returns></returns>
		public int Add(DayMinuteSpecification value) {
			return list.Add(value);
		}
		int System.Collections.IList.Add(object value) {
			if (!(value is DayMinuteSpecification)) {
				// The typed overload adds directly. This untyped one rejects other types so the
				// list only ever holds DayMinuteSpecification objects.
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Add must be a MinuteSpecification");
			}
			return list.Add((DayMinuteSpecification)value);
		}
		/// <summary>
		/// see base
		/// </summary>
		public void Clear() {
			list.Clear();
		}
		/// <summary>
		/// returns whether or not <paramref name="value"/> is in the list
		/// </summary>
		/// <param name="value"><paramref name="value"/> to check for</param>
		/// <returns>true if it is in the list; false otherwise</returns>
		public bool Contains(DayMinuteSpecification value) {
			return list.Contains(value);
		}
		bool System.Collections.IList.Contains(object value) {
			if (!(value is DayMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Contains must be a MinuteSpecification");
			}
			return list.Contains((DayMinuteSpecification)value);
		}
		/// <summary>
		/// returns the first location of the given <paramref name="value"/> or -1 if not found
		/// </summary>
		/// <param name="value"><paramref name="value"/> to find</param>
		/// <returns>the location of the given <paramref name="value"/> or -1 if not found</returns>
		public int IndexOf(DayMinuteSpecification value) {
			return list.IndexOf(value);
		}
		int System.Collections.IList.IndexOf(object value) {
			if (!(value is DayMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.IndexOf must be a MinuteSpecification");
			}
			return list.IndexOf((DayMinuteSpecification)value);
		}
		/// <summary>
		/// inserts <paramref name="value"/> into the list at the index specified <paramref name="index"/>
		/// </summary>
		/// <param name="index">location to insert the value</param>
		/// <param name="value">value to insert</param>
		public void Insert(int index, DayMinuteSpecification value) {
			list.Insert(index, value);
		}
		void System.Collections.IList.Insert(int index, object value) {
			if (!(value is DayMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Insert must be a MinuteSpecification");
			}
			list.Insert(index, (DayMinuteSpecification)value);
		}
		/// <summary>
		/// see base
		/// </summary>
		public bool IsFixedSize {
			get {
				return list.IsFixedSize;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		public bool IsReadOnly {
			get {
				return list.IsReadOnly;
			}
		}
		/// <summary>
		/// removes <paramref name="value"/> from the list
		/// </summary>
		/// <param name="value">value to remove</param>
		public void Remove(DayMinuteSpecification value) {
			list.Remove(value);
		}
		void System.Collections.IList.Remove(object value) {
			if (!(value is DayMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Remove must be a MinuteSpecification");
			}
			list.Remove((DayMinuteSpecification)value);
		}
		/// <summary>
		/// removes the value at the specified index
		/// </summary>
		/// <param name="index">location of the value to remove</param>
		public void RemoveAt(int index) {
			list.RemoveAt(index);
		}
		/// <summary>
		/// Indexer property that returns a value specified by <paramref name="index"/>
		/// </summary>
		public DayMinuteSpecification this[int index] {
			get {
				return (DayMinuteSpecification)list[index];
			}
			set {
				list[index] = value;
			}
		}
		object System.Collections.IList.this[int index] {
			get {
				return list[index];
			}
			set {
				if (!(value is DayMinuteSpecification)) {
					throw new ArgumentException("Argument to MinuteSpecificationCollection.Item {set} must be a MinuteSpecification");
				}
				list[index] = (DayMinuteSpecification)value;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index) {
			list.CopyTo(array, index);
		}
		/// <summary>
		/// see base
		/// </summary>
		public int Count {
			get {
				return list.Count;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		public bool IsSynchronized {
			get {
				return list.IsSynchronized;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		public object SyncRoot {
			get {
				return list.SyncRoot;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <returns></returns>
		public System.Collections.IEnumerator GetEnumerator() {
			return list.GetEnumerator();
		}
		#endregion
		#region protected members
		/// <summary>
		/// the underlying synchronized collection
		/// </summary>
		private System.Collections.ArrayList list;
		/// <summary>
		/// constructor that initializes the underlying collection
		/// </summary>
		public DayMinuteSpecificationCollection() {
			System.Collections.ArrayList underlyingList = new System.Collections.ArrayList();
			// The list is wrapped as synchronized, so each single call is locked. Enumerating it
			// is not covered by that lock.
			list = System.Collections.ArrayList.Synchronized(underlyingList);
		}
		#endregion
	}
	/// <summary>
	/// a special specification for minutes of the day
	/// </summary>
	[Serializable()]
	public class DayMinuteSpecification : MinuteSpecification {
		#region public members
		/// <summary>
		/// specification for every minute of the day
		/// </summary>
		public static DayMinuteSpecification EveryMinute = CreateRegular(0, 1);
		/// <summary>
		/// constructor with a starting minute and frequency which returns a specification in sequence until the end of day
		/// </summary>
		/// <param name="startMinute">first number in the sequence, subsequent values are <paramref name="frequency"/> minutes away</param>
		/// <param name="frequency">the number of minutes between each number after <paramref name="startMinute"/></param>
		/// <returns>DayMinuteSpecification object</returns>
		public static DayMinuteSpecification CreateRegular(int startMinute, int frequency) {
			return CreateRegular(startMinute, frequency, null);
		}
		/// <summary>
		/// constructor with a starting minute and frequency which returns a specification in sequence until the end of day
		/// </summary>
		/// <param name="startMinute">first number in the sequence, subsequent values are <paramref name="frequency"/> minutes away</param>
		/// <param name="frequency">the number of minutes between each number after <paramref name="startMinute"/></param>
		/// <param name="exclusion">DayMinuteSpecification object to not include for valid results</param>
		/// <returns>DayMinuteSpecification object</returns>
		public static DayMinuteSpecification CreateRegular(int startMinute, int frequency, DayMinuteSpecification exclusion) {
			DayMinuteSpecification specification = new DayMinuteSpecification();
			Specification.InitializeRegular(specification, startMinute, frequency, exclusion);
			return specification;
		}
		/// <summary>
		/// returns a range of numbers
		/// </summary>
		/// <param name="startMinute">first number in the initial range returned</param>
		/// <param name="endMinute">last number in the specification</param>
		/// <returns>DayMinuteSpecification object</returns>
		public static DayMinuteSpecification CreateRange(int startMinute, int endMinute) {
			return CreateRange(startMinute, endMinute, null);
		}
		/// <summary>
		/// returns a range of numbers
		/// </summary>
		/// <param name="startMinute">first number in the initial range returned</param>
		/// <param name="endMinute">last number in the specification</param>
		/// <param name="exclusion">DayMinuteSpecification object to not include for valid results</param>
		/// <returns>DayMinuteSpecification object</returns>
		public static DayMinuteSpecification CreateRange(int startMinute, int endMinute, DayMinuteSpecification exclusion) {
			DayMinuteSpecification specification = new DayMinuteSpecification();
			Specification.InitializeRange(specification, startMinute, endMinute, exclusion);
			return specification;
		}
		/// <summary>
		/// returns only the number passed as an argument
		/// </summary>
		/// <param name="minute">number to return</param>
		/// <returns>DayMinuteSpecification object</returns>
		public static DayMinuteSpecification CreateSingle(int minute) {
			DayMinuteSpecification specification = new DayMinuteSpecification();
			Specification.InitializeSingle(specification, minute);
			return specification;
		}
		#endregion
		#region internal members
		/// <summary>
		/// see base
		/// </summary>
		/// <returns></returns>
		protected override int MaxItem() {
			// There are 1440 minutes in a day, numbered 0 to 1439.
			return 1439;
		}
		/// <summary>
		/// see period specification
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public override int ItemFromTime(TimeSpan time) {
			// The modulo wraps times of a day or longer back into a single day. For example, 25:10
			// is 1510 minutes, which becomes item 70.
			return (int)(time.TotalMinutes % (MaxItem() + 1));
		}
		/// <summary>
		/// see period specification
		/// </summary>
		/// <param name="item"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		protected override TimeSpan TimeFromItem(int item, TimeSpan time) {
			// The item is minutes since midnight. Any item that falls before time yields
			// TimeSpan.MinValue, so a search never moves backward.
			TimeSpan result = new TimeSpan(0, item, 0);
			if (time > result) {
				return TimeSpan.MinValue;
			} else {
				return result;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return "Minutes: " + base.ToString();
		}
		#endregion
		#region protected members
		/// <summary>
		/// constructor.  for serialization
		/// </summary>
		protected DayMinuteSpecification() {
		}
		#endregion
	}
}
