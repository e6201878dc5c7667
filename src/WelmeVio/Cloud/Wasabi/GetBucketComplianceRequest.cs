/*
 * A request carrying only a bucket name for the bucket compliance query. IsSetBucketName treats
 * both null and empty names as unset, and the marshaller then rejects the request.
 */
using Amazon.Runtime;
using Amazon.S3.Model;

namespace WelmeVio.Cloud.Wasabi
{
    internal class GetBucketComplianceRequest : Amazon.Runtime.AmazonWebServiceRequest
    {
        private string _bucketName;

        public string BucketName
        {
            get { return this._bucketName; }
            set { this._bucketName = value; }
        }

        // Check to see if BucketName property is set
        internal bool IsSetBucketName()
        {
            return !string.IsNullOrEmpty(this._bucketName);
        }
    }
}
