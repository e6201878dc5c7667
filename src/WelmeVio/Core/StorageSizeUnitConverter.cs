using System;

namespace WelmeVio.Core
{
    /// <summary>
    /// Converts sizes between the units of StorageSizeUnit (steps of 1024).
    /// </summary>
    public static class StorageSizeUnitConverter
    {
        /// <summary>
        /// The size in the target unit; whole units only: rounded to the nearest where round is
        /// set, else the part of a unit left over is dropped.
        /// </summary>
        public static ulong Convert(ulong size, StorageSizeUnit from, StorageSizeUnit to, bool round)
        {
            if ((ulong)from >= (ulong)to)
                return checked(size * ((ulong)from / (ulong)to));
            ulong divisor = (ulong)to / (ulong)from;
            ulong whole = size / divisor;
            if (round && size % divisor >= divisor - divisor / 2)
                whole++;
            return whole;
        }

        /// <summary>
        /// The number of bytes in size units of the given unit.
        /// </summary>
        public static ulong ToBytesFrom(ulong size, StorageSizeUnit unit)
        {
            return Convert(size, unit, StorageSizeUnit.Byte, false);
        }

        /// <summary>
        /// A number of bytes as whole units of the given unit.
        /// </summary>
        public static ulong BytesToXInt(ulong bytes, StorageSizeUnit unit, bool round)
        {
            return Convert(bytes, StorageSizeUnit.Byte, unit, round);
        }

        /// <summary>
        /// A number of bytes as whole megabytes (the part of a megabyte left over dropped).
        /// </summary>
        public static ulong BytesToMBInt(ulong bytes)
        {
            return BytesToXInt(bytes, StorageSizeUnit.MB, false);
        }
    }
}
