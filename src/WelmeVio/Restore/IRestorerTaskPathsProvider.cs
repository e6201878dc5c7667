/*
 * Gives a restore task's paths, optionally including volume roots, and maps a path to its source
 * and destination strings.
 */
using System.Collections.Generic;
using WelmeVio.Traverser;

namespace WelmeVio.Restore
{
    public interface IRestorerTaskPathsProvider
    {
        List<Path> GetTaskPaths(bool addVolumeRoots);
        string GetSourcePath(Path path);
        string GetDestinationPath(Path path);
        Path TaskRestorePath { get; }
    }
}
