/*
 * Finds Volsnap error events in the Windows System event log, within a time range, whose
 * properties refer to a given volume. DetectErrorsForVolume filters the log with the query from
 * FormQueryString. It then tests each event property in one of two ways: as a drive letter or
 * volume GUID path parsed into a Path, or by suffix after IncompleteVolumeGuidPrefix. Each
 * matching event yields one immutable record.
 */
namespace WelmeVio.BA.WinImage
{
    using WelmeVio.Traverser;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;

    [Serializable]
    public class VolsnapEventRecord
    {
        private StandardEventLevel eventLevel;
        private DateTime eventDateTime;
        private string message;
        private string volume;
        /// <summary>
        /// Values starting with this prefix are not parsed; the text after it is compared with the
        /// end of the destination's logical path.
        /// </summary>
        private static readonly string IncompleteVolumeGuidPrefix = @"\\?...";

        private VolsnapEventRecord(string volume, string message, StandardEventLevel eventLevel, DateTime eventDateTime)
        {
            this.volume = volume;
            this.message = message;
            this.eventLevel = eventLevel;
            this.eventDateTime = eventDateTime;
        }

        public StandardEventLevel EventLevel
        {
            get { return this.eventLevel; }
        }

        public DateTime EventDateTime
        {
            get { return this.eventDateTime; }
        }

        public string Message
        {
            get { return this.message; }
        }

        /// <summary>
        /// Parsed from the stored string on each read; a null, empty or whitespace string yields
        /// Path.Empty.
        /// </summary>
        public Path Volume
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(this.volume))
                {
                    return Path.FromString(this.volume);
                }
                return Path.Empty;
            }
        }

        public static List<VolsnapEventRecord> DetectErrorsForVolume(Path destVolumePath, DateTime fromThisDateTime, DateTime toThisDateTime)
        {
            string queryString = FormQueryString(fromThisDateTime, toThisDateTime);

            EventLogReader reader = new EventLogReader(new EventLogQuery("System", PathType.LogName, queryString));
            
            List<VolsnapEventRecord> events = new List<VolsnapEventRecord>();

            EventRecord eventRecord;
            while ((eventRecord = reader.ReadEvent()) != null)
            {
                foreach (var prop in eventRecord.Properties)
                {
                    string propValueString = prop.Value.ToString();

                    bool match = false;

                    // For D: the Path is built from D:\, and a GUID path ends with exactly one
                    // backslash because existing trailing ones are trimmed first.
                    if (propValueString.EndsWith(":") || propValueString.StartsWith(@"\\?\Volume{"))
                    {
                        // drive letter or GUID path                        
                        Path volPath = Path.Empty;
                        // A value that Path cannot parse skips only this property; the remaining
                        // properties of the same event are still checked.
                        try
                        {
                            // create Path from it, it will automatically get better drive letter
                            volPath = Path.FromString(propValueString.TrimEnd('\\') + @"\");
                        }
                        catch
                        {
                            // skip unsupported weird volumes
                            continue;
                        }

                        if (volPath == destVolumePath)
                        {
                            match = true;
                        }
                    }
                    else if (propValueString.StartsWith(IncompleteVolumeGuidPrefix))
                    {
                        string partialGuidHex = propValueString.Substring(IncompleteVolumeGuidPrefix.Length);
                        // The destination's trailing backslash is trimmed before the suffix test;
                        // a value that is the prefix alone leaves an empty remainder, which
                        // EndsWith matches for any destination.
                        if (destVolumePath.LogicalPath.TrimEnd('\\').EndsWith(partialGuidHex))
                        {
                            match = true;
                        }
                    }

                    // The break records each event at most once, even if several of its properties
                    // match.
                    if (match)
                    {
                        // Stores the destination path rather than the property text, tags the
                        // record Error because the query only returns that level, and uses
                        // DateTime.MinValue when the event has no creation time.
                        events.Add(new VolsnapEventRecord(destVolumePath.LogicalPath, eventRecord.FormatDescription(), StandardEventLevel.Error, eventRecord.TimeCreated ?? DateTime.MinValue));
                        break;
                    }                    
                }
            }

            return events;
        }

        /// <summary>
        /// Both bounds are inclusive; Level is the numeric value of StandardEventLevel.Error, and
        /// both times are converted to UTC to compare with the UTC SystemTime attribute.
        /// </summary>
        private static string FormQueryString(DateTime fromThisDateTime, DateTime toThisDateTime)
        {
            // http://msdn.microsoft.com/en-us/library/dn782868
            return string.Format("*[System[(Level = {0}) and Provider[@Name = '{1}'] and TimeCreated[@SystemTime >= '{2}'] and TimeCreated[@SystemTime <= '{3}']]]",
                (int)StandardEventLevel.Error,
                "Volsnap",
                fromThisDateTime.ToUniversalTime().ToString("o"), // yyyy-MM-ddTHH:mm:ss.fffffffZ format
                toThisDateTime.ToUniversalTime().ToString("o") // yyyy-MM-ddTHH:mm:ss.fffffffZ format
            );
        }
    }
}
