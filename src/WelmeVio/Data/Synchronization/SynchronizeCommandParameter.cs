namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Offers static marker objects that callers can only tell apart by reference, since each field
	/// holds its own new object.
	/// </summary>
	public class SynchronizeCommandParameter
	{
		/// <summary>
		/// The private constructor stops callers from creating instances.
		/// </summary>
		private SynchronizeCommandParameter()
		{		
		}

		public static readonly object ResetItemList   = new object();
		public static readonly object ResetFilterList = new object();
		public static readonly object ResetIrrelevantItemIndexList = new object();
		public static readonly object ResetParameters= new object();
	}
}
