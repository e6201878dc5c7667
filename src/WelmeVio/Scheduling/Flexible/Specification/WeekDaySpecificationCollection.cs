/*
 * Holds a list of week-day specifications inside an object that is itself a WeekDaySpecification,
 * in plain week mode, and exposes the list through IList. Typed public members forward straight to
 * a synchronized ArrayList. The explicit IList members first check that the argument is a
 * WeekDaySpecification and throw ArgumentException otherwise.
 */
using System;
using System.Collections;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class WeekDaySpecificationCollection : WeekDaySpecification, IList
	{
		/// <summary>
		/// ArrayList.Synchronized wrapper created in each constructor. Single calls lock SyncRoot,
		/// but enumeration and multi-step sequences need the caller to lock SyncRoot.
		/// </summary>
		private ArrayList list;

		public WeekDaySpecificationCollection()
		{
			ArrayList primaryList = new ArrayList();
			list = ArrayList.Synchronized(primaryList);
		}

		/// <summary>
		/// Adds one single-day specification per array entry, in array order; duplicate days are
		/// added as separate entries, and an empty array leaves the list empty.
		/// </summary>
		public WeekDaySpecificationCollection(DayOfWeek[] weekDay) : this()
		{
			foreach(DayOfWeek d in weekDay)
                this.Add(WeekDaySpecification.CreateSingle(d));
		}

		/// <summary>
		/// Int entries are taken as items 1 to 7, with Sunday as 1 and no +1 conversion.
		/// </summary>
		public WeekDaySpecificationCollection(int[] weekDay) : this()
		{
			foreach(int d in weekDay)
				this.Add(WeekDaySpecification.CreateSingle(d));
		}

		#region IList Members
		/// <summary>
		/// The typed overload accepts null, since ArrayList stores null; the IList overload rejects
		/// null because the is test is false for it.
		/// </summary>
		public int Add(WeekDaySpecification value) => list.Add(value);
		int IList.Add(object value) =>
			(value is WeekDaySpecification)
				? this.list.Add((WeekDaySpecification) value)
				: throw new ArgumentException( "Argument to WeekDaySpecificationCollection.Add must be a WeekDaySpecification" );

		/// summary>
		/// Remove all objects in the list.
		/// </summary>
		public void Clear() { this.list.Clear();}

		/// <summary>
		/// Matching uses the elements' Equals, which is reference equality unless
		/// WeekDaySpecification overrides it.
		/// </summary>
		public bool Contains(WeekDaySpecification value) { return this.list.Contains(value);}
		bool IList.Contains(object value) => (value is WeekDaySpecification) ? this.list.Contains((WeekDaySpecification) value) : throw new ArgumentException( "Argument to WeekDaySpecificationCollection.Contains must be a WeekDaySpecification" );

		public int IndexOf(WeekDaySpecification value) {
				return this.list.IndexOf(value);
		}
		int IList.IndexOf(object value) =>
			(value is WeekDaySpecification)
				? this.list.IndexOf((WeekDaySpecification) value)
				: throw new ArgumentException( "Argument to WeekDaySpecificationCollection.IndexOf must be a WeekDaySpecification" );
		public void Insert(int index, WeekDaySpecification value)
		{
			this.list.Insert(index, value);
		}
		void IList.Insert(int index, object value) {
			if (value is WeekDaySpecification) {
				this.list.Insert(index, (WeekDaySpecification) value);
			}
			else{
				throw new ArgumentException( "Argument to WeekDaySpecificationCollection.Insert must be a WeekDaySpecification" );
			}
		}


		#region IList Fields
		public bool IsFixedSize { get { return this.list.IsFixedSize;}}
		public bool IsReadOnly { get { return this.list.IsReadOnly;}}
		#endregion

		public void Remove(WeekDaySpecification value) {  this.list.Remove(value);}
		void IList.Remove(object value) {
			if (value is WeekDaySpecification) {
				this.list.Remove((WeekDaySpecification) value);
			}
			else throw new ArgumentException( "Argument to WeekDaySpecificationCollection.Remove must be a WeekDaySpecification" );
		}

		public void RemoveAt(int index) { this.list.RemoveAt(index);}

		/// <summary>
		/// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from ArrayList.
		/// </summary>
		public WeekDaySpecification this[int index] { get { return (WeekDaySpecification)list[index];} set { list[index] = value;}}
		object IList.this[int index] {
			get { return this.list[index]; }
			set {
				if (value is WeekDaySpecification) {
					this.list[index] = (WeekDaySpecification) value;
				}
				else{
					throw new ArgumentException( "Argument to WeekDaySpecificationCollection.Item {set} must be a WeekDaySpecification" );
				}
			}
		}

		#endregion


		#region ICollection Members
		/// <summary>
		/// Forwards to ArrayList.CopyTo, so the target array's element type must accept
		/// WeekDaySpecification.
		/// </summary>
		public void CopyTo(Array array, int index) { this.list.CopyTo(array,index);}

		#region ICollection Fields
		public int Count { get { return this.list.Count;}}
		public bool IsSynchronized { get { return this.list.IsSynchronized;}}
		public object SyncRoot { get { return this.list.SyncRoot;}}
		#endregion

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() { return this.list.GetEnumerator();}
		#endregion
	}
}
