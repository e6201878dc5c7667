/*
 * Gathers collector results by forensic data type, writes the successful ones into one zip archive
 * and copies that archive to a destination folder. AddOrUpdate, Save and Dispose take the same
 * lock, so results can come from several threads. Save must run before CopyToDestination, because
 * the copy uses the archive path that Save sets. The archive is built in the preferences forensics
 * folder, not in the destination given to the constructor. Dispose releases every stored result.
 */
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace WelmeVio.BA.ForensicData
{
    public class ForensicDataResult : IDisposable
    {
        private readonly string _forensicsPathDestination;
        private readonly string _executionKey;
        /// <summary>
        /// Set at construction and used as the archive name, so the zip is named after the time the
        /// instance was created, not the time Save runs.
        /// </summary>
        private readonly DateTime _startDateTimeUtc;
        private readonly Dictionary<ForensicDataType, ForensicDataCollectorResult> _results;
        private string _zipFilePath;

        public string ForensicsZipFilePath
        {
            get
            {
                return _zipFilePath;
            }
        }

        private readonly object _syncLock = new object();

        public ForensicDataResult(string forensicsPathDestination, string executionKey)
        {
            _forensicsPathDestination = forensicsPathDestination;
            _executionKey = executionKey;
            _startDateTimeUtc = DateTime.UtcNow;
            _results = new Dictionary<ForensicDataType, ForensicDataCollectorResult>();
        }

        public string ForensicsPathDestination
        {
            get
            {
                return _forensicsPathDestination;
            }
        }

        public void AddOrUpdate(ForensicDataType type, ForensicDataCollectorResult result)
        {
            lock (_syncLock)
            {
                // A null result removes the type's entry instead of storing null, which keeps
                // every stored value non-null for the Success checks in Save and for the Dispose
                // loop.
                if (result == null)
                {
                    _results.Remove(type);
                    return;
                }

                _results[type] = result;
            }
        }

        public void Save()
        {
            lock (_syncLock)
            {
                // With no successful result no archive is created and the zip path is left as it
                // was, so on a new instance CopyToDestination finds nothing to copy.
                if (!_results.Any(r => r.Value.Success))
                    return;

                string forensicsPath = BasicPreferences.GetInstance().ForensicsPath;

                if (!DirectoryEx.CreateDirectoryWithRetryNoException(forensicsPath))
                    return;

                try
                {
                    string dateTime = _startDateTimeUtc.ToSortableUtcAndLocalFileFriendlyString();

                    _zipFilePath = Path.Combine(forensicsPath, string.Format("{0}.zip", dateTime));

                    // ZipArchiveMode.Create throws if a file with that name already exists, as
                    // when Save runs twice on one instance; the catch below logs it and clears the
                    // path.
                    using (ZipArchive archive = ZipFile.Open(_zipFilePath, ZipArchiveMode.Create))
                    {
                        foreach (KeyValuePair<ForensicDataType, ForensicDataCollectorResult> kvp in _results)
                        {
                            var result = kvp.Value;
                            var type = kvp.Key;

                            if (result.Success)
                            {
                                result.WriteToArchive(archive, _executionKey, type);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.DebugVerbose, nameof(ForensicDataResult), string.Empty,
                        $"Error saving forensics to path '{_zipFilePath}'", ex);

                    // Clearing the path after a failure keeps CopyToDestination from copying a
                    // missing or partly written archive.
                    _zipFilePath = null;
                }
            }
        }

        public void CopyToDestination()
        {
            if (_zipFilePath == null)
                return;

            if (!DirectoryEx.CreateDirectoryWithRetryNoException(_forensicsPathDestination))
                return;

            string sourceFilePath = _zipFilePath;
            string targetFilePath = Path.Combine(_forensicsPathDestination, Path.GetFileName(_zipFilePath));

            try
            {
                File.Copy(sourceFilePath, targetFilePath, overwrite: true);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.DebugVerbose, nameof(ForensicDataResult), string.Empty,
                    $"Error copying forensics to path '{targetFilePath}'", ex);
                
            }
        }

        public void Dispose()
        {
            lock (_syncLock)
            {
                foreach (var result in _results.Values)
                {
                    result.Dispose();
                }
            }
        }
    }
}
