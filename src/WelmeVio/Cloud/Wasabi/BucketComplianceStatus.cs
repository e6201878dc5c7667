/*
 * A string-backed constant type built on the SDK's ConstantClass. Enabled is the one predefined
 * value, and FindValue looks values up by their text.
 */
using Amazon.Runtime;

namespace WelmeVio.Cloud.Wasabi
{
    internal class BucketComplianceStatus : ConstantClass
    {
        public static readonly BucketComplianceStatus Enabled = new BucketComplianceStatus("Enabled");

        public BucketComplianceStatus(string value)
            : base(value)
        {
        }

        public static BucketComplianceStatus FindValue(string value)
        {
            return FindValue<BucketComplianceStatus>(value);
        }

        /// <summary>
        /// Lets a plain string be converted to a status; the unmarshaller's cast relies on this.
        /// </summary>
        public static implicit operator BucketComplianceStatus(string value)
        {
            return FindValue(value);
        }
    }
}
