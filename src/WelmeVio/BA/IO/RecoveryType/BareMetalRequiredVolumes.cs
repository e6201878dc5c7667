/*
 * Holds the volumes a bare metal recovery needs, as serializable string arrays. The constructor
 * flattens a map of volume paths into two parallel arrays, where index i of _recognizedIds pairs
 * with index i of _recognized, and copies unrecognized names into a third array. The properties
 * rebuild Path and DriveLetter values from these strings on each enumeration. Contains matches a
 * volume against the recognized ids by volume root. A null array stands for no entries throughout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Traverser;

namespace WelmeVio.BA.IO.RecoveryType
{
    [Serializable]
    public sealed class BareMetalRequiredVolumes
    {
        public BareMetalRequiredVolumes()
        {

        }

        public BareMetalRequiredVolumes(SerializationInfo info, StreamingContext context)
        {

        }

        public BareMetalRequiredVolumes(IReadOnlyDictionary<Path, Path> recognized)
            : this(recognized, null)
        {

        }

        public BareMetalRequiredVolumes(IReadOnlyDictionary<Path, Path> recognized, IReadOnlyList<string> unrecognized)
        {
            // Null or empty input leaves the arrays null rather than zero-length, and every reader
            // checks for null.
            if (recognized != null && recognized.Count > 0)
            {
                _recognizedIds = new string[recognized.Count];
                _recognized = new string[recognized.Count];
                int i = 0;
                // Each key and its value are stored at the same index, so the order of pairs
                // follows the dictionary's key enumeration.
                foreach (WelmeVio.Traverser.Path mappedVolume in recognized.Keys)
                {
                    _recognizedIds[i] = mappedVolume.NormalPath;
                    _recognized[i] = recognized[mappedVolume].NormalPath;
                    ++i;
                }
            }

            if (unrecognized != null && unrecognized.Count > 0)
            {
                _unrecognized = new string[unrecognized.Count];
                for (int i = 0; i < unrecognized.Count; ++i)
                {
                    _unrecognized[i] = unrecognized[i];
                }
            }
        }

        public IEnumerable<WelmeVio.Traverser.Path> RecognizedIds
        {
            get
            {
                if (_recognizedIds != null)
                {
                    foreach (string id in _recognizedIds)
                    {
                        yield return WelmeVio.Traverser.Path.FromStringPath(id);
                    }
                }
            }
        }

        /// <summary>
        /// Each stored mapped path yields one DriveLetter per character of its DriveLetter, so a
        /// path whose DriveLetter is empty contributes nothing.
        /// </summary>
        public IEnumerable<WelmeVio.IO.DriveLetter> RecognizedLetters
        {
            get
            {
                if (_recognized != null)
                {
                    foreach (string letter in _recognized)
                    {
                        WelmeVio.Traverser.Path path = WelmeVio.Traverser.Path.FromStringPath(letter);
                        foreach (char result in path.DriveLetter)
                        {
                            yield return new WelmeVio.IO.DriveLetter(result);
                        }
                    }
                }
            }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// Counts recognized and unrecognized entries together, so IsEmpty is false when only
        /// unrecognized volumes were given, even though Contains and RecognizedLetters would still
        /// find nothing.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                if (_recognizedIds != null)
                {
                    count += _recognizedIds.Length;
                }
                if (_unrecognized != null)
                {
                    count += _unrecognized.Length;
                }

                return count;
            }
        }

        public bool Contains(string volume)
        {
            // Blank input and network paths are rejected before any path conversion.
            if (String.IsNullOrWhiteSpace(volume) || WelmeVio.IO.PathHandler.IsNetworkPath(volume))
            {
                return false;
            }

            // The input is converted with GetVolumeGuidOrDefault and compared by volume root only,
            // so any two paths with equal volume roots match the same stored id.
            WelmeVio.Traverser.Path volumePath = WelmeVio.Traverser.Path.GetVolumeGuidOrDefault(volume);
            foreach (WelmeVio.Traverser.Path id in RecognizedIds)
            {
                if (WelmeVio.Traverser.Path.AreVolumeRootsEqual(id, volumePath))
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // Pairs are printed only when both arrays exist with equal length. An id is followed
            // by " -> " and its mapped path only when the two differ ignoring case. For example,
            // ids A and B mapped to A and X, plus unrecognized U, give "A | B -> X |
            // <Unrecognized>: U".
            if (_recognizedIds != null && _recognized != null && _recognizedIds.Length == _recognized.Length)
            {
                for (int i = 0; i < _recognizedIds.Length; ++i)
                {
                    result.Append(_recognizedIds[i]);
                    if (String.Compare(_recognizedIds[i], _recognized[i], StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        result.Append(" -> ");
                        result.Append(_recognized[i]);
                    }
                    if (i != _recognizedIds.Length - 1)
                    {
                        result.Append(" | ");
                    }
                }
            }
            // The unrecognized part always starts with " | ", so with no recognized pairs the text
            // begins with that separator.
            if (_unrecognized != null && _unrecognized.Length > 0)
            {
                result.Append(" | <Unrecognized>: ");
                for (int i = 0; i < _unrecognized.Length; ++i)
                {
                    result.Append(_unrecognized[i]);
                    if (i != _unrecognized.Length - 1)
                    {
                        result.Append(" | ");
                    }
                }
            }

            return result.ToString();
        }

        private readonly string[] _recognizedIds;
        private readonly string[] _recognized;
        private readonly string[] _unrecognized;
    }
}
