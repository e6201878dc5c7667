using WelmeVio.Data.Utils.Storage;

namespace WelmeVio.Data.Tar
{
	internal sealed class TarStorageItemHandlerToken : StorageItemHandlerToken
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItemHandlerToken"/>.
		/// </summary>
		/// <param name="itemHandler">Storage item handler.</param>
		public TarStorageItemHandlerToken(TarStorageItemHandler itemHandler) :
			base(itemHandler)
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the storage item handler.
		/// </summary>
		public TarStorageItemHandler TarItemHandler
		{
			get
			{
				// This is null if the handler is not a TarStorageItemHandler.
				return this.ItemHandler as TarStorageItemHandler;
			}
		}

		#endregion
	}
}
