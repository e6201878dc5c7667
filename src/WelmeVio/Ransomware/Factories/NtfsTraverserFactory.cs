using WelmeVio.Ransomware.Constants;
using WelmeVio.Ransomware.Interfaces.Factories;
using NTFSTraverser;
using System;
using System.Collections.Generic;
using static NTFSTraverser.NTFSEnumerator;
using IINTFSTraverser = NTFSTraverser.INTFSTraverser;

namespace WelmeVio.Ransomware.Factories
{
    /// <summary>
    /// Wraps construction so the traverser can be injected and replaced. All arguments are passed
    /// through unchanged.
    /// </summary>
    public class NtfsTraverserFactory : INtfsTraverserFactory
    {
        public IINTFSTraverser GetNtfsTraverser(string volName, DateTime filterDate, IEnumerable<string> pathsToTraverse, bool traverseSubFolders, IEnumerable<string> whitelistDirectories, FileFilterDelegate fileFilterDelegate, DirectoryFilterDelegate directoryFilterDelegate, ShouldCancelDelegate shouldCancelDelegate)
        {
            return new NTFSTraverser.NTFSTraverser(volName, filterDate, pathsToTraverse, traverseSubFolders, whitelistDirectories, fileFilterDelegate, directoryFilterDelegate, shouldCancelDelegate);
        }
    }
}
