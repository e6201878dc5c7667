using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// Matches the one item whose full path equals the given name. Matching ignores case unless the
  /// name is prefixed with '&gt;'.
  /// </summary>
  internal class FullNameFilter : Filter
  {
    #region Discover.NET Members {Filter}

    #region Constructors

    public FullNameFilter( string fullName )
      : this( fullName, FilterScope.File )
    { }


    public FullNameFilter( string fullName, FilterScope scope )
      : base( scope )
    {
      if( fullName == null )
        throw new System.ArgumentNullException( "fullName" );

      // Remove the trailing whitespace.
      fullName = fullName.TrimEnd();

      // Only trailing whitespace is trimmed, so an all-whitespace name is rejected here and
      // leading whitespace is kept.
      if( fullName.Length == 0 )
        throw new System.ArgumentException( "The full name is an empty string, or contains only whitespace.", "fullName" );

      // We also accept a case sensitive prefix '>' to make this filter
      // case sensitive.
      if( fullName.StartsWith( ">" ) )
      {
        m_caseSensitive = true;
        // The '>' is removed before the path check. A lone '>' leaves an empty string, which
        // GetFullPath rejects with ArgumentException.
        fullName = fullName.Remove( 0, 1 );
      }

      // Calling the GetFullPath method to check if the
      // this path is a full path. If not an exception will be thrown. 
      try
      {
        // GetFullPath normalizes the path, so any relative or non-canonical form differs from its
        // result and is rejected. For example, "C:\a\..\b" becomes "C:\b".
        if( System.IO.Path.GetFullPath( fullName ) != fullName )
          throw new System.ArgumentException( "The full name cannot be a relative path.", "fullName" );
      }
      catch( System.IO.PathTooLongException exception )
      {
        throw new FileSystemIOException( "The item's full name is too long : " + fullName, null, exception );
      }
      m_fullName = fullName;
    }//end FullName constructor

    #endregion

    #region Properties

    /// <summary>
    /// This hides the base FullName, so it is visible only through a FullNameFilter reference.
    /// </summary>
    public new string FullName
    {
      get
      {
        return m_fullName;
      }
    }

    public bool CaseSensitive
    {
      get
      {
        return m_caseSensitive;
      }
    }

    #endregion

    #region Methods

    public override bool IsItemMatching( FileSystemItem item )
    {
      if( item == null )
        throw new System.ArgumentNullException( "item" );


      // Items outside the filter's scope pass as matching, so the filter narrows only its own
      // scope.
      if( !IsItemInScope( item ) )
        return true;

      // This is a culture-sensitive comparison using the current culture. Case is ignored unless
      // the '>' prefix was given.
      if( 0 == string.Compare( item.FullName, this.FullName, !this.CaseSensitive ) )
        return true;

      return false;
    }
    #endregion

    #endregion

    #region Internal members

    string m_fullName;
    bool m_caseSensitive;

    #endregion
  }// end class FullNameFilter 
} // end namespace WelmeVio.Data.Zip
