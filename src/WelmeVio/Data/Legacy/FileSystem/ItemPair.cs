namespace WelmeVio.Data.Legacy.FileSystem
{

	/// <summary>
	/// Associates a source and destination FileSystemItem.
	/// </summary>
	public class ItemPair
	{
		#region Declarations and properties

		/// <summary>
		/// Gets or sets the current item.
		/// </summary>
		public FileSystemItem current;

		/// <summary>
		/// Gets or sets the target item.
		/// </summary>
		public FileSystemItem target;

		#endregion Declarations and properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemPair"/> class based on the current and target items.
		/// </summary>
		/// <param name="currentItem">The current item.</param>
		/// <param name="targetItem">The target item.</param>
		public ItemPair(FileSystemItem currentItem, FileSystemItem targetItem)
		{
			// Neither item is checked, so either field may be null; both fields are public and can
			// be reassigned after construction.
			current = currentItem;
			target = targetItem;
		}

		#endregion Constructors

	}
}
