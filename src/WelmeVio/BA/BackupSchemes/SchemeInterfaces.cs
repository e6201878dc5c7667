namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>Marks the schemes of portable disk destinations.</summary>
    public interface IDiskScheme
    {
    }

    /// <summary>Marks the schemes of NAS destinations.</summary>
    public interface INASScheme
    {
    }

    /// <summary>Marks the schemes of local directory destinations.</summary>
    public interface ILocalDirScheme
    {
    }

    /// <summary>Marks the schemes of FTP destinations.</summary>
    public interface IFTPScheme
    {
    }

    /// <summary>Marks the schemes of rsync destinations.</summary>
    public interface IRsyncScheme
    {
    }

    /// <summary>Marks the schemes of iSCSI destinations.</summary>
    public interface IISCSIScheme
    {
    }

    /// <summary>Marks the schemes of tape destinations.</summary>
    public interface ITapeScheme
    {
    }

    /// <summary>Marks the schemes of QuikStor destinations.</summary>
    public interface IQuikStorScheme
    {
    }

    /// <summary>Marks the schemes of optical disc destinations.</summary>
    public interface IOpticalScheme
    {
    }

    /// <summary>Marks the schemes of SQL Server destinations.</summary>
    public interface ISQLScheme
    {
    }

    /// <summary>
    /// A file-based scheme that names the backup of each frequency (daily, weekly, monthly,
    /// quarterly, yearly) itself.
    /// </summary>
    public interface IFileBasedCustomScheme : IFileBasedScheme, INamedBackupCustomScheme
    {
    }

    /// <summary>
    /// A folder-based scheme that names the folder of each frequency (daily, weekly, monthly,
    /// quarterly, yearly) itself.
    /// </summary>
    public interface IDirectoryBasedCustomScheme : IDirectoryBasedScheme, INamedBackupCustomScheme
    {
    }
}
