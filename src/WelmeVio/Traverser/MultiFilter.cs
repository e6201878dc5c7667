/*
 * Holds the child filters shared by the AND and OR combinators and renders them as text, appending
 * each child's ToString as its own line.
 */
using WelmeVio.Functional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelmeVio.Traverser
{
	[Serializable]
	internal class MultiFilter : Filter
	{
		protected IEnumerable<Filter> filters;

		protected MultiFilter(IEnumerable<Filter> filters)
		{
			this.filters = filters;
		}

		public override string ToString()
		{
		            StringBuilder sb = new StringBuilder();
            filters.ForAll(f => sb.AppendLine(f.ToString()));
            return sb.ToString();
        }
	}
}
