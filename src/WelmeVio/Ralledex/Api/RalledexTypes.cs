/*
 * Each enum member carries a Description attribute holding the text or number that stands for it
 * in commands and replies. RalledexAttributeNames holds the key strings, and RalledexCommandResult
 * matches reply keys against some of them, such as success and error.
 */
using System;
using System.ComponentModel;

namespace WelmeVio.Ralledex.Api
{
    /// <summary>
    /// The description is the number sent to the service. The member names suggest kilobytes.
    /// </summary>
    public enum BlockSize
    {
        /// <summary>
        /// Here each member's integer value equals its description, so Block_8K is 8 either way and
        /// the value can be formatted directly.
        /// </summary>
        [Description("0")]
        Disabled = 0,

        [Description("4")]
        Block_4K = 4,
        
        [Description("8")]
        Block_8K = 8,
       
        [Description("16")]
        Block_16K = 16,
        
        [Description("32")]
        Block_32K = 32,
        
        [Description("64")]
        Block_64K = 64,
                
        [Description("128")]
        Block_128K = 128,

    }

    /// <summary>
    /// The integer values are not the wire text: Zlib is 1 but is described as "zlib". Converting a
    /// member to text must read the Description attribute, not format the number.
    /// </summary>
    public enum Compression
    {
        [Description("none")]
        None = 0,

        [Description("zlib")]
        Zlib = 1,

        [Description("lzfx")]
        Lzfx = 2,

        [Description("snappy")]
        Snappy = 3,

        [Description("lzma")]
        LZMA = 4,

        [Description("standard")]
        Standard = 5
    }




    public enum DeduplicationMode
    {
        [Description("dynamic")]
        Dynamic = 0,

        [Description("static")]
        Static = 1

    }




    /// <summary>
    /// As with Compression, the numbers differ from the text, so AES256 is 2 but appears as
    /// "aes256".
    /// </summary>
    public enum Encryption
    {
        [Description("none")]
        None = 0,

        [Description("aes128")]
        AES128 = 1,

        [Description("aes256")]
        AES256 = 2

    }



    /// <summary>
    /// Local is 0, so an unset FileSystemType defaults to Local, not Invalid.
    /// </summary>
    public enum FileSystemType
    {
        [Description("local")]
        Local = 0,

        /// <summary>
        /// Reported as "(invalid)" in replies.
        /// </summary>
        [Description("(invalid)")]
        Invalid = 1

    }


    public enum FingerprintingMode
    {
        [Description("0")]
        Mode0 = 0,

        [Description("1")]
        Mode1 = 1,

        [Description("2")]
        Mode2 = 2,

        [Description("3")]
        Mode3 = 3,

        [Description("4")]
        Mode4 = 4

    }




    /// <summary>
    /// Invalid is 0, so default(HealthState) is Invalid rather than Healthy.
    /// </summary>
    public enum HealthState
    {
        [Description("0")]
        Invalid = 0,

        [Description("1")]
        Healthy = 1,

        [Description("2")]
        CheckingIntegrity = 2,

        [Description("3")]
        NeedsRepair = 3,

        [Description("4")]
        BeingRepaired = 4,
    }


    public enum LowMemoryMode
    {
        [Description("0")]
        Disabled = 0,
        
        [Description("1")]
        Enabled = 1,
    }


    public enum AccessMode
    {
        /// <summary>
        /// Default converts to an empty string.
        /// </summary>
        [Description("")]
        Default = 0,

        /// <summary>
        /// The text forms differ from the member names by case alone, except for Default, whose
        /// text is empty.
        /// </summary>
        [Description("readonly")]
        ReadOnly = 1,

        [Description("writeignore")]
        WriteIgnore = 2,

        [Description("readwrite")]
        ReadWrite = 3,
    }





    /// <summary>
    /// Invalid is 0 and the states run to 5, each description equal to its value.
    /// </summary>
    public enum MountState
    {
        [Description("0")]
        Invalid = 0,

