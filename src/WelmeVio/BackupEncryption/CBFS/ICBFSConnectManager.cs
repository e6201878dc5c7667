namespace WelmeVio.BackupEncryption.CBFS
{
    /// <summary>
    /// The CBFS Connect driver's installation: whether it is there and which version.
    /// </summary>
    public interface ICBFSConnectManager
    {
        bool IsInstalled();

        string GetDriverVersion();
    }
}
