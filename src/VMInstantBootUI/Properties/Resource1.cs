using System.Drawing;
using System.Resources;

namespace VMInstantBootUI.Properties
{
    /// <summary>
    /// The images of the backup list's columns (VMInstantBootUI.Properties.Resource1.resources):
    /// Success16 where a backup has the column's feature, s where it hasn't.
    /// </summary>
    internal static class Resource1
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("VMInstantBootUI.Properties.Resource1", typeof(Resource1).Assembly);

        internal static Bitmap Success16 => (Bitmap)resourceManager.GetObject("Success16");

        internal static Bitmap s => (Bitmap)resourceManager.GetObject("s");
    }
}
