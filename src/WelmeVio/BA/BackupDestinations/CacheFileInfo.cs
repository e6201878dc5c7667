using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Traverser;
using WelmeVio.Replicator;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// Base for an entry cached on a backup target. Equality and hashing use FullName only, so two
	/// entries for the same path are equal whatever their length or time.
	/// </summary>
	public abstract class CacheFileInfo
	{
		public String Name;
		public String FullName;
		public Int64 Length;
        public DateTime DateTime;

        /// <summary>
        /// This method deletes the file, any associated catalogue or media usage data, and any other files
        /// that are flagged for deletion.
        /// </summary>
		public abstract void Delete();

        /// <summary>
        /// This method renames the file or directory, and deletes any associated catalogue or media usage data, and
        /// any other files that are flagged for deletion.
        /// </summary>
		public abstract void Rename(Path.Component newName);

		protected IEnumerable<Path> catalogues;
        public List<String> AdditionalFileToDeleteExtension;

		protected CacheFileInfo()
			: this(new List<Path>())
		{
        }
		
        /// <summary>
        /// The catalogue list is kept as given, not copied; the default constructor passes an empty
        /// list, so DeleteCatalogues then does nothing.
        /// </summary>
        protected CacheFileInfo(IEnumerable<Path> catalogues)
		{
			this.catalogues = catalogues;
            AdditionalFileToDeleteExtension = new List<string>();
		}

		#region Object methods

		public override String ToString()
		{
			return String.Format("{0} ({1}, {2})", Name, Length, DateTime);
		}

		public override bool Equals(Object obj)
		{
            if (!( obj is CacheFileInfo))
				return false;

			return ((CacheFileInfo)obj).FullName == FullName;
		}

		public override int GetHashCode()
		{
			if (FullName != null)
				return FullName.GetHashCode();

			return 0;
		}

		#endregion

        protected void DeleteCatalogues()
        {
			// Delete any catalogue(s) for the file
            foreach (Path catalogue in catalogues)
			{
				// A catalogue that cannot be deleted is skipped silently so the rest are still
				// tried.
				try
				{
                    if (File.Exists(catalogue.LogicalPath))
                        File.Delete(catalogue.LogicalPath);
				}
				catch
				{
				}
			}
        }
        
        protected IEnumerable<String> AdditionalFilesToDelete()
        {
            foreach (String extension in AdditionalFileToDeleteExtension)
            {
                // A dot is added only when the extension lacks one: "log" and ".log" both give
                // FullName + ".log". An empty entry gives FullName + ".", not the file itself.
                yield return FullName + (extension.StartsWith(".") ? "" : ".") + extension;
            }
            yield break;
        }
    }
}
