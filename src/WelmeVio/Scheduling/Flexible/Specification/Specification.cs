/*
 * Holds the logic every specification shares: a selection of item numbers plus an optional
 * exclusion, with subclasses defining what an item is and its upper bound. When the object is
 * itself an ICollection, ToString, Contains and GetNext walk its members instead, so a collection
 * subclass needs no selection of its own. Static initializers validate item numbers with
 * IsValidItem before storing the selection and exclusion.
 */
using System;
using System.Collections;
using System.Text;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public abstract class Specification
	{ 
		protected Selections.Selection selection;
		protected Specification exclusion;
		
		public Selections.Selection Selection { get { return selection; } }
		public Specification Exclusion { get { return exclusion; } }
	
		protected abstract bool AllowZero { get; }

		public Specification() {}
		public Specification(Specification exclusion) { this.exclusion=exclusion; }

		/// <summary>
		/// Valid items run from 1 (or from 0 when AllowZero) through MaxItem inclusive. Example:
		/// with MaxItem 12 and no zero, 0 and 13 both fail.
		/// </summary>
		protected bool IsValidItem(int item) { return item>(AllowZero?-1:0) && !(item>MaxItem()); }
		protected abstract int MaxItem();

		public override string ToString() {
			if (this is ICollection) {
				StringBuilder sb=new StringBuilder();
				foreach (Specification s in (ICollection)this) sb.Append(s.ToString()+Environment.NewLine);
				return sb.ToString();
			}
			return selection.ToString()+(exclusion==null?"":" (Excepting: "+exclusion.ToString()+")");
		}
		
		protected bool Contains(int item, int start) {
			if (this is ICollection) {
				foreach (Specification s in (ICollection)this) if (s.Contains(item,start)) return true;
				return false;
			}
			
			// A match counts only if the exclusion, when present, does not also match.
			if (selection.Contains(item,start)) return exclusion==null || !exclusion.Contains(item,start);
			return false;
		}

		/// <summary>
		/// For collections, returns the smallest valid next item across the members, or -1 when
		/// none has one. Unlike Contains, this does not consult the exclusion.
		/// </summary>
		protected int GetNext(int item, int start) {
			int result=-1;
			
			if (this is ICollection) {
				int bestResult=int.MaxValue;
				foreach (Specification s in this as ICollection) {
					result=s.GetNext(item,start);
					if (result!=-1 && IsValidItem(result) && result<bestResult) bestResult=result;
				}
				if (bestResult==int.MaxValue) return -1; 
				return bestResult;
			}
				
			result=selection.GetNext(item,start);
			if (!IsValidItem(result)) return -1; 
			return result;
		}

		protected static void InitializeRegular(Specification s, int start, int frequency, Specification exclusion) {
			if (!s.IsValidItem(start)) throw new ArgumentException("Start is out of range for a Regular "+s.GetType().Name);
			InitializeSelection(s,new Selections.RegularSelection(frequency),exclusion);
		}

		protected static void InitializeRange(Specification s, int start, int end, Specification exclusion) {
			if (!s.IsValidItem(start)) throw new ArgumentException("Start is out of range for a Range "+s.GetType().Name);
			if (!s.IsValidItem(end)) throw new ArgumentException("End is out of range for a Range "+s.GetType().Name);
			InitializeSelection(s,new Selections.RangeSelection(start,end),exclusion);
		}

		protected static void InitializeSingle(Specification s, int item) {
			// An item of -1 skips the range check and is stored as given.
			if (item!=-1 && !s.IsValidItem(item)) throw new ArgumentException("Item is out of range for a Single "+s.GetType().Name);
			InitializeSelection(s,new Selections.SingleSelection(item),null);
		}

		/// <summary>
		/// Overwrites any exclusion set by the constructor.
		/// </summary>
		private static void InitializeSelection(Specification s, Selections.Selection selection, Specification exclusion) {
			s.selection=selection;
			s.exclusion=exclusion;
		}
	}
}
