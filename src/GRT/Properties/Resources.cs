namespace GRT.Properties
{
    /// <summary>
    /// The granular restore's resources: its name as the product's.
    /// </summary>
    internal class Resources
    {
        internal static string AppName
        {
            get { return WelmeVio.Software.Software.Instance.ProductName; }
        }
    }
}
