/*
 * Declares one lookup that turns source paths into a list of file paths.
 */
using System.Collections.Generic;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator.FileCache
{
    public interface ICanGetFromFileCache
    {
        List<Path> GetFiles(IEnumerable<Path> sourcePaths);
    }
}
