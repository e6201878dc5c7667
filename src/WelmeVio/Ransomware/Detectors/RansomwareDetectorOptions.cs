using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Playlists.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WelmeVio.Ransomware.Detectors
{
    /// <summary>
    /// All settings for one detector run. Only PlaylistOptions can change after construction.
    /// </summary>
    public class RansomwareDetectorOptions
    {
        /// <summary>
        /// A non-null GUID string must parse, otherwise construction fails. A null string leaves
        /// SynchronisationGuid null.
        /// </summary>
        private RansomwareDetectorOptions(string playlist, bool rescan, int? jobId, int? sequenceNumber, DateTime? modifiedSince, string outputXmlFile, string synchronisationGuid = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Playlist = playlist;
            Rescan = rescan;
            JobId = jobId;
            SequenceNumber = sequenceNumber;
            ModifiedSince = modifiedSince;
            OutputXmlFile = outputXmlFile;
            if (synchronisationGuid != null)
            {
                Guid guid;
                if (!Guid.TryParse(synchronisationGuid, out guid))
                {
                    throw new ArgumentException($"Synchronisation GUID parameter is malformed - '{synchronisationGuid}'");
                }

                SynchronisationGuid = guid;
            }

            CancellationToken = cancellationToken;
        }

        public RansomwareDetectorOptions(string playlist, List<RansomwareDetectorPath> paths, bool rescan, int? jobId, int? sequenceNumber, DateTime? modifiedSince, string outputXmlFile, string synchronisationGuid = null, CancellationToken cancellationToken = default(CancellationToken)) 
            : this(playlist, rescan, jobId, sequenceNumber, modifiedSince, outputXmlFile, synchronisationGuid, cancellationToken)
        {
            Paths = paths;
        }

        public RansomwareDetectorOptions(string playlist, List<string> paths, bool rescan, int? jobId, int? sequenceNumber, DateTime? modifiedSince, string outputXmlFile, string synchronisationGuid = null, CancellationToken cancellationToken = default(CancellationToken))
            : this(playlist, rescan, jobId, sequenceNumber, modifiedSince, outputXmlFile, synchronisationGuid, cancellationToken)
        {
            // Each plain path is used for both constructor arguments of RansomwareDetectorPath. A
            // null list throws here.
            Paths = paths.Select(p => new RansomwareDetectorPath(p, p)).ToList();
        }

        public string Playlist { get; }

        // Set by the detector from the options of the loaded playlist
        public PlaylistOptions PlaylistOptions { get; set; }

        public List<RansomwareDetectorPath> Paths { get; }

        public bool Rescan { get; }

        public int? JobId { get; }

        public int? SequenceNumber { get; }

        public DateTime? ModifiedSince { get; }

        public string OutputXmlFile { get; }

        public Guid? SynchronisationGuid { get; }

        public CancellationToken CancellationToken { get; }
    }
}
