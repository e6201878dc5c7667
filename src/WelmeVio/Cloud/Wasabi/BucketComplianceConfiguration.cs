using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Transform;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Model.Internal.MarshallTransformations;
using System.Collections.Generic;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Bucket-level retention settings read from the "compliance" subresource.
    /// </summary>
    internal class BucketComplianceConfiguration
    {
        private BucketComplianceStatus _status;

        /// <summary>
        /// Gets and sets the property Status. 
        /// <para>
        /// Specifies whether the bucket will be in compliance mode.
        /// </para>
        /// </summary>
        public BucketComplianceStatus Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        // Check to see if Status property is set
        internal bool IsSetStatus()
        {
            // Status is a reference type, so null means it was absent from the response.
            return this._status != null;
        }

        private int? _retentionDays;

        /// <summary>
        /// Gets and sets the property RetentionDays. 
        /// <para>
        /// Specifies the number of days objects in the bucket must be stored.
        /// </para>
        /// </summary>
        public int RetentionDays
        {
            // An unset value reads as 0; use IsSetRetentionDays to tell it apart from a real 0.
            get { return this._retentionDays.GetValueOrDefault(); }
            set { this._retentionDays = value; }
        }

        // Check to see if RetentionDays property is set
        internal bool IsSetRetentionDays()
        {
            return this._retentionDays.HasValue;
        }
    }
}
