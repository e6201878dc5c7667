/*
 * Answers file and directory checks alike with one predicate, applied to the full path formed by
 * joining the directory path with the entry's name.
 */
using System;

namespace WelmeVio.Traverser
{
    [Serializable]
    public class FileAndDirectoryPathFilter: Filter
    {
        private Func<Path, bool> pred;

        public FileAndDirectoryPathFilter(Func<Path, bool> pred)
        {
            this.pred = pred;
        }

        protected override bool FilterFile(Path dirPath, Path.Component fileName)
        {
            return pred(dirPath / fileName);
        }

        protected override bool FilterDirectory(Path dirPath, Path.Component fileName)
        {
            return pred(dirPath / fileName);
        }
    }
}
