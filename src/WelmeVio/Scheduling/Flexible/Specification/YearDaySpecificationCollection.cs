/*
 * Holds a list of year-day specifications inside an object that is itself a YearDaySpecification,
 * and exposes the list through IList. Typed public members forward straight to a synchronized
 * ArrayList. The explicit IList members first check that the argument is a YearDaySpecification
 * and throw ArgumentException otherwise.
 */
using System;
using System.Collections;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class YearDaySpecificationCollection : YearDaySpecification, IList
	{
		/// <summary>
		/// ArrayList.Synchronized wrapper created in the constructor. Single calls lock SyncRoot,
		/// but enumeration and multi-step sequences need the caller to lock SyncRoot.
		/// </summary>
		private ArrayList list;

		public YearDaySpecificationCollection()
		{
			ArrayList primaryList = new ArrayList();
			list = ArrayList.Synchronized(primaryList);
		}

		#region IList Members
		/// <summary>
		/// The typed overload accepts null, since ArrayList stores null; the IList overload rejects
		/// null because the is test is false for it.
		/// </summary>
		public int Add(YearDaySpecification value) => list.Add(value);
		int IList.Add(object value) =>
			(value is YearDaySpecification)
				? this.list.Add((YearDaySpecification) value)
				: throw new ArgumentException( "Argument to YearDaySpecificationCollection.Add must be a YearDaySpecification" );

		/// summary>
		/// Remove all objects in the list.
		/// </summary>
		public void Clear() { this.list.Clear();}

		/// <summary>
		/// Matching uses the elements' Equals, which is reference equality unless
		/// YearDaySpecification overrides it.
		/// </summary>
		public bool Contains(YearDaySpecification value) { return this.list.Contains(value);}
		bool IList.Contains(object value) => (value is YearDaySpecification) ? this.list.Contains((YearDaySpecification) value) : throw new ArgumentException( "Argument to YearDaySpecificationCollection.Contains must be a YearDaySpecification" );

		public int IndexOf(YearDaySpecification value) => this.list.IndexOf(value);
		int IList.IndexOf(object value) =>
			(value is YearDaySpecification)
				? this.list.IndexOf((YearDaySpecification) value)
				: throw new ArgumentException( "Argument to YearDaySpecificationCollection.IndexOf must be a YearDaySpecification" );
		public void Insert(int index, YearDaySpecification value)
		{
			this.list.Insert(index, value);
		}
		void IList.Insert(int index, object value) {
			if (value is YearDaySpecification) {
				this.list.Insert(index, (YearDaySpecification) value);
			}
			else{
				throw new ArgumentException( "Argument to YearDaySpecificationCollection.Insert must be a YearDaySpecification" );
			}
		}


		#region IList Fields
		public bool IsFixedSize { get { return this.list.IsFixedSize;}}
		public bool IsReadOnly { get { return this.list.IsReadOnly;}}
		#endregion

		/// <summary>
		/// Removes only the first matching entry; a value not in the list is ignored.
		/// </summary>
		public void Remove(YearDaySpecification value) {  this.list.Remove(value);}
		void IList.Remove(object value) {
			if (value is YearDaySpecification) {
				this.list.Remove((YearDaySpecification) value);
			}
			else throw new ArgumentException( "Argument to YearDaySpecificationCollection.Remove must be a YearDaySpecification" );
		}

		public void RemoveAt(int index) { this.list.RemoveAt(index);}

		/// <summary>
		/// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from ArrayList.
		/// </summary>
		public YearDaySpecification this[int index] { get { return (YearDaySpecification)list[index];} set { list[index] = value;}}
		object IList.this[int index] {
			get { return this.list[index]; }
			set {
				if (value is YearDaySpecification) {
					this.list[index] = (YearDaySpecification) value;
				}
				else{
					throw new ArgumentException( "Argument to YearDaySpecificationCollection.Item {set} must be a YearDaySpecification" );
				}
			}
		}

		#endregion


		#region ICollection Members
		/// <summary>
		/// Forwards to ArrayList.CopyTo, so the target array's element type must accept
		/// YearDaySpecification.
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
