namespace WelmeVio.IO
{
    /// <summary>
    /// A local or network drive as IDriveInfoProvider lists it.
    /// </summary>
    public interface IDriveInfo
    {
        /// <summary>
        /// The drive letter and colon, e.g. "S:"; empty where the drive has none.
        /// </summary>
        string DriveLetter { get; }
        string UNCPath { get; }
        string DriveLabel { get; }
        DriveType DriveType { get; }
    }
}
