using System;

namespace WelmeVio.Scheduling.Flexible.Specification {
	/// <summary>
	/// a collection of HourSpecification objects
	/// </summary>
	[Serializable()]
	public class HourSpecificationCollection : HourSpecification, System.Collections.IList {
		#region internal members
		/// <summary>
		/// adds <paramref name="value"/> to the list
		/// </summary>
		/// <param name="value"><paramref name="value"/> to add</param>
		/// <returns></returns>
		public int Add(HourSpecification value) {
			return list.Add(value);
		}
		int System.Collections.IList.Add(object value) {
			if (!(value is HourSpecification)) {
				// This rejects anything that is not an HourSpecification, keeping the list to that
				// type only.
				throw new ArgumentException("Argument to HourSpecificationCollection.Add must be a HourSpecification");
			}
			return list.Add((HourSpecification)value);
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
		public bool Contains(HourSpecification value) {
			return list.Contains(value);
		}
		bool System.Collections.IList.Contains(object value) {
			if (!(value is HourSpecification)) {
				throw new ArgumentException("Argument to HourSpecificationCollection.Contains must be a HourSpecification");
			}
			return list.Contains((HourSpecification)value);
		}
		/// <summary>
		/// returns the first location of the given <paramref name="value"/> or -1 if not found
		/// </summary>
		/// <param name="value"><paramref name="value"/> to find</param>
		/// <returns>the location of the given <paramref name="value"/> or -1 if not found</returns>
		public int IndexOf(HourSpecification value) {
			return list.IndexOf(value);
		}
		int System.Collections.IList.IndexOf(object value) {
			if (!(value is HourSpecification)) {
				throw new ArgumentException("Argument to HourSpecificationCollection.IndexOf must be a HourSpecification");
			}
			return list.IndexOf((HourSpecification)value);
		}
		/// <summary>
		/// inserts <paramref name="value"/> into the list at the index specified <paramref name="index"/>
		/// </summary>
		/// <param name="index">location to insert the value</param>
		/// <param name="value">value to insert</param>
		public void Insert(int index, HourSpecification value) {
			list.Insert(index, value);
		}
		void System.Collections.IList.Insert(int index, object value) {
			if (!(value is HourSpecification)) {
				throw new ArgumentException("Argument to HourSpecificationCollection.Insert must be a HourSpecification");
			}
			list.Insert(index, (HourSpecification)value);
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
		public void Remove(HourSpecification value) {
			list.Remove(value);
		}
		void System.Collections.IList.Remove(object value) {
			if (!(value is HourSpecification)) {
				throw new ArgumentException("Argument to HourSpecificationCollection.Remove must be a HourSpecification");
			}
			list.Remove((HourSpecification)value);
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
		public HourSpecification this[int index] {
			get {
				return (HourSpecification)list[index];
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
				if (!(value is HourSpecification)) {
					throw new ArgumentException("Argument to HourSpecificationCollection.Item {set} must be a HourSpecification");
				}
				list[index] = (HourSpecification)value;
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
		public HourSpecificationCollection() {
			System.Collections.ArrayList underlyingList = new System.Collections.ArrayList();
			// The wrapper locks each call on its own; a sequence of calls or an enumeration is not
			// atomic.
			list = System.Collections.ArrayList.Synchronized(underlyingList);
		}
		#endregion
	}
	/// <summary>
	/// a special specification for hours of the day
	/// </summary>
	[Serializable()]
	public class HourSpecification : TimeSpecification {
		#region public members
		/// <summary>
		/// specification for every hour of the day
		/// </summary>
		public static HourSpecification EveryHour = CreateRegular(0, 1);
		/// <summary>
		/// constructor with a starting hour and frequency which returns a specification in sequence until the end of day
		/// </summary>
		/// <param name="startHour">first number in the sequence, subsequent values are <paramref name="frequency"/> hours away</param>
		/// <param name="frequency">the number of hours between each number after <paramref name="startHour"/></param>
		/// <returns>HourSpecification object</returns>
		public static HourSpecification CreateRegular(int startHour, int frequency) {
			return CreateRegular(startHour, frequency, null);
		}
		/// <summary>
		/// constructor with a starting hour and frequency which returns a specification in sequence until the end of day
		/// </summary>
		/// <param name="startHour">first number in the sequence, subsequent values are <paramref name="frequency"/> hours away</param>
		/// <param name="frequency">the number of hours between each number after <paramref name="startHour"/></param>
		/// <param name="exclusion">HourSpecification object to not include for valid results</param>
		/// <returns>HourSpecification object</returns>
		public static HourSpecification CreateRegular(int startHour, int frequency, HourSpecification exclusion) {
			HourSpecification specification = new HourSpecification();
			Specification.InitializeRegular(specification, startHour, frequency, exclusion);
			return specification;
		}
		/// <summary>
		/// returns a range of numbers
		/// </summary>
		/// <param name="startHour">first number in the initial range returned</param>
		/// <param name="endHour">last number in the specification</param>
		/// <returns>HourSpecification object</returns>
		public static HourSpecification CreateRange(int startHour, int endHour) {
			return CreateRange(startHour, endHour, null);
		}
		/// <summary>
		/// returns a range of numbers
		/// </summary>
		/// <param name="startHour">first number in the initial range returned</param>
		/// <param name="endHour">last number in the specification</param>
		/// <param name="exclusion">HourSpecification object to not include for valid results</param>
		/// <returns>HourSpecification object</returns>
		public static HourSpecification CreateRange(int startHour, int endHour, HourSpecification exclusion) {
			HourSpecification specification = new HourSpecification();
			Specification.InitializeRange(specification, startHour, endHour, exclusion);
			return specification;
		}
		/// <summary>
		/// returns only the number passed as an argument
		/// </summary>
		/// <param name="hour">number to return</param>
		/// <returns>HourSpecification object</returns>
		public static HourSpecification CreateSingle(int hour) {
			HourSpecification specification = new HourSpecification();
			Specification.InitializeSingle(specification, hour);
			return specification;
		}
		#endregion
		#region internal members
		/// <summary>
		/// see base
		/// </summary>
		/// <returns></returns>
		protected override int MaxItem() {
			// Hours of the day run from 0 to 23.
			return 23;
		}
		/// <summary>
		/// see period specification
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public override int ItemFromTime(TimeSpan time) {
			// Only the hour component is used, so a span of a day or more wraps. For example,
			// 1.02:00 is item 2.
			return time.Hours;
		}
		/// <summary>
		/// see period specification
		/// </summary>
		/// <param name="item"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		protected override TimeSpan TimeFromItem(int item, TimeSpan time) {
			// Hours before time yield TimeSpan.MinValue, so a search only moves forward within the
			// day.
			TimeSpan result = new TimeSpan(item, 0, 0);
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
			if (selection is Selections.SingleSelection) {
				// A single hour prints as the bare number with no label, so it can be combined
				// with minutes in a clock time.
				return base.ToString();
			} else {
				return "Hours: " + base.ToString();
			}
		}
		#endregion
		#region protected members
		/// <summary>
		/// constructor.  for serialization.
		/// </summary>
		protected HourSpecification() {
		}
		#endregion
	}
}
