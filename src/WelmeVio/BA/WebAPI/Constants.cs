namespace WelmeVio.BA.WebAPI
{
    /// <summary>
    /// Names the controllers read settings under.
    /// </summary>
    public static class Constants
    {
        public static class Common
        {
            public static class Config
            {
                /// <summary>The default category of the settings, where the engines read the same switches.</summary>
                public const string BasketCategory = "";
            }
        }
    }
}
