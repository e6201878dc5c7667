/*
 * Selects one fixed item. The constructor allows -1, which its error message calls Last, and
 * rejects anything lower.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification.Selections
{
	[Serializable]
	public class SingleSelection : Selection
	{
		public readonly int Item;

		public SingleSelection(int item)
		{
			if (item < -1)
				throw new ArgumentException("Item cannot be less than -1 (Last) for SingleSelection", "item");
			this.Item = item;
		}

		public override bool Contains(int item, int start)
		{
			return item == this.Item;
		}

		public override string ToString()
		{
			return this.Item.ToString();
		}

		/// <summary>
		/// Returns Item only while item is still below it; at or past Item no later member exists,
		/// so the result is -1.
		/// </summary>
		public override int GetNext(int item, int start)
		{
			if (item < this.Item)
				return this.Item;
			return -1;
		}
	}
}
