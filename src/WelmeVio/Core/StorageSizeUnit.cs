/*
 * Byte multipliers, each unit 1024 times the previous, so MB = 1024 × 1024.
 */
namespace WelmeVio.Core
{
    public enum StorageSizeUnit : ulong
    {
        Byte = 1,
        KB = 1024,
        MB = 1048576,
        GB = 1073741824,
        TB = 1099511627776
    }
}