        [Description("1")]
        NotMounted = 1,

        [Description("2")]
        Mounting = 2,

        [Description("3")]
        Mounted = 3,

        [Description("4")]
        Unmounting = 4,

        [Description("5")]
        VirtualDiskInUse = 5
    }




    /// <summary>
    /// Key names used in commands and replies. Lookups of result values ignore case.
    /// </summary>
    public static class RalledexAttributeNames
    {
        public const string Total = "total";
        /// <summary>
        /// UpdateFsId looks up the literal "fsid", which equals this constant.
        /// </summary>
        public const string FSID = "fsid";
        /// <summary>
        /// AnalyseRawResult matches this key ignoring case and needs the value exactly "1".
        /// </summary>
        public const string Success = "success";
        /// <summary>
        /// AnalyseRawResult compares this key case-sensitively, so a reply key "Error" is not
        /// collected into Errors.
        /// </summary>
        public const string Error = "error";
        public const string Type = "type";
        public const string Location = "location";
        public const string DeduplicationMode = "dedup";
        public const string FingerpringMode = "fingerprint";
        public const string StaticBlockSize = "static";
        public const string Compression = "compression";
        public const string Encryption = "encryption";
        public const string MinSegmentsPerClusterFile = "lwrseglimit";
        public const string MaxSegmentsPerClusterFile = "uprseglimit";
        public const string SegmentsPerClusterThreshold = "tailsegthreshold";
        public const string ChunksPerClusterThreshold = "tailchunkthreshold";
        public const string LogicalQuota = "logicalquota";
        public const string PhysicalSize = "physicalsize";
        public const string LogicalSize = "logicalsize";
        public const string FileSystemStatus = "fsstatus";
        public const string SynchronisationProgress = "syncprogress";
        public const string LowMemory = "lowmemory";
        public const string MaxIndexSize = "maxidxsize";
        public const string MountPoint = "mountpoint";
        public const string LatestRevisionId = "revid";
        public const string OldestRevisionId = "oldestrevid";
        public const string ActiveRevisionId = "activerevid";
        public const string AccessMode = "accessmode";

        //Virtual Disk Image
        public const string VdImageName = "vdimgname";
        /// <summary>
        /// Unlike the other keys, this one has mixed case.
        /// </summary>
        public const string VdCapacity = "capacityMB";
        public const string VdConnected = "connected";
        /// <summary>
        /// VdRemovable and Removable below hold the same string, so both name one key, and
        /// TryGetResultValue returns the first matching pair.
        /// </summary>
        public const string VdRemovable = "removable";
        public const string VdWindowsDiskName = "windiskname";
        /// <summary>
        /// Also mixed case. Lookups through TryGetResultValue ignore case, so "volumeguid" in a
        /// reply still matches.
        /// </summary>
        public const string VdVolumeId = "volumeGuid";

        //Attach and Check
        public const string Repair = "repair";
        public const string FullCheck = "full";



        //attach
        public const string Password = "password";


        //Create
        public const string BlockSize = "blocksize";

        public const string VirtualDiskSize = "vdisksize";
        public const string SectorSize = "sectorsize";
        public const string Removable = "removable";


        //Connect 

        public const string ReadOnly = "readonly";

        //Disconnect
        public const string ForceDisconnect = "forced";

        //Check
        public const string CheckOperationId = "checkoperation";
        /// <summary>
        /// These keys share the prefix "checkoperationstage", but TryGetResultValue compares whole
        /// keys, so they do not match one another.
        /// </summary>
        public const string CheckOpearionStage = "checkoperationstage";
        public const string TotalCheckOpearionStages = "totalcheckoperationstages";
        public const string CheckOpearionStageProgress = "checkoperationstageprogress";
        public const string CheckOpearionStageProgressIsPercentage = "checkoperationstageprogressispercentage";
    }


}
