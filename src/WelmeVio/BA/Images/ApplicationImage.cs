/*
 * Image identifiers for the application: schedule types as bit flags, plus common,
 * directory-picker, engine, general and cycle image kinds. JobScheduleType builds four members
 * from a base flag plus an extra bit, so those members still test positive for their base flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Text;
using System.Resources;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using WelmeVio.Functional;
using SWF = System.Windows.Forms;

namespace WelmeVio.BA.Images
{
    [Flags]
    public enum JobScheduleType
    {
        Append = 1 << 0,
        Overwrite = 1 << 1,
        CalendarKey = 1 << 2,
        Differential = 1 << 3,
        Incremental = 1 << 4,
        Full = 1 << 5,
        Eject = 1 << 6,
        SwapMedia = 1 << 7,
        Print = 1 << 8,
        HideIcons = 1 << 9,
        Merge = 1 << 10,

        /// <summary>
        /// 8 + 2048 = 2056, so HasFlag(Differential) is true for Automatic. TLog (4112), Copy
        /// (8224) and Daily (16448) likewise contain Incremental, Full and Eject.
        /// </summary>
        Automatic = Differential + (1 << 11),
        TLog = Incremental + (1 << 12),
        Copy = Full + (1 << 13),
        Daily = Eject + (1 << 14),

        Unknown = 0,
        /// <summary>
        /// -1 sets every bit, so HasFlag of any member is true for GreyAlpha, just as
        /// HasFlag(Unknown) is true for any value.
        /// </summary>
        GreyAlpha = -1
    }

    public enum CommonImagesType
    {
        MagnifyingGlass,
        CheckboxChecked,
        CheckboxUnchecked,
        Refresh,
        Hourglass
    }

    public enum DirectoryPickerImagesType
    {
        GreenFolder,
        GreenNetworkDrive,
        GreenDrive,

        OrangeFolder,
        OrangeNetworkDrive,
        OrangeDrive,

        BlueFolder,
        BlueNetworkDrive,
        BlueDrive,

        YellowFolder,
        PurpleFolder,
        GreyFolder,

        Document,
        GreyDocument
    }

    public enum EngineImagesType
    {
        NTBackup,
        WinImage,
        SharePoint,
        Exchange,
        FileCopy,
        RSync,
        ZIP,
        SQL,
        Lazarus,
        CloudCity,
        StressSmall,
        RansomewareEngine,
        // The names the engines use for the images above.
        Zip = ZIP,
        /// <summary>
        /// Each alias shares the number of the image it points to, so Enum.Parse of "Mailbox" gives
        /// Exchange (3).
        /// </summary>
        Rsync = RSync,
        Sharepoint = SharePoint,
        Mailbox = Exchange,
        BackupEngine_CloudCity = CloudCity
    }

    public enum GeneralImagesType
    {
        key,
        cancel
    }

    public enum CycleType
    {
        none,
        archive,
        cycle0,
        cycle1,
        cycle2,
        cycle3
    }
}
