/*
 * Base for filters that wrap a single inner filter, kept in filter1 for subclasses such as
 * NotFilter.
 */
using System;

namespace WelmeVio.Traverser
{
	[Serializable]
	internal class NestedFilter : Filter
	{
		protected Filter filter1;

		protected NestedFilter(Filter filter1)
		{
			this.filter1 = filter1;
		}
	}
}
