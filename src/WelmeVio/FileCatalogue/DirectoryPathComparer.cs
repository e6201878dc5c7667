using System;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue
{
    // Inheritors: none
    public class DirectoryPathComparer : RecordInCatalogueComparer
    {
        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="fv1">The first object to compare.</param>
        /// <param name="fv2">The second object to compare.</param>
        public override int Compare(RecordInCatalogue fv1, RecordInCatalogue fv2)
        {
            // The volume root is removed before comparing, so the same directory on different
            // volumes compares as equal.
            return WelmeVio.Traverser.Path.FromString(fv1.DirectoryRecord.Name).PathWithoutVolumeRoot.ToString().CompareTo(WelmeVio.Traverser.Path.FromString(fv2.DirectoryRecord.Name).PathWithoutVolumeRoot.ToString());
        }
    }
}
