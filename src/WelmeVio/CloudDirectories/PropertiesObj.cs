using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Named settings held as string pairs with a format version; instances come only from
    /// CreateDefault or ReadFromStream, since every constructor is private.
    /// </summary>
    public class PropertiesObj
    {
        private PropertiesObj(int version, ConcurrentDictionary<string, string> props)
        {
            _version = version;
            _props = props;
        }

        private PropertiesObj(int version)
            : this(version, new ConcurrentDictionary<string, string>())
        {
        }

        private PropertiesObj()
            : this(CurrentVersion)
        {
        }

        public int Version => _version;

        /// <summary>
        /// Set by any change through SetProperty or a successful DeleteProperty, and by
        /// CreateDefault; nothing shown clears it, so the owner resets it after saving.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Return the list of all property names (not sorted).
        /// </summary>
        public IEnumerable<string> PropertyNames { get { return _props.Keys; } }

        /// <summary>
        /// Array indexer.
        /// GetProperty(propertyName, string.Empty).
        /// Setter: SetProperty(propertyName, value)
        /// </summary>
        public string this[string propertyName]
        {
            // A missing property reads as an empty string, which cannot be told apart from a value
            // that was never set.
            get { return GetProperty(propertyName, string.Empty); }
            set { SetProperty(propertyName, value); }
        }

        /// <summary>
        /// Retrieve the property value for given propertyName.
        /// If the property does not exist, return the defaultValue.
        /// </summary>
        public string GetProperty(string propertyName, string defaultValue)
        {
            string ret = defaultValue;
            if (HasProperty(propertyName))
                ret = _props[propertyName];
            Logging.EventLog.LogDebugVerbose(LogSource, string.Format("GetProperty('{0}', '{1}') = '{2}'", propertyName, defaultValue, ret));
            return ret;
        }

        /// <summary>
        /// Interpret the string property value as in 'true/false' and return the equivalent bool value as boolean.
        /// If the property does not exist, return the defaultValue.
        /// </summary>
        public bool GetPropertyAsBool(string propertyName, bool defaultValue)
        {
            bool ret = defaultValue;
            // Lowercased and trimmed first so " Yes " matches the list below; a missing or blank
            // property keeps the default.
            string valTrim = GetProperty(propertyName, string.Empty).ToLowerInvariant().Trim();
            if (!string.IsNullOrWhiteSpace(valTrim))
            {
                // A failed TryParse sets ret to false, so any text that is neither a bool nor in
                // _trueBoolValues yields false, not the default: "no" gives false even with
                // default true.
                if (!bool.TryParse(valTrim, out ret))   // Read "true" or "false"
                {
                    foreach (string testStr in _trueBoolValues)
                    {
                        if (valTrim == testStr)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            Logging.EventLog.LogDebugVerbose(LogSource, string.Format("GetPropertyAsBool('{0}', '{1}') = '{2}'", propertyName, defaultValue, ret));
            return ret;
        }

        /// <summary>
        /// Returns true if the property exists.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            bool ret = _props.ContainsKey(propertyName);
            Logging.EventLog.LogDebugVerbose(LogSource, string.Format("HasProperty('{0}') = {1}", propertyName, ret));
            return ret;
        }

        /// <summary>
        /// Sets the property. Can override the value of an existing property.
        /// Empty string clears the property (removed from the set).
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            Logging.EventLog.LogDebugVerbose(LogSource, string.Format("SetProperty('{0}', '{1}')", propertyName, value));

            // Empty or null values are never stored; setting "" removes the key, which keeps
            // "empty" and "missing" the same state.
            if (string.IsNullOrEmpty(value))
                DeleteProperty(propertyName);
            else
                _props[propertyName] = value;
            // Marked modified even when the value equals the old one or the delete found nothing.
            IsModified = true;
        }

        /// <summary>
        /// Sets the property. Can override the value of an existing property.
        /// </summary>
        public void SetProperty<T>(string propertyName, T value)
        {
            // A null value throws here; a value whose ToString returns "" deletes the property.
            SetProperty(propertyName, value.ToString());
        }

        /// <summary>
        /// Deletes a property by name. If the property doesn't exist do nothing.
        /// </summary>
        public void DeleteProperty(string propertyName)
        {
            Logging.EventLog.LogDebugVerbose(LogSource, string.Format("DeleteProperty('{0}')", propertyName));
            if (_props.TryRemove(propertyName, out string value))
                IsModified = true;
        }

        /// <summary>
        /// Write robustly to the provided stream. It is up to the stream owner to close and flush the stream after calling this method
        /// </summary>
        public void WriteToStream(Stream s)
        {
            // leaveOpen is true so disposing the writer flushes it but leaves the caller's stream
            // open.
            using (var writer = new StreamWriter(s, Encoding.UTF8, 1024, true))
            {
                // Line one is the version number; ReadFromStream parses it before anything else,
                // so this order must match.
                writer.WriteLine(Version);
                // Version 0 has no settings line; only later versions write the JSON dictionary.
                if (Version > 0)
                {
                    using (var memStream = new MemoryStream())
                    {
                        var serializer = new DataContractJsonSerializer(_props.GetType());
                        serializer.WriteObject(memStream, _props);
                        // The JSON goes on one line because the reader takes exactly one line
                        // back; this relies on the serializer emitting no raw newlines.
                        string json = Encoding.UTF8.GetString(memStream.ToArray(), 0, (int)memStream.Length);
                        writer.WriteLine(json);
                    }
                }
            }
        }

        /// <summary>
        /// Create a PropertiesObj object from a stream where it was previously serialized to via WriteToStream.
        /// </summary>
        public static PropertiesObj ReadFromStream(Stream s)
        {
            int version = 0;
            ConcurrentDictionary<string, string> props = null;
            // detectEncodingFromByteOrderMarks is false and leaveOpen true, mirroring
            // WriteToStream, so the caller still owns the stream.
            using (var reader = new StreamReader(s, Encoding.UTF8, false, 1024, true))
            {
                string line = reader.ReadLine();
                if (!int.TryParse(line, out version))
                    throw new ApplicationException(string.Format("PropertiesObj: Unable to read the version: {0}", line));
                // Newer formats are refused rather than half-read; older and equal versions load.
                if (version > CurrentVersion)
                    throw new ApplicationException(string.Format("PropertiesObj: Unsupported file format version {0} > {1}", version, CurrentVersion));

                if (version > 0)
                {
                    // A missing second line gives null here, and GetBytes then throws.
                    line = reader.ReadLine();
                    using (var memStream = new MemoryStream(Encoding.UTF8.GetBytes(line)))
                    {
                        var serializer = new DataContractJsonSerializer(typeof(ConcurrentDictionary<string, string>));
                        props = serializer.ReadObject(memStream) as ConcurrentDictionary<string, string>;
                        if (props == null)
                            throw new ApplicationException("PropertiesObj: Could not deserialize ConcurrentDictionary<string, string> from the stream");
                    }
                }
            }
            // Version 0 has no dictionary, so an empty one stands in; the loaded object starts
            // with IsModified false.
            return new PropertiesObj(version, props ?? new ConcurrentDictionary<string, string>());
        }

        /// <summary>
        /// Create a new default PropertiesObj
        /// </summary>
        public static PropertiesObj CreateDefault()
        {
            // Marked modified so a freshly created default gets written out.
            return new PropertiesObj() { IsModified = true };
        }

        private const string LogSource = "PropertiesObj";
        private static readonly string[] _trueBoolValues = new [] { "t", "true", "y", "yes" };
        /// <summary>
        /// Raise this when the stream layout changes; ReadFromStream rejects any file above it.
        /// </summary>
        private const int CurrentVersion = 1;
        private readonly ConcurrentDictionary<string, string> _props;
        private readonly int _version;
    }
}
