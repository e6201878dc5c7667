/*
 * Lists the rsync command-line arguments the program can use. Each enum member carries its exact
 * argument text in a Description attribute. Texts containing {0} are composite format strings that
 * need one value substituted. Some texts, such as OutFormat and KeepPartial, hold two arguments at
 * once.
 */
using System;
using System.ComponentModel;
using WelmeVio.HelperApplications;
using WelmeVio.Logging;

namespace WelmeVio.Rsync {
    // To add a string, add a new field annotated with a [Description]
    public enum RsyncArgsNames {
        // Local basis directories
        [Description("--compare-dest={0}")]
        CompareDest,
        /// <summary>
        /// For the basis directories, compare-dest only compares against the named directory,
        /// copy-dest also copies unchanged files from it, and link-dest hard-links them.
        /// </summary>
        [Description("--copy-dest={0}")]
        CopyDest,
        [Description("--link-dest={0}")]
        LinkDest,

        // Flags
        [Description("-a")]
        RsyncMode,
        [Description("-z")]
        Compress,
        [Description("--whole-file")]
        WholeFile,
        [Description("--delete-excluded")]
        DeleteFiles,
        [Description("--ignore-existing")]
        IgnoreExisting,
        [Description("--update")]
        Update,
        /// <summary>
        /// --ignore-times makes rsync transfer files even when their size and modification time
        /// match.
        /// </summary>
        [Description("--ignore-times")]
        AlwaysCopy,
        [Description("--no-perms")]
        NoPerms,
        [Description("--no-owner")]
        NoOwner,
        [Description("--no-group")]
        NoGroup,
        [Description("-H")]
        PreserveHardLinks,
        [Description("--no-inc-recursive")]
        NoIncRecursive,

        // Chmod options
        [Description("--chmod=ugo=rwX")]
        ChmodReadableWriteable,
        [Description("--chmod=u+w,a+rX")]
        ChmodReadableNoWriteable,
        [Description("--chmod=u+rX,a+w")]
        ChmodNoReadableWriteable,
        [Description("--chmod=u+rwX")]
        ChmodNoReadableNoWriteable,

        // Data/directory options
        [Description(@"--out-format=""%o:%l:%b:%f:%i"" -ii")]
        OutFormat,
        /// <summary>
        /// The value is a tolerance in seconds within which modification times count as equal.
        /// </summary>
        [Description("--modify-window={0}")]
        ModifyWindow,
        [Description("--bwlimit={0}")]
        BandwidthLimit,
        [Description("--timeout={0}")]
        Timeout,
        /// <summary>
        /// The P filter rule protects the partial directory from deletion on the receiving side.
        /// </summary>
        [Description(@"--partial-dir=.rsync-partial --filter=""P .rsync-partial/""")]
        KeepPartial,
        [Description("--inplace")]
        InPlace,

        // Reporting options
        [Description("--dry-run")]
        DryRun,
        [Description("--stats")]
        Stats,
        [Description("-v")]
        Verbose,
        [Description("--8-bit-output")]
        HighBitOutput,
        [Description("--no-8-bit-output")]
        NoHighBitOutput,
        [Description("--progress")]
        Progress,
        [Description("--rsync-path={0}")]
        RemoteRsyncPath,
        [Description("--rsh={0}")]
        RemoteShell,
        [Description("--filter={0}")]
        Filter
    }
}
