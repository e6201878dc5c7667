/*
 * Matches an item when at least one of two or more member filters matches, through
 * Filter.IsItemMatchingOne. Its Scope is the bitwise union of the members' scopes. Setting Scope
 * writes the same value into every member.
 */
using System;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.FileSystem
{

	/// <summary>
	/// Represents a logical OR applied to a set of filters.
	/// </summary>
	public class OrFilter : Filter
	{
		#region Declarations and properties

		private Filter[] m_filters;

		public override FilterScope Scope
		{
			get
			{
				FilterScope scope = 0;
				foreach (Filter f in m_filters)
				{
					scope |= f.Scope;
				}

				return scope;
			}
			set
			{
				foreach (Filter f in m_filters)
				{
					f.Scope = value;
				}
			}
		}

		public System.Collections.IEnumerable Filters
		{
			get { return m_filters; }
		}

		#endregion Declarations and properties

		#region Methods

		public override bool IsItemMatching(FileSystemItem item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }
			// The combined scope of all members is passed along with them.
			return ((uint)Filter.IsItemMatchingOne(item, this.Scope, m_filters) != 0);
		}

		#endregion Methods

		#region Constructors

		public OrFilter(params object[] filters)
			: base(FilterScope.All)
		{
			#region Before the call to base, check the arguments

			m_filters = Filter.GetFiltersFromParams(filters);

			// The count is taken after GetFiltersFromParams has converted the arguments; fewer
			// than two goes to ThrowException.ThrowArgumentOutOfRangeException.
			if (m_filters.Length < 2)
			{
				ThrowException.ThrowArgumentOutOfRangeException("filters", m_filters.Length, "An OrFilter requires at least two filters.");
			}

			#endregion Before the call to base, check the arguments
		}

		#endregion Constructors

	}
}
