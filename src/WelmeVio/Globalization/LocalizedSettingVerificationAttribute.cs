/*
 * Field attribute describing how a localized string is checked: a count of format values, the
 * strings it must contain, and an optional named check. Every constructor ends in the one that
 * takes a count and the required strings.
 */
using System;

namespace WelmeVio.Globalization {
    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = false,
        Inherited = true
    )]
    public class LocalizedSettingVerificationAttribute : Attribute {
        public enum LocalizationVerificationCode { MessageNeedsFormat }

        public enum VerificationType { NumericParameterCheck }

        private int numFormatValues;
        private object check;

        /// <summary>
        /// The check named instead of a count of format values; null when a count is given.
        /// </summary>
        public object Check {
            get {
                return check;
            }
        }
        private string[] requiredStrings;

        public int NumFormatValues {
            get {
                return numFormatValues;
            }
        }

        public string[] RequiredStrings {
            get {
                return requiredStrings;
            }
        }

        /// <summary>
        /// Chains with a count of zero, so only the required strings are checked.
        /// </summary>
        public LocalizedSettingVerificationAttribute(
            params string[] requiredStrings) :
            this(0, requiredStrings) { }

        /// <summary>
        /// Names a check; LocalizedSettingVerification.Numbers gives the count of format values.
        /// </summary>
        public LocalizedSettingVerificationAttribute(
            object check,
            params string[] requiredStrings) :
            this(check is LocalizedSettingVerification.Numbers ? System.Convert.ToInt32(check) : 0, requiredStrings) {
            // Runs after the chained constructor has stored the count and strings. For example, a
            // Numbers value that converts to 2 gives NumFormatValues 2, and any other object gives
            // 0.
            this.check = check;
        }

        public LocalizedSettingVerificationAttribute(
            int numFormatValues,
            params string[] requiredStrings) {
            this.numFormatValues = numFormatValues;
            // Stored as given. A call with no extra arguments yields an empty array, not null.
            this.requiredStrings = requiredStrings;
        }
    }
}
