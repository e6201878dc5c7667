using Amazon.Runtime;
using Amazon.S3.Model;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Request for one object's compliance settings; VersionId is optional.
    /// </summary>
    internal class GetObjectComplianceRequest : Amazon.Runtime.AmazonWebServiceRequest
    {

        private string _bucketName;
        private string _key;

        private string _versionId;

        /// <summary>
        /// Gets and sets the property BucketName. 
        /// <para>
        /// The name of the bucket that contains the object.
        /// </para>
        /// </summary>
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

        /// <summary>
        /// Gets and sets the property Key. 
        /// </summary>
        public string Key
        {
            get { return this._key; }
            set { this._key = value; }
        }

        // Check to see if Key property is set
        internal bool IsSetKey()
        {
            return !string.IsNullOrEmpty(this._key);
        }

        /// <summary>
        /// Gets and sets the property VersionId. 
        /// <para>
        /// <code>VersionId</code> for the specific version of the object to retrieve.
        /// </para>
        /// </summary>
        public string VersionId
        {
            get { return this._versionId; }
            set { this._versionId = value; }
        }

        // Check to see if VersionId property is set
        internal bool IsSetVersionId()
        {
            // Empty counts as unset, so no versionId parameter is sent.
            return !string.IsNullOrEmpty(this._versionId);
        }
    }
}
