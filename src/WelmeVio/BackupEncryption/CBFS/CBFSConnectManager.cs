namespace WelmeVio.BackupEncryption.CBFS
{
	/// <summary>
	/// The CBFS Connect driver's installation, as the driver reports it.
	/// </summary>
	public class CBFSConnectManager : ICBFSConnectManager
	{
		public bool IsInstalled()
		{
			return CBFSConnect.CBFS.IsDriverInstalled();
		}

		public string GetDriverVersion()
		{
			return CBFSConnect.CBFS.GetDriverVersion();
		}
	}
}
