using System;
using System.Collections.Generic;
using System.Drawing;
using WelmeVio.Logging;

namespace WelmeVio.BA.IO.DirectoryPicker.DPTreeView
{
    /// <summary>
    /// The tree icon of a VSS writer, looked up by writer name in the embedded writer image set
    /// and cached; a writer with no picture gets a blank 16x16 one.
    /// </summary>
    public static class VssWriterImageProvider
    {
        private static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("WelmeVio.BA.Images.VssWriterImages", typeof(VssWriterImageProvider).Assembly);

        private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

        public static Image GetImage(string writerName)
        {
            lock (images)
            {
                Image image;
                if (images.TryGetValue(writerName, out image))
                    return image;
                try
                {
                    image = resourceManager.GetObject(writerName) as Image;
                }
                catch (Exception)
                {
                    EventLog.LogEvent(EventLevel.Warning, "VssWriterImageProvider", "No image for writer " + writerName);
                }
                image = image ?? new Bitmap(16, 16);
                images[writerName] = image;
                return image;
            }
        }
    }
}
