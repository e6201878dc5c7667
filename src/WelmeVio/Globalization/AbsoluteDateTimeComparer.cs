using System;
using System.Collections;
using System.Collections.Generic;
namespace WelmeVio.Globalization
{
    /// <summary>
    ///      Compares DateTime values that may have different Kind
    ///      property values by first converting the second value to the
    ///      Kind of the first value and then comparing the values.
    /// </summary>

    /*      
     *     If x and y are not of the same kind, and are not a mix of Local and Unspecified,
     *     y is converted to local time when x is Local or Unspecified, otherwise to UTC.
     *     Then the values are compared.
     *     
     *     By the way, this replaces a faulty industry-standard implemetation of DateTime.Compare().
     *     The assumption by the .NET framework folks was that Kind was a valid comparison factor. 
     *     This is wrong, since we know from experience that dates aren't always assigned the right Kind type.
     *     See: https://stackoverflow.com/questions/4496622/why-is-datetime-compare-based-on-the-kind-property
    */
    public class AbsoluteDateTimeComparer : IComparer<DateTime>, IComparer
    {
        private readonly string _parameterTypeError = "Parameter is not a DateTime value.";

        /// <summary>
        ///   Returns an instance of <see cref="WelmeVio.Globalization.AbsoluteDateTimeComparer"/> 
        ///   that can be used to compare DateTime values.
        /// </summary>
        public static IComparer<DateTime> Instance => _instance;

        /// <summary>
        ///  Compare two DateTime values adjusting for differences in Kind property values.
        /// </summary>
        /// <param name="x">First value to compare.</param>
        /// <param name="y">Second value to compare.</param>
        /// <returns>
        ///    Less than 0 if x is earlier than y; 0 if they are equivalent; 
        ///    greater than zero if x is later than y.
        /// </returns>
        public int Compare(DateTime x, DateTime y)
        {
            int result;

            // When the kinds are equal, or one is Local and the other Unspecified, the ticks are
            // compared as they stand with no conversion.
            if ((x.Kind == y.Kind) || 
                (x.Kind == DateTimeKind.Local && y.Kind == DateTimeKind.Unspecified) ||
                (x.Kind == DateTimeKind.Unspecified && y.Kind == DateTimeKind.Local))
            {
                result = DateTime.Compare(x, y);
            }
            else
            {
                // In the other cases y is converted to x's frame. If x is Local or Unspecified, y
                // is converted to local time, otherwise to UTC. For example, x Utc 12:00 and y
                // Local 13:00 at UTC+1 compare as equal.
                result = DateTime.Compare(
                    x,
                    x.Kind == DateTimeKind.Local || x.Kind == DateTimeKind.Unspecified
                        ? y.ToLocalTime()
                        : y.ToUniversalTime()
                );
            }

            return result;
        }

        /// <summary>
        ///  Compare two objects adjusting for differences in Kind property values.
        ///  Both objects must be of type System.DateTime.
        /// </summary>
        /// <param name="x">First value to compare.</param>
        /// <param name="y">Second value to compare.</param>
        /// <returns>
        ///    Less than 0 if x is earlier than y; 0 if they are equivalent; 
        ///    greater than zero if x is later than y.
        /// </returns>
        int IComparer.Compare(object x, object y)
        {
            if (x == null)
            {
                // Null is ordered before any value, and two nulls are equal.
                return (y == null) ? 0 : -1;
            }
            if (y == null)
            {
                return 1;
            }
            // Non-DateTime arguments are rejected, and boxed DateTime values are unboxed for the
            // typed overload.
            if (!(x is DateTime))
            {
                throw new ArgumentException(_parameterTypeError, nameof(x));
            }
            if (!(y is DateTime))
            {
                throw new ArgumentException(_parameterTypeError, nameof(y));
            }

            var dateTimeX = (DateTime)x;
            var dateTimeY = (DateTime)y;

            return Compare(dateTimeX, dateTimeY);
        }

        /// <summary>
        /// The private constructor means the class can only be used through the shared Instance.
        /// </summary>
        private AbsoluteDateTimeComparer()
        {
        }

        private static IComparer<DateTime> _instance = new AbsoluteDateTimeComparer();
    }
}
