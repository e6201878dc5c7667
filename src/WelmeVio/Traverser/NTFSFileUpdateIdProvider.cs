/*
 * Supplies per-file update identifiers for one NTFS volume by querying an NTFSInfo object that is
 * created on first use. GetUpdateId returns the undefined id when that object is missing or
 * invalid, and turns NTFSException into MFTException. Dispose and the finalizer both release the
 * object through DisposeHelper, which clears the lazy field so later lookups return the undefined
 * id.
 */
using System;
using WelmeVio.Core;
using WelmeVio.Logging;
using NTFSTraverser;

namespace WelmeVio.Traverser
{
    [Serializable]
    public sealed class NTFSFileUpdateIdProvider : IFileUpdateIdProvider, IDisposable
    {
        private readonly string _volume;
        /// <summary>
        /// Not readonly because DisposeHelper sets it to null; its Value is null when the volume
        /// info was found invalid.
        /// </summary>
        private Lazy<NTFSInfo> _ntfsInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="NTFSFileUpdateIdProvider"/> class.
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <exception cref="ArgumentException">volume</exception>
        public NTFSFileUpdateIdProvider(String volume)
        {
            if (String.IsNullOrWhiteSpace(volume))
            {
                throw new ArgumentException("volume");
            }

            _volume = volume;
            // Any MFTException from CreateNtfsInfo surfaces on the first Value access, in
            // GetUpdateId, not here.
            _ntfsInfo = new Lazy<NTFSInfo>(() => {
                return CreateNtfsInfo(volume);
            });
        }

        #region IFileUpdateIdProvider members

        public ulong GetUpdateId(ulong fileId)
        {
            ulong res = FileUpdateIdProviderConstants.UndefinedUpdateId;
            
            // Reading Value here triggers creation on the first call.
            if (_ntfsInfo == null || _ntfsInfo.Value == null || !_ntfsInfo.Value.IsValid) {
                return res;
            }

            try
            {
                res = _ntfsInfo.Value.GetUpdateId(fileId);

                // An undefined id is only logged at debug level and is still returned to the
                // caller.
                if (res == FileUpdateIdProviderConstants.UndefinedUpdateId)
                {
                    WelmeVio.Logging.EventLog.LogDebug("NTFSFileUpdateIdProvider.GetUpdateId",
                        String.Format("FileId: {0}; FileUpdateId is undefined.", fileId));
                }
            }
            catch (NTFSException ex)
            {
                throw new MFTException(
                        String.Format("GetUpdateId() method failed for {0}:{1}", _volume, fileId), 
                        ex);
            }

            return res;
        }

        public void Dispose() {
            try {
                DisposeHelper();
            } catch (Exception ex) {
                // Failures while disposing are logged as warnings rather than rethrown.
                ex.LogError("", ErrorLevel.Warning);
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private helpers

        void DisposeHelper() {
            if (_ntfsInfo == null) {
                return;
            }

            // Taking the value only if created keeps disposal from creating an NTFSInfo that was
            // never used.
            NTFSInfo disposedObject = _ntfsInfo.IsValueCreated ? _ntfsInfo.Value : null;

            // Cleared before disposing so later GetUpdateId calls hit the null check and return
            // the undefined id.
            _ntfsInfo = null;

            if (disposedObject != null) {
                lock (disposedObject) {
                    disposedObject.Dispose();
                }
            }

        }

        /// <summary>
        /// Runs the same cleanup when Dispose was never called, catching exceptions so none escape
        /// the finalizer.
        /// </summary>
        ~NTFSFileUpdateIdProvider() {
            try {
                DisposeHelper();
            } catch (Exception ex) {
                ex.LogError("", ErrorLevel.Warning);
            }
        }

        static NTFSInfo CreateNtfsInfo(String volume) {
            NTFSInfo ntfsinfo;

            try {
                ntfsinfo = new NTFSInfo(volume, throwOnError: true);
            } catch (NTFSException ex) {
                throw new MFTException(String.Format("NTFSInfo initialization failed for {0}", volume), ex);
            }

            // An invalid instance is disposed and null is returned, which the Lazy keeps as its
            // value.
            if (!ntfsinfo.IsValid) {
                ntfsinfo.Dispose();
                ntfsinfo = null;
            }

            return ntfsinfo;
        }

        #endregion
    }
}
