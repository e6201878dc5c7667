namespace WelmeVio
{
    /// <summary>
    /// The version of this build, as the assembly is stamped with it.
    /// </summary>
    public static class GlobalVersion
    {
        public static readonly string VERSION_NUMBER = typeof(GlobalVersion).Assembly.GetName().Version.ToString();
    }
}
