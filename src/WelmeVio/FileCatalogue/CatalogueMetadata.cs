/*
 * Holds the summary of one backup job together with catalogue bookkeeping: counts, times, names,
 * encryption flags, drive information and stored zip directory values. Save writes every field to
 * a BinaryWriter in a fixed order, and Load reads them back in the same order, so the two methods
 * must change together. The fields from HasSystemStateBackup onward are each read inside their own
 * try/catch. A shorter stream therefore still loads, and each missing field gets a default.
 * ComputePasswordHash salts and hashes a password using a salt that is created once and then kept,
 * and Save and Load carry that salt with the object.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Permissions;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// information contained in a catalogue containing a summary of the backup job and other technical details
    /// for the catalogue architecture
    /// </summary> 
    public class CatalogueMetadata : BaseRecord
    {
        #region Filed

        /// <summary>
        /// The salt stays private. It is filled either by ComputePasswordHash or by Load, and it
        /// must survive between calls so that the same password keeps hashing to the same value.
        /// </summary>
        private byte[] EncryptionPasswordHashSalt
        {
            get { return encryptionPasswordHashSalt; }
            set { encryptionPasswordHashSalt = value; }
        }

        public byte[] EncryptionPasswordHash
        {
            get { return encryptionPasswordHash; }
            set { encryptionPasswordHash = value; }
        }
        /// <summary>
        /// Returns SHA-512 of the password's UTF-8 bytes followed by the salt. For example, "ab"
        /// gives 2 bytes plus 64 salt bytes, a 66-byte input, and always a 64-byte hash. The result
        /// is only returned; the caller must store it in EncryptionPasswordHash itself.
        /// </summary>
        public byte[] ComputePasswordHash(string password)
        {
            // A salt is made only when none exists yet, so later calls, and calls after Load
            // restores a saved salt, reuse the same salt.
            if (EncryptionPasswordHashSalt.IsNullOrEmpty())
            {
                using (var rng = new RNGCryptoServiceProvider())
                {
                    // A 64-byte random salt from the cryptographic generator, matching SHA-512's
                    // 64-byte output size.
                    var salt = new byte[64];
                    rng.GetBytes(salt);
                    EncryptionPasswordHashSalt = salt;
                }
            }
            using (HashAlgorithm hashAlgorithm = new SHA512Managed())
            {
                var passwordArray = System.Text.Encoding.UTF8.GetBytes(password.ToCharArray());
                // The buffer is sized to hold both parts exactly: the password bytes start at
                // offset 0 and the salt starts right after them.
                var keyToHash = new byte[passwordArray.Length + EncryptionPasswordHashSalt.Length];
                passwordArray.CopyTo(keyToHash, 0);
                EncryptionPasswordHashSalt.CopyTo(keyToHash, passwordArray.Length);
                return hashAlgorithm.ComputeHash(keyToHash);
            }
        }

        public bool FullCatalogue
        {
            get { return fullCatalogue; }
            set { fullCatalogue = value; }
        }
        
        public ushort Serial
        {
            get { return serial; }
            set { serial = value; }
        }

        public bool HasSystemStateBackup
        {
            get { return hasSystemStateBackup; }
            set { hasSystemStateBackup = value; }
        }

        public bool HasEmbeddedExchangeEngine
        {
            get { return hasEmbeddedExchangeEngine; }
            set { hasEmbeddedExchangeEngine = value; }
        }

        public Maybe<bool> HasNtfsStreams
        {
            get { return hasNtfsStreams; }
            set { hasNtfsStreams = value; }
        }

        public ulong TotalBackupSizeInBytes
        {
            get { return totalBackupSizeInBytes; }
            set { totalBackupSizeInBytes = value; }
        }
        /// <summary>
        /// Read-only here. It can only be changed through the internal SetBackupIsEncrypted, which
        /// Load also uses.
        /// </summary>
        internal bool BackupIsEncrypted { get { return backupIsEncrypted; } }

        internal void SetBackupIsEncrypted(bool value)
        {
            backupIsEncrypted = value;
        }

        public string JobID
        {
            get { return jobID; }
            set { jobID = value; }
        }

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public string JobName
        {
            get { return jobName; }
            set { jobName = value; }
        }

        public UInt32 FileCount { get { return fileCount; } }

        public Int32 Version
        {
            get { return version; }
            set { version = value; }
        }

        public UInt32 DirectoryCount { get { return directoryCount; } }

        public DateTime JobRunTime
        {
            get { return jobRunTime; }
            set { jobRunTime = value; }
        }

        public string ComputerName
        {
            get { return computerName; }
            set { computerName = value; }
        }

        public string MachineName
        {
            get { return machineName; }
            set { machineName = value; }
        }

        public string InstallationGuid
        {
            get { return installationGuid; }
            set { installationGuid = value; }
        }


        public DriveInfoProvider DriveInfoProvider { get { return driveInfoProvider; } }

        // falls back to the job run time when no schedule time was recorded
        public DateTime JobScheduleTime
        {
            // Example: if scheduleTime was never set and is still DateTime.MinValue, a job run at
            // 10:05 reports 10:05 as its schedule time.
            get { return scheduleTime == DateTime.MinValue ? jobRunTime : scheduleTime; }
            set { scheduleTime = value; }
        }
        #endregion

        #region Private Data

        /// <summary>
        /// Starts empty, meaning no password hash. Load resets it to empty when the stream ends
        /// before this field.
        /// </summary>
        private byte[] encryptionPasswordHash = new byte[0];

        private byte[] encryptionPasswordHashSalt = new byte[0];

        // Bool true if catalogue is full, false if it is not. 
        private bool fullCatalogue = true;

        private ushort serial;
        private bool hasSystemStateBackup;
        private bool hasEmbeddedExchangeEngine;

        //a label attached to the medium by the user to be identified later
        internal string label = @"LABEL";

        //the user defined name for the job
        internal string jobName = "JobName";

        //the text version report of the job
        internal string report = "Report";

        //computer name of the computer executing the job
        internal string computerName = "ComputerName";
        internal string machineName = "MachineName";

        //the installation guid: Use to identify benefactor in cloud and license content
        internal string installationGuid =  BasicPreferences.GetInstance().InstallationGuid;

        internal DateTime lastAccessTime;

        //the job run time
        internal DateTime jobRunTime;

        //the job schedule time: The time that the job was suppose too run. This is usefull in comparing jobruntime with scheduled job execution times.
        private DateTime scheduleTime;

        // The Job ID associated with this Catalog file.
        internal string jobID;

        // Directory count 
        internal uint directoryCount;

        // The version of the catalog file. 
        internal int version;

        // File count
        internal uint fileCount;

        /// <summary>
        /// Save calls ToString on this field, so it must be set before saving. Load rebuilds it
        /// from the saved string.
        /// </summary>
        internal Path catalogueDirectory;
        /// <summary>
        /// Written with BinaryWriter.Write(string), which throws on null. It must therefore hold a
        /// value before Save is called, as must jobID.
        /// </summary>
        internal string backupLocation;

        /// <summary>
        /// Starts as a known false. Load sets it to Nothing only when the stream ends before this
        /// field.
        /// </summary>
        Maybe<bool> hasNtfsStreams = Maybe.Create(false);


        private bool backupIsEncrypted;

        internal ulong totalBackupSizeInBytes;

        internal DriveInfoProvider driveInfoProvider;

        // The number of this disk
        public UInt32 ZipNumberOfThisDisk;
        // The number of the disk with the start of the central directory
        public UInt32 ZipNumberOfDiskWithStartOfCentralDirectory;
        // TotalNumberOfEntriesInCentralDirectoryOnThisDisk
        public UInt64 ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk;
        // Total Number of Entries In Central Directory.
        public UInt64 ZipTotalNumberOfEntriesInCentralDirectory;
        // Size of Central Directory
        public UInt64 ZipSizeOfCentralDirectory;
        // Offset of Start of Central Directory, relative to start of archive
        public UInt64 ZipOffsetOfStartOfCentralDirectory;
        // ZipFile comment length
        public UInt16 ZipZipFileCommentLength;
        // Zip64 end of central directory record is always fixed to this value
        public UInt64 ZipSizeOfZip64EndOfCentralDirectoryRecord = 44;
        // version made by
        public UInt16 ZipVersionMadeBy = 10;
        // version needed to extract 
        public UInt16 ZipVersionNeededToExtract = 14;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CatalogueMetadata"/> class.
        /// Constructor for assigning the medium type.
        /// </summary>
        /// <param name="medium1">The medium1. Tape or File System</param>
        public CatalogueMetadata(FileCatalogue.MediumType medium1): base (medium1)
        {
            // The drive provider is created here so that Save and Load can always call its own
            // Save and Load in the middle of the field sequence.
            driveInfoProvider = new DriveInfoProvider();
            //creation time
            this.CreationTime = DateTimeEx.Now;
     
        }
        #endregion



        /// <summary>
        /// The key combines computer name, job ID and run time, the same three parts
        /// LookForCatalogue builds from a backup summary.
        /// </summary>
        public CatalogueKey GetCatalogueKey()
        {
            return new CatalogueKey(this.computerName, this.jobID, this.jobRunTime);
        }

        /// <summary>
        /// save catalog metadata in file
        /// </summary>
        /// <param name="BwriterCatalogueMeta"></param>
        /// <returns></returns>
        public bool Save(BinaryWriter BwriterCatalogueMeta)
        {
            // Only IOException is turned into a false result. Other exceptions, such as a null
            // string field, propagate to the caller.
            try
            {
                if (BwriterCatalogueMeta != null)
                {
                    // Field order from here on is the file format. Load reads the same sequence,
                    // and any field added, removed or reordered here must match there.
                    BwriterCatalogueMeta.Write(Name); 
                    // ToBinary keeps the DateTimeKind, so FromBinary in Load restores both the
                    // tick count and the kind.
                    BwriterCatalogueMeta.Write(CreationTime.ToBinary());
                    BwriterCatalogueMeta.Write(LastModifiedTime.ToBinary());
                    BwriterCatalogueMeta.Write(lastAccessTime.ToBinary());
                    BwriterCatalogueMeta.Write(jobRunTime.ToBinary());
                    BwriterCatalogueMeta.Write(jobID);
                    BwriterCatalogueMeta.Write((Int32)Medium); 
                    BwriterCatalogueMeta.Write(directoryCount);
                    BwriterCatalogueMeta.Write(version);
                    BwriterCatalogueMeta.Write(fileCount);
                    BwriterCatalogueMeta.Write(catalogueDirectory.ToString());
                    BwriterCatalogueMeta.Write(jobName);
                    BwriterCatalogueMeta.Write(label);
                    BwriterCatalogueMeta.Write(computerName);
                    // The machine name is written unconditionally. Load reads it only when version
                    // is above 1.
                    BwriterCatalogueMeta.Write(machineName);
                    BwriterCatalogueMeta.Write(backupLocation);
                    // The drive provider writes its own block in the middle of the stream, so its
                    // format is part of this record's layout.
                    this.DriveInfoProvider.Save(BwriterCatalogueMeta);
                    BwriterCatalogueMeta.Write(totalBackupSizeInBytes);
                    BwriterCatalogueMeta.Write(this.BackupIsEncrypted);
                    BwriterCatalogueMeta.Write(ZipNumberOfThisDisk);
                    BwriterCatalogueMeta.Write(ZipNumberOfDiskWithStartOfCentralDirectory);
                    BwriterCatalogueMeta.Write(ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk);
                    BwriterCatalogueMeta.Write(ZipTotalNumberOfEntriesInCentralDirectory);
                    BwriterCatalogueMeta.Write(ZipSizeOfCentralDirectory);
                    BwriterCatalogueMeta.Write(ZipOffsetOfStartOfCentralDirectory);
                    BwriterCatalogueMeta.Write(ZipZipFileCommentLength);
                    BwriterCatalogueMeta.Write(ZipSizeOfZip64EndOfCentralDirectoryRecord);
                    BwriterCatalogueMeta.Write(ZipVersionMadeBy);
                    BwriterCatalogueMeta.Write(ZipVersionNeededToExtract);
                    BwriterCatalogueMeta.Write(HasSystemStateBackup);
                    BwriterCatalogueMeta.Write(HasEmbeddedExchangeEngine);
                    BwriterCatalogueMeta.Write(this.FullCatalogue);

                    // rather than worring about a check of Maybe we can just write false if there is no information about the ntfs stream.
                    if (HasNtfsStreams.IsEmpty)
                    {
                        // An absent value is written as false. After a Save and Load, a Nothing
                        // therefore comes back as a known false.
                        BwriterCatalogueMeta.Write(false);
                    }
                    else
                    {
                        // The Maybe is enumerated, and it yields its single value when present, so
                        // exactly one boolean is written in either branch.
                        foreach (var item in HasNtfsStreams)
                        {
                            BwriterCatalogueMeta.Write(item);
                        }
                    }

                    BwriterCatalogueMeta.Write(Serial);
                    BwriterCatalogueMeta.Write(scheduleTime.ToBinary());
                    BwriterCatalogueMeta.Write(installationGuid);
                    // Write(byte[]) writes raw bytes with no length prefix. The explicit Int32
                    // length written before each array lets Load know how many bytes to read back.
                    BwriterCatalogueMeta.Write(EncryptionPasswordHashSalt.Length);
                    BwriterCatalogueMeta.Write(EncryptionPasswordHashSalt);
                    BwriterCatalogueMeta.Write(EncryptionPasswordHash.Length);
                    BwriterCatalogueMeta.Write(EncryptionPasswordHash);
                    
                }
                else
                {
                    return false;
                }
            }
            catch (IOException)
            {
                // The failure is only printed to the console before returning false, and the
                // writer may already hold part of the record.
                Console.WriteLine("Error writing file catalogue metadata");
                return false;
            }
            return true;
        }

        /// <summary>
        /// load catalog metadata from file
        /// </summary>
        /// <param name="BreaderCatalogueMeta"></param>
        /// <returns></returns>
        public bool Load(BinaryReader BreaderCatalogueMeta)
        {
            // Any exception gives false. Fields assigned before the failure keep their new values,
            // so a failed Load can leave a mix of old and new data.
            try
            {
                if (BreaderCatalogueMeta != null)
                {
                    Name = BreaderCatalogueMeta.ReadString();
                    CreationTime = DateTime.FromBinary(BreaderCatalogueMeta.ReadInt64());  
                    LastModifiedTime = DateTime.FromBinary(BreaderCatalogueMeta.ReadInt64());
                    lastAccessTime = DateTime.FromBinary(BreaderCatalogueMeta.ReadInt64());
                    jobRunTime = DateTime.FromBinary(BreaderCatalogueMeta.ReadInt64());
                    jobID = BreaderCatalogueMeta.ReadString();
                    Medium = (FileCatalogue.MediumType)BreaderCatalogueMeta.ReadInt32();
                    directoryCount = BreaderCatalogueMeta.ReadUInt32();
                    version = BreaderCatalogueMeta.ReadInt32();
                    fileCount = BreaderCatalogueMeta.ReadUInt32();
                    catalogueDirectory = Path.FromString(BreaderCatalogueMeta.ReadString());
                    jobName = BreaderCatalogueMeta.ReadString();
                    label = BreaderCatalogueMeta.ReadString();
                    computerName = BreaderCatalogueMeta.ReadString();
                    // For version 1 or lower, no machine-name field is read, and the computer name
                    // is copied in its place.
                    if (version > 1)
                    {
                        machineName = BreaderCatalogueMeta.ReadString();
                    }
                    else
                    {
                        machineName = computerName;
                    }
                    backupLocation = BreaderCatalogueMeta.ReadString();
                    // The drive provider consumes its own block here, so it must read exactly what
                    // its Save wrote, or every later field is misaligned.
                    this.DriveInfoProvider.Load(BreaderCatalogueMeta);
                    totalBackupSizeInBytes = BreaderCatalogueMeta.ReadUInt64();
                    this.SetBackupIsEncrypted(BreaderCatalogueMeta.ReadBoolean());

                    ZipNumberOfThisDisk = BreaderCatalogueMeta.ReadUInt32();
                    ZipNumberOfDiskWithStartOfCentralDirectory = BreaderCatalogueMeta.ReadUInt32();
                    ZipTotalNumberOfEntriesInCentralDirectoryOnThisDisk = BreaderCatalogueMeta.ReadUInt64();
                    ZipTotalNumberOfEntriesInCentralDirectory = BreaderCatalogueMeta.ReadUInt64();
                    ZipSizeOfCentralDirectory = BreaderCatalogueMeta.ReadUInt64();
                    ZipOffsetOfStartOfCentralDirectory = BreaderCatalogueMeta.ReadUInt64();
                    ZipZipFileCommentLength = BreaderCatalogueMeta.ReadUInt16();
                    ZipSizeOfZip64EndOfCentralDirectoryRecord = BreaderCatalogueMeta.ReadUInt64();
                    ZipVersionMadeBy = BreaderCatalogueMeta.ReadUInt16();
                    ZipVersionNeededToExtract = BreaderCatalogueMeta.ReadUInt16();

                    #region Added bool property; use of try-catch to maintain backward compatibility
                    // Each trailing field is read in its own try/catch. If the stream ends early,
                    // the read throws, and that field and every one after it fall back to
                    // defaults. The defaults are no system state, no Exchange engine, full
                    // catalogue, unknown NTFS streams, serial 0, schedule time equal to run time,
                    // the local installation guid, and an empty salt and hash.
                    try
                    {
                        HasSystemStateBackup = BreaderCatalogueMeta.ReadBoolean();
                    }
                    catch
                    {    // For backward compatibility
                        HasSystemStateBackup = false;
                    }
                    try
                    {
                        HasEmbeddedExchangeEngine =BreaderCatalogueMeta.ReadBoolean();
                    }
                    catch
                    {    // For backward compatibility
                        HasEmbeddedExchangeEngine = false;        
                    }
                    try
                    {
                        this.FullCatalogue = BreaderCatalogueMeta.ReadBoolean();
                    }
                    catch
                    {
                        this.FullCatalogue = true;
                    }

                    try
                    {
                        // The boolean read here is assigned directly to the Maybe property, giving
                        // a present value. Only the catch path yields Nothing.
                        HasNtfsStreams = BreaderCatalogueMeta.ReadBoolean();
                    }
                    catch
                    {
                        HasNtfsStreams = Maybe<bool>.Nothing;
                    }
            
                    try
                    {
                        Serial = BreaderCatalogueMeta.ReadUInt16();
                    }
                    catch
                    {
                        Serial = 0;
                    }
                    try
                    {
                        scheduleTime = DateTime.FromBinary(BreaderCatalogueMeta.ReadInt64());
                    }
                    catch
                    {
                        // When the field is missing, the schedule time is set to the run time, so
                        // JobScheduleTime reports the run time.
                        this.scheduleTime = jobRunTime;
                    }
                    try
                    {
                        installationGuid = BreaderCatalogueMeta.ReadString();
                    }
                    catch
                    {
                        this.installationGuid = BasicPreferences.GetInstance().InstallationGuid;
                    }
                    try
                    {
                        // The length prefix written by Save decides how many bytes are read.
                        // ReadBytes returns fewer bytes if the stream ends first.
                        var encryptionPasswordHashSaltLength = BreaderCatalogueMeta.ReadInt32();
                        EncryptionPasswordHashSalt = BreaderCatalogueMeta.ReadBytes(encryptionPasswordHashSaltLength);
                    }
                    catch
                    {
                        EncryptionPasswordHashSalt = new byte[]{};
                    }

                    try
                    {
                        var encryptionPasswordHashLength = BreaderCatalogueMeta.ReadInt32();
                        EncryptionPasswordHash = BreaderCatalogueMeta.ReadBytes(encryptionPasswordHashLength);
                    }
                    catch
                    {
                        EncryptionPasswordHash = new byte[] { };
                    }
                    #endregion

                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
