/*
 * One message resource entry: its length, flags and text.
 */
namespace WelmeVio.IO
{
    public struct MessageResourceEntry
    {
        public ushort Length;
        public ushort Flags;
        public string Text;
    }
}
