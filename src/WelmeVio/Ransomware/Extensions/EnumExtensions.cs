using System;
using System.Linq;

namespace WelmeVio.Ransomware.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Only int-backed enums are accepted, because the values are cast to int. An enum with no
        /// members makes Min throw.
        /// </summary>
        public static void GetRange(this Type enumType, out int low, out int high)
        {
            if (Enum.GetUnderlyingType(enumType) != typeof(int))
            {
                throw new NotImplementedException("Enums with non-integer underlying types are not supported");
            }

            var values = Enum.GetValues(enumType).Cast<int>().ToList();
            low = values.Min();
            high = values.Max();
        }
    }
}
