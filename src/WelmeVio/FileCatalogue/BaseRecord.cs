/*
 * Describes one catalogued entry (name, creation and modification times, index and a
 * medium-specific location) and writes or reads it across two binary streams. Save puts the name
 * and location into a name stream, and a fixed-size record into an index stream that stores the
 * name's offset. retrieve reads an index record, seeks the name stream to that offset and fills an
 * existing record. Setting Medium replaces the location object, so the medium must be set before a
 * location is loaded or assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using WelmeVio;
using WelmeVio.Traverser;
using WelmeVio.Text.Encoding;


namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// Plain list of records with no added members.
    /// </summary>
    public class ListBaseRecord : List<BaseRecord>
    {

    }
    public class BaseRecord
    {
        private String name_ = "";
        private FileCatalogue.MediumType medium;
        private LocationInBackup locationInBackup;
        private Boolean isEmpty;
        private System.DateTime lastModifiedTime_;
        private System.DateTime creationTime_;
        private UInt32 seekPos_;
        private UInt32 index_;

        /// <summary>
        /// Both times start at tick 0. Setting Medium last also creates the matching empty
        /// location.
        /// </summary>
        public BaseRecord(FileCatalogue.MediumType mediumType)
        {
            this.LastModifiedTime = new DateTime(0, 0);
            this.CreationTime = new DateTime(0, 0);
            this.IsEmpty = false;
            this.Medium = mediumType;
        }
        public BaseRecord(String name1, System.DateTime creationtime, System.DateTime lastmodified, FileCatalogue.MediumType medium)
        {
            this.Name = name1;
            this.CreationTime = creationtime;
            this.LastModifiedTime = lastmodified;
            this.IsEmpty = false;
            this.Medium = medium;
        }
        public FileCatalogue.MediumType Medium
        {
            get { return medium; }

            // Every assignment discards the current LocationInBackup and puts in a fresh empty one
            // for the medium, so a location assigned earlier is lost.
            set
            {
                this.medium = value;
                switch (this.medium)
                {

                    case FileCatalogue.MediumType.Local:
                    {
                        this.locationInBackup =
                          new LocationInLocal(Traverser.Path.Empty);
                        break;
                    }

                    case FileCatalogue.MediumType.USB_HDD:
                    {
                        this.locationInBackup =
                          new LocationInLocal(Traverser.Path.Empty);
                        break;
                    }

                    // ZIP and Tape share the ZIP location type, starting at 0.
                    case FileCatalogue.MediumType.ZIP:
                    {
                        this.locationInBackup = new LocationInZIP((0));
                        break;
                    }
                    case FileCatalogue.MediumType.Tape:
                    {
                        this.locationInBackup = new LocationInZIP((0));
                        break;
                    }
                    case FileCatalogue.MediumType.WinImage:
                    {
                        this.locationInBackup = new LocationInWinImage(0);
                        break;
                    }

                    // Any other medium falls back to an empty local path.
                    default:
                    {
                        this.locationInBackup = new LocationInLocal(Traverser.Path.Empty);
                        break;
                    }
                }
            }
        }



        public LocationInBackup LocationInBackup
        {
            get { return locationInBackup; }
            set { locationInBackup = value; }
        }
        public Boolean IsEmpty
        {
            get { return isEmpty; }
            set { isEmpty = value; }

        }

        public String Name
        {
            get { return name_; }
            set { name_ = value; }
        }
        public DateTime LastModifiedTime
        {
            get { return lastModifiedTime_; }
            set { lastModifiedTime_ = value; }
        }
        public DateTime CreationTime
        {
            get { return creationTime_; }
            set { creationTime_ = value; }
        }
        public UInt32 SeekPos
        {
            get { return seekPos_; }
            set { seekPos_ = value; }
        }
        public UInt32 Index
        {
            get { return index_; }
            set { index_ = value; }
        }

        /// <summary>
        /// Index record layout, in order: UInt32 name-stream offset, Int64 creation time, Int64
        /// modification time, UInt32 index, 24 bytes in all. retrieve must read the same fields in
        /// the same order.
        /// </summary>
        public virtual void Save(BinaryWriter bwriter_name, BinaryWriter bwriter_index )
        {
            // The offset is taken before the name is written, so it points at the start of this
            // record's name.
            bwriter_index.Write((UInt32)(bwriter_name.BaseStream.Position));
            Wtf8Encoding.WriteString(bwriter_name, Name);
            bwriter_index.Write(this.CreationTime.ToBinary());
            bwriter_index.Write(this.LastModifiedTime.ToBinary());
            bwriter_index.Write(this.Index);
            // Location data follows the name in the name stream, which is where retrieve expects
            // it after reading the name.
            LocationInBackup.SaveInFile(bwriter_name);

        }
        /// <summary>
        /// Fills br in place and returns false if an IOException stops it, including reaching the
        /// end of either stream. Fields read before the failure stay set. br's Medium must already
        /// be set so that its LocationInBackup has the right type to load into.
        /// </summary>
        static internal bool retrieve(BinaryReader ns, BinaryReader ni, BaseRecord br)
        {
            try
            {
                br.SeekPos = ni.ReadUInt32();
                // Jumps to this record's name, so index records do not depend on the name stream's
                // current position.
                ns.BaseStream.Seek(br.SeekPos, SeekOrigin.Begin);
                br.Name = Wtf8Encoding.ReadString(ns);
                br.CreationTime = DateTime.FromBinary(ni.ReadInt64());
                br.LastModifiedTime = DateTime.FromBinary(ni.ReadInt64());
                br.Index = ni.ReadUInt32();
                br.LocationInBackup.LoadFromFile(ns, br.LocationInBackup);
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }
        public override String ToString()
        {
            return this.Name + "  " + this.CreationTime + "  " + this.LastModifiedTime;
        }


        /// <summary>
        /// Only the two times are carried over; size and both attribute sets are zero.
        /// </summary>
        public virtual WelmeVio.Traverser.FileInfo GetFileInfo()
        {
            return new WelmeVio.Traverser.FileInfo(0, this.LastModifiedTime, this.CreationTime, (System.IO.FileAttributes)0, FileAttributesEx.None);
        }
    }
}
