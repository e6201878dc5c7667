/*
 * Holds one file-selection rule, a case-insensitive wildcard mask anchored at a base folder,
 * optionally extended to subfolders and applying to files, folders or both, and exposes it as a
 * traversal Filter. Matching first checks the candidate's parent folder against the base folder,
 * with the volume root stripped when the base is relative, then tests the name against the mask.
 * The nested filter returns true for entry kinds the rule does not apply to. Its Optimise step
 * swaps in a name-only filter, keeps itself, or returns False, depending on how the visited path
 * relates to the base folder.
 */
using System;
using System.Text.RegularExpressions;
using WelmeVio.Text.RegularExpressions;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    [Serializable()]
    public class WildcardSelection
    {
        private string fileMask;
        private Wildcard wildcard;
        private Path basePath;
        private bool applyToSubFolders;
        private Applicability applicableTo;

        public WildcardSelection(string fileMask, Path basePath, bool applyToSubFolders, Applicability applicableTo)
        {
            this.fileMask = fileMask;
            // The mask is compiled once here and reused for every match.
            wildcard = new Wildcard(fileMask, RegexOptions.IgnoreCase);
            this.basePath = basePath;
            this.applyToSubFolders = applyToSubFolders;
            this.applicableTo = applicableTo;
        }

        public WildcardSelection(string fileMask, string basePath, bool applyToSubFolders, Applicability applicableTo)
            : this(fileMask, convertPath(basePath), applyToSubFolders, applicableTo)
        {
        }

        public WildcardSelection(IFileDesc fileDesc)
            : this(fileDesc.FileSpec, fileDesc.Path, fileDesc.Recursive, Applicability.Files)
        {
        }

        public WildcardSelection(IFileExclusionSelection selection)
            : this(selection.Mask, selection.BaseFolder, selection.ApplyToSubfolders, selection.ApplicableTo)
        {
        }

        /// <summary>
        /// Returns a new selection instead of changing this one; only the base folder is mapped,
        /// everything else is carried over.
        /// </summary>
        public WildcardSelection TranslatePath(Func<Path, Path> f)
        {
            return new WildcardSelection(fileMask, f(basePath), applyToSubFolders, ApplicableTo);
        }

        public WildcardSelection ReparentPath(Path fromRoot, Path toRoot)
        {
            return TranslatePath(p => p.Reparent(fromRoot, toRoot));
        }

        /// <summary>
        /// Worked cases: \\server\share gives false, C:\data gives false, \data gives true; the
        /// flag is passed as Path.FromString's second argument.
        /// </summary>
        private static Path convertPath(string s)
        {
            //make the path relative if not sharepath
            bool isSharePath = !s.StartsWith("\\\\") && s.StartsWith("\\");
            return Path.FromString(s, isSharePath, true);
        }

        public bool IsMatch(Path path)
        {
            return IsMatch(path.Parent, path.FileName);
        }

        /// <summary>
        /// A parent equal to the base folder always qualifies; deeper parents qualify only when
        /// ApplyToSubFolders is set and IsSubPath accepts them. The name must match the mask in
        /// both cases.
        /// </summary>
        public bool IsMatch(Path parent, Path.Component filename)
        {
            var comparePath = getComparePath(parent);
            return (
                    (comparePath == basePath) ||
                    (applyToSubFolders && comparePath.IsSubPath(basePath))
                ) &&
                wildcard.IsMatch(filename.Name);
        }

        private Path getComparePath(Path p)
        {
            // A relative base folder is compared with the candidate path below its volume root, so
            // both sides have the same form.
            return basePath.IsRelativePath ? p.PathWithoutVolumeRoot : p;
        }

        /// <summary>
        /// Each read creates a new filter bound to this selection.
        /// </summary>
        public Filter Filter
        {
            get
            {
                return new WildcardSelectionFilter(this);
            }
        }

        public string Mask
        {
            get { return fileMask; }
        }

        public Path BaseFolder
        {
            get { return basePath; }
        }

        public bool ApplyToSubFolders
        {
            get { return applyToSubFolders; }
        }

        public Applicability ApplicableTo
        {
            get { return applicableTo; }
        }

        public bool IsApplicableToFiles
        {
            get { return applicableTo == Applicability.Files || applicableTo == Applicability.FilesAndFolder; }
        }

        public bool IsApplicableToFolders
        {
            get { return applicableTo == Applicability.Folders || applicableTo == Applicability.FilesAndFolder; }
        }

        public bool IsApplicableToFilesAndFolders
        {
            get { return applicableTo == Applicability.FilesAndFolder; }
        }

        private class WildcardSelectionFilter : Filter
        {
            private WildcardSelection selection;

            public WildcardSelectionFilter(WildcardSelection selection)
            {
                this.selection = selection;
            }

            protected override bool FilterFile(Path dirPath, Path.Component fileName)
            {
                // A file passes whenever the rule does not apply to files; otherwise the match
                // decides.
                return !selection.IsApplicableToFiles || selection.IsMatch(dirPath, fileName);
            }

            protected override bool FilterDirectory(Path dirPath, Path.Component fileName)
            {
                // Same rule as for files, driven by folder applicability.
                return !selection.IsApplicableToFolders || selection.IsMatch(dirPath, fileName);
            }

            public override Filter Optimise(Path path)
            {
                Path folderPath = selection.BaseFolder;
                Path comparePath = selection.getComparePath(path);

                // With subfolders included and the visited path inside the base folder's reach,
                // the folder test is settled, so only the name needs checking. The filter type
                // follows the applicability.
                if (selection.ApplyToSubFolders && folderPath.Contains(comparePath))
                {
                    // Nested-class access reads the private wildcard directly, matching on the
                    // final path component only.
                    Func<Path, bool> pathCompare = p => selection.wildcard.IsMatch(p.FileName.Name);
                    if (selection.IsApplicableToFilesAndFolders)
                    {
                        return new FileAndDirectoryPathFilter(pathCompare);
                    }
                    else if (selection.IsApplicableToFiles)
                    {
                        return new FilePathFilter(pathCompare);
                    }
                    else
                    {
                        return new DirectoryPathFilter(pathCompare);
                    }
                }
                else if (comparePath.Contains(folderPath))
                {
                    //a filter applying to files and/or folders contains this one, no optimisation possible (must use recursion)
                    return this;
                }
                else
                {
                    //the filter is not applicable to files or folders in this path
                    return False;
                }
            }
        }
    }
}
