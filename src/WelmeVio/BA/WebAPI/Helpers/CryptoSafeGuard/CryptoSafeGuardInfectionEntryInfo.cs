/*
 * Immutable path record holding an absolute path, a relative path and a path type;
 * AbsolutePathApiUrl recomputes the URL form via ToUrlPath on each read.
 */
namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
	public class CryptoSafeGuardInfectionEntryInfo
	{
		public CryptoSafeGuardInfectionEntryInfo(string absolutePath, string relativePath, CryptoSafeGuardInfectionEntryInfoPathType pathType)
		{
			AbsolutePath = absolutePath;
			RelativePath = relativePath;
			PathType = pathType;
		}

		public string AbsolutePath { get; }

		public string RelativePath { get; }

		public CryptoSafeGuardInfectionEntryInfoPathType PathType { get; }

		public string AbsolutePathApiUrl => AbsolutePath.ToUrlPath(PathType);
	}
}
