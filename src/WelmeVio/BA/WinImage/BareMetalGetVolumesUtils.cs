/*
 * Produces the set of volumes a bare-metal backup needs. GetVolumes asks wbadmin for its
 * required-volume list unless the caller already chose the VSS path, and switches to VSS
 * critical-volume data when wbadmin is absent, returns nothing, yields nothing recognizable or
 * throws. The ref flag tells the caller which source was used. GetBareMetalRequiredVolumesFromWB
 * parses wbadmin's items as drive letters, bracketed paths or volume labels, falling back on
 * GetVolumeByLabel with a volume list it loads lazily once per call. Exceptions from either source
 * are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.IO;
using WelmeVio.Logging;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.BA.WinImage
{
    /// <summary>
    /// All public methods in this class should not cause any core dump, all exceptions should be caugt and handled gracefully.
    /// </summary>
    public static class BareMetalGetVolumesUtils
    {
        public static BareMetalRequiredVolumes GetVolumes(ref bool useNewImpl, bool allCritical, bool systemState, bool ignoreCheckServices, out string errorMessage)
        {
            // A failed service check returns an empty result with the message set by
            // CheckServices, and useNewImpl keeps the value passed in.
            errorMessage = string.Empty;
            var result = new BareMetalRequiredVolumes();

            if (!ignoreCheckServices && !WelmeVio.BA.Utils.VssBackupHelper.CheckServices(ref errorMessage))
            {
                return result;
            }

            var watch = Stopwatch.StartNew();
            if (!useNewImpl)
            {
                try
                {
                    // Each fallback case below sets useNewImpl, so the VSS block runs within this
                    // same call.
                    if (WbadminWrapper.IsInstalled())
                    {
                        WbadminWrapper wb = new WbadminWrapper(OperatingSystem.Autodetect, "null", "getvolumes");
                        string[] wbRequiredVolumes = wb.GetRequiredVolumes(allCritical, systemState);
                        if (wbRequiredVolumes == null || wbRequiredVolumes.Length == 0)
                        {
                            useNewImpl = true;
                        }
                        else
                        {
                            result = GetBareMetalRequiredVolumesFromWB(wbRequiredVolumes);
                            if (result.IsEmpty)
                            {
                                useNewImpl = true;
                            }
                        }
                    }
                    else
                    {
                        useNewImpl = true;
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(ex, "", ErrorLevel.Warning, "GetVolumes", "BareMetalGetVolumesUtils.cs", 68);
                    useNewImpl = true;
                }
            }

            if (useNewImpl)
            {
                try
                {
                    // The cache wait comes before CriticalVolumes is read. An exception in either
                    // leaves result as it was, possibly empty.
                    WelmeVio.Replicator.VssFactory.VssApplicationSupport.WaitForMetadataCache();
                    result = new BareMetalRequiredVolumes(WelmeVio.Replicator.VssFactory.VssApplicationSupport.CriticalVolumes);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(ex, "", ErrorLevel.Warning, "GetVolumes", "BareMetalGetVolumesUtils.cs", 90);
                }
            }

            watch.Stop();
            // Reached on every path except a failed service check, and logs the final flag,
            // elapsed time and volume count.
            EventLog.LogDebug("GetCriticalVolumes", string.Format("UseNew: {0}; Elapsed: {1}ms; Volumes({2}): {3}", useNewImpl, watch.ElapsedMilliseconds, result.Count, result.ToString()));

            return result;
        }

        /// <summary>
        /// Maps each wbadmin item to the volume GUID paths of its volume and of its real volume
        /// root, and the first item seen keeps each key. Items that cannot be resolved, or that add
        /// no new key, are returned as not recognized.
        /// </summary>
        private static BareMetalRequiredVolumes GetBareMetalRequiredVolumesFromWB(string[] wbRequiredVolumes)
        {
            StringBuilder mapping = new StringBuilder();
            Dictionary<Path, string> allHDVolumes = null;
            Dictionary<Path, Path> requiredVolumes = new Dictionary<Path, Path>();
            List<string> notRecognizedItems = new List<string>();
            List<string> checkedLabels = new List<string>();

            foreach (string item in wbRequiredVolumes)
            {
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }

                Path path = Path.Empty;
                string volumePath = item.Trim();

                //Parse item, possible representations "E:", "mnt\SR0\"; "E:(mnt\SR0\)", "(mnt\SR0\)", "E:(D:\RDS1)", 
                string first = null;
                string second = null;

                int i = volumePath.IndexOf('(');
                if (i >= 0)
                {
                    int next = i + 1;
                    // A '(' at the end, or one followed by a digit, is not treated as a path
                    // bracket. For Data(2), first becomes Data and nothing inside the bracket is
                    // used.
                    if (next >= volumePath.Length || char.IsNumber(volumePath[next]))
                    {
                        //Starts with "(D:\mnt\Something)"
                        first = volumePath.Substring(0, i);
                    }
                    else
                    {
                        int j = volumePath.IndexOf(')');
                        if (j < 0 || j <= i)
                        {
                            notRecognizedItems.Add(volumePath);
                            continue;
                        }

                        string bracketedPath = volumePath.Substring(i + 1, j - i - 1);
                        // A rooted bracketed path is used when its directory exists, otherwise its
                        // volume root is tried, and if that is missing too the path is dropped.
                        // For E:(D:\RDS1) this gives D:\RDS1 when that folder exists, or D:\ when
                        // only the drive exists.
                        if (PathHandler.IsPathRooted(bracketedPath))
                        {
                            path = Path.FromStringPath(bracketedPath);
                            if (path.IsEmpty || path.IsRelativePath)
                            {
                                path = Path.Empty; //weird, shouldn't happen
                            }
                            else
                            {
                                if (!FileRoutines.Exists(PathHandler.AddTrailingDirectorySeparator(path.NormalPath)))
                                {
                                    //may be for example: E:\mnt\... => E: is a directory where foder is mounted =OR= F:\mnt\... => where F: is a directory where folder is mounted
                                    //check: E: =OR= F:\ existance
                                    path = path.VolumeRoot;
                                    if (!FileRoutines.Exists(PathHandler.AddTrailingDirectorySeparator(path.NormalPath)))
                                    {
                                        path = Path.Empty; //doesn't exist, lets assume it is mount point
                                    }
                                }
                            }
                        }

                        // Bracketed text that gave no path, such as mnt\SR0\ in E:(mnt\SR0\), is
                        // kept as second for the label lookup.
                        if (path.IsEmpty)
                        {
                            second = bracketedPath;
                        }

                        first = volumePath.Substring(0, i);
                    }
                }
                else
                {
                    first = volumePath.Trim();
                }

                if (first != null)
                {
                    first = first.Trim();
                }

                if (second != null)
                {
                    second = second.Trim();
                }

                // When no path was found directly, a drive letter before the bracket is used;
                // otherwise that text is looked up as a volume label, and after that the bracketed text.
                if (path.IsEmpty && first != null && first.TrimEnd('\\').Length == 2 && first[1] == ':' && char.IsLetter(first[0]))
                {
                    // TrimEnd lets E:\ qualify as well as E:. A letter that fails to convert
                    // leaves path empty, so the label lookup runs.
                    try
                    {
                        path = Path.FromDriveLetter(new DriveLetter(first[0]), true);
                    }
                    catch
                    {
                        path = Path.Empty;
                    }
                }

                if (path.IsEmpty)
                {
                    //path was not determined from "first"/"second" ("X:\"/"\mnt\??_Volume{6836077e-0000-0000-0000-602e00000000}\")
                    //guess is based on label matching
                    path = GetVolumeByLabel(first, checkedLabels, ref allHDVolumes);
                    if (path.IsEmpty)
                    {
                        path = GetVolumeByLabel(second, checkedLabels, ref allHDVolumes);
                    }
                }

                if (path.IsEmpty)
                {
                    notRecognizedItems.Add(volumePath);
                    continue;
                }

                //Path using path->volume (new path): E:
                Path volumeGuidPath = Path.GetVolumeGuidOrDefault(path.NormalPath);

                //Path using volume->path (old path): \mnt\??_Volume{6836077e-0000-0000-0000-602e00000000}\
                Path mountpoint = Path.FromStringPath(VolumeUtils.GetRealVolumeRoot(path.NormalPath));
                // Both the path's own volume GUID path and that of its real volume root are
                // recorded. When the two are equal, only the first is added.
                Path mountpointVolumeGuidPath = Path.GetVolumeGuidOrDefault(mountpoint.NormalPath);

                bool used = false;
                // The first item to claim a key keeps it, and later items mapping to the same
                // volume do not replace it.
                if (!requiredVolumes.ContainsKey(volumeGuidPath))
                {
                    mapping.Append($"{volumeGuidPath} -> {volumePath}; ");
                    requiredVolumes.Add(volumeGuidPath, path);
                    used = true;
                }

                if (!requiredVolumes.ContainsKey(mountpointVolumeGuidPath))
                {
                    mapping.Append($"{mountpointVolumeGuidPath} -> {volumePath}; ");
                    requiredVolumes.Add(mountpointVolumeGuidPath, mountpoint);
                    used = true;
                }

                // An item whose volumes were all claimed by earlier items is also reported as not
                // recognized.
                if (!used)
                {
                    notRecognizedItems.Add(volumePath);
                }
            }

            string mappingResult = mapping.Length > 0 ? mapping.ToString() : "<EMPTY>";
            EventLog.LogDebug("GetBareMetalRequiredVolumesFromWB", $"WB Recognized: {mappingResult}");

            // Both the mapping and the unrecognized list go to BareMetalRequiredVolumes, and
            // GetVolumes treats its IsEmpty as a reason to fall back.
            return new BareMetalRequiredVolumes(requiredVolumes, notRecognizedItems);
        }

        //call this method at 3 moments only:
        //1. Label is null (volume may not have a label) - no check is done (allVolumes is not altered as well)
        //2. allVolume is NULL - allVolumes is initialized with all HD volumes on machine (GetVolumeLabels may be very slow in case of network volume)
        //3. label exists in allVolumes - based on the volume label we identify the mapped volume \mnt\guid
        private static Path GetVolumeByLabel(string label, List<string> checkedLabels, ref Dictionary<Path, string> allVolumes)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                //case 1
                return Path.Empty;
            }

            // Labels are compared ignoring case and recorded before any search, so each distinct
            // label is searched at most once per parse.
            if (checkedLabels.Contains(label, StringComparer.OrdinalIgnoreCase))
            {
                //we already checked this label, we don't need to check it again because we already know that it was not found
                return Path.Empty;
            }
            checkedLabels.Add(label);

            // Passed by ref so the full volume scan runs at most once per parse, and only when
            // some item needs a label lookup.
            if (allVolumes == null)
            {
                //case 2
                allVolumes = new Dictionary<Path, string>();
                foreach (string hdVolumePath in Volume.GetVolumes())
                {
                    string volumeLabel = string.Empty;
                    // A volume whose label cannot be read counts as unlabeled and is skipped.
                    // Trailing spaces are trimmed from labels.
                    try
                    {
                        volumeLabel = Volume.GetVolumeLabel(hdVolumePath).TrimEnd();
                    }
                    catch { }
                    
                    if (string.IsNullOrWhiteSpace(volumeLabel))
                    {
                        continue;
                    }

                    Path path = Path.FromStringPath(hdVolumePath);
                    if (!allVolumes.ContainsKey(path))
                    {
                        allVolumes.Add(path, volumeLabel);
                    }
                }
            }

            if (allVolumes.Count == 0)
            {
                return Path.Empty;
            }

            //case 3
            foreach (var kvp in allVolumes)
            {
                //Ordinal or Current
                if (string.Compare(kvp.Value, label, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The first volume with an equal label wins, in dictionary order. Its GUID
                    // path is the result unless a drive-letter mount point is found below.
                    Path p = Path.GetVolumeGuidOrDefault(kvp.Key.NormalPath);

                    foreach (string mountPoint in Volume.GetVolumeMountPoints(p.NormalPath)) //GetVolumeMountPoints(@"\\?\\Volume{8fa03d51-919f-42b3-97eb-cc779c28c029}")
                    {
                        // A mount point ending in : or :\ is a drive letter and replaces the GUID
                        // path. A letter that fails to convert is skipped and the next mount point
                        // tried.
                        if (mountPoint.EndsWith(":") || mountPoint.EndsWith(":\\"))
                        {
                            try
                            {
                                p = Path.FromDriveLetter(new DriveLetter(mountPoint[0]), true);
                                break;
                            }
                            catch { }
                        }
                    }

                    return p;
                }
            }

            return Path.Empty;
        }
    }
}
