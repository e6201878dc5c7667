/*
 * Detects repeated hard links during a traversal by remembering the first path seen for each file
 * that has more than one link, keyed by volume serial number and file index. AddFile is called for
 * each path in turn. When a later path refers to a file already recorded, it returns the first
 * path with PreviouslySeen set. Recorded entries stay for the tracker's lifetime.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Functional;

namespace WelmeVio.Traverser
{
    public class HardLinkTracker
    {
        #region Nested Types

        /// <summary>
        /// When PreviouslySeen is true, Path is the earlier recorded path rather than the one just
        /// added.
        /// </summary>
        public class HardLinkInfo
        {
            #region Private Fields

            private Maybe<ExtendedFileInfo> extendedFileInfo;
            private Path path;
            private bool previouslySeen;

            #endregion Private Fields

            #region Public Constructors

            public HardLinkInfo(Maybe<ExtendedFileInfo> extendedFileInfo, Path path, bool previouslySeen)
            {
                this.extendedFileInfo = extendedFileInfo;
                this.path = path;
                this.previouslySeen = previouslySeen;
            }

            public HardLinkInfo(Path path) : this(Maybe<ExtendedFileInfo>.Nothing, path, false)
            { }

            #endregion Public Constructors

            #region Public Properties

            public Maybe<ExtendedFileInfo> ExtendedFileInfo
            {
                get { return extendedFileInfo; }
            }

            public Path Path
            {
                get { return path; }
            }

            public bool PreviouslySeen
            {
                get { return this.previouslySeen; }
            }

            #endregion Public Properties
        }

        #endregion Nested Types

        #region Private Fields

        /// <summary>
        /// Outer key is the volume serial number and inner key the file index, because a file index
        /// identifies a file only within its volume.
        /// </summary>
        Dictionary<uint, Dictionary<UInt64, Path>> dict = new Dictionary<uint, Dictionary<ulong, Path>>();

        #endregion Private Fields

        #region Public Methods

        public HardLinkInfo AddFile(Path path)
        {
            try
            {
                foreach (ExtendedFileInfo efi in path.ExtendedFileInfo)
                {
                    // Files with a single link are never recorded and come back with
                    // PreviouslySeen false.
                    if (efi.NumberOfLinks > 1)
                    {
                        uint volumeSerial = efi.VolumeSerialNumber;
                        UInt64 fileUniqueID = efi.FileIndex;
                        if (!dict.ContainsKey(volumeSerial))
                        {
                            dict[volumeSerial] = new Dictionary<UInt64, Path>();
                        }
                        if (!dict[volumeSerial].ContainsKey(fileUniqueID))
                        {
                            // Only the first path is stored, so it stays the one reported for
                            // every later link to the same file.
                            dict[volumeSerial][fileUniqueID] = path;
                        }
                        else
                        {
                            // For example, if a.txt and b.txt are hard links and a.txt was added
                            // first, adding b.txt returns a.txt's path with PreviouslySeen true.
                            return new HardLinkInfo(efi, dict[volumeSerial][fileUniqueID], true);
                        }
                    }
                }
                return new HardLinkInfo(path.ExtendedFileInfo, path, false);
            }
            catch
            {
                // Suppress as ExtendedFileInfo can fail if access is denied
                return new HardLinkInfo(Maybe<ExtendedFileInfo>.Nothing, path, false);
            }
        }

        #endregion Public Methods
    }
}
