/*
 * Turns an image kind into a resource name and loads that image from the assembly's embedded
 * resources. Each image that loads is cached by name, so repeated requests return the same object.
 * A load that throws is logged as a warning with a localizable message and yields a blank 16x16
 * bitmap instead.
 */
namespace WelmeVio.BA.Images
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Resources;
    using WelmeVio.Globalization;
    using WelmeVio.Logging;
    using WelmeVio.Settings;

    [Serializable]
    [SettingContext("Messages relating to image loading")]
    public class CommonImages
    {
        [NonSetting]
        private static Hashtable imageHashtable;
        [NonSetting]
        private static ResourceManager resourceManager;

        /// <summary>
        /// The static constructor assigns this default before LocalizedSettings.Load runs, so a
        /// localized value can replace it; {0} receives the image name.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1, new string[] { })]
        private static string ImageFailedText;

        static CommonImages()
        {
            imageHashtable = new Hashtable();
            ImageFailedText = "Failed to load image {0}";

            resourceManager = new ResourceManager("WelmeVio.BA.Images.CommonImages.CommonImages",
                                                typeof(CommonImages).Assembly);
            LocalizedSettings.Load(typeof(CommonImages));
        }

        public static Image GetImage(CommonImagesType type)
        {
            switch (type)
            {
                case CommonImagesType.MagnifyingGlass:
                    return GetImage("view");

                case CommonImagesType.CheckboxChecked:
                    return GetImage("checkboxChecked");

                case CommonImagesType.CheckboxUnchecked:
                    return GetImage("checkboxUnchecked");

                case CommonImagesType.Refresh:
                    return GetImage("refresh");

                case CommonImagesType.Hourglass:
                    return GetImage("Hourglass16");

                // Any enum value without its own case loads the "unknown" resource.
                default:
                    return GetImage("unknown");
            }
        }

        private static Image GetImage(string imageName)
        {
            lock (imageHashtable)
            {
                if (imageHashtable.ContainsKey(imageName))
                {
                    return (Image)imageHashtable[imageName];
                }
            }

            try
            {
                // GetObject gives null for a name that is not in the resources, and the as-cast
                // gives null for a non-image object; such a null is returned without caching, so
                // the next call tries the load again.
                Image img = resourceManager.GetObject(imageName) as Image;
                if (img != null)
                {
                    imageHashtable.Add(imageName, img);
                }
                return img;
            }
            catch (Exception)
            {
                EventLog.LogEvent(EventLevel.Warning,
                                    "BAImages",
                                    string.Format(ImageFailedText, imageName));

                // The blank bitmap is created anew on each failure and never cached.
                return new Bitmap(16, 16);
            }
        }
    }
}
