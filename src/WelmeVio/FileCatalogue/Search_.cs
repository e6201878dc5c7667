/*
 * Holds the records that catalogue searches work with and the ways they are sorted and located.
 * RecordInCatalogue ties a directory record and a file record to their catalogue ID and backup
 * location, and derives the full path, file name and file details from those two records on every
 * access. The comparers order such records by file name, size or modification time. FileRecord
 * adds a size and a catalogue serial to BaseRecord, and LocationInBackup has two forms for where
 * an item sits in a backup: a path, written as a string, or a 64-bit position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WelmeVio.Traverser;
using WelmeVio.Logging;
using VolumeLabel = System.String;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
	/// <summary>
	/// Enumeration of CatalogueSerials and their FileRecord
	/// </summary>
	public class ListOfRecordsInCatalogue : List<RecordInCatalogue>
	{
	}
		#region Directory/File Record classes
    	//  Full path consists of
        //            rooter (e.g., the full pathname of the root of the catalogue, Drive:\SourcePath - where Drive is known as pseudodrive)
        //            directory (e.g. \Program_Files\WinImage)
        //            filename (or directoryname) (e.g., Program_Files\WinImage\ENGLISH.TXT)

    public class RecordInCatalogue
    {
        DirectoryRecord dr;
        FileRecord fr;

        CatalogueID catalogueID;
        public CatalogueID CatalogueID
        {
            get
            {
                return catalogueID;
            }
            set
            {
                this.catalogueID = value;
            }
        }

        string backupLocation;

        public RecordInCatalogue(DirectoryRecord dr, FileRecord fr, CatalogueID catID, string backupLocation)
        {
            this.dr = dr;
            this.fr = fr;
            this.catalogueID = catID;
            this.BackupLocation = backupLocation;
        }

        public FileRecord FileRecord{get { return fr; }}
        public DirectoryRecord DirectoryRecord { get { return dr;}}

        public Path FullPath{
            get
            {
                // The full path is the directory record's name with the file record's name
                // appended as one more component.
                return Path.FromString(dr.Name) / new Path.Component(fr.Name); 
            }                
        }
        public string BackupLocation
        {
            get
            {
                return backupLocation;
            }

            set
            {
                backupLocation = value;
            }
        }
        public Path FileName{
            get 
            {
                // Keeps only the last component of the full path and rebuilds it as a relative
                // path.
                return Path.FromRelativePath(FullPath.FileName.ToString());

            }                
        }

        public WelmeVio.Traverser.FileInfo FileInfo
        {
            get
            {
                // A new FileInfo is built from the file record on each access, so later changes to
                // the record show up here.
                return new WelmeVio.Traverser.FileInfo(this.fr.FileSize, this.fr.LastModifiedTime, this.fr.CreationTime, default(System.IO.FileAttributes), WelmeVio.Traverser.FileAttributesEx.IsDirectory);
            }
        }

        public WelmeVio.Traverser.FileInfo DirectoryInfo
        {
            get
            {
                // A directory has no size of its own, so zero is used, with the directory record's
                // times.
                return new WelmeVio.Traverser.FileInfo(0, this.dr.LastModifiedTime, this.dr.CreationTime, default(System.IO.FileAttributes), WelmeVio.Traverser.FileAttributesEx.IsDirectory);
            }
        }

        public override string ToString()
        {
            return FullPath.ToString() + " in " + CatalogueID;
        }
    }

	public abstract class RecordInCatalogueComparer : IComparer<RecordInCatalogue>
	{
		public abstract int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2);
	}

	public class FilenameComparer : RecordInCatalogueComparer 
	{
		public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
		{
			// Compares only the final name component with culture-sensitive string comparison, so
			// files with the same name in different directories compare equal.
			return fv1.FullPath.FileName.ToString().CompareTo(
				fv2.FullPath.FileName.ToString());
		}
	}

	public class ListFileRecord : List<FileRecord>
	{
	}

	public class FileRecord : BaseRecord
	{
		ulong fileSize_ = 0;
		public ulong FileSize
		{
			get {return fileSize_; }
			set {fileSize_ = value; }
		}

        ushort catalogueSerial;
        public ushort CatalogueSerial
        {
            get {return catalogueSerial; }
            set {catalogueSerial = value; }
        }

		/// <summary>
		/// The base record is written first and the size last, so the size follows the base fields
		/// in the index stream and anything reading it back must consume it in that order.
		/// </summary>
		public override void Save(System.IO.BinaryWriter bwriter_name, System.IO.BinaryWriter bwriter_index)
		{
			base.Save(bwriter_name, bwriter_index);

            bwriter_index.Write(FileSize);
		}

		public FileRecord(FileCatalogue.MediumType medium) : base(medium){}

		/// <summary>
		/// Note the order: creation time comes before last-modified time.
		/// </summary>
		public FileRecord(string fn, DateTime creationtime, DateTime lastmodified, ulong fsize, FileCatalogue.MediumType medium):this(medium)
		{
			Name = fn;
			LastModifiedTime = lastmodified;
			CreationTime = creationtime;
			FileSize = fsize;
		}

        public override WelmeVio.Traverser.FileInfo GetFileInfo()
        {
            return new WelmeVio.Traverser.FileInfo(FileSize, LastModifiedTime, CreationTime, default(System.IO.FileAttributes), WelmeVio.Traverser.FileAttributesEx.IsDirectory);
        }

        /// <summary>
        /// Both times go through DateTime.ToLocalTime, which treats values of unspecified kind as
        /// UTC.
        /// </summary>
        public WelmeVio.Traverser.FileInfo GetFileInfoWithLocalTime()
        {
            return new WelmeVio.Traverser.FileInfo(FileSize, LastModifiedTime.ToLocalTime(), CreationTime.ToLocalTime(), default(System.IO.FileAttributes), WelmeVio.Traverser.FileAttributesEx.IsDirectory);
        }

		public override string ToString()
		{
			return base.ToString() + "  " + FileSize;
		}
	}

	public class FileSizeComparer : RecordInCatalogueComparer
	{
		public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
		{
			return fv1.FileInfo.Size.CompareTo(
				fv2.FileInfo.Size);
		}
	}

    public abstract class LocationInBackup
    {
        public abstract void SaveInFile(BinaryWriter bwriter_index);
        public abstract void LoadFromFile(BinaryReader breader_index, LocationInBackup location);

        public abstract object Location{get;set;}
        public abstract int NumberOfBytes{get;}

        public abstract override string ToString();
        public abstract void FromString(string str);

        virtual public bool SaveInRecord{get{return true;}}
    }

    public class LocationInLocal : LocationInBackup
    {
        private Path location;

        public LocationInLocal(Path path)
        {
            this.location = path;
        }
        public override bool SaveInRecord
        {
            get
            {
                return true;
            }
        }
        public override object Location
        {
            get
            {
                return location;
            }

            set
            {
                // A string is parsed as a relative path and a Path is stored as is; a value of any
                // other type is ignored with no error.
                if (value is string)
                {
                    FromString((string)value);
                    return;
                }

                if (value is Path)
                {
                    this.location = (Path)value;
                }
            }
        }

        public override int NumberOfBytes
        {
            get
            {
                try
                {
                    // Encoding.Unicode is UTF-16, so each character counts two bytes (a
                    // four-character path gives 8); a null location throws NullReferenceException,
                    // which is caught and reported as 0.
                    return System.Text.Encoding.Unicode.GetByteCount(this.location.ToString());
                }catch(System.NullReferenceException)
                {
                    return 0;
                }
            }
        }
        public override void SaveInFile(BinaryWriter bwriter_index)
        {
            if(SaveInRecord)
            {
                // BinaryWriter writes the string with a length prefix, which
                // BinaryReader.ReadString in LoadFromFile expects.
                bwriter_index.Write(this.location.LogicalPath);
            }
        }

        /// <summary>
        /// The string read is stored in the location passed as an argument, not in this instance.
        /// </summary>
        public override void LoadFromFile(BinaryReader breader_index, LocationInBackup location)
        {
            if(SaveInRecord)
            {
                location.FromString(breader_index.ReadString());
            }
        }

        public override string ToString()
        {
            return this.location.ToString();
        }
        public override void FromString(string str)
        {
            this.location = Path.FromRelativePath(str);
        }
    }

    public class LocationInZIP: LocationInBackup
    {
        private ulong location;

        public LocationInZIP(ulong location)
        {
            this.location = location;
        }
        public override object Location
        {
            get
            {
                return location;
            }

            set
            {
                // The unboxing cast needs a boxed ulong exactly; a boxed int or long throws
                // InvalidCastException.
                this.location = (ulong)value;
            }
        }

        public override int NumberOfBytes
        {
            get
            {
                // Matches the eight bytes BinaryWriter writes for a ulong.
                return 8;
            }
        }
        public override void SaveInFile(BinaryWriter bwriter_index)
        {
            if(SaveInRecord)
            {
                bwriter_index.Write(this.location);
            }
        }

        public override void LoadFromFile(BinaryReader breader_index, LocationInBackup location)
        {
            if(SaveInRecord)
            {
                // Assigned through the argument's Location setter, so the argument must accept a
                // boxed ulong.
                location.Location = breader_index.ReadUInt64();
            }
        }

        public override string ToString()
        {
            return location.ToString();
        }

        public override void FromString(string str)
        {
            // Convert.ToUInt64 throws on text that is not a number or is out of range, such as
            // "-1".
            this.location = Convert.ToUInt64(str);
        }
    }

	public class FileModificationTimeComparer : RecordInCatalogueComparer
	{
		public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
		{
			return fv1.FileInfo.ModificationTime.CompareTo(
				fv2.FileInfo.ModificationTime);
		}
	}
		#endregion

}// namespace
