/*
 * Pairs a volume with a VHD path as plain public fields.
 */
namespace WelmeVio.Lazarus
{
    public class VolumeRestoreInfo
    {
        public string Volume;
        public string VHD;
    }
}
