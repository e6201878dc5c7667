/*
 * One node in the path tree built by CryptoSafeGuardInfectionEntryCollection, holding its path
 * info, its child nodes keyed by name, and a count of entries added beneath it; any non-zero count
 * makes it a Directory.
 */
namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
	public class CryptoSafeGuardInfectionEntry
	{
		public CryptoSafeGuardInfectionEntry(CryptoSafeGuardInfectionEntryInfo pathInfo)
		{
			PathInfo = pathInfo;
			Children = new CryptoSafeGuardInfectionEntryCollection();
		}

		public CryptoSafeGuardInfectionEntryInfo PathInfo { get; }

		public CryptoSafeGuardInfectionEntryCollection Children { get; }

		public CryptoSafeGuardInfectionEntryType EntryType
		{
			get
			{
				if (TotalFileDescendents != 0)
					return CryptoSafeGuardInfectionEntryType.Directory;
				return CryptoSafeGuardInfectionEntryType.File;
			}
		}

		public int TotalFileDescendents { get; set; }
	}
}
