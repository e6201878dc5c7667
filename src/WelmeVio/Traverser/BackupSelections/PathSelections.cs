/*
 * Keeps its own list of path selections, copied when it is built, and answers whether a given Path
 * falls inside the selected set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Traverser.BackupSelections
{
	public class PathSelections : IPathSelections
	{
		private IList<IPathSelection> selections;

		public PathSelections(ITraverserSelections selections)
		{
			this.selections = new List<IPathSelection>();
			foreach (ITraverserSelection i in selections)
			{
				this.selections.Add(new PathSelection(i));
			}
		}

		public PathSelections(IEnumerable<IPathSelection> selections)
		{
			this.selections = new List<IPathSelection>(selections);
		}

		#region IEnumerable implementation

		IEnumerator<IPathSelection> IEnumerable<IPathSelection>.GetEnumerator()
		{
			return (IEnumerator<IPathSelection>)this.selections.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<IPathSelection>)this).GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Every selection whose path Contains the query overwrites the result, so the last match
		/// in list order wins. Example: include C:\a then exclude C:\a\b gives true, then false,
		/// for C:\a\b\c. With no match the result is false.
		/// </summary>
		public bool Includes(Path path)
		{
			var includes = false;
			foreach (var i in selections)
			{
				if (i.Path.Contains(path))
				{
					includes = i.IsInclude;
				}
			}

			return includes;
		}
	}
}
