/*
 * Holds a list of year-week specifications inside an object that is itself a
 * YearWeekSpecification, and exposes the list through IList. Typed public members forward straight
 * to a synchronized ArrayList. The explicit IList members first check that the argument is a
 * YearWeekSpecification and throw ArgumentException otherwise.
 */
using System;
using System.Collections;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class YearWeekSpecificationCollection : YearWeekSpecification, IList
	{
		/// <summary>
		/// ArrayList.Synchronized wrapper created in the constructor. Single calls lock SyncRoot,
		/// but enumeration and multi-step sequences need the caller to lock SyncRoot.
		/// </summary>
		private ArrayList list;

		public YearWeekSpecificationCollection()
		{
			ArrayList primaryList = new ArrayList();
			list = ArrayList.Synchronized(primaryList);
		}

		#region IList Members
		/// <summary>
		/// The typed overload accepts null, since ArrayList stores null; the IList overload rejects
		/// null because the is test is false for it.
		/// </summary>
		public int Add(YearWeekSpecification value) => list.Add(value);
		int IList.Add(object value) =>
			(value is YearWeekSpecification)
				? this.list.Add((YearWeekSpecification) value)
				: throw new ArgumentException( "Argument to YearWeekSpecificationCollection.Add must be a YearWeekSpecification" );

		/// summary>
		/// Remove all objects in the list.
		/// </summary>
		public void Clear() { this.list.Clear();}

		/// <summary>
		/// Matching uses the elements' Equals, which is reference equality unless
		/// YearWeekSpecification overrides it.
		/// </summary>
		public bool Contains(YearWeekSpecification value) { return this.list.Contains(value);}
		bool IList.Contains(object value) => (value is YearWeekSpecification) ? this.list.Contains((YearWeekSpecification) value) : throw new ArgumentException( "Argument to YearWeekSpecificationCollection.Contains must be a YearWeekSpecification" );

		public int IndexOf(YearWeekSpecification value) => this.list.IndexOf(value);
		int IList.IndexOf(object value) =>
			(value is YearWeekSpecification)
				? this.list.IndexOf((YearWeekSpecification) value)
				: throw new ArgumentException( "Argument to YearWeekSpecificationCollection.IndexOf must be a YearWeekSpecification" );
		public void Insert(int index, YearWeekSpecification value)
		{
			this.list.Insert(index, value);
		}
		void IList.Insert(int index, object value) {
			if (value is YearWeekSpecification) {
				this.list.Insert(index, (YearWeekSpecification) value);
			}
			else{
				throw new ArgumentException( "Argument to YearWeekSpecificationCollection.Insert must be a YearWeekSpecification" );
			}
		}


		#region IList Fields
		public bool IsFixedSize { get { return this.list.IsFixedSize;}}
		public bool IsReadOnly { get { return this.list.IsReadOnly;}}
		#endregion

		/// <summary>
		/// Removes only the first matching entry; a value not in the list is ignored.
		/// </summary>
		public void Remove(YearWeekSpecification value) {  this.list.Remove(value);}
		void IList.Remove(object value) {
			if (value is YearWeekSpecification) {
				this.list.Remove((YearWeekSpecification) value);
			}
			else throw new ArgumentException( "Argument to YearWeekSpecificationCollection.Remove must be a YearWeekSpecification" );
		}

		public void RemoveAt(int index) { this.list.RemoveAt(index);}

		/// <summary>
		/// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from ArrayList.
		/// </summary>
		public YearWeekSpecification this[int index] { get { return (YearWeekSpecification)list[index];} set { list[index] = value;}}
		object IList.this[int index] {
			get { return this.list[index]; }
			set {
				if (value is YearWeekSpecification) {
					this.list[index] = (YearWeekSpecification) value;
				}
				else{
					throw new ArgumentException( "Argument to YearWeekSpecificationCollection.Item {set} must be a YearWeekSpecification" );
				}
			}
		}

		#endregion


		#region ICollection Members
		/// <summary>
		/// Forwards to ArrayList.CopyTo, so the target array's element type must accept
		/// YearWeekSpecification.
		/// </summary>
		public void CopyTo(Array array, int index) { this.list.CopyTo(array,index);}

		#region ICollection Fields
		public int Count { get { return this.list.Count;}}
		/// <summary>
		/// Reports true, because the constructor wraps the list with ArrayList.Synchronized.
		/// </summary>
		public bool IsSynchronized { get { return this.list.IsSynchronized;}}
		public object SyncRoot { get { return this.list.SyncRoot;}}
		#endregion

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() { return this.list.GetEnumerator();}
		#endregion
	}
}
