using System;

namespace WelmeVio.Scheduling.Flexible.Specification {
	/// <summary>
	/// a collection of HourMinuteSpecification objects
	/// </summary>
	[Serializable()]
	public class HourMinuteSpecificationCollection : HourMinuteSpecification, System.Collections.IList {
		#region internal members
		/// <summary>
		/// adds <paramref name="value"/> to the list
		/// </summary>
		/// <param name="value"><paramref name="value"/> to add</param>
		/// <returns></returns>
		public int Add(HourMinuteSpecification value) {
			return list.Add(value);
		}
		int System.Collections.IList.Add(object value) {
			if (!(value is HourMinuteSpecification)) {
				// This rejects anything that is not an HourMinuteSpecification, keeping the list
				// to that type only.
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Add must be a MinuteSpecification");
			}
			return list.Add((HourMinuteSpecification)value);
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
		public bool Contains(HourMinuteSpecification value) {
			return list.Contains(value);
		}
		bool System.Collections.IList.Contains(object value) {
			if (!(value is HourMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Contains must be a MinuteSpecification");
			}
			return list.Contains((HourMinuteSpecification)value);
		}
		/// <summary>
		/// returns the first location of the given <paramref name="value"/> or -1 if not found
		/// </summary>
		/// <param name="value"><paramref name="value"/> to find</param>
		/// <returns>the location of the given <paramref name="value"/> or -1 if not found</returns>
		public int IndexOf(HourMinuteSpecification value) {
			return list.IndexOf(value);
		}
		int System.Collections.IList.IndexOf(object value) {
			if (!(value is HourMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.IndexOf must be a MinuteSpecification");
			}
			return list.IndexOf((HourMinuteSpecification)value);
		}
		/// <summary>
		/// inserts <paramref name="value"/> into the list at the index specified <paramref name="index"/>
		/// </summary>
		/// <param name="index">location to insert the value</param>
		/// <param name="value">value to insert</param>
		public void Insert(int index, HourMinuteSpecification value) {
			list.Insert(index, value);
		}
		void System.Collections.IList.Insert(int index, object value) {
			if (!(value is HourMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Insert must be a MinuteSpecification");
			}
			list.Insert(index, (HourMinuteSpecification)value);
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
		public void Remove(HourMinuteSpecification value) {
			list.Remove(value);
		}
		void System.Collections.IList.Remove(object value) {
			if (!(value is HourMinuteSpecification)) {
				throw new ArgumentException("Argument to MinuteSpecificationCollection.Remove must be a MinuteSpecification");
			}
			list.Remove((HourMinuteSpecification)value);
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
		public HourMinuteSpecification this[int index] {
			get {
				return (HourMinuteSpecification)list[index];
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
				if (!(value is HourMinuteSpecification)) {
					throw new ArgumentException("Argument to MinuteSpecificationCollection.Item {set} must be a MinuteSpecification");
				}
				list[index] = (HourMinuteSpecification)value;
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
		public HourMinuteSpecificationCollection() {
			System.Collections.ArrayList underlyingList = new System.Collections.ArrayList();
			// The synchronized wrapper locks single calls, but enumeration still needs SyncRoot to
			// be locked by the caller.
			list = System.Collections.ArrayList.Synchronized(underlyingList);
		}
		#endregion
	}
	/// <summary>
	/// a special specification for minutes of the hour
	/// </summary>
	[Serializable()]
	public class HourMinuteSpecification : MinuteSpecification {
		#region public members
		/// <summary>
		/// specification for every minute of the hour
		/// </summary>
		public static HourMinuteSpecification EveryMinute = CreateRegular(0, 1);
		/// <summary>
		/// constructor with a starting minute and frequency which returns a specification in sequence until the end of the hour
		/// </summary>
		/// <param name="startMinute">first number in the sequence, subsequent values are <paramref name="frequency"/> minutes away</param>
		/// <param name="frequency">the number of minutes between each number after <paramref name="startMinute"/></param>
		/// <returns>HourMinuteSpecification object</returns>
		public static HourMinuteSpecification CreateRegular(int startMinute, int frequency) {
			return CreateRegular(startMinute, frequency, null);
		}
		/// <summary>
		/// constructor with a starting minute and frequency which returns a specification in sequence until the end of the hour
		/// </summary>
		/// <param name="startMinute">first number in the sequence, subsequent values are <paramref name="frequency"/> minutes away</param>
		/// <param name="frequency">the number of minutes between each number after <paramref name="startMinute"/></param>
		/// <param name="exclusion">HourMinuteSpecification object to not include for valid results</param>
		/// <returns>HourMinuteSpecification object</returns>
		public static HourMinuteSpecification CreateRegular(int startMinute, int frequency, HourMinuteSpecification exclusion) {
			HourMinuteSpecification specification = new HourMinuteSpecification();
			Specification.InitializeRegular(specification, startMinute, frequency, exclusion);
			return specification;
		}
		/// <summary>
		/// returns a range of numbers
		/// </summary>
		/// <param name="startMinute">first number in the initial range returned</param>
		/// <param name="endMinute">last number in the specification</param>
		/// <returns>HourMinuteSpecification object</returns>
		public static HourMinuteSpecification CreateRange(int startMinute, int endMinute) {
			return CreateRange(startMinute, endMinute, null);
		}
		/// <summary>
		/// returns a range of numbers
		/// </summary>
		/// <param name="startMinute">first number in the initial range returned</param>
		/// <param name="endMinute">last number in the specification</param>
		/// <param name="exclusion">HourMinuteSpecification object to not include for valid results</param>
		/// <returns>HourMinuteSpecification object</returns>
		public static HourMinuteSpecification CreateRange(int startMinute, int endMinute, HourMinuteSpecification exclusion) {
			HourMinuteSpecification specification = new HourMinuteSpecification();
			Specification.InitializeRange(specification, startMinute, endMinute, exclusion);
			return specification;
		}
		/// <summary>
		/// returns only the number passed as an argument
		/// </summary>
		/// <param name="minute">number to return</param>
		/// <returns>HourMinuteSpecification object</returns>
		public static HourMinuteSpecification CreateSingle(int minute) {
			HourMinuteSpecification specification = new HourMinuteSpecification();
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
			// Minutes within an hour run from 0 to 59.
			return 59;
		}
		/// <summary>
		/// see period specification
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public override int ItemFromTime(TimeSpan time) {
			// Only the minute part is used, so 02:07 and 15:07 are both item 7.
			return time.Minutes;
		}
		/// <summary>
		/// see period specification
		/// </summary>
		/// <param name="item"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		protected override TimeSpan TimeFromItem(int item, TimeSpan time) {
			// The result keeps the whole-hour part of time and replaces the minutes with item. For
			// example, a time of 14:40 with item 15 gives 14:15, which is earlier than time and so
			// returns MinValue.
			TimeSpan result = new TimeSpan((int)time.TotalHours, item, 0);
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
				// A single minute is padded to two digits, for example 5 becomes "05", so it reads
				// as the minutes part of a clock time.
				return base.ToString().PadLeft(2, '0');
			} else {
				return "Minutes: " + base.ToString();
			}
		}
		#endregion
		#region protected members
		/// <summary>
		/// constructor .  for serialization.
		/// </summary>
		protected HourMinuteSpecification() {
		}
		#endregion
	}
}
