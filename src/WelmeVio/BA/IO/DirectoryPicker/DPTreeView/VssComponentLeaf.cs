/*
 * Describes one file entry of a VSS component for the file list and wraps itself in a
 * VssWriterFileNode on request. The display name joins the entry's path and file spec, while
 * FullPath keeps the entry's path alone.
 */
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using static WelmeVio.VSSInterop.WriterMetadata;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
	/// <summary>
	/// This node represents an included file for a VSS component in a VSS writer.
	/// </summary>
    public class VssComponentLeaf : IProvideFileNode, ITreeLeaf
	{
		[LocalizedSetting]
		private static string lsUnknown = "unknown";

		private string[] details;

		private string fullPath;

		private string imageKey;

		private string name;

        public VssComponentLeaf(FileDesc file)
		{
			name = GetFileName( file );
			imageKey = string.Empty;
			fullPath = file.Path;
			// Placeholders used when no file information is found for fullPath: an empty extension
			// and unknown size and time.
			details = new string[] { name, string.Empty, lsUnknown, lsUnknown };

			foreach ( FileInfo fi in FileInfo.MaybeFromPath( Path.FromString( fullPath ) ) )
			{
				// Each FileInfo the lookup yields replaces the details with the real extension,
				// formatted size and modification time.
				details = new string[] { name, System.IO.Path.GetExtension( name ), SimpleByteSizeFormatter.FormatSize( fi.Size ), fi.ModificationTime.ToString() };
			}
		}

		public string[] DetailHeadings
		{
			get { return FileTreeLeaf.DetailHeadingsForFile; }
		}

		public string ToolTipText
		{
			get { return string.Empty; }
		}

		public string[] Details
		{
			get { return details; }
		}

		public string FullPath
		{
			get { return fullPath; }
		}

		public string ImageKey
		{
			get { return imageKey; }
		}

		public string Name
		{
			get { return name; }
		}

		private string GetFileName( FileDesc fileDesc )
		{
			string fileName = string.Empty;

			try
			{
				fileName = System.IO.Path.Combine(fileDesc.Path, fileDesc.FileSpec);
			}
			catch
			{
				// If Path.Combine throws, path and spec are joined with no separator added, e.g.
				// C:\Data\ and *.mdf give C:\Data\*.mdf.
				fileName = fileDesc.Path + fileDesc.FileSpec;
			}

			return fileName;
		}

		public FileNode GetFileNode( AncestorNode parent )
		{
			return new VssWriterFileNode( this, parent );
		}
    }
}
