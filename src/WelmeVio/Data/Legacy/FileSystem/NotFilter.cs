using System;

namespace WelmeVio.Data.Legacy.FileSystem
{
	/// <summary>
	/// Represents a logical NOT applied to another filter.
	/// </summary>
	public class NotFilter : Filter
	{
		#region Declarations and properties

		private Filter m_filter;

		/// <summary>
		/// Scope belongs to the wrapped filter, so setting it here changes that filter too; the All
		/// passed to base is never read through this property.
		/// </summary>
		public override FilterScope Scope
		{
			get { return m_filter.Scope; }
			set { m_filter.Scope = value; }
		}

		public Filter Filter
		{
			get { return m_filter; }
		}

		#endregion Declarations and properties

		#region Methods

		public override bool IsItemMatching(FileSystemItem item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }
			return !m_filter.IsItemMatching(item);
		}

		#endregion Methods

		#region Constructors

		public NotFilter(object filter)
			: base(FilterScope.All)
		{
			#region Before the call to base, check the arguments

			if (filter == null) { throw new ArgumentNullException("filter"); }
			// Accepts either a single filter or an array, and an array must hold exactly one
			// element.
			if ((filter is Array) && (((Array)filter).Length != 1))
			{
				throw new ArgumentException("A NotFilter must be created with only one filter.", "filter");
			}

			#endregion Before the call to base, check the arguments

			Filter[] filters = Filter.GetFiltersFromParams(filter);
			m_filter = filters[0];
		}

		public NotFilter(Filter filter)
			: this((object)filter) { }

		#endregion Constructors

	}
}
