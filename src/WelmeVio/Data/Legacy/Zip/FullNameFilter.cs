using System;

using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// Filters files based on their full names.
	/// </summary>
	internal class FullNameFilter : Filter
	{
		// The full name to match.
		private string m_fullName;

		// Whether the comparison is case sensitive.
		private bool m_caseSensitive;


		/// <summary>
		/// Gets the name of the file or directory to match.
		/// </summary>
		public string FullName
		{
			get { return m_fullName; }
		}


		/// <summary>
		/// Gets whether the full name comparison must be processed in a case sensitive mode.
		/// </summary>
		public bool CaseSensitive
		{
			get { return m_caseSensitive; }
		}


		/// <summary>
		/// Determines whether the specified item meets the criteria expressed
		/// by the current filter instance.
		/// </summary>
		/// <param name="item">The item to test.</param>
		/// <returns>
		/// <strong>true</strong> if the item is either out of the
		/// filter's scope or if it meets the filter criteria;
		/// otherwise, <strong>false</strong>.
		/// </returns>
		public override bool IsItemMatching(FileSystemItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			// Ignore items that are out of scope
			if (!this.IsItemInScope(item))
			{
				// Items outside the scope pass the filter, so this filter restricts only the items
				// it applies to.
				return true;
			}

			// The third argument means ignoreCase; it uses the current culture rules.
			if (string.Compare(item.FullName, this.FullName, !this.CaseSensitive) == 0)
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// Initializes a new instance of the FullNameFilter class
		/// for matching on a file with the specified full name.
		/// </summary>
		/// <param name="fullName">
		/// The full name of the file the filter should match on.
		/// If the name contains a path, it must be relative to the location of the drive root.
		/// To make the filter case-sensitive, prefix the file name with a 'greater than'
		/// symbol ('&gt;').
		/// </param>
		public FullNameFilter(string fullName)
			: this(fullName, FilterScope.File)
		{
		}


		/// <summary>
		/// Initializes a new instance of the FullNameFilter class
		/// for matching on a file with the specified full name. Items that do not fit
		/// in the specified scope are included in the results.
		/// </summary>
		/// <param name="fullName">
		/// The full name of the file the filter should match on.
		/// If the name contains a path, it must be relative to the location of the drive root.
		/// To make the filter case-sensitive, prefix the file name with a 'greater than'
		/// symbol ('&gt;').
		/// </param>
		/// <param name="scope">
		/// A combination of <see cref="FilterScope"/> enumeration values
		/// that specify the scope of the filter.
		/// </param>
		public FullNameFilter( string fullName, FilterScope scope )
			: base( scope )
		{
			if ( fullName == null )
			{
				throw new ArgumentNullException( "fullName" );
			}

			// Only trailing whitespace is trimmed, so leading spaces stay part of the name.
			fullName = fullName.TrimEnd();
			if ( fullName.Length == 0 )
			{
				throw new ArgumentException(
					"The full name is an empty string, or contains only whitespace.",
					"fullName" );
			}

			// The '>' marker is removed before the path check, so ">C:\a.txt" is validated as
			// "C:\a.txt".
			if ( fullName.StartsWith( ">" ) )
			{
				m_caseSensitive = true;
				fullName = fullName.Remove( 0, 1 );
			}

			// Any name that GetFullPath changes, apart from the added drive, is rejected; this covers
			// relative names and also those with ".." parts or trailing separators. GetFullPath can
			// itself throw for invalid characters.
			string resolvedName = System.IO.Path.GetFullPath( fullName );
			if ( resolvedName != fullName && resolvedName.Substring( System.IO.Path.GetPathRoot( resolvedName ).Length - 1 ) != fullName )
			{
				throw new ArgumentException(
					"The full name cannot be a relative path.",
					"fullName" );
			}

			m_fullName = fullName;
		}
	}
}
