using Amazon.Runtime;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Request data for setting an object's retention; bucket, key and Compliance describe the
    /// target object.
    /// </summary>
    internal class PutObjectComplianceRequest : Amazon.Runtime.AmazonWebServiceRequest
    {
        private string _bucketName;
        private string _key;

        private ObjectComplianceConfiguration _compliance;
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
        /// Gets and sets the property Compliance. 
        /// </summary>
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

        /// <summary>
        /// Gets and sets the property VersionId. 
        /// </summary>
        public string VersionId
        {
            get { return this._versionId; }
            set { this._versionId = value; }
        }

        // Check to see if VersionId property is set
        internal bool IsSetVersionId()
        {
            // An empty version id counts as unset, so only non-empty ids would target a specific
            // version.
            return !string.IsNullOrEmpty(this._versionId);
        }
    }
}
