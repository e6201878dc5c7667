/*
 * A response holding the parsed bucket compliance settings. IsSetCompliance is true only when a
 * configuration object has been assigned.
 */
using Amazon.Runtime;

namespace WelmeVio.Cloud.Wasabi
{
    internal class GetBucketComplianceResponse : Amazon.Runtime.AmazonWebServiceResponse
    {
        private BucketComplianceConfiguration _compliance;

        public BucketComplianceConfiguration Compliance
        {
            get { return this._compliance; }
            set { this._compliance = value; }
        }

        // Check to see if Compliance property is set
        internal bool IsSetCompliance()
        {
            return this._compliance != null;
        }
    }
}
