/*
 * Holds a VHD path string paired with a volume string.
 */
namespace WelmeVio.FileCatalogue
{
    public class AdditionalFilesInfo
    {
        public string VhdPath { get; set; }
        public string Volume { get; set; }
    }
}
