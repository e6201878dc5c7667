/*
 * Excludes reparse points from traversal: a file that is a reparse point passes only when
 * ReparsePoint.DoTreatReparsePointAsFile accepts it, and a directory that is a reparse point is
 * rejected unless it is at the empty root path.
 */
using System;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class IgnoreReparsePointsFilter : Filter
    {
        public IgnoreReparsePointsFilter()
            :base()
        {
        }

        protected override bool FilterFile(FileInfo fileInfo)
        {
            return !fileInfo.IsReparsePoint || ReparsePoint.DoTreatReparsePointAsFile(fileInfo);
        }

		protected override bool FilterDirectory(Path dirPath, Lazy<FileInfo> lazyFileInfo)
		{
            // don't break the path tree
            if (dirPath == Path.Empty)
                return true;

            return !lazyFileInfo.Value.IsReparsePoint;
		}
	}
}
