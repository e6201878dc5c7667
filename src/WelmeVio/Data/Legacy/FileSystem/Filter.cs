using System;
using System.Collections;

namespace WelmeVio.Data.Legacy.FileSystem
{
	/// <summary>
	/// Base of the filters that select the items a folder operation takes.
	/// </summary>
	public abstract class Filter
	{
		private FilterScope m_scope;

		protected Filter()
			: this(FilterScope.File)
		{
		}

		protected Filter(FilterScope scope)
		{
			m_scope = scope;
		}

		/// <summary>
		/// Gets or sets the kinds of items the filter applies to.
		/// </summary>
		public virtual FilterScope Scope
		{
			get { return m_scope; }
			set { m_scope = value; }
		}

		/// <summary>
		/// Whether the item is of a kind (file or folder) the filter applies to.
		/// </summary>
		protected bool IsItemInScope(FileSystemItem item)
		{
			return AppliesTo(item, this.Scope);
		}

		/// <summary>
		/// Tells whether the item passes the filter.
		/// </summary>
		public abstract bool IsItemMatching(FileSystemItem item);

		/// <summary>
		/// Turns filter parameters into filters: a string is a name mask, a filter stays as it is,
		/// an array or a list gives each of its elements.
		/// </summary>
		public static Filter[] GetFiltersFromParams(params object[] filters)
		{
			ArrayList result = new ArrayList();

			if (filters != null)
			{
				foreach (object filter in filters)
				{
					AddFilter(result, filter);
				}
			}

			return (Filter[])result.ToArray(typeof(Filter));
		}

		private static void AddFilter(ArrayList result, object filter)
		{
			if (filter == null)
				throw new ArgumentNullException("filters", "A filter cannot be null.");

			if (filter is Filter)
			{
				result.Add(filter);
			}
			else if (filter is string)
			{
				result.Add(new NameFilter((string)filter));
			}
			else if (filter is IEnumerable)
			{
				foreach (object inner in (IEnumerable)filter)
				{
					AddFilter(result, inner);
				}
			}
			else
			{
				throw new ArgumentException("A filter must be a Filter or a string mask.", "filters");
			}
		}

		/// <summary>
		/// Whether the filter applies to that item (a file or a folder).
		/// </summary>
		internal static bool AppliesTo(FileSystemItem item, FilterScope scope)
		{
			FilterScope itemScope = (item is AbstractFolder) ? FilterScope.Folder : FilterScope.File;
			return (scope & itemScope) != 0;
		}

		/// <summary>
		/// Accept when one filter that applies to the item accepts it, NotApplicable when none
		/// applies, Reject otherwise.
		/// </summary>
		public static FilterResult IsItemMatchingOne(FileSystemItem item, FilterScope scope, Filter[] filters)
		{
			if ((scope != 0) && !AppliesTo(item, scope))
				return FilterResult.NotApplicable;

			bool applicable = false;

			foreach (Filter filter in filters)
			{
				if (!AppliesTo(item, filter.Scope))
					continue;

				applicable = true;

				if (filter.IsItemMatching(item))
					return FilterResult.Accept;
			}

			return applicable ? FilterResult.Reject : FilterResult.NotApplicable;
		}

		/// <summary>
		/// Whether the item passes every filter that applies to it.
		/// </summary>
		public static bool IsItemMatchingAll(FileSystemItem item, Filter[] filters)
		{
			foreach (Filter filter in filters)
			{
				if (AppliesTo(item, filter.Scope) && !filter.IsItemMatching(item))
					return false;
			}

			return true;
		}
	}




	/// <summary>
	/// Begins a batch update when created and ends it when disposed.
	/// </summary>
	public sealed class AutoBatchUpdate : IDisposable
	{
		private IBatchUpdateable m_batch;
		private FileSystemEvents m_events;
		private object m_userData;

		public AutoBatchUpdate(IBatchUpdateable batch)
			: this(batch, null, null)
		{
		}

		public AutoBatchUpdate(IBatchUpdateable batch, FileSystemEvents events, object userData)
		{
			m_batch = batch;
			m_events = events;
			m_userData = userData;

			if (m_batch != null)
			{
				if (m_events != null)
					m_batch.BeginUpdate(m_events, m_userData);
				else
					m_batch.BeginUpdate();
			}
		}

		public void Dispose()
		{
			if (m_batch == null)
				return;

			IBatchUpdateable batch = m_batch;
			m_batch = null;

			if (m_events != null)
				batch.EndUpdate(m_events, m_userData);
			else
				batch.EndUpdate();
		}
	}
}
