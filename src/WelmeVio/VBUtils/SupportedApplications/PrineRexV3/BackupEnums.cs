/*
 * Option enums for a backup configuration, covering destination, method, scheduling cycle,
 * compression, naming, mail server login and version choices. No member has an explicit value, so
 * each one is numbered from 0 in declaration order. Any stored or serialized integer therefore
 * depends on that order, and inserting or reordering members changes what those integers mean.
 */
namespace WelmeVio.VBUtils.SupportedApplications.PrineRexV3
{
    #region Enumerations...

    public enum BackupDestinationEnum
    {

        bdeMediaPool,
        bdeFile,
        bdeDVDCD,
        bdeREV

    }

    public enum BackupMethodEnum
    {

        bmeFull,
        bmeIncremental,
        bmeDifferential,
        bmeDaily,
        bmeCopy

    }

    public enum BackupModeEnum
    {

        /// <summary>
        /// bmeOverwrite is 0 and is therefore the value of an unset BackupModeEnum.
        /// </summary>
        bmeOverwrite,
        bmeAppend

    }

    public enum BackupSoftwareEnum
    {

        bseWindowsBackup,
        bseNone

    }

    public enum CustomMonthlyCycleEnum
    {

        /// <summary>
        /// The number in a member's name is not its value: cmce12 is 0, cmce3 is 1, cmce1 is 2 and
        /// cmce0 is 3.
        /// </summary>
        cmce12,
        cmce3,
        cmce1,
        cmce0

    }

    public enum ExchangeVersionEnum
    {

        eveNone,
        eve5_5,
        eve2000,
        eve2003

    }

    public enum FileCompressLevelEnum
    {

        /// <summary>
        /// fcleNormal is 0 and so is the default; fcleMin has value 2, which is higher than
        /// fcleMax's 1, so these values do not order by compression strength.
        /// </summary>
        fcleNormal,
        fcleMax,
        fcleMin

    }

    public enum FileDirectoryDeleteMethodEnum
    {

        fddmeAllBackupFiles,
        fddmeMinimumFreeSpace,
        fddmeAge

    }

    public enum FileNamingMethodEnum
    {

        fnmeFilename,
        fnmeDate,
        fnmeScheme

    }

    public enum MailServerInterfaceEnum
    {

        msieNormal,
        msieAlternative,
        msiePopBeforeSMTP,
        msiePopBeforeESMTP

    }

    public enum MailboxGroupingMethodEnum
    {

        mgmeSingle,
        mgmeMonthly,
        mgmeQuarterly,
        mgmeYearly

    }

    public enum MailboxSelectionEnum
    {

        mseAllMailboxes,
        mseAllExceptChecked,
        mseOnlyChecked

    }

    public enum SnapshotManagerEnum
    {

        smeNone,
        /// <summary>
        /// smeBA sits between smeNone (0) and smeVSS (2) with value 1.
        /// </summary>
        smeBA,
        smeVSS

    }

    public enum WindowsVersionEnum
    {

        wveWindowsNT4,
        wveWindows2000,
        wveWindowsXP,
        wveWindows2003Server

    }

    #endregion

}
