namespace WelmeVio.Custom
{
    /// <summary>
    /// Region of the MOP site a build links to.
    /// </summary>
    public enum MopUrlType
    {
        EU,
        US
    }
}
