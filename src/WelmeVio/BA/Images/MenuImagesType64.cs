namespace WelmeVio.BA.Images
{
    /// <summary>
    /// The 64 pixel menu pictures. There is no 64 pixel resource set and no caller names a value,
    /// so the enum has no members yet.
    /// </summary>
    public enum MenuImagesType64
    {
    }
}
