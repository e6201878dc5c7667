namespace WelmeVio.IO
{
    /// <summary>
    /// A device that a mount hands back to say which disk it became; implementations are
    /// serializable.
    /// </summary>
    public interface IDriveSpecifier : IDeviceInfo
    {
    }
}
