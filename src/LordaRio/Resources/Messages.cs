using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    /// <summary>
    /// The texts of the messages panel's own notices, read from the product resource settings
    /// (App/Strings/Messages/...) like the other strings.
    /// </summary>
    public static class Messages
    {
        public static string NoMoreMemoryText
        {
            get { return ProductManager.ReadResource("App/Strings/Messages/NoMoreMemoryText"); }
        }

        public static string ConnectionBreakText
        {
            get { return ProductManager.ReadResource("App/Strings/Messages/ConnectionBreakText"); }
        }

        public static string ReloadFileTip
        {
            get { return ProductManager.ReadResource("App/Strings/Messages/ReloadFileTip"); }
        }
    }
}
