namespace WelmeVio.Cloud
{
    public enum ListObjectsAsyncKind
    {
        /// <summary>
        /// Lists the current objects and in addition final delete markers if present
        /// </summary>
        Default,

        /// <summary>
        /// Lists all objects and versions and in addition final delete markers if present
        /// </summary>
        ListVersionsIfPresent,

        /// <summary>
        /// Allows to find objects to be possibly deleted, if their version's immutability has expired.
        /// Returns all non-latest versions, not just immutability-expired.
        /// In case object immutability is expired (the bucket is expected to have a lifecycle policy that
        /// would delete the expired-immutability object version and transform it to an ordinary file),
        /// for the non-latest object version, returns object name with the RetainUntilDate.
        /// The returned objects and metadata have the original S3 names (no _v.. truncation).
        /// </summary>
        ListNonLatestObjectsToBeDeleted,

        /// <summary>
        /// Allows to list object's delete markers. 
        /// Returns all delete delete markds, not just those with immutability-expired properties.
        /// Traverses version by version.in each version, retrieves appropriate metadata by means
        /// of additional querying.
        /// The returned objects and metadata have the original S3 names (no _v.. truncation).
        /// </summary>
        ListSingleDeleteMarkers
    }

    /// <summary>
    /// Receives listing results; provider reads IsAddThreadSafe and IsAddLongRunning to decide
    /// whether Add may be called concurrently.
    /// </summary>
    public interface IListObjectsAsyncToken
    {
        /// <summary>
        /// Causes multithreaded mode
        /// </summary>
        bool IsSingleBatch { get; set; }

        /// <summary>
        /// Contains API-specific token to use for every async call.
        /// </summary>
        object Marker { get; set; }

        /// <summary>
        /// When false, Add must be called from one thread at a time.
        /// </summary>
        bool IsAddThreadSafe { get; }

        bool IsAddLongRunning { get; }

        /// <summary>
        /// Called once per listed object or version.
        /// </summary>
        void Add(string objectName, CloudObjectMetadata objectMetadata);
    }
}
