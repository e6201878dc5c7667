/*
 * Lists three storage kinds as an enum.
 */
namespace WelmeVio.BA.BackupSchemes
{
    public enum StorageType
    {
        /// <summary>
        /// With no values given, members number from zero: onsite 0, offsite 1, archive 2.
        /// </summary>
        onsite,
        offsite,
        archive
    }
}
