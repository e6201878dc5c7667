using System;
using System.Collections.Generic;
using WelmeVio.Replicator;
using WelmeVio.Zip;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    /// <summary>
    /// How a zip restore puts each item back: where it goes (the restorer's restore path of its
    /// original path, through the VSS restore actions) and the overwrite, stream and owner
    /// choices.
    /// </summary>
    public class ExtractInfo
    {
        readonly Func<Path, Path> restorePathFromOriginalPath;
        readonly IVssRestoreActionManager restoreActionManager;

        public ExtractInfo(Func<Path, Path> restorePathFromOriginalPath, IVssRestoreActionManager restoreActionManager)
        {
            this.restorePathFromOriginalPath = restorePathFromOriginalPath;
            this.restoreActionManager = restoreActionManager;
        }

        public bool OverwriteExisting { get; set; }
        public bool UpdateOnly { get; set; }
        public bool RestoreNTFSStreams { get; set; }
        public bool TakeOwnership { get; set; }

        public IEnumerable<RestoreAction> GetRestoreAction(ZipItemInfo zipItemInfo)
        {
            yield return restoreActionManager.GetRestoreAction(restorePathFromOriginalPath(zipItemInfo.OriginalPath));
        }

        public Path GetTempRestorePath(RestoreAction restoreAction)
        {
            return restoreActionManager.GetTempRestorePath(restoreAction);
        }

        public void AddRestoreAtReboot(Path tempPath, RestoreAction restoreAction)
        {
            restoreActionManager.AddRestoreAtReboot(tempPath, restoreAction);
        }
    }
}
