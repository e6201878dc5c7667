using System;

namespace WelmeVio.Globalization {
    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = false,
        Inherited = true
    )]
    public class LocalizedSettingVerificationAttribute : Attribute {
        private int numFormatValues;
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
        /// Omitting the count gives zero, meaning no format values are expected.
        /// </summary>
        public LocalizedSettingVerificationAttribute(
            params string[] requiredStrings) :
            this(0, requiredStrings) { }

        /// <summary>
        /// The array is stored as passed and exposed through RequiredStrings unchanged, so callers
        /// share one instance.
        /// </summary>
        public LocalizedSettingVerificationAttribute(
            int numFormatValues,
            params string[] requiredStrings) {
            this.numFormatValues = numFormatValues;
            this.requiredStrings = requiredStrings;
        }
    }
}
