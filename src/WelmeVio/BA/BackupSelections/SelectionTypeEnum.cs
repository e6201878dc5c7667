/*
 * Kinds of selection, numbered in groups of ten: files 0 to 3, system 10 to 13, images 20 to 22,
 * Exchange 30 to 32, SQL 40, SharePoint 50, mySQL 60 and VSS 70 to 90. Values 100 to 102 cover
 * removable volumes, non-server file systems and backup jobs.
 */
namespace WelmeVio.BA.BackupSelections
{
    public enum SelectionTypeEnum
    {
        Files_Local = 0,
        Files_Remote = 1,
        Files_Exclusion = 2,
        Files_UnmountedVolumes = 3,
        System_SystemState = 10,
        System_ASR = 11,
        System_Registry = 12,
        System_BareMetal = 13,
        Image_Drive = 20,
        Image_Partition = 21,
        Image_Volume = 22,
        Exchange_InfoStore = 30,
        Exchange_Mailbox = 31,
        Exchange_InfoStore_EmbeddedMailBox = 32,
        SQL_Database = 40,
        SharePointSite = 50,
        mySQL_Database = 60,
        VSS_HyperV = 70,
        VSS_Writers_Complete = 80,
        VSS_Writers_Granular = 90,
        Volumes_Removable = 100,
        Volumes_NonServerFileSystem = 101,
        BackupJob = 102,
    }
}
