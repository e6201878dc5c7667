/*
 * Identifies a catalogue by its name and the directory holding it, with value equality on those
 * two parts. A backup job run time can be attached for ordering, but it takes no part in equality
 * or hashing.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue
{
    public class CatalogueID
    {
        private KeyValuePair<String, Path> kvp;
        private DateTime backupJobRunTime;
        public CatalogueID(string catalogueName, Path pathCatalogue)
        {
            kvp = new KeyValuePair<String, Path>(catalogueName, pathCatalogue);
        }

        internal DateTime BackupJobRunTime
        {
            get { return backupJobRunTime; }
            set { backupJobRunTime = value; }
        }

        /// <summary>
        /// The name is the file name without its extension and the directory is the parent. For
        /// example, a file named cat1.idx gives Name cat1.
        /// </summary>
        public static CatalogueID GetCatalogueIDFromFullPath(Path fullPath)
        {
            return new CatalogueID(System.IO.Path.GetFileNameWithoutExtension(fullPath.FileName.ToString()), fullPath.Parent);
        }

        //read-only
        public string Name
        {
            get { return kvp.Key; }
        }

        //read-only
        public Path Directory
        {
            get { return kvp.Value; }
        }

        public override string ToString() { return Name + " in " + Directory.LogicalPath; }
        /// <summary>
        /// Static Equals handles null on either side before reaching the virtual Equals, so two
        /// nulls compare equal.
        /// </summary>
        public static bool operator ==(CatalogueID cat1, CatalogueID cat2) { return (Equals(cat1, cat2)); }
        public static bool operator !=(CatalogueID cat1, CatalogueID cat2) { return !(Equals(cat1, cat2)); }
        public override bool Equals(object o)
        {
            if (!(o is CatalogueID))
                return false;
            else
                return this.Equals((CatalogueID)o);
        }

        public bool Equals(CatalogueID cat1)
        {
            // This uses the overloaded ==, which ends in a reference null check without recursing.
            if (cat1 == null)
                return false;
            if ((this.Name == cat1.Name) && (this.Directory == cat1.Directory))
                return true;
            return false;
        }

        /// <summary>
        /// Hashes the ToString text, which is built from the name and the directory's logical path.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
