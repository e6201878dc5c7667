using System;
using System.Collections.Generic;

namespace WelmeVio.Cloud.Wasabi
{
    /// <summary>
    /// Per-object retention: the time until which the object must be kept.
    /// </summary>
    internal class ObjectComplianceConfiguration
    {
        private DateTime? _retentionTime;

        /// <summary>
        /// Gets and sets the property RetentionTime. 
        /// <para>
        /// Specifies the time the object must be retained until.
        /// </para>
        /// </summary>
        public DateTime RetentionTime
        {
            // An unset value reads as DateTime.MinValue; use IsSetRetentionTime to check whether
            // it was given.
            get { return this._retentionTime.GetValueOrDefault(); }
            set { this._retentionTime = value; }
        }

        // Check to see if RetentionTime property is set
        internal bool IsSetRetentionTime()
        {
            return this._retentionTime.HasValue;
        }
    }
}
