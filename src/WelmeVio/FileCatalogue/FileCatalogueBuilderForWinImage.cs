/*
 * Catalogues a WinImage traverser's contents, or only its root for a short catalogue. The full
 * walk translates each backup path to its original form, adds directories and files at location
 * zero, and removes every path it meets from the optional missing-files dictionary, so afterwards
 * that dictionary holds only entries never found in the image.
 */
using WelmeVio.Core;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace WelmeVio.FileCatalogue
{
    [Serializable]
    public class FileCatalogueBuilderForWinImage : FileCatalogueBuilder
    {
        public FileCatalogueBuilderForWinImage([NotNull] Instructions instructions) : base(instructions) { }

        // returns true if there are files in the traverser, in our case the winImage
        public bool BuildCatalogueFromTraverser([NotNull] Traverser.Traverser trav,
            Func<Path, Path> translateBackupToOrig,
            [NotNull] Maybe<IDictionary> mPossiblyMissingFiles,
            bool useReparsePointFilter
        )
        {
            bool winImageContainsFiles = false;
            // The body runs once per value CatalogueIsFull yields; if it holds none, nothing is
            // walked and false is returned.
            foreach (var isFullCatalogue in instructions.CatalogueIsFull)
            {
                Traverser.Traverser fullTraverser;
                if (useReparsePointFilter)
                {
                    // A full catalogue only skips reparse points; otherwise DepthBoundedFilter(0)
                    // is also required. Without the flag, trav is walked unfiltered either way.
                    fullTraverser = 
                        isFullCatalogue ?
                          new FilterTraverser(new IgnoreReparsePointsFilter(), trav) :
                          new FilterTraverser(new IgnoreReparsePointsFilter() & new DepthBoundedFilter(0), trav);
                }
                else
                {
                    fullTraverser = trav;
                }

                foreach (var walkResult in fullTraverser.Walk())
                {
                    var path = translateBackupToOrig(walkResult.Path);

                    // The caller's dictionary is changed in place; directory keys are removed in
                    // their translated form.
                    foreach (var missingFiles in mPossiblyMissingFiles)
                    {
                        missingFiles.Remove(path);
                    }

                    AddDirectory(path, walkResult.FileInfo, new LocationInWinImage(0));

                    foreach (var fileKeyValue in walkResult.Files)
                    {
                        winImageContainsFiles = true;
                        AddFile(fileKeyValue.Key, fileKeyValue.Value, new LocationInWinImage(0));

                        foreach (var missingFiles in mPossiblyMissingFiles)
                        {
                            // Files are matched against the dictionary by their full translated
                            // path, built from the directory path and the file name.
                            var missingFilePath = translateBackupToOrig(
                                walkResult.Path.Construct(fileKeyValue.Key)
                            );

                            missingFiles.Remove(missingFilePath);
                        }
                    }
                }
            }
            return winImageContainsFiles;
        }

        public void BuildShortCatalogue(Path rootPath, bool useIgnoreReparsePointFilter)
        {
            // Marks the catalogue as short; only the root directory is added, without walking
            // below it.
            IsFullCatalogue = false;

            Traverser.Traverser trav = new FilesystemTraverser(rootPath);
            if (useIgnoreReparsePointFilter)
            {
               trav = new FilterTraverser(new IgnoreReparsePointsFilter(), trav);
            }

            AddDirectory(trav.GetPath(), trav.GetFileInfo(), new LocationInWinImage(0));
        }
    }
}
