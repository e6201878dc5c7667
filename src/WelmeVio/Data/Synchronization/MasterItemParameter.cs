using System;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Identifies a master item by reference or by index. Index is -1 when an item is given, and
	/// Item is null when an index is given.
	/// </summary>
	public class MasterItemParameter
	{
		public FileSystemItem Item;
		public int Index;

		public MasterItemParameter( FileSystemItem item )
		{
			Item = item;
			Index = -1;
		}

		public MasterItemParameter( int index )
		{
			Item = null;
			Index = index;
		}
	}
}
