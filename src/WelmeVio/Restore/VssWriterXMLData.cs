using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WelmeVio.VSSInterop;

namespace WelmeVio.Restore
{
	/// <summary>
	/// A VSS writer metadata document as a backup kept it in its catalogue, read for the file
	/// groups its BACKUP_LOCATIONS name: each FILE_GROUP component with its FILE_LIST entries.
	/// </summary>
	public class VssWriterXMLData
	{
		public class FileGroup
		{
			public string ComponentName { get; set; }
			public List<WriterMetadata.FileDesc> FileLists { get; set; }
		}

		public class BackupLocations
		{
			public List<FileGroup> FileGroups { get; set; }
		}

		public BackupLocations BackupLocationData { get; private set; }

		/// <summary>
		/// Element names are matched whatever their XML namespace; a document that is not XML
		/// (an empty one too) throws.
		/// </summary>
		public VssWriterXMLData(string xml)
		{
			BackupLocationData = new BackupLocations
			{
				FileGroups = Named(XDocument.Parse(xml).Descendants(), "FILE_GROUP").Select(group => new FileGroup
				{
					ComponentName = (string)group.Attribute("componentName"),
					FileLists = Named(group.Elements(), "FILE_LIST").Select(ReadFileList).ToList()
				}).ToList()
			};
		}

		static IEnumerable<XElement> Named(IEnumerable<XElement> elements, string name)
		{
			return elements.Where(e => e.Name.LocalName == name);
		}

		static WriterMetadata.FileDesc ReadFileList(XElement fileList)
		{
			return new WriterMetadata.FileDesc(
				(string)fileList.Attribute("path") ?? string.Empty,
				(string)fileList.Attribute("filespec") ?? string.Empty,
				string.Equals((string)fileList.Attribute("recursive"), "yes", StringComparison.OrdinalIgnoreCase),
				(string)fileList.Attribute("alternatePath") ?? string.Empty,
				(WriterMetadata.FileSpecBackupType)((long?)fileList.Attribute("filespecBackupType") ?? 0));
		}
	}
}
