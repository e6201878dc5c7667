/*
 * Connection protocols for an FTP destination: plain FTP, explicit or implicit FTPS, or SFTP, each
 * with a description.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [LocalizedSetting]
    public enum FTPServerTypeEnum
    {
        [Description("FTP (Standard File Transfer Protocol)")]
        ftp,

        [Description("FTP with TLS/SSL (AUTH TLS - Explicit)")]
        ftpsExplicit,

        [Description("FTP with TLS/SSL (Port 990 - Implicit)")]
        ftpsImplicit,

        [Description("SFTP (SSH FTP protocol)")]
        sftp
    }
}
