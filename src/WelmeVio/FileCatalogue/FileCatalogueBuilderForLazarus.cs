/*
 * Fills the inherited catalogue from a directory walk, adding every visited directory and file at
 * location zero, and reports whether any file was seen.
 */
using WelmeVio.Core;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using System;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace WelmeVio.FileCatalogue
{
    [Serializable]
    public class FileCatalogueBuilderForLazarus : FileCatalogueBuilder
    {
        public FileCatalogueBuilderForLazarus([NotNull] Instructions instructions) : base(instructions) { }

        // returns true if there are files in trav
        public bool BuildCatalogueFromTraverser([NotNull] Traverser.Traverser trav, Func<Path, Path> pathTranslator)
        {
            instructions.PathTranslator = pathTranslator;

            // Only a CatalogueIsFull of false swaps in a fresh filesystem walk from trav's root
            // under DepthBoundedFilter(3); true or empty keeps trav, since FromMaybe defaults to
            // true.
            var everythingUpToThreeLevels = !instructions.CatalogueIsFull.FromMaybe(true) ?
                new FilterTraverser(new DepthBoundedFilter(3), new FilesystemTraverser(trav.GetPath())) :
                trav;

            var contents = everythingUpToThreeLevels.Walk();

            bool returnValue = false;
            foreach (var walkResult in contents)
            {
                AddDirectory(walkResult.Path, walkResult.FileInfo, new LocationInWinImage(0));

                foreach (var fileKeyValue in walkResult.Files)
                {
                    // Set per file, so a walk that finds only directories still returns false.
                    returnValue = true;
                    AddFile(fileKeyValue.Key, fileKeyValue.Value, new LocationInWinImage(0));
                }
            }
            return returnValue;
        }
    }
}
