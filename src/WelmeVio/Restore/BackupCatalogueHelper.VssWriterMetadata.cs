using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Restore
{
	public static partial class BackupCatalogueHelper
	{
		/// <summary>
		/// The metadata the Hyper-V VSS writer gave when the backup was made, as the catalogue kept it.
		/// </summary>
		public static VssWriterXMLData GetVssWriterMetadataFromCatalogue(FileCatalogue.FileCatalogue catalogue)
		{
			return new VssWriterXMLData(catalogue.HyperVVssWriterMetadataXML);
		}

		/// <summary>
		/// For each guest id, the files of its component that the writer had backed up from an
		/// alternate location: Path\FileSpec -> AlternatePath\FileSpec, the name the file was
		/// moved to for the backup and is held under in it. A guest without such files gets an
		/// empty map.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> GetFilesRenamedDuringBackup(FileCatalogue.FileCatalogue catalogue, string[] guestIds)
		{
			var fileGroups = GetVssWriterMetadataFromCatalogue(catalogue).BackupLocationData.FileGroups;
			var result = new Dictionary<string, Dictionary<string, string>>();
			foreach (string guestId in guestIds)
			{
				var renamed = new Dictionary<string, string>();
				foreach (var file in fileGroups.Where(fg => fg.ComponentName == guestId).SelectMany(fg => fg.FileLists).Where(f => f.AlternateLocation.Length > 0))
					renamed[System.IO.Path.Combine(file.Path, file.FileSpec)] = System.IO.Path.Combine(file.AlternateLocation, file.FileSpec);
				result[guestId] = renamed;
			}
			return result;
		}
	}
}
