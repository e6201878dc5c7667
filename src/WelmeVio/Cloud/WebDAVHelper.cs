#region Usings
using WelmeVio.IO;
using WelmeVio.Text;
using DecaTec.WebDav;
using System;
using System.Linq;
#endregion
namespace WelmeVio.Cloud
{
    /// <summary>
    /// Represents a WebDAV URL split into its parent URL and item name.
    /// </summary>    
    public class WebDAVUrl
    {
        private string _parentUrl;        
        private string _fullUrl;
        private string _relativeUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebDAVUrl"/> class.
        /// </summary>
        /// <param name="relativeUrl">The relative URL.</param>
        /// <param name="itemHashifier">The item hashifier.</param>
        public WebDAVUrl(string relativeUrl, string itemHashifier)
        {
            Initialize(relativeUrl, itemHashifier);
        }

        /// <summary>
        /// Gets the parent URL.
        /// </summary>
        /// <value>
        /// The parent URL.
        /// </value>
        public string ParentUrl { get { return _parentUrl.IsNullOrEmpty() ? PathHandler.Slash : _parentUrl; } }
        
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }
        
        /// <summary>
        /// Gets the full URL.
        /// </summary>
        /// <value>
        /// The full URL.
        /// </value>
        public string FullUrl { get { if (_fullUrl.IsNullOrWhiteSpace())
                                           _fullUrl = _parentUrl + Name + (IsFolder ? PathHandler.Slash : ""); return _fullUrl; } }
        
        /// <summary>
        /// Gets a value indicating whether this instance is folder.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is folder; otherwise, <c>false</c>.
        /// </value>
        public bool IsFolder { get; private set; }
                
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return FullUrl;
        }

        #region Implementation

        private void Initialize(string relativeUrl, string itemHashifier)
        {            
            _relativeUrl = relativeUrl;
            // A trailing slash marks a folder. The slash is skipped when the last separator is
            // searched for, and it is excluded from Name.
            IsFolder = _relativeUrl.EndsWith(PathHandler.Slash);

            // determine if name starts before 'hashifier'

            // idx1 for http://stackoverflow.com/a/999786/33937

            int idx2;
            // Example: "/a/b/" gives idx1 3 and idx2 2, so the parent is "/a/" and Name is "b".
            // For "x" idx2 is -1, so the parent is "" and Name is "x".
            int idx1 = IsFolder ? _relativeUrl.Length - 2 : _relativeUrl.Length - 1;            
            if (idx1 >= 0)
                idx2 = _relativeUrl.LastIndexOf(PathHandler.Slash, idx1);
            else
                idx2 = -1;

            if (idx2 < 0)
            {
                _parentUrl = "";
            }
            else if (idx2 == 0)
            {
                _parentUrl = PathHandler.Slash;
            }
            else
            {                
                _parentUrl = _relativeUrl.Substring(0, idx2 + 1);
            }

            // Max(...,0) guards the one-character folder "/", where the length would be -1, and
            // gives an empty Name.
            int len = Math.Max(_relativeUrl.Length - idx2 - 1 - (IsFolder ? 1 : 0), 0);
            Name = _relativeUrl.Substring(idx2 + 1, len);

            // For files only, the hashifier is inserted as an extra folder between the parent and
            // the name. It is normalised to have no leading slash and one trailing slash before it
            // is combined.
            if (!IsFolder && !itemHashifier.IsNullOrWhiteSpace())
            {
                itemHashifier = PathHandler.RemoveLeadingString(itemHashifier, PathHandler.Slash);
                itemHashifier = PathHandler.AddTrailingString(itemHashifier, PathHandler.Slash);
                _parentUrl = DecaTec.WebDav.Tools.UriHelper.CombineUrl(_parentUrl, itemHashifier);                
            }
        }

        #endregion
    }    

    internal static class WebDAVSessionExtensions
    {
        #region WebDAV functions

        public static WebDavSessionItem CreateWebDavSessionItem(this WebDavSession webDAV, string folderName)
        {
            WebDavSessionItem wdsi = null;            

            try
            {
                // Task.Run keeps the blocking wait off the caller's synchronization context. The
                // AggregateException is then unwrapped to rethrow its first inner exception with
                // the original stack.
                wdsi = System.Threading.Tasks.Task.Run(async () => { return await webDAV.CreateWebDavSessionItemAsync(folderName); }).Result;
            }
            catch (AggregateException aggregateException)
            {                                
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(aggregateException.Flatten().InnerExceptions.FirstOrDefault() ?? aggregateException).Throw();
            }            

            return wdsi;
        }

        public static async System.Threading.Tasks.Task<WebDavSessionItem> CreateWebDavSessionItemAsync(this WebDavSession webDAV, string name)
        {
            // Look up first and create only if absent, then look up again. A folder that still
            // can't be found after creation is an error.
            WebDavSessionItem wdsi = await webDAV.GetFolderAsync(name);
            if (wdsi == null)
            {
                await webDAV.CreateDirectoryAsyncEx(name);
                wdsi = await webDAV.GetFolderAsync(name);
                if (wdsi == null)
                    throw new Exception(string.Format("Unable to create or get '{0}'", name));
            }

            return wdsi;
        }
        
        public static WebDavSessionItem GetFolder(this WebDavSession webDAV, string folderName)
        {
            return System.Threading.Tasks.Task.Run(async () => { return await webDAV.GetFolderAsync(folderName); }).Result;            
        }

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns>WebDavSessionItem representing the folder or 'null'.</returns>
        public static async System.Threading.Tasks.Task<WebDavSessionItem> GetFolderAsync(this WebDavSession webDAV, string folderName)
        {
            // is folder present?
            if (!await webDAV.ExistsAsyncEx(folderName.AddTrailingString(PathHandler.Slash)))
                return null;

            folderName = folderName.RemoveTrailingString(PathHandler.Slash);

            string parentName = string.Empty;
            string childPath = folderName;

            int lastSlashIndex = folderName.LastIndexOf('/');            
            if (lastSlashIndex > -1)
            {
                childPath = folderName.Substring(lastSlashIndex + 1);
                parentName = folderName.Substring(0, lastSlashIndex);
            }            

            // The item is found by listing the parent and matching the last segment by exact name.
            // A name with no slash is listed from the root with an empty parent.
            return (await webDAV.ListAsync(parentName)).Where(f => f.Name == childPath).FirstOrDefault();
        }        

        #endregion
    }
}
