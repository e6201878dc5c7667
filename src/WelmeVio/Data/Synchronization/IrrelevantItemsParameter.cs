using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Names items either as objects or as indexes. Each constructor fills one array and leaves the
	/// other null.
	/// </summary>
	public class IrrelevantItemsParameter
	{
		public FileSystemItem[] Items;
		public int[] Indexes;
 
		/// <summary>
		/// Because of params, callers may pass items individually or as an array.
		/// </summary>
		public IrrelevantItemsParameter( params FileSystemItem[] items )
		{
			Items = items;
			Indexes = null;
		}
 
		public IrrelevantItemsParameter( params int[] indexes )
		{
			Items = null;
			Indexes = indexes;
		}
	}
}
