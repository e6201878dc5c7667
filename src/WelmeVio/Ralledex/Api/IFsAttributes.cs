using System.ComponentModel;

namespace WelmeVio.Ralledex.Api
{
    /// <summary>
    /// File system options. Each Description is the key sent to the service, and each
    /// RalledexCommand names a command that uses it.
    /// </summary>
    public interface IFsAttributes
    {
        [Description("blocksize")]
        [RalledexCommand("--create")]
        BlockSize? BlockSize { get; set; }

        [Description("compression")]
        [RalledexCommand("--create")]
        Compression? Compression { get; set; }

        [Description("encryption")]
        [RalledexCommand("--create")]
        Encryption? Encryption { get; set; }

        [Description("fingerprint")]
        [RalledexCommand("--create")]
        FingerprintingMode? FingerpringMode { get; set; }

        [Description("logicalquota")]
        [RalledexCommand("--create")]
        uint? LogicalQuota { get; set; }


        [Description("accessmode")]
        [RalledexCommand("--attach")]
        AccessMode? AccessMode { get; set; }

        [Description("lowmemory")]
        [RalledexCommand("--create")]
        LowMemoryMode? LowMemoryMode { get; set; }

        [Description("maxidxsize")]
        [RalledexCommand("--create")]
        uint? MaxIdxSize { get; set; }

        /// <summary>
        /// Marked for both "--create" and "--attach", so the password goes with both commands.
        /// </summary>
        [Description("password")]
        [RalledexCommand("--create")]
        [RalledexCommand("--attach")]
        string Password { get; set; }


        /// <summary>
        /// The members from here on carry no RalledexCommand, so they are tied to no command. Their
        /// keys match values reported in replies.
        /// </summary>
        [Description("physicalsize")]
        ulong PhysicalSize { get; set; }

        [Description("revid")]
        uint RevisionId { get; set; }

        [Description("checkoperation")]
        uint CheckOperationId { get; set; }

        [Description("checkoperationstage")]
        uint CheckOpearionStage { get; set; }

        [Description("totalcheckoperationstages")]
        uint TotalCheckOpearionStages { get; set; }

        [Description("checkoperationstageprogress")]
        ulong CheckOpearionStageProgress { get; set; }

        [Description("checkoperationstageprogressispercentage")]
        bool CheckOpearionStageProgressIsPercentage { get; set; }
        
        /// <summary>
        /// The context is a command switch such as "--create" or "--attach".
        /// </summary>
        string ToString(string context);
    }
}
