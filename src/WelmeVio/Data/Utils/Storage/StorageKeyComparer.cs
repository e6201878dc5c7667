using System.Collections;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Utils.Storage
{
	/// <summary>
	/// Orders storage keys by offset and throws when two keys overlap, since stored items must
	/// never share bytes.
	/// </summary>
	internal class StorageKeyComparer : IComparer
	{
    public StorageKeyComparer()
		{
		}

    // IComparer interface
    public int Compare(object x, object y)
    {
      StorageKey itemX = x as StorageKey;
      StorageKey itemY = y as StorageKey;

      if ( ( itemX == null ) || ( itemY == null ) )
        throw new FileSystemInternalException("Invalid item comparison.");

      if ( itemX == itemY )
        return 0;

      if ( itemX.Offset < itemY.Offset )
      {
        // Example: X at 0 with size 100 and Y at 50 overlap, because 0 + 100 > 50.
        if ( itemX.Offset + itemX.TotalSize > itemY.Offset )
          throw new FileSystemInternalException("Overlapping storage keys.");
        else
          return -1;
      }
      else if ( itemX.Offset > itemY.Offset )
      {
        if ( itemY.Offset + itemY.TotalSize > itemX.Offset )
          throw new FileSystemInternalException("Overlapping storage keys.");
        else
          return 1;
      }
      else
      {
        // Two keys at the same offset are only allowed when at least one has no size.
        if ( ( itemX.TotalSize > 0 ) && ( itemY.TotalSize > 0 ) )
          throw new FileSystemInternalException("Overlapping storage keys.");

        if ( itemX.TotalSize + itemY.TotalSize > 0 )
        {
          if ( itemX.TotalSize != 0 )
            return 1; // itemX has a size, itemY does not : place itemY first
          else
            return -1; // itemY has a size, itemX does not : place itemX first
        }

        // Both storage keys are "unused", ensure they don't collide
        // in the sorted list by comparing their hash codes and
        // sorting them with that. Note that this is absolutely no use
        // at all (apart from being able to find them in the
        // sorted list, but that will succeed if the comparison is made with
        // the exact same instance as what is in there). That is because
        // 0-sized storage items are only used for files of 0-bytes that
        // still have all rights to appear in the filesystem.

        int hashCodeX = itemX.GetHashCode();
        int hashCodeY = itemY.GetHashCode();

        // Equal hash codes of different instances still return 1, so such keys never compare as
        // equal.
        if ( hashCodeX >= hashCodeY )
          return 1;
        else
          return -1;
      }
    }
	}
}
