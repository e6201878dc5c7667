/*
 * A response holding the parsed object compliance settings. IsSetCompliance is true only when a
 * configuration object has been assigned.
 */
using Amazon.Runtime;

namespace WelmeVio.Cloud.Wasabi
{
    internal class GetObjectComplianceResponse : Amazon.Runtime.AmazonWebServiceResponse
    {
        private ObjectComplianceConfiguration _compliance;

        public ObjectComplianceConfiguration Compliance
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
